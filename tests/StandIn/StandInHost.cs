// Test helper: runs the stand-in IBM i server (stubs/StandInServer) as a child process on a free
// loopback port with a copy of its data folder, and opens sessions the way Session.Connect does up
// to the licence check, which the stand-in always refuses.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LorvaVel;
using File = System.IO.File;
using Xunit;

namespace Tests.StandIn
{
    public sealed class StandInHost : IDisposable
    {
        private readonly Process process;
        public readonly int Port;
        public readonly string DataFolder;

        public StandInHost()
        {
            string root = Path.GetDirectoryName(typeof(StandInHost).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "stubs", "StandInServer"))) root = Path.GetDirectoryName(root);
            string server = Path.Combine(root, "stubs", "StandInServer");
            DataFolder = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(server, "data"), DataFolder);
            // Files that come from the server land in the runtime's temporary folder; keep it in the copy.
            Environment.SetEnvironmentVariable("LOPENTEMPDIR", Path.Combine(DataFolder, "client"));
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string exe = Path.Combine(server, "bin", "Release", "net48", "StandInServer.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + Port + " \"" + DataFolder + "\" --end-with-input")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                // The server ends when this input closes, so it can't outlive an aborted test run.
                RedirectStandardInput = true,
            });
            process.StandardOutput.ReadLine();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        }

        /// <summary>A new, unconnected session aimed at the stand-in.</summary>
        public Session NewSession()
        {
            Session session = SessionManager.GetInstance("ENG").Session("S" + Guid.NewGuid().ToString("N"));
            session.ComputerName = "127.0.0.1";
            session.PortNumber = Port;
            return session;
        }

        private static object Private(Session session, string name)
        {
            return typeof(Session).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(session);
        }

        /// <summary>Connect's steps before its licence check: define and open the communications.</summary>
        public Session Open(string user = "QUSER", string language = "ENG")
        {
            Session s = NewSession();
            s.LanguageCode = language;
            MultilingualString strings = (MultilingualString)Private(s, "m_Strings");
            s.Comms.DefineCommunications(s.ComputerName, s.PortNumber, s.TCP_NODELAYEnabled, s.IPv6Enabled, s.Partition,
                s.LanguageCode, s.LanguageIsDBCS, s.LanguageEncoding, s.XRunExceptionalArguments, s.PriorityExecution,
                s.CommitmentControlOnServer, s.CtoSTranslationTable, s.StoCTranslationTable, s.DollarSign, s.HashSign, s.AtSign, strings);
            s.Comms.OpenCommunications(false, false, user, "secret");
            typeof(Session).GetField("m_ConnectionEstablished", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, true);
            Assert.True(s.Comms.ConnectedToISeries);
            s.IBMi = new IBMi(s, strings, (Logger)Private(s, "m_Log"));
            return s;
        }

        public string Data(string relative)
        {
            return Path.Combine(DataFolder, relative);
        }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }

    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInHost>
    {
    }
}
