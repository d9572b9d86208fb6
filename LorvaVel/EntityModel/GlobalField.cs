/*
 * Presents one field definition as an entity. Metadata properties forward to Definition, label and
 * help texts come from Context.Localized, and Format, Parse and ValidateValue each borrow a
 * session from Context for the call and hand the work to the matching Field method.
 */
using System;


namespace LorvaVel.EntityModel {
	public abstract class GlobalField: Entity {
	
		protected internal abstract Field Definition { get; }

		public FieldType FieldType { get { return this.Definition.FieldType; } }
		public string Name { get { return this.Definition.Name; } }
		public int Length { get { return this.Definition.Length; } }
		public int Decimals { get { return this.Definition.Decimals; } }
		public string EditMask { get { return this.Definition.EditMask; } }
		public InputAttributes InputAttributes { get { return this.Definition.InputAttributes; } }
		public char KeyboardShift { get { return this.Definition.KeyboardShift; } }
		
		/// <summary>
		/// Each text property performs its own Localized lookup.
		/// </summary>
		public string Label { get { return this.Context.Localized[this].Label; } }
		public string Heading1 { get { return this.Context.Localized[this].Heading1; } }
		public string Heading2 { get { return this.Context.Localized[this].Heading2; } }
		public string Heading3 { get { return this.Context.Localized[this].Heading3; } }
		public string HelpText { get { return this.Context.Localized[this].HelpText; } }
		public string Description { get { return this.Context.Localized[this].Description; } }

		public string Format(object value) 
		{
			using (SessionHandle handle = this.Context.GetSession(this, false))
			{
				string formatted = this.Definition.FormatValue(value, (Session)handle);
				return formatted;
			}
		}

		/// <summary>
		/// Dispatches on the raw storage type, so results come back as decimal, double or long; an
		/// Int16 field yields a long. DateTime fields are stored as strings and so return the text
		/// unchanged with None. Other raw types return DataTypeNotSupported with result null.
		/// </summary>
		public BasicValidationError Parse(string text, out object result) 
		{
			using (SessionHandle handle = this.Context.GetSession(this, false))
			{
				BasicValidationError error = BasicValidationError.DataTypeNotSupported;
				result = null;

				Type fieldType = this.Definition.GetDaltavoRawFieldType();

				if (fieldType == typeof(decimal)) 
				{
					error = this.Definition.ParseString<decimal>(text, out result, (Session)handle);
				} 
				else if (fieldType == typeof(double)) 
				{
					error = this.Definition.ParseString<double>(text, out result, (Session)handle);
				} 
				else if (fieldType == typeof(long)) 
				{
					error = this.Definition.ParseString<long>(text, out result, (Session)handle);
				}
				else if (fieldType == typeof(string)) 
				{
					result = text;
					error = BasicValidationError.None;
				}

				return error;
			}
		}

		/// <summary>
		/// Unlike ToDaltavoTableField, the value is not passed through GetDbValue first.
		/// </summary>
		public BasicValidationError ValidateValue(object value) 
		{
			using (SessionHandle handle = this.Context.GetSession(this, false))
			{
				LorvaVel.Field field = this.Definition.ToDaltavoField((Session)handle);
				return this.Definition.ValidateAndSetDaltavoFieldValue(field, value);
			}
		}
	}
}
