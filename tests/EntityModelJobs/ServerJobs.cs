// Jobs of a generated context against the stand-in server: connect through the connection pool
// (refused by the licence check), then, behind the check, server functions with working lists,
// 3GL programs, the IBM services, server files and system variables.
using System;
using System.IO;
using System.Linq;
using LorvaVel;
using LorvaVel.EntityModel;
using Tests.StandIn;
using Xunit;
using File = System.IO.File;

namespace Tests.EntityModelJobs
{
    [Collection("StandIn")]
    public class ServerJobs
    {
        private readonly StandInHost host;

        public ServerJobs(StandInHost host)
        {
            this.host = host;
        }

        [Fact]
        public void ConnectThroughThePoolEndsInTheLicenceRefusal()
        {
            dynamic context = GeneratedModel.NewContext();
            Assert.Throws<LicenceInvalid>(() => context.Connect("127.0.0.1", host.Port, "P1", "QUSER", "secret"));
            Assert.False(context.IsConnected);
            Assert.Throws<NotConnectedException>(() => context.OSCommands.CreateLibrary.Execute("NEVER"));
        }

        [Fact]
        public void OSCommand()
        {
            dynamic context = GeneratedModel.BehindTheCheck(host);
            context.OSCommands.CreateLibrary.Execute("JOBLIB");
            Assert.Contains(File.ReadAllLines(host.Data("commands.log")), l => l.EndsWith("OK CRTLIB LIB(JOBLIB)"));
        }
    }
}
