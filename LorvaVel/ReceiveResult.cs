using LorvaVel.ZenraVex;

namespace LorvaVel
{
    /// <summary>
    /// One Bridge.Receive: the data of a message (null when none came), whether it came and whether
    /// the sender handed over the turn (RequestToSend).
    /// </summary>
    internal class ReceiveResult
    {
        public ReceiveResult(byte[] data, DataReceived dataReceived, StatusReceived statusReceived)
        {
            Data = data;
            DataReceived = dataReceived;
            StatusReceived = statusReceived;
        }

        public ReceiveResult(byte[] data, DataReceived dataReceived)
            : this(data, dataReceived, StatusReceived.NoStatus)
        {
        }

        public byte[] Data { get; private set; }

        public DataReceived DataReceived { get; private set; }

        public StatusReceived StatusReceived { get; private set; }

        public override string ToString()
        {
            return string.Format("{0}, {1}, {2} bytes", DataReceived, StatusReceived, Data == null ? 0 : Data.Length);
        }
    }
}
