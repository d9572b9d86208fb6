/*
 * Round-trips field values through the XCom record encoding. A vector list of packed, signed and
 * alpha fields is buffered and then read back by vector number, once for each of two connection
 * types. An old-format exchange record is also read back with its name, length and value.
 */
using System.Text;
using LorvaVel;
using Xunit;

namespace Tests.Runtime
{
    public class XComTests
    {
        /// <summary>
        /// Each short is cast to ConnectionType, so the same round trip runs under both connection
        /// types.
        /// </summary>
        [Theory]
        [InlineData(0x00)]
        [InlineData(0x60)]
        public void VectorListCarriesPackedSignedAndAlphaValuesBothWays(short connection)
        {
            ConnectionType connectionType = (ConnectionType)connection;
            MultilingualString strings = new MultilingualString("ENG");
            Logger log = new Logger(false);
            // The conversion uses code page 1252. Its default translation tables must be loaded
            // for the connection type before any field is buffered or read.
            XComDataConversion conversion = new XComDataConversion(log, strings, '$', '#', '@', false, Encoding.GetEncoding(1252));
            conversion.LoadDefaultTranslationTables(connectionType);
            XComField[] fields =
            {
                new XComField("AMOUNT", 'P', false, ' ', 7, 2, false, false, false, 0, false),
                new XComField("COUNT", 'S', false, ' ', 5, 0, false, false, false, 0, false),
                new XComField("NAME", 'A', false, ' ', 10, 0, false, false, false, 0, false),
                new XComField("TOTAL", 'P', false, ' ', 6, 0, false, false, false, 0, false),
            };
            object[] values = { -123.45m, -42, "HELLO", 98765 };

            XComRecordVectorList sent = new XComRecordVectorList(strings, log);
            for (short i = 0; i < fields.Length; i++)
                Assert.True(sent.BufferRecordData(true, connectionType, conversion, i, fields[i], new XComFieldValue(values[i], false, false)) > 0);
            sent.BufferRecord(true, connectionType, conversion);

            XComRecordVectorList received = new XComRecordVectorList(strings, log);
            // The receiver gets exactly the bytes sent: sent.Buffer from offset 0 up to
            // sent.Length.
            received.ReceiveData(sent.Buffer, 0, sent.Length);
            object[] decoded = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                // Fields are read in whatever order they arrive. The vector number picks both the
                // field definition and the slot in decoded, so decoded ends up in sending order.
                short vectorNumber = received.GetNextVectorNumberFromBuffer(connectionType, conversion);
                XComFieldValue value = new XComFieldValue();
                received.GetNextFieldFromBuffer(connectionType, conversion, fields[vectorNumber], value);
                decoded[vectorNumber] = value.Value;
            }

            // Each value is unboxed as a double, so decoded numbers come back as doubles even for
            // the signed whole number -42. The first one is compared to 6 decimal places.
            Assert.Equal(-123.45, (double)decoded[0], 6);
            Assert.Equal(-42.0, (double)decoded[1]);
            Assert.Equal("HELLO", decoded[2]);
            Assert.Equal(98765.0, (double)decoded[3]);
            if (connectionType == ConnectionType.ClientToOS400)
            {
                // a zoned value whose last byte carries the positive C zone: +42
                XComFieldValue zoned = new XComFieldValue();
                // The COUNT definition converts these five bytes, read from offset 0, straight
                // into a client value.
                conversion.ConvertVectorToClient(fields[1], connectionType, new byte[] { 0xF0, 0xF0, 0xF0, 0xF4, 0xC2 }, 0, zoned);
                Assert.Equal(42.0, (double)zoned.Value);
            }
        }

        [Fact]
        public void OldFormatExchangeRecordIsReadBackWithItsLengthAndValue()
        {
            MultilingualString strings = new MultilingualString("ENG");
            Logger log = new Logger(false);
            XComDataConversion conversion = new XComDataConversion(log, strings, '$', '#', '@', false, Encoding.GetEncoding(1252));
            conversion.LoadDefaultTranslationTables(ConnectionType.ClientToOS400);
            XComField field = new XComField("LOPNRETC", 'A', false, ' ', 2, 0, false, false, false, 0, false);

            XComRecordAddToExchangeList sent = new XComRecordAddToExchangeList(false, strings, log);
            sent.BufferRecordData(true, ConnectionType.ClientToOS400, conversion, field, new XComFieldValue("OK", false, false));
            XComRecordAddToExchangeList received = new XComRecordAddToExchangeList(false, strings, log);
            // The length comes from the record's own header in the buffer, not from a separately
            // kept count.
            received.ReceiveData(sent.Buffer, 0, XComRecord.GetReceivedRecordLength(sent.Buffer, 0));
            // Field attributes are read from the buffer before the data, and the data is then
            // converted with the field definition.
            received.SetFieldAttributesFromBuffer(ConnectionType.ClientToOS400, conversion);
            received.SetDataFromBuffer(ConnectionType.ClientToOS400, conversion, field);

            Assert.Equal("LOPNRETC", received.Name);
            Assert.Equal(2, received.DataLength);
            Assert.Equal("OK", received.Value);
        }
    }
}
