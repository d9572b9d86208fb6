/*
 * Describes why individual data objects failed to save or validate, and carries server status
 * messages as Error values. A DataObjectErrorInfo is built either from a server return code with
 * its status messages and flagged fields, or from client-side validation results keyed by field.
 * Both forms record the object, a reason, a message and the affected columns. Each class writes
 * itself to a binary stream and reads itself back, with DataObjectErrorInfo resolving its object
 * and columns through the deserializing context, so Serialize and Deserialize must keep an
 * identical field order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace LorvaVel.EntityModel
{
    public class DataObjectErrorInfo
    {
        readonly DataObjectErrorReason errorReason;
        readonly DataObject @object;
        /// <summary>
        /// This is ignored for client side varidation error
        /// </summary>
        readonly Error[] errors;
        readonly string message;

        readonly bool isPrevalidationError;

        /// <summary>
        /// Both arrays start empty, so a server-side error with no flagged fields never exposes
        /// null here.
        /// </summary>
        readonly Column[] columns = new Column[0];
        readonly BasicValidationError[] prevalidationColumnErrors = new BasicValidationError[0];

        public DataObjectErrorReason ErrorReason
        {
            get { return errorReason; }
        }
        public DataObject Object
        {
            get { return @object; }
        }
        /// <summary>
        /// This is always empty if error is from client side validation
        /// </summary>
        public Error[] Errors
        {
            get { return errors; }
        }
        public string Message
        {
            get { return message; }
        }
        public Column[] Columns
        {
            get { return columns; }
        }
        public BasicValidationError[] PrevalidationColumnErrors
        {
            get { return prevalidationColumnErrors; }
        }

        /// <summary>
        /// This is indicate whether the error is from client side validation or from server side validation
        /// </summary>
        public bool IsPrevalidationError
        {
            get { return isPrevalidationError; }
        }


        /// <summary>
        /// Server-side constructor. isPrevalidationError is false even when the return code is
        /// unknown; in that case the reason stays at its PrevalidationError default. For example,
        /// 'XX' gives that reason with the flag false, while 'NE' gives KeyNotFound.
        /// </summary>
        internal DataObjectErrorInfo(string rawReturnCode, DataObject @object, IEnumerable<StatusMessage> messages, ICollection<LorvaVel.Field> fieldsToCheckForValidationErrors)
        {
            DataObjectErrorReason r = DataObjectErrorReason.PrevalidationError;
            switch (rawReturnCode)
            {
                case "BF":
                    r = DataObjectErrorReason.BeginningOfFileReached; break;
                case "EF":
                    r = DataObjectErrorReason.EndOfFileReached; break;
                case "EQ":
                    r = DataObjectErrorReason.KeyAlreadyExists; break;
                case "ER":
                    r = DataObjectErrorReason.FatalError; break;
                case "NR":
                    r = DataObjectErrorReason.NoRecord; break;
                case "NE":
                    r = DataObjectErrorReason.KeyNotFound; break;
                case "VE":
                    r = DataObjectErrorReason.ValidationError; break;
            }
            this.errorReason = r;
            this.@object = @object;

            this.isPrevalidationError = false;

            //convert status messages to errors
            List<Error> einfos = new List<Error>();
            List<string> message_list = new List<string>();
            // Each status message becomes one Error, and the message joins their ToString texts
            // with \n; an empty sequence gives no errors and an empty message.
            foreach (StatusMessage daltavoMessage in messages)
            {
                Error ei = new Error(daltavoMessage);
                einfos.Add(ei);
                message_list.Add(ei.ToString());
            }
            errors = einfos.ToArray();
            this.message = string.Join("\n", message_list.ToArray());

            //find out the columns with validation error
            if (fieldsToCheckForValidationErrors != null && fieldsToCheckForValidationErrors.Count > 0)
            {
                List<Column> vc = new List<Column>();
                foreach (LorvaVel.Field field in fieldsToCheckForValidationErrors)
                {
                    if (field.ValidationError)
                    {
                        // GetColumn receives the field definition's name here, while the
                        // client-side constructor passes the Field itself.
                        Column column = @object.BaseView.GetColumn(field.Definition.Name);
                        vc.Add(column);
                    }
                }
                columns = vc.ToArray();
            }
        }
        /// <summary>
        /// Client-side constructor. Every dictionary entry becomes one column and one
        /// BasicValidationError at the same index, so Columns[i] pairs with
        /// PrevalidationColumnErrors[i].
        /// </summary>
        internal DataObjectErrorInfo(DataObject @object, Dictionary<Field, BasicValidationError> simpleValidationErrors)
        {
            this.@object = @object;
            this.errors = new Error[0];
            this.isPrevalidationError = true;
            this.errorReason = DataObjectErrorReason.PrevalidationError;
            List<Column> invalidColumns = new List<Column>();
            List<BasicValidationError> validationErrors = new List<BasicValidationError>();
            StringBuilder message = new StringBuilder();
            foreach (KeyValuePair<Field, BasicValidationError> kvp in simpleValidationErrors)
            {
                Field field = kvp.Key;
                BasicValidationError validationError = kvp.Value;
                // Each field key is mapped to its column on the object's BaseView, and that
                // column's Name is what appears in the message.
                Column invalidColumn = @object.BaseView.GetColumn(field);
                invalidColumns.Add(invalidColumn);
                validationErrors.Add(validationError);
                // Entries are separated by ', ' and the whole list is wrapped in braces. Two
                // failures give '{ColA: X, ColB: Y}', where X and Y are the errors' ToString text.
                if (message.Length > 0) message.Append(", ");
                message.Append(invalidColumn.Name);
                message.Append(": ");
                message.Append(validationError.ToString());
            }
            this.columns = invalidColumns.ToArray();
            this.prevalidationColumnErrors = validationErrors.ToArray();
            this.message = "{" + message + "}";            
        }

        /// <summary>
        /// Used only by Deserialize, to rebuild an instance from stored parts without recomputing
        /// anything.
        /// </summary>
        DataObjectErrorInfo(DataObjectErrorReason errorReason, DataObject @object, string message, bool isPrevalidationError,
            Error[] errors, BasicValidationError[] prevalidationErrors, Column[] columns)
        {
            this.errorReason = errorReason;
            this.@object = @object;
            this.message = message;
            this.isPrevalidationError = isPrevalidationError;
            this.errors = errors;
            this.prevalidationColumnErrors = prevalidationErrors;
            this.columns = columns;
        }

        /// <summary>
        /// Returns Message, so string formatting shows the same text that ApplyChangesException
        /// appends for each error.
        /// </summary>
        public override string ToString()
        {
            return Message;
        }

        /// <summary>
        /// Record layout: the object's tracking identity, the reason as an int, the message and the
        /// prevalidation flag, then three count-prefixed arrays: Errors, validation errors as ints,
        /// and column field names.
        /// </summary>
        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            @object.TrackingID.Serialize(sc, writer);
            writer.Write((int)errorReason);
            writer.Write(message);

            writer.Write(isPrevalidationError);

            // errors array length prefix
            writer.Write(errors.Length);
            foreach (Error ele in errors)
            {
                ele.Serialize(sc, writer);
            }

            // prevalidationColumnErrors array length prefix
            writer.Write(prevalidationColumnErrors.Length);
            foreach (BasicValidationError ele in prevalidationColumnErrors)
            {
                // Validation errors are written as their underlying int values and cast back on
                // read.
                writer.Write((int)ele);
            }

            // columns array length prefix
            writer.Write(columns.Length);
            foreach (Column ele in columns)
            {
                // Columns are stored by field name and resolved again on read, so the reading
                // context must expose a column under the same name.
                writer.Write(ele.Field.Name);
            }
        }
        internal static DataObjectErrorInfo Deserialize(SerializationContext sc, BinaryReader reader)
        {
            Context context = sc.Context;
            DataObjectErrorInfo info = null;

            // The tracking identity comes first and is resolved against the deserializing
            // context's tracked objects before the rest of the record is read.
            TrackingIdentity trackingId = TrackingIdentity.Deserialize(sc, reader);
            // If the object is no longer tracked, the rest of the record is still consumed and the
            // caller receives null.
            DataObject o = context.GetTrackedObject(trackingId);
            {
                DataObjectErrorReason errorReason = (DataObjectErrorReason)reader.ReadInt32();
                string message = reader.ReadString();

                bool isPrevalidationError = reader.ReadBoolean();

                Error[] errors = new Error[reader.ReadInt32()];
                for (int i = 0; i < errors.Length; i++)
                {
                    errors[i] = Error.Deserialize(sc, reader);
                }

                BasicValidationError[] prevalidationErrors = new BasicValidationError[reader.ReadInt32()];
                for (int i = 0; i < prevalidationErrors.Length; i++)
                {
                    prevalidationErrors[i] = (BasicValidationError)reader.ReadInt32();
                }

                Column[] columns = new Column[reader.ReadInt32()];
                for (int i = 0; i < columns.Length; i++)
                {
                    string name = reader.ReadString();
                    // Without a tracked object, the names are still read but left as null columns,
                    // and the record is discarded below.
                    Column col = o != null ? o.BaseView.GetColumn(name) : null;
                    columns[i] = col;
                }

                if (o != null)
                    info = new DataObjectErrorInfo(errorReason, o, message, isPrevalidationError, errors,
                        prevalidationErrors, columns);
            }

            return info;
        }
    }
    public class Error
    {
        readonly string[] messages;
        readonly string message;
        readonly string messageIdentifier;

        public string[] Messages
        {
            get { return messages; }
        }
        public string Message
        {
            get { return message; }
        }
        public string MessageIdentifier
        {
            get { return messageIdentifier; }
        }

        public override string ToString()
        {
            return Message;
        }

        /// <summary>
        /// Keeps only the non-blank texts of the two levels, in order, and prefixes the identifier.
        /// For example, identifier 'M1', first text 'Bad value' and second text '  ' give Messages
        /// ['Bad value'] and Message 'M1: Bad value'; with both texts blank, Message is 'M1: '.
        /// </summary>
        internal Error(StatusMessage daltavoMessage)
        {
            this.messageIdentifier = daltavoMessage.MessageId;

            string[] messages = new string[] { daltavoMessage.Text1stLevel, daltavoMessage.Text2ndLevel };
            List<string> message_list = new List<string>();
            foreach (string m in messages)
            {
                if (m != null && m.Trim().Length > 0) message_list.Add(m);
            }

            this.messages = message_list.ToArray();
            this.message = this.messageIdentifier + ": ";
            this.message += string.Join("\n", this.messages);
        }
        /// <summary>
        /// Rebuilds an Error from stored parts without re-deriving Message, so the deserialized
        /// text is exactly what was written.
        /// </summary>
        internal Error(string[] messages, string message, string messageIdentifier)
        {
            this.messages = messages;
            this.message = message;
            this.messageIdentifier = messageIdentifier;
        }

        /// <summary>
        /// Layout: message, identifier, count of Messages, then each text; Deserialize reads them
        /// in the same order.
        /// </summary>
        internal void Serialize(SerializationContext sc, BinaryWriter writer)
        {
            writer.Write(message);
            writer.Write(messageIdentifier);
            writer.Write(Messages.Length);
            foreach (string message in Messages)
            {
                writer.Write(message);
            }
        }
        internal static Error Deserialize(SerializationContext sc, BinaryReader reader)
        {
            string message = reader.ReadString();
            string messageIdentifier = reader.ReadString();
            int nMessage = reader.ReadInt32();
            string[] messages = new string[nMessage];
            for (int i = 0; i < nMessage; i++)
            {
                messages[i] = reader.ReadString();
            }
            return new Error(messages, message, messageIdentifier);
        }
    }
}
