// Server function calls through the runtime's public entry against the stand-in IBM i server:
// names and field definitions, help text, a data-file function with fields and a working list.
using System.Collections.Generic;
using System.Linq;
using LorvaVel;
using Xunit;

namespace Tests.StandIn
{
    [Collection("StandIn")]
    public class FunctionTests
    {
        private readonly StandInHost host;

        public FunctionTests(StandInHost host)
        {
            this.host = host;
        }

        [Fact]
        public void NamesResolveFieldsSynchronizeAndHelpTextArrives()
        {
            Session session = host.Open();
            FieldDefinition number = session.FieldDefinition("customer_number");
            FieldDefinition balance = session.FieldDefinition("ACCOUNT_BALANCE");
            Assert.Equal("CUSTNO", number.Identifier);
            Assert.Equal(FieldType.Packed, number.Type);
            Assert.Equal(7, number.Length);
            Assert.Equal("Customer number", number.Description);
            Assert.Equal(11, balance.Length);
            Assert.Equal(2, balance.Decimals);
            Assert.Equal('J', balance.EditCode);
            Assert.Equal(' ', balance.KeyboardShift);
            Assert.Equal(new[] { "The number that identifies a customer.", "It is given when the customer is created and never changes." }, number.HelpText());

            FieldDefinition unknown = session.FieldDefinition("NO_SUCH_FIELD");
            Assert.Throws<NameResolutionException>(() => unknown.Identifier);
        }

        [Fact]
        public void FunctionCallExchangesFieldsAndWorkingList()
        {
            Session session = host.Open();
            Function function = session.Function("ORDER_TOTALS");
            StringField name = new StringField(session.FieldDefinitionByIdentifier("CUSTNAME", FieldType.Char, 40));
            StringField upper = new StringField(session.FieldDefinitionByIdentifier("CUSTUP", FieldType.Char, 40));
            DecimalField total = new DecimalField(session.FieldDefinitionByIdentifier("TOTQTY", FieldType.Packed, 7, 0));
            DecimalField lines = new DecimalField(session.FieldDefinitionByIdentifier("NLINES", FieldType.Packed, 5, 0));
            StringField item = new StringField(session.FieldDefinitionByIdentifier("ITEM", FieldType.Alpha, 10));
            DecimalField qty = new DecimalField(session.FieldDefinitionByIdentifier("QTY", FieldType.Packed, 5, 0));
            DecimalField price = new DecimalField(session.FieldDefinitionByIdentifier("PRICE", FieldType.Packed, 9, 2));
            Field[] row = { item, qty, price };
            WorkingList list = function.WorkingList("LINES", 100, row);
            foreach (var l in new[] { new { I = "BOLT", Q = 3m, P = 0.25m }, new { I = "NUT", Q = 2m, P = -1.5m } })
            {
                item.Value = l.I;
                qty.Value = l.Q;
                price.Value = l.P;
                list.AddRecord(row);
            }
            name.Value = "acme ltd";
            function.PassFields(name);
            function.ReceiveFields(upper, total, lines);
            function.Call();

            Assert.Equal("OK", function.ReturnCode);
            Assert.Equal("ACME LTD", upper.Value);
            Assert.Equal(5m, total.Value);
            Assert.Equal(2m, lines.Value);
            Assert.True(list.GetFirstRecord(row));
            Assert.Equal("BOLT", item.Value);
            Assert.True(list.GetNextRecord(row));
            Assert.Equal(-1.5m, price.Value);

            Function missing = session.FunctionByIdentifier("NOSUCH1");
            missing.Call();
            Assert.Equal("ER", missing.ReturnCode);
            Assert.Contains(missing.Messages, m => m.MessageId == "LON0099");
        }
    }
}
