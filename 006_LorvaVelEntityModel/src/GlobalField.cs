/*
 * Exposes one field's definition as an entity. Settings are read from the abstract Definition,
 * while labels, headings, help text and description come from the Context's localized texts.
 * Formatting, parsing and validation are handed to Definition, and each of them opens a session
 * handle from the Context and disposes it on return.
 */
using System;

namespace LorvaVel.EntityModel
{
    public abstract class GlobalField : Entity
    {
        protected internal abstract Field Definition { get; }
        public FieldType FieldType { get { return Definition.FieldType; } }
        public string Name { get { return Definition.Name; } }
        public int Length { get { return Definition.Length; } }
        public int Decimals { get { return Definition.Decimals; } }
        public string EditMask { get { return Definition.EditMask; } }
        public InputAttributes InputAttributes { get { return Definition.InputAttributes; } }
        public char KeyboardShift { get { return Definition.KeyboardShift; } }

        /// <summary>
        /// Each localized property does a new lookup through Context.Localized for this field.
        /// </summary>
        public string Label { get { return Context.Localized[this].Label; } }
        public string Heading1 { get { return Context.Localized[this].Heading1; } }
        public string Heading2 { get { return Context.Localized[this].Heading2; } }
        public string Heading3 { get { return Context.Localized[this].Heading3; } }
        public string HelpText { get { return Context.Localized[this].HelpText; } }
        public string Description { get { return Context.Localized[this].Description; } }

        public string Format(object value)
        {
            using (SessionHandle sh = Context.GetSession(this, false))
            {
                string result = Definition.FormatValue(value, sh);
                return result;
            }
        }

        /// <summary>
        /// Dispatches on the backend raw type. Decimal, double and Int64 are parsed by ParseString.
        /// String types, which include DateTime fields stored as strings, return the text unchanged
        /// with None. Boolean and byte[] fields return DataTypeNotSupported with a null result.
        /// </summary>
        public BasicValidationError Parse(string text, out object result)
        {
            using (SessionHandle sh = Context.GetSession(this, false))
            {
                var returnStatus =  BasicValidationError.DataTypeNotSupported;
                result = null;
                Type fieldType = Definition.GetDaltavoRawFieldType();

                if (fieldType == typeof(decimal))
                {
                    returnStatus= Definition.ParseString<decimal>(text, out result, sh);
                }
                else if (fieldType == typeof(double))
                {
                    returnStatus = Definition.ParseString<double>(text, out result, sh);
                }
                else if (fieldType == typeof(Int64))
                {
                    returnStatus = Definition.ParseString<Int64>(text, out result, sh);
                }
                else if (fieldType == typeof(string))
                {
                    result = text;
                    returnStatus = BasicValidationError.None;
                }

                return returnStatus;
            }
        }

        /// <summary>
        /// Value is allowed to be DbNull
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public BasicValidationError ValidateValue(object value)
        {
            // Validates into a fresh backend field rather than a table field, so DBNull goes
            // through the SQL null check and no table is written.
            using (SessionHandle sh = Context.GetSession(this, false))
            {
                LorvaVel.Field field = Definition.ToDaltavoField(sh);
                return Definition.ValidateAndSetDaltavoFieldValue(field, value);
            }
        }
    }
}
