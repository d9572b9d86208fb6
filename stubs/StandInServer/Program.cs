// Stand-in for the IBM i application server (not the real host). The host can't be had, so this
// small loopback program speaks the protocol as the LorvaVel runtime writes it and does the work of
// the server functions on its own data folder. Its licence function LOSY002 always refuses.
// Start: StandInServer.exe <port> <data folder> [--end-with-input]   (listens on 127.0.0.1 only;
// with --end-with-input it ends when its standard input closes, as when the test run that started it ends)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServer
{
    internal class Program
    {
        private static int jobs;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StandInServer <port> <data folder> [--end-with-input]");
                return 2;
            }
            if (args.Length > 2 && args[2] == "--end-with-input")
                new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
            Store store = new Store(args[1]);
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                Socket socket = listener.AcceptSocket();
                new Thread(() => Serve(socket, store)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One client: logon, session open, function calls, end of session.</summary>
        private static void Serve(Socket socket, Store store)
        {
            Wire wire = new Wire(socket);
            Job job = new Job { Number = Interlocked.Increment(ref jobs), Store = store };
            try
            {
                if (!wire.LogOn()) return;
                job.User = wire.UserId.ToUpperInvariant();
                while (true)
                {
                    List<Rec> turn = wire.ReceiveTurn();
                    if (turn.Any(r => r.Type == 0x06)) break;
                    if (turn.Any(r => r.Type == 0x01))
                    {
                        // The start session record comes before the client has the identity tables, in EBCDIC
                        // (CCSID 37): the partition at 3, the language at 6 (4 characters).
                        job.Language = Encoding.GetEncoding(37).GetString(turn.First(r => r.Type == 0x01).Data, 6, 4).Trim();
                        wire.SendTurn(OpenSession());
                        continue;
                    }
                    if (Database.Handles(turn))
                    {
                        wire.SendTurn(Database.Serve(turn, job));
                        continue;
                    }
                    Call call;
                    try
                    {
                        call = Call.Parse(turn, store);
                        Functions.Run(call, job);
                    }
                    catch (Exception e)
                    {
                        call = new Call();
                        call.Fail("CPF9898", e.Message);
                    }
                    wire.SendTurn(call.Reply());
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("job " + job.Number + ": " + e.Message);
            }
            finally
            {
                job.ReleaseLocks();
                wire.Close();
            }
        }

        /// <summary>
        /// Allocate confirm 0x19, then prefix 136 (kind 3: connection type 0x00, an IBM i job that takes
        /// extended lists, and the build number), identity tables 2 and 3, and the end record 5.
        /// </summary>
        private static List<Rec> OpenSession()
        {
            List<Rec> reply = new List<Rec> { new Rec(0x19, 3) };
            Rec prefix = new Rec(136, 259);
            prefix.Data[3] = 3;
            prefix.Data[4] = 0x00;
            prefix.PutInt32(5, 1);
            reply.Add(prefix);
            foreach (byte type in new byte[] { 2, 3 })
            {
                Rec table = new Rec(type, 259);
                for (int i = 0; i < 256; i++) table.Data[3 + i] = (byte)i;
                reply.Add(table);
            }
            reply.Add(new Rec(5, 3));
            return reply;
        }
    }
}
