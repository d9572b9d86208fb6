/*
 * Holds a text field value and checks text against the field definition before storing it.
 * ValidateAndSetValue tests byte widths under the session's language encoding by keyboard shift,
 * then uppercases when lowercase is not allowed, then checks nulls, full-length fill, name syntax
 * and length, and writes the base value only if all pass. The Value getter also turns a raw byte
 * array held for a Binary or Varbinary field into a string.
 */
using System;
using System.Text;

namespace LorvaVel
{
    public class StringField : Field
    {
        internal StringField(FieldDefinition definition) : base(definition, typeof(string)) 
        {
            Definition = definition;
            base.Value = "";
            // A synchronized definition gets its default value and counts as initialized;
            // otherwise the field stays uninitialized until a value is set.
            if (definition.Synchronized)
            {
                SetDefaultValue();
                m_Initialized = true;
            }
            else
            {
                m_Initialized = false;
            }
        }
        public string Value
        {
            get 
            {
                if((m_Definition.Type == FieldType.Binary) || (m_Definition.Type == FieldType.Varbinary))
                {
                    if(base.Value.GetType() == typeof(byte[]))
                    {
                        // Each byte becomes the char of the same code, 0 to 255, and the string
                        // replaces the array in base.Value so later reads skip the conversion.
                        byte[] buffer = ((Byte[])(base.Value));
                        char[] chars = new char[buffer.Length];
                        for(int i=0; i< buffer.Length; ++i)
                        {
                            chars[i] = System.Convert.ToChar(buffer[i]);
                        }
                        string tempString = new string(chars);
                        base.Value = tempString;
                        return (tempString);
                    }
                    
                }
                return ((string)base.Value); 
            }
            
            set 
            { 
                base.Value = value; 
                m_Initialized = true;
            }
        }
        public FieldFormatStatus ValidateAndSetValue(string value)
        {
                Byte[] xlationBytes;
                // Byte counts come from the session's language encoding: for G and J the total
                // must be two bytes per character, for E either one or two per character overall,
                // for O nothing is checked, and any other shift needs one byte per character, so
                // ABC must encode to 3 bytes.
                switch (m_Definition.KeyboardShift)
                {
                    case 'G':
                    case 'J':
                        xlationBytes = m_Definition.Session.LanguageEncoding.GetBytes(value);
                        if (xlationBytes.Length != (value.Length * 2))
                        {
                           return (FieldFormatStatus.SBCSCharactersNotAllowed);
                        }
                        break;
                    case 'E':
                        xlationBytes = m_Definition.Session.LanguageEncoding.GetBytes(value);
                        if ((xlationBytes.Length != value.Length)&&(xlationBytes.Length != (value.Length*2)))
                        {
                            return (FieldFormatStatus.MixedByteCharactersNotAllowed);
                        }
                        break;
                    case 'O':
                        break;
                    default:
                        xlationBytes = m_Definition.Session.LanguageEncoding.GetBytes(value);
                        if (xlationBytes.Length != value.Length)
                        {
                           return (FieldFormatStatus.DBCSCharactersNotAllowed);
                        }
                        break;
                }

                // Uppercasing comes before the name check, so a lowercase name such as lib1 is
                // tested as LIB1.
                if (m_Definition.AllowLowercase == false)
                {
                    value = value.ToUpper();
                }

                if ((m_Definition.AllowNull == false) && (String.IsNullOrEmpty(value)))
                {
                    return (FieldFormatStatus.ContainsNull);
                }

                if ((m_Definition.FullLengthFillCheck == true) && (value.Length < m_Definition.Length))
                {
                    return (FieldFormatStatus.FieldNotFullLength);
                }

                if ((m_Definition.ValidateName == true) && (value.Length > 0))
                {
                    if ((value.Contains(" ") == true) && (m_Definition.AllowBlanks == false))
                    {
                        return (FieldFormatStatus.InvalidIBMiName);
                    }

                    // The first character must be $, #, @ or A to Z, and later ones may also be
                    // digits or an underscore; #LIB_01 passes and 1LIB fails.
                    if ("$#@ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(value[0]) == -1)
                    {
                        return (FieldFormatStatus.InvalidIBMiName);
                    }

                    for (int i = 1; i < value.Length; i++)
                    {
                        if (("$#@ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(value[i]) == -1)
                        &&
                        ("0123456789_".IndexOf(value[i]) == -1))
                        {
                            return (FieldFormatStatus.InvalidIBMiName);
                        }
                    }
                }

                // For DBCS-capable fields the server-side length from the session is compared with
                // Length instead of the character count.
                if (m_Definition.isDbcsCapable == true)
                {
                    if (m_Definition.Session.DataLengthOnServer(m_Definition.XComField, value) > m_Definition.Length)
                    {
                        return(FieldFormatStatus.ValueTooLarge);
                    }
                }
                else if (value.Length > m_Definition.Length)
                {
                    return (FieldFormatStatus.ValueTooLarge);
                }

            base.Value = value;
            m_Initialized = true;
            return (FieldFormatStatus.Ok);
        }
    }
}
