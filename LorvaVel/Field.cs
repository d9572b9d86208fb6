/*
 * Holds one engine field value together with its definition, an SQL-null flag kept in bit 0 of a
 * state word, a validation flag and an initialized flag. Assigning Value always clears the
 * SQL-null flag, while ValidateAndSetSQLNull sets it only when the definition allows SQL null.
 * GetFormattedValue renders numeric values with a .NET format string or by walking an edit word
 * character by character. Cast converts a field to one of five concrete field types, and
 * SetDefaultValue fills in a value chosen by the definition's field type.
 */
#region Using
using System;
using System.Globalization;
using System.Text;



#endregion

namespace LorvaVel
{
    /// <summary>
    /// Field container that inherits from the definition.
    /// </summary>
    /// <remarks>
    /// Field's have a value and a definition.  Therefore any field class used will 
    /// contain both of these properties.
    /// 
    /// This class cannot be instantiated by itself.
    /// Use the Workspace.Field method or one of the derived classes to instantiate
    /// this class
    /// </remarks>
    public class Field : ICloneable
    {
        #region Attributes and Constructors
        /// <summary>
        /// Only bit 0 is used here, as the SQL-null flag; the State property exposes the whole
        /// word.
        /// </summary>
        private uint m_State; // internal state bits.  bit 0: SQLNull

        private object m_Value; // stores the value
        private Type m_Type; // stores the Clr type of this value.
        private bool m_ValidationError;
        protected bool m_Initialized;
        protected FieldDefinition m_Definition;

