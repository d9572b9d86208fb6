/*
 * Models a database column bound to a Field and a ViewTemplate. Read and write availability are
 * worked out from the column type, the access mode and whether the template treats the field as a
 * key. Parsing, formatting and value validation are routed through the Field, under a session
 * taken from the Context. Localized texts come from Context.Localized, indexed by the column
 * itself. The generic subclasses add typed parse and format overloads and array helpers for
 * collecting columns.
 */
namespace LorvaVel.EntityModel
{
    using System;

    using LorvaVel;
    using System.ComponentModel;

    /// <summary>
    /// Base class of all model columns.
    /// Use this to model database columns 
    /// and for validation.
    /// </summary>
    public abstract class Column : IHasResources
    {
        readonly ViewTemplate template;
        /// <summary>
        /// May be null. The Context property checks it on every access, so without a context only
        /// the members that avoid Context work, such as Name, IsKey and the field metadata.
        /// </summary>
        readonly Context context;
        readonly string name;
        readonly string propertyName;
        readonly Field field;

        readonly ColumnType columnType;
        readonly ColumnAccess columnAccess;
        readonly bool noConflictDetection;

        public bool IsKey
        {
            get { return template.IsKeyField(Field); }
        }

        /// <summary>
        /// Returns the name of the column.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        public string PropertyName
        {
            get { return propertyName; }
        }

        internal Field Field
        {
            get { return field; }
        }

        public ColumnType ColumnType
        {
            get { return columnType; }
        }

        internal ColumnAccess ColumnAccess
        {
            get { return columnAccess; }
        }

        internal bool NoConflictDetection
        {
            get { return noConflictDetection; }
        }

        internal bool IsReadable
        {
            // Key columns are always readable. Any other column needs both a readable type (Real,
            // VirtualReadWrite or VirtualRead) and Read or ReadWrite access. For example, a
            // VirtualWrite column with ReadWrite access is not readable.
            get { return IsKey || ((ColumnType == ColumnType.Real || ColumnType == ColumnType.VirtualReadWrite || ColumnType == ColumnType.VirtualRead) && (ColumnAccess == ColumnAccess.ReadWrite || ColumnAccess == ColumnAccess.Read)); }
        }

        internal bool IsWritable
        {
            // Mirrors IsReadable. A key is always writable. Otherwise the type must be Real,
            // VirtualReadWrite or VirtualWrite and the access must be Write or ReadWrite, so a
            // VirtualRead column with ReadWrite access is not writable.
            get { return IsKey || ((ColumnType == ColumnType.Real || ColumnType == ColumnType.VirtualReadWrite || ColumnType == ColumnType.VirtualWrite) && (ColumnAccess == ColumnAccess.ReadWrite || ColumnAccess == ColumnAccess.Write)); }
        }

        public LorvaVel.EntityModel.DataType DataType
        {
            get { return field.DataType; }
        }

        public int Length
        {
            get { return field.Length; }
        }

        public int Decimals
        {
            get { return field.Decimals; }
        }

        /// <summary>
        /// Each localized text is looked up again on every call through Context, so reading it on a
        /// column without a context throws SimpleColumnUnusableException.
        /// </summary>
        public string Label
        {
            get { return Context.Localized[this].Label; }
        }

        public string Heading1
        {
            get { return Context.Localized[this].Heading1; }
        }

        public string Heading2
        {
            get { return Context.Localized[this].Heading2; }
        }

        public string Heading3
        {
            get { return Context.Localized[this].Heading3; }
        }

        public string HelpText
        {
            get { return Context.Localized[this].HelpText; }
        }

        public string Description
        {
            get { return Context.Localized[this].Description; }
        }

        protected Context Context
        {
            get
            {
                VerifyContext();
                return context;
            }
        }

        /// <summary>
        /// No argument is checked here. A null context is accepted and only fails later, the first
        /// time Context is read.
        /// </summary>
        public Column(Context context, ViewTemplate template, string name, Field field, ColumnType columnType, ColumnAccess columnAccess, bool noConflictDetection, string propertyName)
        {
            this.context = context;
            this.name = name;
            this.template = template;
            this.field = field;

            this.columnType = columnType;
            this.columnAccess = columnAccess;
            this.noConflictDetection = noConflictDetection;

            this.propertyName = propertyName;
        }

        internal void VerifyContext()
        {
            if (context == null)
            {
                throw new SimpleColumnUnusableException();
            }
        }

        /// <summary>
        /// Two columns are equal when they wrap the same Field instance, compared by reference,
        /// even if their names, types or access differ. GetHashCode hashes that same field, so
        /// equal columns share a hash code.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            if(obj is Column)
            {
                result = (object)field == (object)((Column)obj).field;
            }
            return result;
        }

