/*
 * Holds a decimal field value and turns user text into a checked decimal. SetFormattedValue strips
 * the culture's group and date separators, reads a trailing minus sign or CR as negative, parses
 * the rest and hands the number to ValidateAndSetValue. That method checks full-length fill, sign
 * and the size limits chosen by the definition's Type and Length, and writes the base value only
 * when every check passes, so a failed call leaves the previous value in place.
 */
using System;
using System.Threading;

namespace LorvaVel
{
    public class DecimalField : Field
    {
        internal DecimalField(FieldDefinition definition) : base(definition, typeof(decimal)) 
        {
            Definition = definition;
            base.Value = new decimal(0);
            m_Initialized = true;
        }
        public decimal Value
        {
            get 
            {
                return (System.Convert.ToDecimal(base.Value));
            }
            
            set 
            { 
                base.Value = value; 
            }
        }

        /// <summary>
        /// Null or empty text maps to 0 only when AllowNull is set, and whitespace-only text maps
        /// to 0 only when AllowBlanks is set; otherwise a status is returned without touching the
        /// value.
        /// </summary>
        public FieldFormatStatus SetFormattedValue(string value)
        {
            decimal tempValue;
            string formatString;
            bool negative;
            string NegativeSignString;
            bool setResult;

            if (String.IsNullOrEmpty(value) == true)
            {
                if (m_Definition.AllowNull == false)
                {
                    return (FieldFormatStatus.ContainsNull);
                }
                tempValue = new decimal(0);
            }
            else if (value.Trim().Length == 0)
            {
                if (m_Definition.AllowBlanks == false)
                {
                    return (FieldFormatStatus.InvalidFormatForBaseType);
                }
                tempValue =  new decimal(0);
            }
            else
            {

                formatString = value;

                formatString = formatString.Replace(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator,"");
                // Date separators are dropped too, so with '/' as separator the text 1/250 parses
                // as 1250.
                formatString = formatString.Replace(System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.DateSeparator, "");
                NegativeSignString = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign;                
                negative = false;

                if (formatString.EndsWith(NegativeSignString))
                {
                    // TrimEnd strips every trailing copy of the sign's characters, so 42-- becomes
                    // 42.
                    formatString = formatString.TrimEnd(NegativeSignString.ToCharArray());
                    negative = true;
                }
                else if (formatString.EndsWith("CR"))
                {
                    // TrimEnd strips all trailing C and R letters, so 42RCR becomes 42.
                    formatString = formatString.TrimEnd("CR".ToCharArray());
                    negative = true;
                }

                // Decimal.TryParse follows the current culture and also accepts a leading sign and
                // a decimal separator; the trailing negative flag is applied only after a
                // successful parse.
                setResult = Decimal.TryParse(formatString, out tempValue);

                if (setResult == true)
                {
                    if (negative == true)
                    {
                        tempValue = new decimal(0) - tempValue;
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
        /// Runs the checks in order and returns the first failing status; base.Value is assigned
        /// only after all pass. Lengths are measured on value.ToString() in the current culture, so
        /// a minus sign and the decimal separator count as characters.
        /// </summary>
        public FieldFormatStatus ValidateAndSetValue(decimal value)
        {
            string tempValue = value.ToString();

            if ((m_Definition.FullLengthFillCheck == true) && (tempValue.Length < m_Definition.Length))
            {
                return (FieldFormatStatus.FieldNotFullLength);
            }

            if ((m_Definition.Unsigned == true) && (value < new decimal(0)))
            {
                return (FieldFormatStatus.NegativeNumberNotAllowed);
            }

            if ((m_Definition.Type == FieldType.Packed) || (m_Definition.Type == FieldType.Signed))
            {
                // Length minus Decimals is the room for integer digits, and a negative value gets
                // one more place for its sign. With Length 7 and Decimals 2, 12345.67 passes,
                // 123456.7 returns ValueTooLarge, 1.234 returns TooManyDecimals, and -12345.5
                // passes with room 6.
                int allowedStringLength = m_Definition.Length - m_Definition.Decimals;
                int fractionStart = tempValue.IndexOf(System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                if (value < new decimal(0))
                {
                    ++allowedStringLength;
                }
                if (fractionStart >= 0)
                {
                    if (fractionStart > allowedStringLength)
                    {
                        return (FieldFormatStatus.ValueTooLarge);
                    }
                    // Fraction digits are counted from the text, and a decimal keeps its parsed
                    // scale, so 1.500 counts three digits.
                    if ((tempValue.Length - (fractionStart + 1)) > m_Definition.Decimals)
                    {
                        return (FieldFormatStatus.TooManyDecimals);
                    }
                }
                else
                {
                    if ((tempValue.Length) > allowedStringLength)
                    {
                        return (FieldFormatStatus.ValueTooLarge);
                    }
                }
            }
            else if (m_Definition.Type == FieldType.Integer)
            {
                // Lengths 1, 2, 4 and 8 are compared with the 8-, 16-, 32- and 64-bit integer
                // ranges, or 0 to 255 for an unsigned length 1, while length 3 and any other
                // length pass unchecked.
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
