using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LorvaVel;
using LorvaVel.ZenraVex;
using LorvaVel.ZenraVex.Packet;
using Xunit;

namespace Tests.Runtime
{
    public class ZenraVexTests
    {
        private static byte[] Read(NetworkStream stream, int count)
        {
            byte[] bytes = new byte[count];
            for (int done = 0; done < count;)
            {
                int read = stream.Read(bytes, done, count - done);
                if (read <= 0)
                    throw new InvalidOperationException("Connection closed.");
                done += read;
            }
            return bytes;
        }

        [Fact]
        public void BridgeLogsOnAndExchangesOneTurnWithAPeer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string seenUser = null;
            byte[] seenData = null;
            Task peer = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    Read(stream, Parameter.RequestHeaderSize);
                    ResponseHeader header = new ResponseHeader { id = "LOGON", version = 11, algorithm = "NON" };
                    stream.Write(header.ToByteArray(), 0, Parameter.ResponseHeaderSize);
                    Read(stream, Parameter.ResponseSize);
                    LogOnData logOn = new LogOnData();
                    logOn.FromByteArray(Read(stream, Parameter.LogOnDataSize), 0);
                    seenUser = Encoding.UTF8.GetString(logOn.content, 512, 4);
                    Response final = new Response { header = header, hostType = HostTypes.ISeries, codePage = 37 };
                    stream.Write(final.ToByteArray(), 0, Parameter.ResponseSize);

                    DataHeader received = new DataHeader();
                    received.FromByteArray(Read(stream, Parameter.DataHeaderSize), 0);
                    seenData = Read(stream, received.dataLen);
                    DataHeader answer = new DataHeader(0) { dataLen = 2, flags = CommunicationFlags.SendReceived };
                    stream.Write(answer.ToByteArray(), 0, Parameter.DataHeaderSize);
                    stream.Write(new byte[] { 9, 8 }, 0, 2);
                    stream.Read(new byte[1], 0, 1);
                }
            });

            Bridge bridge = new Bridge("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            bridge.UserId = "USER";
            bridge.Password = "secret";
            bridge.Allocate();
            bridge.SendType = SendType.BufferData;
            bridge.Send(new byte[] { 1, 2, 3 });
            ReceiveResult result = bridge.Receive();
            HostTypes hostType = bridge.HostType;
            bridge.Dispose();
            peer.Wait(10000);
            listener.Stop();

            Assert.Equal(HostTypes.ISeries, hostType);
            Assert.Equal("USER", seenUser);
            Assert.Equal(new byte[] { 1, 2, 3 }, seenData);
            Assert.Equal(new byte[] { 9, 8 }, result.Data);
            Assert.Equal(StatusReceived.RequestToSend, result.StatusReceived);
        }

        [Fact]
        public void MarshalledAndConvertedPacketsAgreeByteForByte()
        {
            RequestHeader request = new RequestHeader { version = 11, systemName = "__LUHPP", tpName = "LXXP0100", maxSize = 1044, userIdLen = 4, logOnType = LogOnTypes.Kerberos };
            request.SetUserId("");
            ResponseHeader header = new ResponseHeader { id = "LOGON", response = AcceptType.AlgorithmNotSupported, version = 11, algorithm = "TWF" };
            Response response = new Response { header = header, hostType = HostTypes.ISeries | HostTypes.Ebcdic, codePage = 37 };
            LogOnData logOn = new LogOnData { length = 769, content = new byte[Parameter.HandShakeContentLen] };
            logOn.content[1023] = 7;
            DataHeader data = new DataHeader(0) { dataLen = 300, compressedLen = 12, flags = CommunicationFlags.SendReceived };

            object[] packets = { request, header, response, logOn, data };
            int[] sizes = { Parameter.RequestHeaderSize, Parameter.ResponseHeaderSize, Parameter.ResponseSize, Parameter.LogOnDataSize, Parameter.DataHeaderSize };
            for (int i = 0; i < packets.Length; i++)
            {
                byte[] converted = ((IByteArrayConverter)packets[i]).ToByteArray();
                Assert.Equal(sizes[i], DataHelper.SizeOf(packets[i].GetType()));
                Assert.Equal(DataHelper.StructureToBytes(packets[i]), converted);
                IByteArrayConverter back = (IByteArrayConverter)Activator.CreateInstance(packets[i].GetType());
                Assert.Equal(sizes[i], back.FromByteArray(converted, 0));
                Assert.Equal(converted, back.ToByteArray());
            }

            Response marshalled = (Response)DataHelper.BytesToStructure(response.ToByteArray(), typeof(Response));
            Assert.Equal("LOGON", marshalled.header.id);
            Assert.Equal("TWF", marshalled.header.algorithm);
            Assert.True(((DataHeader)DataHelper.BytesToStructure(new DataHeader(0) { flags = CommunicationFlags.SendReceived }.ToByteArray(), typeof(DataHeader))).IsNoDataTurnaround);
        }
    }
}
