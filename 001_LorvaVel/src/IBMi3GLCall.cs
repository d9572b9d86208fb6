using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LorvaVel
{
    /// <summary>
    /// Builds one call to a server program through the fixed LOSY015 function: each parameter
    /// travels as a 6-character type descriptor plus a value field, followed by the program name,
    /// the parameter count and a 2-character return code.
    /// </summary>
    class IBMi3GLCall
    {
        private Function m_Program;
        private short m_TotalFields;
        private StringField[] m_StringField;
        private DecimalField[] m_DecimalField;
        private List<Field> m_ExchangeListOut;
        private List<Field> m_ExchangeListIn;
        private Session m_OwnerSession;
        private List<StatusMessage> m_Messages;
        private string m_ReturnCode;
        private MultilingualString m_Strings;
        private Logger m_Log;

        // constructor
        internal IBMi3GLCall(short totalFields, Session session, 
            MultilingualString strings, Logger log)
        {
            // The same function object holds every field added below, so one instance serves one
            // call; reusing it would keep the exchange lists from the previous call.
            m_Program = session.FunctionByIdentifier("LOSY015");
            m_TotalFields = totalFields;
            // Arrays are indexed by fieldNumber - 1, so parameter numbers must run from 1 to
            // totalFields or AddField throws IndexOutOfRangeException.
            m_StringField = new StringField[totalFields];
            m_DecimalField = new DecimalField[totalFields];
            m_ExchangeListOut = new List<Field>();
            m_ExchangeListIn = new List<Field>();
            m_OwnerSession = session;
            m_ReturnCode = "";
            m_Messages = new List<StatusMessage>();
            m_Strings = strings;
            m_Log = log;
        }

        // properties
        public string ReturnCode
        {
            get { return m_ReturnCode; }
        }

        public List<StatusMessage> Messages
        {
            get { return m_Messages; }
        }

        // methods

        /// <summary>
        /// Adds a parameter to the call that is ready to be made 
        /// - there are three aspects:
        ///   - value - this is the actual value to pass/receive or both
        ///   - type - this defines what the value is
        ///   - direction - in/out (in this case 'out' relates to the
        ///     perspective of the called program)
        /// </summary>
        /// <param name="fieldNumber">the parameter/field number</param>
        /// <param name="type">the data type</param>
        /// <param name="direction">in/out</param>
        /// <param name="value">the value</param>
        public void AddField(
            short fieldNumber,
            IBMi3GLCallTypes type,
            IBMiParameterDirection direction, 
            string value)
        {
            // define one for the type description
            string lengthFieldIdentifier = string.Format(
                "LOPN{0:X}TYPE", fieldNumber);
            // Field identifiers embed the parameter number in hex, so parameter 10 becomes
            // "LOPNATYPE" and "LOPNACHAR", which keeps each parameter's fields distinct.
            string valueFieldIdentifier = string.Format(
                "LOPN{0:X}CHAR", fieldNumber);
            m_OwnerSession.FieldDefinitionByIdentifier(
                lengthFieldIdentifier, 
                FieldType.Alpha,
                false, 6, "", "", "", ""
                , "", "", false, false);

            StringField longField = m_Program.StringField(
                lengthFieldIdentifier);
            // The descriptor is the direction character followed by the type, for example
            // direction 'I' with a character value gives "IA2560".
            if (type == IBMi3GLCallTypes.Alpha)
            {
                longField.Value = string.Format("{0}A2560",
                    (char)direction);
                // define one for the character
                m_OwnerSession.FieldDefinitionByIdentifier(
                    valueFieldIdentifier,
                    FieldType.Alpha,
                    true, 256, "", "", "", ""
                    , "", "", false, false);
                m_StringField[fieldNumber - 1] = m_Program.StringField(
                    valueFieldIdentifier
                    );
                // The length check comes after the field is stored in the array, so on failure the
                // array already holds the new field but neither exchange list has it.
                if (value.Length > 256)
                {
                    throw new InvalidDataLengthForServerFieldException(
                        m_Strings, "value" + fieldNumber);
                }
                m_StringField[fieldNumber - 1].Value = value;
                // pass the type description
                m_ExchangeListOut.Add(longField);
                if (direction == IBMiParameterDirection.InputOnly)
                {
                    m_ExchangeListOut.Add(m_StringField[fieldNumber - 1]);
                }
                else if (direction == IBMiParameterDirection.OutputOnly)
                {
                    m_ExchangeListIn.Add(m_StringField[fieldNumber - 1]);
                }
                else
                {
                    m_ExchangeListOut.Add(m_StringField[fieldNumber - 1]);
                    m_ExchangeListIn.Add(m_StringField[fieldNumber - 1]);
                }
            }
            else
            {
                char type2;
                // The enum value encodes the whole numeric type: values below 2000 map to 'S',
                // others to 'P', tens and hundreds give the length and the last digit gives the
                // decimals. For example 2155 gives 'P', length 15 and 5 decimals, so the
                // descriptor is "<dir>P0155".
                if ((int)type < 2000)
                {
                    type2 = 'S';
                }
                else
                {
                    type2 = 'P';
                }
                int length = (int)type % 1000 / 10;
                int decimals = (int)type % 10;
                longField.Value = string.Format("{0}{1}{2:D3}{3}",
                    (char)direction, type2, length, decimals);
                // define one for the packed value
                valueFieldIdentifier = string.Format(
                    "LOPN{0:X}P309", fieldNumber);
                m_OwnerSession.FieldDefinitionByIdentifier(
                    valueFieldIdentifier,
                    FieldType.Packed,
                    30, 9, "", "", "", "", "", ' '
                    , "", "0", false
                    );
                m_DecimalField[fieldNumber - 1] = m_Program.DecimalField(
                    valueFieldIdentifier
                    );
                // just put the value in ready for the call
                // check the decimal point
                if (decimals > 0)
                {
                    // The decimal separator comes from the current thread culture, and
                    // decimal.Parse below uses the same culture, so both must agree with how the
                    // caller formatted the value.
                    int decPos = value.IndexOf(
                        Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator
                        );
                    // With a separator, the integer part may be at most length - decimals digits.
                    // For 15,5 the separator may sit at index 10 at most. Without a separator, the
                    // whole string may be at most length characters.
                    if ((decPos > -1 && decPos > length - decimals)
                        || (decPos < 0 && value.Length > length))
                    {
                        throw new InvalidDataLengthForServerFieldException(
                            m_Strings, "value" + fieldNumber);
                    }
                }
                else
                {
                    if (value.Length > length)
                    {
                        throw new InvalidDataLengthForServerFieldException(
                            m_Strings, "value" + fieldNumber);
                    }
                }
                // This null check comes after value.Length has been read above, so a null value
                // throws before reaching it; an empty string becomes zero.
                if (value == null || value == "")
                {
                    m_DecimalField[fieldNumber - 1].Value = 0m;
                }
                else
                {
                    m_DecimalField[fieldNumber - 1].Value =
                        decimal.Parse(value);
                }
                // pass the type description
                m_ExchangeListOut.Add(longField);
                if (direction == IBMiParameterDirection.InputOnly)
                {
                    m_ExchangeListOut.Add(m_DecimalField[fieldNumber - 1]);
                }
                else if (direction == IBMiParameterDirection.OutputOnly)
                {
                    m_ExchangeListIn.Add(m_DecimalField[fieldNumber - 1]);
                }
                else
                {
                    m_ExchangeListOut.Add(m_DecimalField[fieldNumber - 1]);
                    m_ExchangeListIn.Add(m_DecimalField[fieldNumber - 1]);
                }
            }
        }

        /// <summary>
        /// Reads a value back after Call. Character values come back raw; the 15,5 packed type is
        /// formatted with 5 decimals and every other numeric type with the decimal places in the last
        /// digit of its type value.
        /// </summary>
        public string GetFieldValue(short number, IBMi3GLCallTypes type)
        {
            if (type == IBMi3GLCallTypes.Alpha)
            {
                return m_StringField[number - 1].Value;
            }
            if (type == IBMi3GLCallTypes.Packed_15_5)
            {
                decimal output = m_DecimalField[number - 1].Value;
                return output.ToString("F5");
            }
            return m_DecimalField[number - 1].Value.ToString("F" + ((int) type % 10));
        }
        /// <summary>
        /// Makes the call to this program 
        /// </summary>
        /// <param name="programName">the name of 
        /// the program to be called</param>
        /// <returns>returns return code (message/return code 
        /// is passed/returned by the program itself, and not by the server)
        /// </returns>
        public string Call(string programName)
        {
            // add the name
            m_OwnerSession.FieldDefinitionByIdentifier(
                 "LOPNPGM", FieldType.Alpha, false, 10, "", "", "", ""
                 , "", "", false, false);
            // Program name, count and return code are appended only here, so they follow all
            // parameter pairs in the exchange lists; AddField must be called for every parameter
            // before Call.
            StringField pgm = m_Program.StringField("LOPNPGM");
            pgm.Value = programName;
            m_ExchangeListOut.Add(pgm); // pass it

            // add the number of fields
            m_OwnerSession.FieldDefinitionByIdentifier(
                 "LOPNPTOT", FieldType.Packed, 7, 0, "", "", "", ""
                 , "", ' ', "", "0", false);
            IntegerField tot = m_Program.IntegerField("LOPNPTOT");
            // The count sent is the constructor's totalFields, not the number of AddField calls
            // made.
            tot.Value = m_TotalFields;
            m_ExchangeListOut.Add(tot);  // pass it

            // add the return code on the way out
            m_OwnerSession.FieldDefinitionByIdentifier(
                 "LOPNRETC", FieldType.Alpha, false, 2, "", "", "", ""
                 , "", "", false, false);
            StringField retc = m_Program.StringField("LOPNRETC");
            m_ExchangeListIn.Add(retc); // receive it

            // call it
            m_Program.PassFields(m_ExchangeListOut.ToArray());
            m_Program.ReceiveFields(m_ExchangeListIn.ToArray());
            // The server's own return code and messages are kept separately from the 2-character
            // code that the called program sets in LOPNRETC.
            m_Program.Call(false);
            m_ReturnCode = m_Program.ReturnCode;
            m_Messages = m_Program.Messages;

            // return the return code from the program itself
            return retc.Value;
        }

    }
    
}
