/*
 * Checks every packet type both ways. Each packet's own ToByteArray must give the same bytes as
 * DataHelper's marshalling, at the size Parameter gives for that type. FromByteArray must consume
 * exactly that many bytes and serialize back to the same bytes.
 */
using System;
using LorvaVel;
using LorvaVel.ZenraVex;
using LorvaVel.ZenraVex.Packet;
using Xunit;

namespace Tests.Runtime
{
    public class ZenraVexTests
    {
        [Fact]
        public void MarshalledAndConvertedPacketsAgreeByteForByte()
        {
            RequestHeader request = new RequestHeader { version = 11, systemName = "__LUHPP", tpName = "LXXP0100", maxSize = 1044, userIdLen = 4, logOnType = LogOnTypes.Kerberos };
            request.SetUserId("");
            ResponseHeader header = new ResponseHeader { id = "LOGON", response = AcceptType.AlgorithmNotSupported, version = 11, algorithm = "TWF" };
            Response response = new Response { header = header, hostType = HostTypes.ISeries | HostTypes.Ebcdic, codePage = 37 };
            LogOnData logOn = new LogOnData { length = 769, content = new byte[Parameter.HandShakeContentLen] };
            // A non-zero byte deep in the content makes any dropped or shifted byte show up in the
            // comparison.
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
                // A fresh instance reads the bytes and returns the count it consumed, which must
                // equal the type's size.
                Assert.Equal(sizes[i], back.FromByteArray(converted, 0));
                Assert.Equal(converted, back.ToByteArray());
            }

            // A Response serialized by hand marshals back with its nested header strings intact.
            Response marshalled = (Response)DataHelper.BytesToStructure(response.ToByteArray(), typeof(Response));
            Assert.Equal("LOGON", marshalled.header.id);
            Assert.Equal("TWF", marshalled.header.algorithm);
            // A DataHeader with only the SendReceived flag still reads as a no-data turnaround
            // after marshalling.
            Assert.True(((DataHeader)DataHelper.BytesToStructure(new DataHeader(0) { flags = CommunicationFlags.SendReceived }.ToByteArray(), typeof(DataHeader))).IsNoDataTurnaround);
        }
    }
}
