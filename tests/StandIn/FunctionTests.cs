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
            // A lower-case name resolves too: "customer_number" gives CUSTNO.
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
            // HelpText returns the help as separate lines, here two.
            Assert.Equal(new[] { "The number that identifies a customer.", "It is given when the customer is created and never changes." }, number.HelpText());

            // an unsigned field refuses any negative value, and a packed field a whole number too long for it
            FieldDefinition unsignedQty = session.FieldDefinitionByIdentifier("UQTY", FieldType.Packed, 7, 2);
            // After this Synchronize call, the definition refuses negatives for all three field
            // kinds built on it.
            unsignedQty.Synchronize(FieldType.Packed, ' ', 7, 2, "", "", "", "", "", ' ', "", "0", false, true, false, false, true, false, false, false, 0, false);
            Assert.Equal(FieldFormatStatus.NegativeNumberNotAllowed, new IntegerField(unsignedQty).ValidateAndSetValue(-1));
            Assert.Equal(FieldFormatStatus.NegativeNumberNotAllowed, new DecimalField(unsignedQty).ValidateAndSetValue(-0.5m));
            Assert.Equal(FieldFormatStatus.NegativeNumberNotAllowed, new DoubleField(unsignedQty).ValidateAndSetValue(-1.0));
            DoubleField amount = new DoubleField(session.FieldDefinitionByIdentifier("DBLAMT", FieldType.Packed, 5, 2));
            // Packed 5,2 leaves 5 - 2 = 3 whole digits, so 123456 (6 digits) is too large and 123
            // fits.
            Assert.Equal(FieldFormatStatus.ValueTooLarge, amount.ValidateAndSetValue(123456));
            Assert.Equal(FieldFormatStatus.Ok, amount.ValidateAndSetValue(123));
            DoubleField rate = new DoubleField(session.FieldDefinitionByIdentifier("DBLRATE", FieldType.Packed, 7, 5));
            // Packed 7,5 holds five decimals, so 0.00001 fits exactly.
            Assert.Equal(FieldFormatStatus.Ok, rate.ValidateAndSetValue(0.00001));

            // Resolution is lazy: FieldDefinition returns without error, and only reading
            // Identifier throws.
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
            // The same row array fixes the field order for adding records and for reading them
            // back.
            Field[] row = { item, qty, price };
            WorkingList list = function.WorkingList("LINES", 1000, row);
            foreach (var l in new[] { new { I = "BOLT", Q = 3m, P = 0.25m }, new { I = "NUT", Q = 2m, P = -1.5m } })
            {
                item.Value = l.I;
                qty.Value = l.Q;
                price.Value = l.P;
                // AddRecord takes the fields' current values, so the same three fields are reused
                // for every row.
                list.AddRecord(row);
            }
            name.Value = "acme ltd";
            function.PassFields(name);
            function.ReceiveFields(upper, total, lines);
            // The call sends the passed field and the working list, then fills the received
            // fields.
            function.Call();

            Assert.Equal("OK", function.ReturnCode);
            Assert.Equal("ACME LTD", upper.Value);
            // The total is the sum of the row quantities, 3 + 2 = 5, and lines counts the 2 rows.
            Assert.Equal(5m, total.Value);
            Assert.Equal(2m, lines.Value);
            // Reading a record writes its values back into the row fields.
            Assert.True(list.GetFirstRecord(row));
            Assert.Equal("BOLT", item.Value);
            Assert.True(list.GetNextRecord(row));
            Assert.Equal(-1.5m, price.Value);
            // a null value comes back null, and the next row's value not null
            price.SqlNull = true;
            Assert.True(list.AddRecord(row));
            // The list now has the 2 earlier rows plus the null one, so last is 2.
            int last = list.NumberOfRows - 1;
            Assert.True(list.GetRecord(last, row));
            Assert.True(price.SqlNull);
            Assert.True(list.GetRecord(last - 1, row));
            Assert.False(price.SqlNull);
            // GetRecord sets the position: the next record after last - 1 is the null row again.
            Assert.True(list.GetNextRecord(row));
            Assert.True(price.SqlNull);

            // a list of more than 10240 bytes goes in one call
            list.ClearList();
            for (int i = 0; i < 600; i++)
            {
                // Each item text is distinct, from "I0" to "I599".
                item.Value = "I" + i;
                qty.Value = 1m;
                price.Value = 1m;
                list.AddRecord(row);
            }
            function.Call();
            Assert.Equal("OK", function.ReturnCode);
            Assert.Equal(600m, lines.Value);
            // Every row has quantity 1, so 600 rows give a total of 600.
            Assert.Equal(600m, total.Value);

            Function missing = session.FunctionByIdentifier("NOSUCH1");
            // Calling an unknown function does not throw. It ends with return code "ER" and the
            // message LON0099 in Messages.
            missing.Call();
            Assert.Equal("ER", missing.ReturnCode);
            Assert.Contains(missing.Messages, m => m.MessageId == "LON0099");
        }
    }
}
