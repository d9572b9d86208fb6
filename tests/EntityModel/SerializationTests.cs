/*
 * Round-trips a DataContext through Serialize and Deserialize and checks what the target context
 * gets back: a tracked row in ObjectReferenceStore with its object state, rows of the DataSet, a
 * function's invoke info with its working lists, and the row held by a one-to-one relation.
 * DataContext.ModelVersion is static and shared by every context, so the test that changes it sets
 * it back to "1" in a finally block and later tests still read and write under that version.
 */
using System.Linq;
using LorvaVel.EntityModel;
using Xunit;

namespace Tests.EntityModel
{
    public class SerializationTests
    {
        [Fact]
        public void TrackedRowsAndDataSetSurviveAContextRoundTrip()
        {
            var source = new DataContext();
            var row = new Customer { CustomerNo = 42, Name = "O'Neil" };
            // Attach marks the row New in the source context; the GetObjectState check below shows
            // that this state, not only the field values, crosses the round trip.
            source.Attach(row);
            // Single() below needs exactly one entry in the target's store, so only this row is
            // added to it.
            source.ObjectReferenceStore.Add(row);
            source.DataSet.Customers.Add(new Customer { CustomerNo = 7, Name = "Brown" });

            var target = new DataContext();
            target.Deserialize(source.Serialize());

            var back = (Customer)target.ObjectReferenceStore.Single();
            Assert.Equal(42L, back.CustomerNo);
            Assert.Equal("O'Neil", back.Name);
            Assert.Equal(DataObjectState.New, target.GetObjectState(back));
            Assert.Equal("Brown", target.DataSet.Customers.Single().Name);
        }

        [Fact]
        public void AContextOfAnotherModelVersionIsRefused()
        {
            string content = new DataContext().Serialize();
            DataContext.ModelVersion = "2";
            try
            {
                // The content was written under the earlier version, so reading it once the
                // version is "2" has to throw rather than load it.
                Assert.Throws<SerializedContextVersionMismatchException>(() => new DataContext().Deserialize(content));
            }
            finally
            {
                DataContext.ModelVersion = "1";
            }
        }

        [Fact]
        public void FunctionParametersAndWorkingListsSurviveARoundTrip()
        {
            var context = new DataContext();
            var info = new FindInfo();
            info.In.Name = "Smith";
            info.Lists.Customers.Add(new CustomerItem { CustomerNo = 5 });
            info.Lists.Customers.Add(new CustomerItem { CustomerNo = 9 });

            var back = context.DeserializeFunctionInvokeInfo<FindInfo>(context.Serialize(info));

            Assert.Equal("Smith", back.In.Name);
            Assert.Equal(new[] { 5L, 9L }, back.Lists.Customers.Select(c => c.CustomerNo));
        }

        [Fact]
        public void AOneToOneRelationKeepsItsRowThroughARoundTrip()
        {
            var source = new DataContext();
            source.Options.ListAutoLoadEnabled = false;
            var customer = new Customer { CustomerNo = 2, Name = "Lee" };
            source.Attach(customer);
            // The referred customer is neither attached nor added to the store on its own, so it
            // can only travel as the Value of the stored row's relation.
            customer.ReferredBy.Value = new Customer { CustomerNo = 1, Name = "Ray" };
            source.ObjectReferenceStore.Add(customer);

            var target = new DataContext();
            target.Deserialize(source.Serialize());

            Assert.Equal("Ray", ((Customer)target.ObjectReferenceStore.Single()).ReferredBy.Value.Name);
        }
    }
}