        public override int GetHashCode()
        {
            return field.GetHashCode();
        }

        /// <summary>
        /// The casts to object stop the null tests from calling this operator again. Two nulls are
        /// equal, a single null is unequal, and otherwise the fields are compared by reference as
        /// in Equals.
        /// </summary>
        public static bool operator ==(Column o1, Column o2)
        {
            bool result = false;
            if ((object)o1 == null && (object)o2 == null)
            {
                result = true;
            }
            else 
                if((object)o1 != null && (object)o2 != null)
                {
                    result = (object)o1.field == (object)o2.field;
                }

            return result;
        }
        public static bool operator !=(Column o1, Column o2)
        {
            return !(o1 == o2);
        }

        /// <summary>
        /// Subclasses supply the actual conversion, and the public Parse and Format methods forward
        /// to these.
        /// </summary>
        protected abstract BasicValidationError ParseImpl(string text, out object result);
        protected abstract string FormatImpl(object value);


        public BasicValidationError Parse(string text, out object result)
        {
           return ParseImpl(text, out result);
        }

        public string Format(object value)
        {
            return FormatImpl(value);
        }

        /// <summary>
        /// Runs the full parse and throws away the parsed value, returning only the error result.
        /// </summary>
        public BasicValidationError ValidateString(string text)
        {
            object temp;
            return Parse(text, out temp);
        }

        /// <summary>
        /// Converts the Field inside a session and then validates the value against that converted
        /// field. The session handle is disposed once the result has been produced.
        /// </summary>
        public BasicValidationError ValidateValue(object value)
        {
            using (SessionHandle sh = Context.GetSession(this, false))
            {
                LorvaVel.Field daltavoField = Field.ToDaltavoField(sh);
                return Field.ValidateAndSetDaltavoFieldValue(daltavoField, value);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        IDynamicResource IHasResources.ResourceEngine
        {
            get { return Context.Localized[this]; }
        }
    }

    public abstract class Column<T> : Column
    {

        public Column(Context context, ViewTemplate template, string name, Field field, ColumnType columnType, ColumnAccess columnAccess, bool noConflictDetection, string propertyName)
            : base(context, template, name, field, columnType, columnAccess, noConflictDetection, propertyName)
        { }

        /// <summary>
        /// Array.Resize builds a new array one slot longer and copies the elements across, then the
        /// column goes in the last slot. For example, two columns plus one gives a new array of
        /// length 3.
        /// </summary>
        public static Column<T>[] operator +(Column<T>[] list, Column<T> column)
        {
            Array.Resize(ref list, list.Length + 1);
            list[list.Length - 1] = column;
            return list;
        }
    }

    public class Column<T, U> : Column<T>
    {
        public Column(Context context, ViewTemplate template, string name, Field field, ColumnType columnType, ColumnAccess columnAccess, bool noConflictDetection, string propertyName)
            : base(context, template, name, field, columnType, columnAccess, noConflictDetection, propertyName)
        { }


        /// <summary>
        /// A null value formats to an empty string without opening a session.
        /// </summary>
        protected override string FormatImpl(object value)
        {
            string result = "";
            if (value != null)
            {
                using (SessionHandle sh = Context.GetSession(this, false))
                {
                    result = Field.FormatValue(value, sh);
                }
            }
            return result;
        }

        /// <summary>
        /// Typed overload, so callers can pass a U directly. The value is handed on to FormatImpl
        /// as an object.
        /// </summary>
        public string Format(U value)
        {
            return FormatImpl(value);
        }


        protected override BasicValidationError ParseImpl(string text, out object result)
        {
            using (SessionHandle sh = Context.GetSession(this, false))
            {
                // Returning from inside the using block still disposes the session after
                // ParseString finishes.
                return Field.ParseString<U>(text, out result, sh);
            } 
        }

        /// <summary>
        /// The parsed value is cast to U and assigned even when an error is returned, so callers
        /// should check the error before using the result.
        /// </summary>
        public BasicValidationError Parse(string text, out U result)
        {
            object tempResult;
            BasicValidationError error = ParseImpl(text, out tempResult);
            result = (U)tempResult;
            return error;
        }

        /// <summary>
        /// Wraps one column in a one-element array, so a single column can be passed where an array
        /// is expected and then extended with the + operator.
        /// </summary>
        public static implicit operator Column<T, U>[](Column<T, U> column)
        {
            Column<T, U>[] list = new Column<T, U>[]{column};
            return list;
        }

    }
}
