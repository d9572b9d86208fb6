/*
 * Sends and receives character data through a named server data queue whose length a subclass
 * supplies and which is capped at 256. Each call opens a session for this entity, disposes it at
 * the end, and turns a failed session or an unexpected result code into IbmDataQueueFailException.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using LorvaVel;

namespace LorvaVel.EntityModel
{
    public abstract class IbmDataQueue : Entity
    {
        protected abstract String Name { get; }
        protected abstract int MaxLength { get; }

        /// <summary>
        /// For example, MaxLength 1000 gives 256 and MaxLength 80 gives 80; this capped value is
        /// both the send limit and the length passed when receiving.
        /// </summary>
        private short EffMaxLength { get { return (short)Math.Min(256, this.MaxLength); } }

        public void Send(string data)
        {
            using (SessionHandle sessionHandle = Context.GetSession(this, true)) {

                IBMi ibmi = (IBMi)sessionHandle;
                // Checked against the capped length, since that is the length passed to the
                // server.
                if (data.Length > EffMaxLength)
                {
                    throw new InvalidOperationException("Data is too long, max length = " + EffMaxLength);
                }
                String result = ibmi.SendToDataQueue(Name, EffMaxLength, data);
                ExceptionHelper.ThrowOnFail(ibmi, typeof(IbmDataQueueFailException));
                if (result != "OK")
                {
                    throw new IbmDataQueueFailException("An error has occurred while sending data to data queue: " + Name);
                }                

            }

        }

        public string Receive(int waitFor)
        {
            using (SessionHandle sessionHandle = Context.GetSession(this, true))
            {

                IBMi ibmi = (IBMi)sessionHandle;
                String result2 = null;
                String result = ibmi.ReceiveFromDataQueue(Name, EffMaxLength, waitFor, out result2);
                ExceptionHelper.ThrowOnFail(ibmi, typeof(IbmDataQueueFailException));
                // NR is the one non-OK result that is not an error: result2 is cleared so the
                // caller gets null instead of an exception.
                if (result == "NR")
                {
                    result2 = null;
                }
                else if (result != "OK")
                {
                    throw new IbmDataQueueFailException("An error has occurred while receiving data from data queue: " + Name);
                }
                return result2;

            }

        }

        /// <summary>
        /// Both helpers pass fixed waitFor values to Receive, -1 here and 0 below.
        /// </summary>
        public string ReceiveWaitIndefinitely()
        {
            return Receive(-1);
        }

        public string ReceiveNoWait()
        {
            return Receive(0);
        }

    }
}
