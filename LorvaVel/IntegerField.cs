/*
 * Holds a 64-bit integer field value and turns user text into a checked integer. SetFormattedValue
 * removes the culture's group and date separators, treats a trailing minus sign or CR as negative,
 * parses with Int64.TryParse and passes the result to ValidateAndSetValue, which tests full-length
 * fill, sign and the size limits set by the definition's Type and Length before it writes the base
 * value.
 */
using System;
using System.Threading;

namespace LorvaVel
{
    public class IntegerField : Field
    {
        internal IntegerField(FieldDefinition definition) : base(definition, typeof(System.Int64)) 
        {
            Definition = definition;
            base.Value = 0L;
            m_Initialized = true;
        }
        public Int64 Value
        {
            get 
            {
                return (System.Convert.ToInt64(base.Value));
            }
            
            set 
            { 
                base.Value = value; 
            }
        }

        public FieldFormatStatus SetFormattedValue(string value)
        {
            Int64 tempValue;
            string formatString;
            string NegativeSignString;
            bool negative;
            bool setResult;

            // Null or empty text yields 0 only with AllowNull, and blank text yields 0 only with
            // AllowBlanks; in the other cases a status returns and the value is left as it was.
            if (String.IsNullOrEmpty(value) == true)
            {
                if (m_Definition.AllowNull == false)
                {
                    return (FieldFormatStatus.ContainsNull);
                }
                tempValue = 0;
            }
            else if (value.Trim().Length == 0)
            {
                if (m_Definition.AllowBlanks == false)
                {
                    return (FieldFormatStatus.InvalidFormatForBaseType);
                }
                tempValue = 0;
            }
            else
            {

                formatString = value;
                formatString = formatString.Replace(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator, "");
                formatString = formatString.Replace(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator, "");
                NegativeSignString = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign;

                negative = false;
                if (formatString.EndsWith(NegativeSignString))
                {
                    // All trailing sign characters are removed, so 250-- parses as 250 and is then
                    // negated.
                    formatString = formatString.TrimEnd(NegativeSignString.ToCharArray());
                    negative = true;
                }
                else if (formatString.EndsWith("CR"))
                {
                    formatString = formatString.TrimEnd("CR".ToCharArray());
                    negative = true;
                }

                // Int64.TryParse with its default style takes only digits, surrounding white space
                // and a leading sign, so text with a decimal separator such as 12.5 fails as
                // InvalidFormatForBaseType.
                setResult = Int64.TryParse(formatString, out tempValue);
                
                if (setResult == true)
                {
                    if (negative == true)
                    {
                        tempValue = -tempValue;
                    }
                }
                else
                {
                    return (FieldFormatStatus.InvalidFormatForBaseType);
                }
            }
            return (ValidateAndSetValue(tempValue));
        }

        /// <summary>
        /// FullLengthFillCheck compares the length of value.ToString() with Length, and a leading
        /// minus counts, so -42 has length 3.
        /// </summary>
        public FieldFormatStatus ValidateAndSetValue(Int64 value)
        {
 
            if ((m_Definition.FullLengthFillCheck == true) && (value.ToString().Length < m_Definition.Length))
            {
                return (FieldFormatStatus.FieldNotFullLength);
            }

            // The test is below 0, so any negative value fails the unsigned check.
            if ((m_Definition.Unsigned == true) && (value < 0))
            {
                return (FieldFormatStatus.NegativeNumberNotAllowed);
            }

            if (m_Definition.Type == FieldType.Integer)
            {
                // Lengths 1, 2 and 4 are held to the 8-, 16- and 32-bit ranges, with 0 to 255 for
                // an unsigned length 1; length 8 needs no test because Int64 already bounds the
                // value, and other lengths pass.
                switch (m_Definition.Length)
                {
                    case 4:
                        if ((value > Int32.MaxValue) || (value < Int32.MinValue))
                        {
                            return (FieldFormatStatus.ValueTooLarge);
                        }
                        break;
                    case 1:
                        if (m_Definition.Unsigned == true)
                        {
                            if ((value > 255) || (value < 0))
                            {
                                return (FieldFormatStatus.ValueTooLarge);
                            }
                        }
                        else
                        {
                            if ((value > 127) || (value < -128))
                            {
                                return (FieldFormatStatus.ValueTooLarge);
                            }
                        }
                        break;
                    case 2:
                        if ((value > 32767) || (value < -32768))
                        {
                            return (FieldFormatStatus.ValueTooLarge);
                        }
                        break;
                }
            }
            else if ((m_Definition.Type == FieldType.Packed) || (m_Definition.Type == FieldType.Signed))
            {
                // Room is the number of integer digits, Length minus Decimals, plus one for a
                // minus sign. With Length 5 and Decimals 2, 999 passes, 1000 returns
                // ValueTooLarge, and -999 passes with room 4.
                int allowedLength = m_Definition.Length - m_Definition.Decimals;
                if (value < 0)
                {
                    ++allowedLength;
                }
                if (value.ToString().Length > allowedLength)
                {
                    return (FieldFormatStatus.ValueTooLarge);
                }
            }
            base.Value = value;
            return (FieldFormatStatus.Ok);
        }        
    }
}
