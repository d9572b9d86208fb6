// Database file I/O and commitment control through Session.File/Table against the stand-in IBM i
// server: select, fetch, insert, update, delete, validate-only, commit and rollback, server errors.
using System.Data;
using System.Linq;
using LorvaVel;
using Xunit;
using File = LorvaVel.File;

namespace Tests.Database
{
    /// <summary>
    /// xUnit gives every test class in the "StandIn" collection the same fixture and runs them one
    /// after another. Committed changes stay on the host's data folder, so filters further down
    /// skip rows that other tests add.
    /// </summary>
    [Collection("StandIn")]
    public class FileTests
    {
        private readonly StandIn.StandInHost host;

        /// <summary>
        /// The collection fixture is passed in through this constructor and is shared by all tests
        /// in the collection.
        /// </summary>
        public FileTests(StandIn.StandInHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// A session behind the licence check with the customer fields known by identifier, the form
        /// in which a where clause names them.
        /// </summary>
        private Session Open()
        {
            Session session = host.Open();
            // The returned definitions are discarded. Each identifier must be looked up before a
            // select uses it, which is why ORDNO and LOPNNAME are looked up the same way further
            // down.
            foreach (string id in new[] { "CUSTNO", "CUSTNAME", "BALANCE" }) session.FieldDefinitionByIdentifier(id);
            return session;
        }

        private static string[] Names(File file, string where)
        {
            // The only choices are the columns, CUSTNO and CUSTNAME, and the where clause. Each
            // row becomes "number name", for example "1 Acme Ltd", in the order the file returns
            // it.
            DataTable rows = file.Select(new Field[] { file.DecimalField("CUSTNO"), file.StringField("CUSTNAME") }, null, false, where, false, false, false, false);
            return rows.Rows.Cast<DataRow>().Select(r => r["CUSTNO"] + " " + r["CUSTNAME"]).ToArray();
        }

        [Fact]
        public void SelectByWhereClauseOrPartialKeyReturnsTheMatchingRowsInKeyOrder()
        {
            Session session = Open();
            File customers = session.File("CUSTOMER_MASTER");
            DecimalField number = customers.DecimalField("CUSTNO");
            StringField name = customers.StringField("CUSTNAME");
            DecimalField balance = customers.DecimalField("BALANCE");
            // The block size is set below the three rows the select should return.
            customers.BlockSize = 2;

            // Customer 2 is the only one left out: its balance of -20.5 is not above 0 and its
            // name is not "Cogs Inc". Customer 3 gets in through the name even though its balance
            // is 0. The true fifth argument, used only here, goes with the LopnRrno column read
            // below.
            DataTable rows = customers.Select(new Field[] { number, name, balance }, null, false, "CUSTNO < 100 && (BALANCE > 0 || CUSTNAME == 'Cogs Inc')", true, false, false, false);

            // A select that has read every matching row reports "EF" here, not "OK".
            Assert.Equal("EF", customers.ReturnCode);
            // In this data each customer's LopnRrno equals its customer number.
            Assert.Equal(new[] { "1 Acme Ltd 150 1", "3 Cogs Inc 0 3", "4 Acme Trading 75.25 4" },
                rows.Rows.Cast<DataRow>().Select(r => r["CUSTNO"] + " " + r["CUSTNAME"] + " " + r["BALANCE"] + " " + r["LopnRrno"]));

            session.FieldDefinitionByIdentifier("ORDNO");
            File orders = session.Table("ORDER_HEADERS");
            number.Value = 1;
            // Customer number 1 is used as a partial key of the order headers. The seventh
            // argument is true only here, and the orders come back as 5002 before 5001.
            rows = orders.Select(new Field[] { orders.DecimalField("ORDNO") }, new Field[] { number }, false, null, false, false, true, false);
            Assert.Equal(new object[] { 5002m, 5001m }, rows.Rows.Cast<DataRow>().Select(r => r["ORDNO"]));

            // The same filter over a second file returns the rows sorted by name instead of by
            // number.
            Assert.Equal(new[] { "1 Acme Ltd", "4 Acme Trading", "2 Bolt and Nut Co", "3 Cogs Inc" }, Names(session.File("CUSTOMERS_BY_NAME"), "CUSTNO < 100"));
            // a group in parentheses keeps its precedence, and '-' after ')' subtracts
            Assert.Equal(new[] { "1 Acme Ltd" }, Names(customers, "(BALANCE > 0 || CUSTNAME == 'Cogs Inc') && CUSTNO < 3"));
            // Only customer 1 passes this check: 150 + 10 - 100 = 60. Customer 4 gives 75.25 + 10
            // - 100 = -14.75, and customers 2 and 3 also come out negative.
            Assert.Equal(new[] { "1 Acme Ltd" }, Names(customers, "(BALANCE + 10) - 100 > 0"));
        }

        [Fact]
        public void FetchByKeyOrRelativeRecordNumberFillsTheFields()
        {
            File customers = Open().Table("CUSTOMER_MASTER");
            DecimalField number = customers.DecimalField("CUSTNO");
            StringField name = customers.StringField("CUSTNAME");
            DecimalField balance = customers.DecimalField("BALANCE");

            number.Value = 2;
            // The return value 2 matches customer 2's record number in this data.
            Assert.Equal(2, customers.Fetch(new Field[] { name, balance }, new Field[] { number }, null, true, false, 0));
            Assert.Equal("OK", customers.ReturnCode);
            Assert.Equal("Bolt and Nut Co", name.Value);
            Assert.Equal(-20.5m, balance.Value);

            // This overload takes a relative record number instead of key fields, and it also
            // fills the key field itself.
            customers.Fetch(new Field[] { number, name }, 3, false, 0);
            Assert.Equal(3m, number.Value);
            Assert.Equal("Cogs Inc", name.Value);

            number.Value = 99;
            customers.Fetch(new Field[] { name }, new Field[] { number }, null, false, false, 0);
            // A missing key sets the return code to "NR" and does not throw.
            Assert.Equal("NR", customers.ReturnCode);
        }

        [Fact]
        public void InsertUpdateAndDeleteAreKeptOnCommit()
        {
            Session session = Open();
            File customers = session.File("CUSTOMER_MASTER");
            DecimalField number = customers.DecimalField("CUSTNO");
            StringField name = customers.StringField("CUSTNAME");
            DecimalField balance = customers.DecimalField("BALANCE");
            Field[] all = { number, name, balance };

            number.Value = 901; name.Value = "First New"; balance.Value = 10m;
            long first = customers.Insert(all, true, false);
            number.Value = 902; name.Value = "Second New";
            long second = customers.Insert(all, true, false);
            // Insert returns the new row's record number, and two inserts in a row give
            // consecutive numbers.
            Assert.Equal(first + 1, second);
            number.Value = 901; name.Value = "Renamed"; balance.Value = 12.5m;
            customers.Update(new Field[] { name, balance }, new Field[] { number }, false, false);
            Assert.Equal("OK", customers.ReturnCode);
            // The row is deleted by the record number that Insert returned.
            customers.Delete(second, false);
            Assert.Equal("OK", customers.ReturnCode);
            session.Commit();

            // A fresh session sees only the committed result: 901 renamed, and 902 gone.
            Assert.Equal(new[] { "901 Renamed" }, Names(Open().File("CUSTOMER_MASTER"), "CUSTNO > 900"));
            string[] lines = System.IO.File.ReadAllLines(host.Data("db/CUSTOMERS.txt"));
            Assert.Equal("901|Renamed|12.5", lines[first - 1]);
            // A deleted record leaves an empty line behind, so the records after it keep their
            // numbers.
            Assert.Equal("", lines[second - 1]);
        }

        [Fact]
        public void InsertUpdateAndDeleteAreUndoneOnRollback()
        {
            Session session = Open();
            File customers = session.File("CUSTOMER_MASTER");
            DecimalField number = customers.DecimalField("CUSTNO");
            StringField name = customers.StringField("CUSTNAME");
            string where = "CUSTNO == 1 || CUSTNO == 3 || CUSTNO == 903";

            number.Value = 903; name.Value = "Not Kept";
            customers.Insert(new Field[] { number, name }, false, false);
            name.Value = "Changed";
            customers.Update(new Field[] { name }, 1, false);
            // This delete selects its rows with a where clause instead of a key.
            customers.Delete(null, "CUSTNAME == 'Cogs Inc'", false, false);
            // The session that made the changes sees them before they are committed.
            Assert.Equal(new[] { "1 Changed", "903 Not Kept" }, Names(customers, where));
            // A second session still sees the committed rows.
            Assert.Equal(new[] { "1 Acme Ltd", "3 Cogs Inc" }, Names(Open().File("CUSTOMER_MASTER"), where));

            session.Rollback();
            Assert.Equal(new[] { "1 Acme Ltd", "3 Cogs Inc" }, Names(customers, where));
            session.FileClose("CUSTOMER_MASTER");
            // Closing the file after the rollback still reports "OK".
            Assert.Equal("OK", customers.ReturnCode);
        }

        [Fact]
        public void ValidateOnlyLeavesTheRowsAsTheyWere()
        {
            File customers = Open().File("CUSTOMER_MASTER");
            DecimalField number = customers.DecimalField("CUSTNO");
            StringField name = customers.StringField("CUSTNAME");

            number.Value = 950; name.Value = "Only Checked";
            // The last argument asks only for a check of the insert. Update and Delete take the
            // same flag as their last argument.
            customers.Insert(new Field[] { number, name }, false, true);
            Assert.Equal("OK", customers.ReturnCode);
            number.Value = 4;
            customers.Update(new Field[] { name }, new Field[] { number }, false, true);
            Assert.Equal("OK", customers.ReturnCode);
            customers.Delete(2, true);
            Assert.Equal("OK", customers.ReturnCode);

            // Nothing was written: 950 is absent, customer 4 keeps its name, and customer 2 is
            // still there.
            Assert.Equal(new[] { "2 Bolt and Nut Co", "4 Acme Trading" }, Names(customers, "CUSTNO == 2 || CUSTNO == 4 || CUSTNO == 950"));
        }

        [Fact]
        public void DuplicateKeyIsAValidationErrorAndAFieldOutsideTheFileAnError()
        {
            Session session = Open();
            File customers = session.File("CUSTOMER_MASTER");
            // Without this setting, the ValidationError flags below would not be set.
            customers.MarkInvalidFields = true;
            DecimalField number = customers.DecimalField("CUSTNO");
            StringField name = customers.StringField("CUSTNAME");

            number.Value = 1; name.Value = "Twice";
            customers.Insert(new Field[] { number, name }, false, false);
            Assert.Equal("VE", customers.ReturnCode);
            // Only the key field that clashed is flagged.
            Assert.True(number.ValidationError);
            Assert.False(name.ValidationError);
            Assert.Contains(customers.Messages, m => m.MessageId == "LON0104");

            number.Value = 1; name.Value = "Moved";
            // Moving row 2 onto key 1 fails the same way an insert of key 1 does.
            customers.Update(new Field[] { number, name }, 2, false);
            Assert.Equal("VE", customers.ReturnCode);
            Assert.True(number.ValidationError);
            Assert.Contains(customers.Messages, m => m.MessageId == "LON0104");
            session.Commit();
            // The commit after the two failed changes leaves both rows as they were.
            Assert.Equal(new[] { "1 Acme Ltd", "2 Bolt and Nut Co" }, Names(Open().File("CUSTOMER_MASTER"), "CUSTNO == 1 || CUSTNO == 2"));

            session.FieldDefinitionByIdentifier("LOPNNAME");
            customers.Select(new Field[] { number, customers.StringField("LOPNNAME") }, null, false, null, false, false, false, false);
            // The session knows LOPNNAME, but the file does not hold it. The select fails with
            // "ER" and message LON0102, not with a validation error.
            Assert.Equal("ER", customers.ReturnCode);
            Assert.Contains(customers.Messages, m => m.MessageId == "LON0102");
        }
    }
}
