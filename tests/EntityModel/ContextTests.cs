/*
 * Checks two DataContext rules: a connect that fails leaves the context unconnected and a later
 * Connect fails the same way, and a row belongs to one context until that context detaches it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using LorvaVel.EntityModel;
using Xunit;

namespace Tests.EntityModel
{
    public class ContextTests
    {
        [Fact]
        public void AFailedConnectIsTriedAgainOnTheNextConnect()
        {
            // Port 0 lets the system pick a free port; stopping the listener leaves nothing there,
            // so the connect attempt is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var context = new DataContext();
            // Record.Exception returns the thrown exception or null without failing the test.
            var first = Record.Exception(() => context.Connect("127.0.0.1", port, "P1", "USER", "secret"));
            var second = Record.Exception(() => context.Connect("secret"));

            Assert.False(context.IsConnected);
            Assert.Equal(first.GetType(), second.GetType());
        }

        [Fact]
        public void ARowBelongsToOneContextUntilDetached()
        {
            var first = new DataContext();
            var second = new DataContext();
            var row = new Customer { CustomerNo = 3 };
            first.Attach(row);

            // Another context can neither attach nor detach a row it does not own.
            Assert.Throws<InvalidOperationException>(() => second.Attach(row));
            Assert.Throws<InvalidOperationException>(() => second.Detach(row));
            first.Detach(row);
            second.Attach(row);
            // After the move the second context tracks the row as new.
            Assert.Equal(DataObjectState.New, second.GetObjectState(row));
        }
    }
}
