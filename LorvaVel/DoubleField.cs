/*
 * Holds a double field value and converts user text into a checked double by the same route as the
 * decimal field: culture group and date separators are removed, a trailing minus sign or CR marks
 * the number negative, and the parsed number goes to ValidateAndSetValue. Validation adds a Float
 * type check and, for Packed or Signed, limits only the integer part. The base value changes only
 * when every check passes.
 */
using System;
using System.Threading;

namespace LorvaVel
{
    public class DoubleField : Field
    {
        internal DoubleField(FieldDefinition definition) : base(definition, typeof(double)) 
        {
            Definition = definition;
            base.Value = 0.0;
            m_Initialized = true;
        }
        public double Value
        {
            get 
            {
                return (System.Convert.ToDouble(base.Value));
            }
            
            set 
            { 
                base.Value = value; 
            }
        }

        public FieldFormatStatus SetFormattedValue(string value)
        {
            double tempValue;
            string formatString;
            bool negative;
            string NegativeSignString;
            bool setResult;

            // Empty text becomes 0 when AllowNull is set and whitespace-only text becomes 0 when
            // AllowBlanks is set; otherwise the status returns and the stored value stays.
            if (String.IsNullOrEmpty(value) == true)
            {
                if(m_Definition.AllowNull == false)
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
                formatString = formatString.Replace(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator,"");
                formatString = formatString.Replace(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator, "");
                NegativeSignString = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign;                
                negative = false;

                if (formatString.EndsWith(NegativeSignString))
                {
                    // Every trailing character found in the sign string is trimmed, so 7.5--
                    // becomes 7.5.
                    formatString = formatString.TrimEnd(NegativeSignString.ToCharArray());
                    negative = true;
                }
                else if (formatString.EndsWith("CR"))
                {
                    // TrimEnd drops any run of trailing C and R letters, so 12RCR becomes 12.
                    formatString = formatString.TrimEnd("CR".ToCharArray());
                    negative = true;
                }

                // Double.TryParse uses the current culture and accepts exponent notation, so 1.5E3
                // parses as 1500.
                setResult = Double.TryParse(formatString, out tempValue);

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
        /// Lengths are taken from value.ToString() in the current culture, so the sign and decimal
        /// separator count toward FullLengthFillCheck; checks run in order and the first failure
        /// returns before base.Value is written.
        /// </summary>
        public FieldFormatStatus ValidateAndSetValue(double value)
        {
            string tempValue = value.ToString();

            if ((m_Definition.FullLengthFillCheck == true) && (tempValue.Length < m_Definition.Length))
            {
                return (FieldFormatStatus.FieldNotFullLength);
            }

            if ((m_Definition.Unsigned == true) && (value < 0))
            {
                return (FieldFormatStatus.NegativeNumberNotAllowed);
            }

            // For Float, any Length other than 8 is held to the single-precision range, so 1E39
            // with Length 4 returns ValueTooLarge while Length 8 accepts it.
            if (m_Definition.Type == FieldType.Float)
            {
                if (m_Definition.Length != 8)
                {
                    if ((value > float.MaxValue) || (value < float.MinValue))
                    {
                        return (FieldFormatStatus.ValueTooLarge);
                    }
                }
            }
            else if ((m_Definition.Type == FieldType.Packed) || (m_Definition.Type == FieldType.Signed))
            {
                // Only the integer part is limited here; the number of fraction digits is not
                // checked. When the text has no decimal separator (a whole number, or exponent
                // notation such as 1E-05), the integer part is measured on its own.
                int allowedStringLength = m_Definition.Length - m_Definition.Decimals;
                int fractionStart = tempValue.IndexOf(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                if (fractionStart < 0)
                {
                    // Truncate with F0 gives the integer digits without exponent form: 123456 has
                    // no separator, so fractionStart is 6, and with Length 7 and Decimals 2 the
                    // room is 5, so ValueTooLarge comes back.
                    fractionStart = Math.Truncate(value).ToString("F0").Length;
                }
                // The extra place covers the leading minus sign that both measures include.
                if (value < 0)
                {
                    ++allowedStringLength;
                }
                if (fractionStart > allowedStringLength)
                {
                    return (FieldFormatStatus.ValueTooLarge);
                }
            }
            else if (m_Definition.Type == FieldType.Integer)
            {
                // Lengths 1, 2, 4 and 8 are compared with the 8-, 16-, 32- and 64-bit integer
                // ranges (0 to 255 when a length-1 field is unsigned); length 3 and other lengths
                // are not limited, and fractions are not rejected here.
                switch (m_Definition.Length)
                {
                    case 3:
                        break;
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
                    case 8:
                        if ((value > Int64.MaxValue) || (value < Int64.MinValue))
                        {
                           return (FieldFormatStatus.ValueTooLarge);
                        }
                        break;
                }
            }
            base.Value = value;
            return (FieldFormatStatus.Ok);
        }
    }
}
