// Jobs of the runtime against the stand-in IBM i server: connect (refused by the licence check),
// disconnect, name resolution, field synchronisation, help text and server function calls.
using System.IO;
using System.Linq;
using LorvaVel;
using File = System.IO.File;
using Xunit;

namespace Tests.StandIn
{
    [Collection("StandIn")]
    public class SessionTests
    {
        private readonly StandInHost host;

        public SessionTests(StandInHost host)
        {
            this.host = host;
        }

        [Fact]
        public void ConnectEndsInLicenceInvalidWithTheServersMessage()
        {
            Session session = host.NewSession();
            // Connect always ends at the licence check. Afterwards the session is not connected,
            // holds the server's LIC0001 message, and has no IBMi object.
            Assert.Throws<LicenceInvalid>(() => session.Connect(false, "QUSER", "secret"));
            Assert.False(session.Connected);
            Assert.Contains(session.Messages, m => m.MessageId == "LIC0001");
            Assert.Null(session.IBMi);
            // An empty user id is refused with its own exception.
            Assert.Throws<UserIdBlankException>(() => host.NewSession().Connect(false, "", "secret"));
        }

        [Fact]
        public void CommandIsLoggedAndUnknownVerbFails()
        {
            Session session = host.Open();
            // Each command is appended to commands.log as a line ending in its result and its
            // text. An unknown verb gives "ER" with CPD0030.
            Assert.Equal("OK", session.IBMi.ExecuteCommand("CRTLIB LIB(TESTLIB)"));
            Assert.Equal("ER", session.IBMi.ExecuteCommand("FORMAT DISK"));
            Assert.Contains(session.IBMi.Messages, m => m.MessageId == "CPD0030");
            string[] log = File.ReadAllLines(host.Data("commands.log"));
            Assert.Contains(log, l => l.EndsWith("OK CRTLIB LIB(TESTLIB)"));
            session.Disconnect();
            Assert.False(session.Connected);
        }
    }
}