        /// <summary>
        /// Only this constructor sets the CLR type; the single-argument constructor leaves Type
        /// null.
        /// </summary>
        internal Field(FieldDefinition definition, Type dataType)
            : this(definition)
        {
            m_Type = dataType;
        }
        internal Field(FieldDefinition definition)
        {
            // A new field starts with no SQL null, no validation error, no value and Initialized
            // false.
            m_State = 0;
            m_Definition = definition;
            m_ValidationError = false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets whether the field holds an SQL null.
        /// </summary>
        /// <value></value>
        public bool SqlNull
        {
            get
            {
                bool result = ((m_State & 0x00000001) != 0);
                return result;
            }
            set
            {
                // Setting true ORs bit 0 in, and setting false clears it only when it is set, so
                // the other bits of m_State are kept either way.
                if (value == true)
                    m_State |= 0x00000001;
                else
                {
                    if ((m_State & 0x00000001) != 0)
                        m_State ^= 0x00000001;
                }
            }
        }
        internal uint State
        {
            get { return m_State; }
            set { m_State = value; }
        }
        internal Type Type { get { return m_Type; } set { m_Type = value; } }
        internal bool Initialized
        {
            get { return m_Initialized; }
        }
        public object Value
        {
            get
            {
                return m_Value;
            }

            set
            {
                m_Value = value;
                // Any assignment, null included, marks the field as not SQL null.
                SqlNull = false;
            }
        }
        public FieldDefinition Definition
        {
            get { return m_Definition; }
            set { m_Definition = value; }
        }
        public bool ValidationError
        {
            get { return m_ValidationError; }
        }

        #endregion
        #region Format, Validation and Clone

        public virtual string GetFormattedValue()
        {
            string sValue = "";
            // The currency symbol comes from the current culture and is used only by the edit-word
            // path.
            string udfCurrency = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;

            // A null value formats as an empty string; non-numeric values, and numeric ones with
            // neither a format string nor an edit word, keep their ToString text.
            if (Value != null)
            {
                {
                    {
                        sValue = Value.ToString();

                        string lvFormatString = Definition.FormatString;
                        string lvEditWord = Definition.EditWord;
                        int lvDecimals = Definition.Decimals;
                        int lvLength = Definition.Length;

                        Type lvType = Value.GetType();
                        // Numeric means decimal or any primitive type; int, double and bool all
                        // count as primitive.
                        bool lvNumeric = (lvType == typeof(decimal) || lvType.IsPrimitive);

                        if (lvNumeric)
                        {
                            if (lvFormatString.Length > 0 || lvEditWord.Length > 0)
                            {
                                /*
                                 * If there is a DSL format string, use that.
                                 */
                                decimal lvValue = new decimal(0);
                                // A value that Convert.ToDecimal rejects with InvalidCastException
                                // is formatted as 0.
                                try
                                {
                                    lvValue = Convert.ToDecimal(Value);
                                }
                                catch (InvalidCastException)
                                {

                                }
                                // A format string takes precedence over the edit word and is
                                // applied with the current culture.
                                if (lvFormatString.Length > 0)
                                {
                                    sValue = lvValue.ToString(lvFormatString);
                                }
                                else
                                {
                                    /*
                                     * Is value negative?
                                     */
                                    bool lvNegative = lvValue < 0;
                                    /*
                                    * Make sure number is positive.
                                    */
                                    lvValue = Math.Abs(lvValue);

                                    /*
                                     * Break number into integer/fraction and format it.
                                     */
                                    string lvEntry = lvValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
                                    // Invariant-culture text guarantees '.' as the separator. For
                                    // example, with Length 5, Decimals 2 and value -12.5, the
                                    // value is flagged negative, the text is 12.5, and the parts
                                    // are 12 and 5.
                                    string[] lvParts = lvEntry.Split('.');
                                    string lvInteger = (lvParts.Length > 0 ? lvParts[0] : "");
                                    string lvFraction = (lvParts.Length > 1 ? lvParts[1] : "");

                                    /*
                                    * Adjust the integer portion of the number to reflect the DSL integer length.
                                    * The fraction portion of the number is padded to its DSL length.
                                    */
                                    int lvIntegerLength = lvLength - lvDecimals;
                                    // Only the rightmost digits that fit are kept: with an integer
                                    // length of 3, 12345 becomes 345. The fraction is padded or
                                    // cut to Decimals, so for two decimals 5 becomes 50 and 5678
                                    // becomes 56.
                                    if (lvInteger.Length > lvIntegerLength)
                                        lvInteger = lvInteger.Substring(lvInteger.Length - lvIntegerLength, lvIntegerLength);
                                    if (lvFraction.Length < lvDecimals)
                                        lvFraction = lvFraction.PadRight(lvDecimals, '0');
                                    if (lvFraction.Length > lvDecimals)
                                        lvFraction = lvFraction.Substring(0, lvDecimals);

                                    /*
                                    * Merge the integer and fraction portions into a single number.
                                    */
                                    ulong lvNumber = ulong.Parse(lvInteger + lvFraction);

                                    /*
                                    * Use this class to build new number.
                                    */

                                    lvEntry = lvNumber.ToString();

                                    /*
                                    * LVs edit word function $$9B999.99 etc. is not supported but? #&: is
                                    */
                                    int lvDigits = 0;
                                    // At this point lvEntry holds the joined digits with leading
                                    // zeros dropped by ulong.Parse: 12 and 50 give 1250, while 0
                                    // and 05 give 5.
                                    int lvSigDigits = 0;
                                    bool lvFloat = false;
                                    bool lvAny = false;
                                    int lvFound = 0;
                                    // The first scan counts blanks as digit positions until Length
                                    // of them have been seen, and lvFound ends as the number of
                                    // characters scanned, which marks the end of the digit area. A
                                    // '$' in the first position selects a fixed currency symbol,
                                    // and one elsewhere a floating symbol. For the edit word '   .
                                    // CR' with Length 5, five blanks are counted and lvFound is 6.
                                    for (int i = 0; i < lvEditWord.Length; i++)
                                    {
                                        if (lvDigits == lvLength)
                                            break;
                                        char lvChar = lvEditWord[i];
                                        switch (lvChar)
                                        {
                                            case ' ': // character or digit select
                                                lvDigits++;
                                                break;
                                            case '$': // floating currency symbol
                                                if (i == 0)
                                                    lvAny = true;
                                                else
                                                    lvFloat = true;
                                                break;
                                            default:
                                                break;
                                        }
                                        if (lvChar != '0')
                                            lvSigDigits++;
                                        lvFound++;
                                    }

                                    StringBuilder lvAnswer = new StringBuilder();
                                    // A fixed currency symbol is placed before everything else.
                                    if (lvAny)
                                        lvAnswer.Append(udfCurrency);

                                    // Digits are right-aligned to the blank positions, so lvPos
                                    // starts negative when the number has fewer digits than
                                    // positions; for 1250 with five positions it starts at -1.
                                    int lvPos = (lvEntry.Length - lvDigits);
                                    bool lvFirst = false;
                                    bool lvSuppress = true;
                                    for (int i = 0; i < lvEditWord.Length; i++)
                                    {
                                        char lvC = lvEditWord[i];
                                        int lvType2;
                                        // Characters before lvFound form the digit area, the next
                                        // three form the sign area, and the rest are copied
                                        // unchanged.
                                        if (i < lvFound)
                                        {
                                            lvType2 = 1; // digit area
                                        }
                                        else
                                        {
                                            if (i < (lvFound + 3))
                                                lvType2 = 2; // sign char
                                            else
                                                lvType2 = 3; // other
                                        }
                                        // An ampersand gives a blank in any area.
                                        if (lvC == '&')
                                        {
                                            /*
                                            * Specifies a blank - could do this in the type 1 scan...
                                            */
                                            lvC = ' ';
                                        }
                                        else
                                        {
                                            if (lvType2 == 1)
                                            {
                                                switch (lvC)
                                                {
                                                    case ' ':
                                                        {
                                                            // A blank takes the next digit, and a zero is
                                                            // dropped while no significant digit has been
                                                            // output. Positions left of the number print a
                                                            // blank, unless an earlier '0' in the edit word set
                                                            // lvFirst, in which case they print 0.
                                                            if (lvPos >= 0)
                                                            {
                                                                lvC = lvEntry[lvPos];
                                                                /*
                                                                 * If the character is a zero, a preceding? suppression is active,
                                                                 * this character is not preceded by an? and previous significant
                                                                 * digit has not been encountered, make it suppressed
                                                                 */
                                                                if (lvC == '0' && lvSuppress && !lvFirst != false)
                                                                    lvC = '\0';
                                                                else
                                                                    lvFirst = true;
                                                            }
                                                            else
                                                            {
                                                                if (lvFirst != false)
                                                                    lvC = '0';
                                                                else
                                                                    lvC = ' ';
                                                            }
                                                            lvPos++;
                                                            break;
                                                        }
                                                    // A '0' in the edit word is not printed itself, but
                                                    // it ends zero suppression for the positions after
                                                    // it.
                                                    case '0':
                                                        lvC = '\0';
                                                        lvFirst = true;
                                                        break;
                                                    // A '$' in the digit area is not printed; the
                                                    // currency symbol is added separately.
                                                    case '$':
                                                        lvC = '\0';
                                                        break;
                                                    default:
                                                        // Other characters, such as '.' or ',', are kept
                                                        // only after a significant digit has been output,
                                                        // and become blanks before that.
                                                        if (lvFirst)
                                                            break;
                                                        lvC = ' ';
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // Sign-area characters are printed only for a
                                                // negative value and are blanked otherwise.
                                                if (lvType2 == 2)
                                                {
                                                    // if not negative put a space in the sign
                                                    if (!lvNegative)
                                                        lvC = ' ';
                                                }
                                            }
                                        }
                                        // Positions marked '\0' produce no output.
                                        if (lvC == '\0')
                                            continue;
                                        if (lvType2 == 1)
                                        {
                                            // With a floating symbol, the currency symbol is
                                            // written once, just before the first significant
                                            // character of the digit area.
                                            if (lvFloat)
                                            {
                                                if (lvFirst)
                                                {
                                                    if (lvSuppress)
                                                    {
                                                        lvSuppress = false;
                                                        lvAnswer.Append(udfCurrency);
                                                    }
                                                }
                                            }
                                        }
                                        lvAnswer.Append(lvC);
                                    }
                                    // Tracing -12.5 with '   .  CR', Length 5 and Decimals 2 gives
                                    // a blank, 1, 2, '.', 5 and 0 followed by CR, so the result is
                                    // ' 12.50CR'; for +12.5 the sign area becomes two blanks.
                                    sValue = lvAnswer.ToString();
                                }
                            }
                        }
                    }
                }
            }
            return sValue;
        }
        #endregion
        #region ICloneable Members

        public object Clone()
        {
            // MemberwiseClone gives a shallow copy: the clone shares the same Definition object
            // and the same Value reference.
            Field newField = this.MemberwiseClone() as Field;
            return newField;
        }
        #endregion
        internal T Cast<T>() where T : Field
        {
            LorvaVel.Field result = null;
            // A field that already is a T is cloned; otherwise a new field of the requested type
            // is built on the same definition.
            if (this is T)
                result = (LorvaVel.Field)((T)this).Clone();
            else
            {
                if (typeof(T) == typeof(LorvaVel.StringField))
                    result = (LorvaVel.Field)new LorvaVel.StringField(this.Definition);
                else if (typeof(T) == typeof(LorvaVel.DecimalField))
                    result = (LorvaVel.Field)new LorvaVel.DecimalField(this.Definition);
                else if (typeof(T) == typeof(LorvaVel.DoubleField))
                    result = (LorvaVel.Field)new LorvaVel.DoubleField(this.Definition);
                else if (typeof(T) == typeof(LorvaVel.IntegerField))
                    result = (LorvaVel.Field)new LorvaVel.IntegerField(this.Definition);
                else if (typeof(T) == typeof(LorvaVel.ByteField))
                    result = (LorvaVel.Field)new LorvaVel.ByteField(this.Definition);
                // The state bits, including the SQL-null flag, and the other flags carry over to
                // the new field.
                result.m_Initialized = this.m_Initialized;
                result.m_State = this.m_State;
                result.m_ValidationError = this.m_ValidationError;
                // The value is copied only when its type matches the new field's type. A null
                // m_Value is not copied.
                if (m_Value != null && m_Value.GetType() == result.Type)
                    result.m_Value = this.m_Value;
            }
            return (T)result;
        }
        // User methods
        public string ValueAsString()
        {
            // Uses the raw value's ToString, without the definition-based formatting of
            // GetFormattedValue.
            return m_Value.ToString();
        }
        public FieldFormatStatus ValidateAndSetSQLNull()
        {
            // When the definition forbids SQL null, the flag is left unchanged and
            // SQLNullNotAllowed is returned.
            if (!m_Definition.AllowSqlNull)
                return FieldFormatStatus.SQLNullNotAllowed;
            SqlNull = true;
            return FieldFormatStatus.Ok;
        }
        // internal methods
        internal void SetDefaultValue()
        {
            // Numeric types get a boxed int 0, binary types a one-byte array, date and time types
            // fixed strings, Boolean false, and any other type an empty string. Because m_Value is
            // written directly rather than through Value, the SQL-null flag is left as it was; the
            // field is then marked initialized.
            switch (Definition.Type)
            {
                case FieldType.Float:
                case FieldType.Signed:
                case FieldType.Packed:
                case FieldType.Integer:
                    m_Value = 0;
                    break;
                case FieldType.Varbinary:
                case FieldType.Binary:
                    m_Value = new byte[1];
                    break;
                case FieldType.Date: // '1990-01-01'
                    m_Value = "1990-01-01";
                    break;
                case FieldType.Time: // '00:00:00
                    m_Value = "00:00:00";
                    break;
                case FieldType.Datetime: // '1990-01-01 00:00:000' 
                    m_Value = "1990-01-01 00:00:00";
                    break;
                case FieldType.Boolean:
                    m_Value = false;
                    break;
                default:
                    m_Value = "";
                    break;
            }
            m_Initialized = true;
        }
        internal void SetValidationError(bool inError)
        {
            m_ValidationError = inError;
            return;
        }
    }
}
