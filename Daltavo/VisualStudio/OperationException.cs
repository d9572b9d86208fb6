/*
 * Exception that carries Error records translated from LorvaVel status messages, or none when
 * built from a plain string. Both public constructors go through Preprocessed so the base message
 * and the error array are ready before the base constructor runs, since an initializer can only
 * pass computed values. For status messages, the message lists each Error's display string on its
 * own line.
 */
namespace Daltavo.VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using LorvaVel;

    public class OperationException : Exception
    {
        private readonly Error[] errors;

        public ICollection<Error> Errors
        {
            get { return this.errors; }
        }

        public OperationException( ICollection<StatusMessage> errors )
            : this( PreprocessParams( errors ) )
        {

        }

        public OperationException( string message )
            : this( new Preprocessed( message ) )
        {
        }

        private OperationException( Preprocessed itm )
            : base( itm.MessageText )
        {
            this.errors = itm.Errors;
        }

        private static Preprocessed PreprocessParams( ICollection<StatusMessage> errors )
        {
            List<Error> errorList = new List<Error>();
            StringBuilder sb = new StringBuilder();
            // A null collection gives no errors and an empty message.
            if( errors != null )
            {
                foreach( var error in errors )
                {
                    var translatedError = new Error( error );
                    errorList.Add( translatedError );
                    // AppendLine ends every entry, including the last, with a line break.
                    sb.AppendLine( translatedError.ToString() );
                }
            }

            return new Preprocessed( errorList.ToArray(), sb.ToString() );
        }

        private class Preprocessed
        {
            public readonly Error[] Errors;
            public readonly string MessageText;

            public Preprocessed( Error[] errors, string messageText )
            {
                this.Errors = errors;
                this.MessageText = messageText;
            }

            public Preprocessed( string messageText )
            {
                // Errors is an empty array here, not null.
                this.Errors = new Error[0];
                this.MessageText = messageText;
            }
        }
    }
}
