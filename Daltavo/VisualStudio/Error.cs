/*
 * Turns a LorvaVel StatusMessage into an error record that keeps its identifier, its usable texts
 * and one combined display string, which ToString returns. All values are computed once, in the
 * constructor.
 */
namespace Daltavo.VisualStudio
{
	using System;
	using System.Collections.Generic;
    using LorvaVel;

    public class Error
    {
        private readonly string[] messages;
        private readonly string message;
        private readonly string messageIdentifier;

        public string[] Messages
        {
            get { return this.messages; }
        }

        public string Message
        {
            get { return this.message; }
        }

        public string MessageIdentifier
        {
            get { return this.messageIdentifier; }
        }

        public override string ToString()
        {
            return this.Message;
        }

        internal Error( StatusMessage daltavoMessage )
        {
            this.messageIdentifier = daltavoMessage.MessageId;
            // Only the first- and second-level texts are considered, in that order; null or
            // whitespace-only ones are dropped, and kept ones stay untrimmed.
            string[] possibleMessages = new string [] { daltavoMessage.Text1stLevel, daltavoMessage.Text2ndLevel };
            List<string> validMessages = new List<string>();
            foreach( var messageText in possibleMessages )
            {
                if( messageText != null && messageText.Trim().Length > 0 )
                {
                    validMessages.Add( messageText );
                }
            }
            this.messages = validMessages.ToArray();

            // For example, identifier E1 with texts "Failed" and " " gives "E1: Failed"; with no
            // usable text it gives "E1: ".
            this.message = this.messageIdentifier + ": ";
            this.message += string.Join( "\n", this.messages );
        }
    }
}
