// Jobs of the repository explorer on its connections: new, edit and delete a repository connection,
// connect (the stand-in refuses the licence, and the user is told) and disconnect.
using System;
using System.Linq;
using System.Windows.Forms;
using Daltavo.VisualStudio;
using Daltavo.VisualStudio.RepositoryExplorer;
using Tests.StandIn;
using Xunit;
using static Tests.RepositoryExplorer.Answers;
using static Tests.RepositoryExplorer.Explorer;

namespace Tests.RepositoryExplorer
{
    /// <summary>
    /// Joins the "StandIn" collection, whose StandInHost is passed to the constructor; every
    /// connection these tests make points at that host's port.
    /// </summary>
    [Collection("StandIn")]
    public class ConnectionTests
    {
        private readonly StandInHost host;

        public ConnectionTests(StandInHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Builds an answer for the connection dialog that fills its EditConnectionControl and
        /// presses OK. The port is always host.Port, so two connections made through it differ only
        /// in server, partition and language.
        /// </summary>
        private Action<Form> Fill(string server, string partition, string language)
        {
            return Press(DialogResult.OK, f =>
            {
                EditConnectionControl c = Content<EditConnectionControl>(f);
                c.Server = server;
                c.PortNumber = host.Port;
                c.Partition = partition;
                c.Language = language;
            });
        }

        [Fact]
        public void NewConnectionIsListedAndSavedAndASameOneIsRefused()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            {
                // The Explorer starts with one saved ENG connection, and this answer adds a second
                // one for FRA through the "NewRepositoryConnection" action.
                using (new Answers(Fill("127.0.0.1", "DEM", "FRA")))
                    Run(x.Root, Res("NewRepositoryConnection"));
                string prefix = "127.0.0.1:" + host.Port + " - DEM - ";
                // The texts are sorted before comparing, so the check does not depend on the order
                // of the nodes.
                Assert.Equal(new[] { prefix + "ENG", prefix + "FRA" }, Children(x.Root).Select(e => e.Text).OrderBy(t => t));

                // This connection differs from the FRA one only in spaces and case, and the
                // explorer counts it as the same connection. Shown[0] is the dialog itself and
                // Shown[1] is the message that follows, which is answered with OK.
                using (Answers a = new Answers(Fill(" 127.0.0.1", "dem ", "fra"), Press(DialogResult.OK)))
                {
                    Run(x.Root, Res("NewRepositoryConnection"));
                    Assert.Contains(Res("ConnectionAlreadyDefined"), a.Shown[1]);
                }
                Assert.Equal(2, Children(x.Root).Count);
            }
            // Saved reads Settings1.Default.Repositories after the Explorer is disposed, so this
            // checks what was stored, in the order ENG then FRA.
            Assert.Equal(new[] { "ENG", "FRA" }, Saved().Select(c => c.Language));
        }

        [Fact]
        public void EditingAConnectionAsksToDisconnectAndSavesTheNewSettings()
        {
            LorvaVel.Session session;
            using (Explorer x = new Explorer(host, "ENG"))
            {
                // Open gives the node's schema a live session, so the node counts as connected and
                // editing it must first ask to disconnect.
                SchemaEntity repository = Child<SchemaEntity>(x.Root);
                session = x.Open(repository).Server.Session;
                // The first window is the disconnect question, answered Yes. The second is the
                // edit dialog, filled with language FRA.
                using (Answers a = new Answers(Press(DialogResult.Yes), Fill("127.0.0.1", "DEM", "FRA")))
                {
                    Run(repository, Res("RepositoryExplorerEditConnProps"));
                    Assert.Contains(Res("RepositoryExplorerAskDisconnect"), a.Shown[0]);
                }
                // Both the node and the runtime session behind it end up disconnected.
                Assert.False(repository.IsConnected);
                Assert.False(session.Connected);
                Assert.Equal("127.0.0.1:" + host.Port + " - DEM - FRA", Child<SchemaEntity>(x.Root).Text);
            }
            Assert.Equal("FRA", Saved().Single().Language);
        }

        [Fact]
        public void DeletingAConnectionRemovesItOnceConfirmed()
        {
            using (Explorer x = new Explorer(host, "ENG", "FRA"))
            {
                SchemaEntity french = Children(x.Root).OfType<SchemaEntity>().Single(e => e.Connection.Language == "FRA");
                // Answering No to the confirmation leaves both nodes in place; only Yes removes
                // the FRA one.
                using (new Answers(Press(DialogResult.No)))
                    Run(french, Res("RepositoryExplorerDeleteRepository"));
                Assert.Equal(2, Children(x.Root).Count);
                using (new Answers(Press(DialogResult.Yes)))
                    Run(french, Res("RepositoryExplorerDeleteRepository"));
                Assert.Equal("ENG", Child<SchemaEntity>(x.Root).Connection.Language);
            }
            Assert.Equal("ENG", Saved().Single().Language);
        }

        [Fact]
        public void ConnectEndsInTheLicenceRefusalShownToTheUser()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            {
                SchemaEntity repository = Child<SchemaEntity>(x.Root);
                // Answer for the log-on window: it fills the user name and password of the
                // AuthenticationDetailsControl, then presses OK.
                Action<Form> logOn = Press(DialogResult.OK, f =>
                {
                    AuthenticationDetailsControl c = Content<AuthenticationDetailsControl>(f);
                    c.UserName = "QUSER";
                    c.Password = "secret";
                });
                // Three windows are expected: the log-on, then a message answered with OK, then
                // one more that is cancelled.
                using (Answers a = new Answers(logOn, Press(DialogResult.OK), Press(DialogResult.Cancel)))
                {
                    Run(repository, Res("RepositoryExplorerConnect"));
                    Assert.Equal(3, a.Shown.Count);
                    // The message is lower-cased and matched on "licen", so any case and either
                    // spelling, licence or license, passes.
                    Assert.Contains("licen", a.Shown[1].ToLowerInvariant());
                }
                Assert.False(repository.IsConnected);
                // The user name typed at log-on stays on the connection even though the connect
                // did not succeed.
                Assert.Equal("QUSER", repository.Connection.UserName);
                // Connect is still offered, so the job can be tried again.
                Assert.NotNull(Action(repository, Res("RepositoryExplorerConnect")));
            }
        }

        [Fact]
        public void DisconnectEndsTheSession()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            {
                SchemaEntity repository = Child<SchemaEntity>(x.Root);
                LorvaVel.Session session = x.Open(repository).Server.Session;
                // The connected repository expands to exactly six child nodes.
                Assert.Equal(6, Children(repository).Count);
                Run(repository, Res("RepositoryExplorerDisconnect"));
                Assert.False(repository.IsConnected);
                Assert.False(session.Connected);
                // After disconnecting, Connect is offered again.
                Assert.NotNull(Action(repository, Res("RepositoryExplorerConnect")));
            }
        }
    }
}
