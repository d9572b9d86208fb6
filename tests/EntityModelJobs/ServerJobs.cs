// Jobs of a generated context against the stand-in server: connect through the connection pool
// (refused by the licence check), then, behind the check, a server function with a working list,
// a 3GL program, the IBM services, server files, system variables and logical locks.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using LorvaVel;
using LorvaVel.EntityModel;
using Tests.StandIn;
using Xunit;
using File = System.IO.File;

namespace Tests.EntityModelJobs
{
    /// <summary>
    /// Shares the EntityModelJobs collection's StandInHost with the other job classes.
    /// </summary>
    [Collection("EntityModelJobs")]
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
            Context context = GeneratedModel.NewContext();
            // The connect to the host's port is refused by the licence check; afterwards the
            // context must report itself unconnected and refuse IBM commands with
            // NotConnectedException.
            Assert.Throws<LicenceInvalid>(() => context.Connect("127.0.0.1", host.Port, "P1", "QUSER", "secret"));
            Assert.False(context.IsConnected);
            Assert.Throws<NotConnectedException>(() => context.Ibm.ExecuteCommand("CRTLIB LIB(NEVER)"));
        }

        [Fact]
        public void ServerFunctionWithWorkingListAndProgram()
        {
            dynamic context = GeneratedModel.BehindTheCheck(host);
            // The invoke info has In, Out and Lists parts; each working-list line is made with
            // NewItem, filled and then added.
            dynamic info = context.OrderTotals.CreateInvokeInfo();
            info.In.CustomerName = "acme ltd";
            foreach (var l in new[] { new { I = "BOLT", Q = 3, P = 0.25m }, new { I = "NUT", Q = 2, P = 1.5m } })
            {
                dynamic line = info.Lists.Lines.NewItem();
                line.Item = l.I;
                line.Qty = l.Q;
                line.Price = l.P;
                info.Lists.Lines.Add(line);
            }
            context.OrderTotals.Invoke(info);
            // Worked from the input: the name comes back upper-cased, Totqty is 3 + 2 = 5, Nlines
            // is 2, and the list still holds its two lines after the call.
            Assert.Equal("ACME LTD", (string)info.Out.Custup);
            Assert.Equal(5, (int)info.Out.Totqty);
            Assert.Equal(2, (int)info.Out.Nlines);
            Assert.Equal(2, (int)info.Lists.Lines.Count);

            string greeting;
            long size;
            // The program's results come back through the out parameters; the greeting is compared
            // after trimming.
            context.GreetProgram.Invoke("World", out greeting, out size);
            Assert.Equal("Hello,World", greeting.Trim());
            Assert.Equal(5, size);
        }

        [Fact]
        public void IbmServices()
        {
            dynamic model = GeneratedModel.BehindTheCheck(host);
            Context context = model;

            // The command is checked through the host's commands.log, which records OK with the
            // command text, such as OK CRTLIB LIB(JOBLIB).
            model.OSCommands.CreateLibrary.Execute("JOBLIB");
            Assert.Contains(File.ReadAllLines(host.Data("commands.log")), l => l.EndsWith("OK CRTLIB LIB(JOBLIB)"));
            // A command the server rejects raises IbmExecuteOSCommandFailException.
            Assert.Throws<IbmExecuteOSCommandFailException>(() => context.Ibm.ExecuteCommand("FORMAT DISK"));

            model.DataQueues.Orders.Send("JOB-ORDER");
            // The message sent is received back at once with ReceiveNoWait and compared after
            // trimming.
            Assert.Equal("JOB-ORDER", ((string)model.DataQueues.Orders.ReceiveNoWait()).Trim());

            Assert.Equal("Stand-in Trading Company", ((string)model.DataAreas.Company.GetValue(40)).Trim());
            model.DataAreas.NextOrder.SetValue(2000L);
            Assert.Equal(2000L, (long)model.DataAreas.NextOrder.GetValue());

            dynamic printer = model.SpoolFileCollections.Printer;
            // Refresh loads the printer's spool files before Count is read.
            printer.Refresh();
            Assert.Equal(3, (int)printer.Count);
            Assert.Equal(new[] { "INVOICE 4712", "Total 12.00", "Paid" }, context.Ibm.GetLastSpoolFile("INVOICE"));

            var mail = new IbmMailMessage("standin@example.com", "ann@example.com", "Invoice 4711", "Dear customer,\nplease pay.");
            context.Ibm.SendMail(mail);
            // The mail is checked in the host's outbox files: its subject, the recipient, and a
            // body that ends with a newline.
            Assert.Contains(Directory.GetFiles(host.Data("outbox")).Select(File.ReadAllText), m => m.Contains("Subject: Invoice 4711") && m.Contains("ann@example.com") && m.EndsWith("Dear customer,\nplease pay.\n"));

            // The job is submitted with one packed parameter; the submitted.log line must name the
            // job, the function and the value 4711.
            context.Ibm.Submit("ORDERS", "PRINT01", new IbmSubmitInfo { JobName = "JOBTEST" }, new IbmSubmitParameter("ORDERNO", LorvaVel.EntityModel.FieldType.Packed, 4711m));
            Assert.Contains(File.ReadAllLines(host.Data("submitted.log")), l => l.Contains("LOPNJOB=JOBTEST") && l.Contains("LOPNFUNC=PRINT01") && l.Contains("=4711"));
        }

        [Fact]
        public void ServerFiles()
        {
            Context context = GeneratedModel.BehindTheCheck(host);
            context.Services.WriteTextFile("/home/jobs.txt", new[] { "first", "second" });
            Assert.Equal(new[] { "first", "second" }, context.Services.ReadTextFile("/home/jobs.txt"));
            byte[] bytes = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            context.Services.WriteBinaryFile("/home/jobs.bin", bytes);
            // 3000 bytes cycle through 0-255; only as many bytes as were written are compared, so
            // a longer read still passes.
            Assert.Equal(bytes, context.Services.ReadBinaryFile("/home/jobs.bin").Take(bytes.Length));
            string local = Path.Combine(host.DataFolder, "jobs.copy");
            // A text transfer writes the server file locally; the binary transfer back must leave
            // the server copy byte for byte equal to the local file.
            context.Services.TransferFileToClient("/home/readme.txt", local, FileTransferMode.Text);
            Assert.Equal("Welcome to the stand-in server.\nSecond line.\n", File.ReadAllText(local));
            context.Services.TransferFileToServer(local, "/home/readme2.txt", FileTransferMode.Binary);
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(host.Data("ifs/home/readme2.txt")));
            // Reading a file that does not exist raises ServerFileReadException.
            Assert.Throws<ServerFileReadException>(() => context.Services.ReadTextFile("/home/missing.txt"));
        }

        [Fact]
        public void SystemVariables()
        {
            dynamic context = GeneratedModel.BehindTheCheck(host);
            Assert.Equal("Stand-in Trading Company", ((string)context.SystemVariables.Company.GetValue()).Trim());
            Assert.Equal(19.5m, (decimal)context.SystemVariables.VatRate.GetValue());
        }

        [Fact]
        public void LogicalLocks()
        {
            dynamic first = GeneratedModel.BehindTheCheck(host);
            dynamic second = GeneratedModel.BehindTheCheck(host, "QOTHER");
            first.LogicalLocks.CustomerLock.Lock(4711);
            // The second user cannot take a lock the first holds; the exception reports that
            // another session holds it, and the second user cannot unlock it either.
            var locked = Assert.Throws<ObjectAlreadyLockedException>((Action)(() => second.LogicalLocks.CustomerLock.Lock(4711)));
            Assert.False(locked.IsLockedByCurrentSession);
            Assert.Throws<ObjectUnlockFailException>((Action)(() => second.LogicalLocks.CustomerLock.Unlock(4711)));
            first.LogicalLocks.CustomerLock.Unlock(4711);
            second.LogicalLocks.CustomerLock.Lock(4711);
            // the job's locks end with it, but for the persistent one
            second.LogicalLocks.OrderLock.Lock(1);
            ((Session)(SessionHandle)second.RootData.Session).Disconnect();
            // After the disconnect the first session retries the lock up to 51 times with 100 ms
            // pauses, about 5 seconds in all, before the failure is let through.
            for (int i = 0; ; i++)
            {
                try { first.LogicalLocks.CustomerLock.Lock(4711); break; }
                catch (ObjectAlreadyLockedException) when (i < 50) { Thread.Sleep(100); }
            }
            // OrderLock 1 still refuses the first session after the second job has ended.
            Assert.Throws<ObjectAlreadyLockedException>((Action)(() => first.LogicalLocks.OrderLock.Lock(1)));
        }
    }
}
