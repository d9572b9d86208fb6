/*
 * Exceptions for data-model and row-level failures: unknown fields, a missing language, row
 * identity mismatches and a version mismatch of a serialized context. Most carry only a fixed
 * message. FieldsNotFoundException also keeps the missing field names, and
 * SerializedContextVersionMismatchException formats both versions into its message.
 */
using System;

namespace LorvaVel.EntityModel
{
    #region invalid column keys exception
    public class FieldsNotFoundException : Exception
    {
        readonly string[] fields;

        public string[] Fields
        {
            get { return fields; }
        }

        /// <summary>
        /// The field names are joined into the text before it goes to Res.Text, so the call
        /// receives the full sentence. For example, { "Name", "Age" } gives 'Fields do not exist in
        /// the model: Name, Age'.
        /// </summary>
        public FieldsNotFoundException(string[] fields)
            : base(Res.Text("Fields do not exist in the model: " + string.Join(", ", fields)))
        {
            // The caller's array is stored as-is and returned by Fields.
            this.fields = fields;
        }
    }
    #endregion

    public class InvalidOrNoLanguageException : Exception
    {
        public InvalidOrNoLanguageException() : base(Res.Text("No language has been specified or specified language is not valid")) { }
    }
    

    public class RelativeRecordNumberNotSupportedException : Exception
    {
        public RelativeRecordNumberNotSupportedException() : base(Res.Text("Table rows do not have relative record numbers")) { }
    }
    
    public class ObjectContextMismatchedIdentitySystemException : Exception
    {
        public ObjectContextMismatchedIdentitySystemException() : base(Res.Text("The identity system of row to be attached and the context do not match. Row to be attached uses RRN but the context uses primary keys.")) { }
    }

    public class DataObjectNotAttachedToContextException : Exception
    {
        public DataObjectNotAttachedToContextException() : base(Res.Text("This data object is not attached to any context.")) { }
    }

    public class ColumnsNotPresentInDatasetException : Exception
    {
        public ColumnsNotPresentInDatasetException() : base(Res.Text("The requested column is not present in the specified table in the dataset")) { }
    }

    public class SerializedContextVersionMismatchException : Exception
    {
        /// <summary>
        /// The template passes through Res.Text first, then string.Format fills {0} with the
        /// serialized version and {1} with the current one; the versions themselves are not kept on
        /// the exception.
        /// </summary>
        public SerializedContextVersionMismatchException(string serializedVersion, string currentVersion) : 
            base(string.Format(Res.Text("The serialized Context's data model version is different with the version of the current Context used to deserialize the string.\nThe version of the serialized Context was {0} and the current Context's version is {1}"),serializedVersion, currentVersion)) { }
    }

    /// <summary>
    /// Exception thrown when a DbNull value is used
    /// </summary>
    public class DbNullNotAllowedException : Exception
    {
        public DbNullNotAllowedException() : base(Res.Text("DbNull value is not allowed")) { }
    }

    public class ChangeIdentityTypeFailException : Exception
    {
        /// <summary>
        /// The message tells the caller to use Clear and warns that doing so discards pending
        /// changes.
        /// </summary>
        public ChangeIdentityTypeFailException() 
            : base(Res.Text("Unable to change row identity type as the context already contains some objects. Use the 'Clear' method to reset the context, note that this will discard any changes you made to any objects in the context.")) { }
    }

    public class DatasetUnsupportedOperationException : Exception
    {
        public DatasetUnsupportedOperationException() : base(Res.Text("The requested operation is not supported when data is coming from the context's dataset")) { }
    }
}
