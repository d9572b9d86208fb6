// Jobs of a generated context on the stand-in server's tables, behind the licence check: rows of a
// table and a view retrieved into data objects, changed, added and deleted and submitted (or only
// validated), conflicting changes, row locks and transactions. Each job keeps to its own rows.
using System;
using System.Globalization;
using System.Linq;
using LorvaVel;
using LorvaVel.EntityModel;
using Tests.StandIn;
using Xunit;

namespace Tests.EntityModelJobs
{
    /// <summary>
    /// Shares the EntityModelJobs collection's StandInHost with the other job classes; the tests
    /// here use customer numbers 701-709, 711, 721 and 731-739.
    /// </summary>
    [Collection("EntityModelJobs")]
    public class DataJobs
    {
        private readonly StandInHost host;

        public DataJobs(StandInHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Formats a customer as number, name and balance with two decimals in the invariant
        /// culture, so the separator is a dot whatever the machine's culture: 701, Delta Goods and
        /// 10m give "701 Delta Goods 10.00".
        /// </summary>
        private static string Row(dynamic c)
        {
            return c.CustomerNumber + " " + c.CustomerName + " " + ((decimal)c.Balance).ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds an unattached customer of the generated model; the caller attaches it to a
        /// context.
        /// </summary>
        private static dynamic NewCustomer(int number, string name, decimal balance)
        {
            dynamic row = GeneratedModel.New("StandIn.Customer");
            row.CustomerNumber = number;
            row.CustomerName = name;
            row.Balance = balance;
            return row;
        }

        /// <summary>The customers with numbers from..to as a new context reads them.</summary>
        private string[] Stored(int from, int to)
        {
            // A new context is made on each call, so the result is what the server holds and not
            // what a test's own context tracks.
            dynamic context = GeneratedModel.BehindTheCheck(host);
            dynamic[] rows = context.Customers.RetrieveList();
            // All rows are retrieved and filtered here on the client; an empty array means no row
            // of the range is stored.
            return rows.Where(c => (int)c.CustomerNumber >= from && (int)c.CustomerNumber <= to).Select(Row).ToArray();
        }

        [Fact]
        public void RowsOfTableAndViewRetrieved()
        {
            dynamic context = GeneratedModel.BehindTheCheck(host);
            dynamic[] all = context.Customers.RetrieveList();
            // Only the first two rows are compared, so rows that other jobs add later in the list
            // do not change the result.
            Assert.Equal(new[] { "1 Acme Ltd 150.00", "2 Bolt and Nut Co -20.50" }, all.Take(2).Select(Row));
            dynamic cogs = context.Customers.RetrieveItem(3);
            Assert.Equal("Cogs Inc", (string)cogs.CustomerName);
            // A second RetrieveItem for the same key returns the very same object, so the context
            // keeps one object per row.
            Assert.Same(cogs, context.Customers.RetrieveItem(3));
            dynamic[] byName = context.CustomersByName.RetrieveList();
            // Only numbers 1, 2 and 4 are kept so that rows of other jobs drop out; 1, 4, 2 is
            // their order in the view.
            Assert.Equal(new[] { 1, 4, 2 }, byName.Select(c => (int)c.CustomerNumber).Where(n => n == 1 || n == 2 || n == 4));
            Assert.Equal(DataObjectState.Unmodified, ((Context)context).GetObjectState(cogs));
            // a child of a child context
            Type contextType = GeneratedModel.Type("StandIn.StandInContext");
            // The context type takes a parent context and a flag; the grandchild, built on the
            // child, still reaches row 3 through its parents.
            object child = Activator.CreateInstance(contextType, new object[] { (Context)context, true });
            dynamic grandchild = Activator.CreateInstance(contextType, new object[] { child, true });
            Assert.Equal("Cogs Inc", (string)grandchild.Customers.RetrieveItem(3).CustomerName);
        }

        [Fact]
        public void RowsChangedAddedAndDeletedAreSubmitted()
        {
            dynamic model = GeneratedModel.BehindTheCheck(host);
            Context context = model;
            context.Attach(NewCustomer(701, "Delta Goods", 10m));
            context.Attach(NewCustomer(702, "Echo Supplies", 5m));
            // Validation succeeds but writes nothing: no row of 701-709 is stored until
            // SubmitChanges.
            Assert.True(context.ValidateChanges().IsSuccessful);
            Assert.Empty(Stored(701, 709));
            context.SubmitChanges();
            Assert.Equal(new[] { "701 Delta Goods 10.00", "702 Echo Supplies 5.00" }, Stored(701, 709));

            dynamic delta = model.Customers.RetrieveItem(701);
            delta.Balance = 12.5m;
            Assert.Equal(DataObjectState.Modified, context.GetObjectState(delta));
            context.Delete(model.Customers.RetrieveItem(702));
            // Customer 1 already exists on the server, so this insert makes validation fail, and
            // the one invalid object reported is this new row.
            context.Attach(NewCustomer(1, "Twice", 0m));
            DataValidationResult validation = context.ValidateChanges();
            Assert.False(validation.IsSuccessful);
            Assert.Equal(1, (int)((dynamic)validation.InvalidObjects.Single().Object).CustomerNumber);
            Assert.Equal(new[] { "701 Delta Goods 10.00", "702 Echo Supplies 5.00" }, Stored(701, 709));

            // Submitting the same batch throws and applies none of it: 701 keeps 10.00 and 702 is
            // still there, so the update and the delete were not written either.
            ApplyChangesException failure = Assert.Throws<ApplyChangesException>(() => context.SubmitChanges());
            Assert.Equal(new[] { "701 Delta Goods 10.00", "702 Echo Supplies 5.00" }, Stored(701, 709));
            Assert.NotEmpty(failure.Errors);
            // saved and read back after the rows are gone, each entry is still read whole
            string savedFailure = context.Serialize(failure);
            context.Clear();
            ApplyChangesException failureBack = context.DeserializeApplyChangesException(savedFailure);
            Assert.Empty(failureBack.Errors);
            Assert.Empty(failureBack.ChangeConflicts);
            // The context was cleared, so the update and the delete are made again on rows read
            // afresh, this time without the duplicate insert, and the submit succeeds.
            delta = model.Customers.RetrieveItem(701);
            delta.Balance = 12.5m;
            context.Delete(model.Customers.RetrieveItem(702));
            context.SubmitChanges();
            Assert.Equal(new[] { "701 Delta Goods 12.50" }, Stored(701, 709));
        }

        [Fact]
        public void ConflictingChangeRaisesApplyChangesException()
        {
            dynamic first = GeneratedModel.BehindTheCheck(host);
            ((Context)first).Attach(NewCustomer(711, "Foxtrot Ltd", 1m));
            ((Context)first).SubmitChanges();
            dynamic mine = first.Customers.RetrieveItem(711);

            // A second context on another user's session changes the same row first, so the first
            // context's change meets a row that differs from what it read.
            dynamic second = GeneratedModel.BehindTheCheck(host, "QOTHER");
            dynamic theirs = second.Customers.RetrieveItem(711);
            theirs.Balance = 2m;
            ((Context)second).SubmitChanges();

            mine.Balance = 3m;
            var e = Assert.Throws<ApplyChangesException>(() => ((Context)first).SubmitChanges());
            // The single member conflict carries original 1 (as the first context read it),
            // current 3 (its own change) and database 2 (the other job's write).
            MemberChangeConflict conflict = e.ChangeConflicts.Single().MemberConflicts.Single();
            Assert.Equal(1m, Convert.ToDecimal(conflict.OriginalValue));
            Assert.Equal(3m, Convert.ToDecimal(conflict.CurrentValue));
            Assert.Equal(2m, Convert.ToDecimal(conflict.DatabaseValue));
            Assert.Equal(new[] { "711 Foxtrot Ltd 2.00" }, Stored(711, 711));

            // Resolving with KeepCurrentValues makes the next submit write 3 over the other job's
            // 2.
            e.ChangeConflicts.Single().Resolve(ConflictResolveMode.KeepCurrentValues);
            ((Context)first).SubmitChanges();
            Assert.Equal(new[] { "711 Foxtrot Ltd 3.00" }, Stored(711, 711));
        }

        [Fact]
        public void RowLockedByAnotherJobHoldsBackTheUpdate()
        {
            dynamic model = GeneratedModel.BehindTheCheck(host);
            Context context = model;
            context.Attach(NewCustomer(721, "Golf Club", 1m));
            context.SubmitChanges();
            // With LockRowBeforeUpdate the submit must take a row lock before it updates, waiting
            // the AttemptUpdateLockingWait of 400 for it.
            context.Options.LockRowBeforeUpdate = true;
            context.Options.AttemptUpdateLockingWait = 400;
            dynamic row = model.Customers.RetrieveItem(721);
            row.Balance = 9m;

            Session other = host.Open("QOTHER");
            // The other session's lock title is built like the row's own, N plus ID when the row
            // has an identity and A plus PrimaryKeysAsID otherwise, so both name the same row.
            string lockTitle = ((DataObject)row).HasIdentity ? "N" + ((DataObject)row).ID : "A" + ((DataObject)row).PrimaryKeysAsID;
            string job, user, number;
            Assert.Equal("OK", other.ApplyLock(false, "CUSTOMERS", "LOPENNET", lockTitle, out job, out user, out number));
            // The other session holds the lock, so the submit gives up after the wait and the
            // balance stays 1.00.
            Assert.Throws<AcquireUpdateLockTimeoutException>(() => context.SubmitChanges());
            Assert.Equal(new[] { "721 Golf Club 1.00" }, Stored(721, 721));

            Assert.Equal("OK", other.ReleaseLock("CUSTOMERS", "LOPENNET", lockTitle));
            context.SubmitChanges();
            Assert.Equal(new[] { "721 Golf Club 9.00" }, Stored(721, 721));
            // The lock can be taken again after the submit, so the context released its own row
            // lock when done.
            Assert.Equal("OK", other.ApplyLock(false, "CUSTOMERS", "LOPENNET", lockTitle, out job, out user, out number));
        }

        [Fact]
        public void TransactionIsCommittedOrRolledBack()
        {
            dynamic model = GeneratedModel.BehindTheCheck(host);
            Context context = model;
            context.BeginTransaction();
            context.Attach(NewCustomer(731, "Hotel Inc", 1m));
            context.SubmitChanges();
            // Inside the open transaction the submitted row is not seen by the separate context
            // that Stored uses, and after the rollback it is gone.
            Assert.Empty(Stored(731, 739));
            context.RollbackTransaction();
            Assert.Empty(Stored(731, 739));

            // Clear drops the rolled-back row 731 from tracking before the next transaction
            // begins.
            context.Clear();
            context.BeginTransaction();
            context.Attach(NewCustomer(732, "India Ltd", 2m));
            context.SubmitChanges();
            context.CommitTransaction();
            Assert.Equal(new[] { "732 India Ltd 2.00" }, Stored(731, 739));
            // After the commit no transaction is open, so a second commit throws
            // NotInTransactionException.
            Assert.Throws<NotInTransactionException>(() => context.CommitTransaction());
        }
    }
}
