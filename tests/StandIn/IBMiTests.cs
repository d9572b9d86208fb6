// The IBM i services of the runtime (Session.IBMi and the Session's server-file, lock and system
// variable methods) run against the stand-in IBM i server and its data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorvaVel;
using Xunit;
using File = System.IO.File;
using FileMode = LorvaVel.FileMode;

namespace Tests.StandIn
{
    [Collection("StandIn")]
    public class IBMiTests
    {
        private readonly StandInHost host;

        public IBMiTests(StandInHost host)
        {
            this.host = host;
        }

        [Fact]
        public void DataAreasGetSetAndLock()
        {
            Session session = host.Open();
            IBMiDataAreaChar company = session.IBMi.IBMiDataAreaChar("COMPANY", "DEMOLIB");
            Assert.Equal("Stand-in Trading Company", company.GetDataArea());
            company.StartPosition = 10;
            company.Length = 7;
            company.SetDataArea("Testing");
            Assert.Equal("OK", company.ReturnCode);
            // Opened without a library, the area is still found.
            Assert.Equal("Stand-in Testing Company", session.IBMi.IBMiDataAreaChar("COMPANY").GetDataArea());
            // a get after a put on the same area reads all of it again
            IBMiDataAreaChar reread = session.IBMi.IBMiDataAreaChar("COMPANY", "DEMOLIB");
            // With no start or length set, this writes text the area already begins with. The full
            // read after it then shows that the get returns the whole area, not just the part
            // written.
            reread.SetDataArea("Stand-in");
            Assert.Equal("Stand-in Testing Company", reread.GetDataArea());

            IBMiDataAreaNumeric next = session.IBMi.IBMiDataAreaNumeric("NEXTORDER", "DEMOLIB");
            // NEXTORDER changes in the shared data folder, so later tests of this collection see
            // 1001.
            Assert.Equal(1000, next.GetDataArea());
            next.SetDataArea(1001);
            Assert.Equal(1001, next.GetDataArea());

            Session other = host.Open();
            // The other session reads with true, and after that the first session's plain get
            // fails with CPF1063.
            other.IBMi.IBMiDataAreaNumeric("NEXTORDER", "DEMOLIB").GetDataArea(true);
            next.GetDataArea();
            Assert.Equal("ER", next.ReturnCode);
            Assert.Contains(next.Messages, m => m.MessageId == "CPF1063");
            // The other session is ended here, as the server is shared with the other tests of the
            // collection.
            other.Disconnect();

            IBMiDataAreaChar missing = session.IBMi.IBMiDataAreaChar("NOSUCH", "DEMOLIB");
            missing.GetDataArea();
            Assert.Equal("ER", missing.ReturnCode);
            Assert.Contains(missing.Messages, m => m.MessageId == "CPF1015");
        }

        [Fact]
        public void ObjectListByLibraryAndType()
        {
            Session session = host.Open();
            List<IBMiObjectDetails> all = new List<IBMiObjectDetails>();
            session.IBMi.GetObjectList("DEMOLIB", all);
            // The expected order is not alphabetical: the list keeps the order the server returns.
            Assert.Equal(new[] { "CUSTOMERS", "ORDERS", "INVPRT", "COMPANY" }, all.Select(o => o.name));
            Assert.Equal("Customer master", all[0].description);
            List<IBMiObjectDetails> programs = new List<IBMiObjectDetails>();
            // The "*PGM" type filter leaves only INVPRT.
            session.IBMi.GetObjectList("DEMOLIB", "*PGM", programs);
            Assert.Equal("INVPRT", programs.Single().name);
            // An unknown library comes back as "ER", not as an exception.
            Assert.Equal("ER", session.IBMi.GetObjectList("NOLIB", new List<IBMiObjectDetails>()));
        }

        [Fact]
        public void SpoolFileListsAndSpoolFiles()
        {
            Session session = host.Open();
            List<IBMiSpoolFile> ofUser = new List<IBMiSpoolFile>();
            Assert.Equal("OK", session.IBMi.MakeSpoolFileListForUser("QUSER", ofUser));
            Assert.Equal(new[] { 123456, 123457 }, ofUser.Select(s => s.jobNumber));
            List<IBMiSpoolFile> ofQueue = new List<IBMiSpoolFile>();
            session.IBMi.MakeSpoolFileListForQueue("QPRINT", ofQueue);
            Assert.Equal(3, ofQueue.Count);
            Assert.Equal("QPRINT", ofQueue[0].queue);

            List<string> lines = new List<string>();
            Assert.Equal("OK", session.IBMi.GetSpoolFile("INVOICE", "PRTJOB", "QUSER", 123456, 1, lines));
            Assert.Equal(new[] { "INVOICE 4711", "Total 99.50" }, lines);
            List<string> last = new List<string>();
            Assert.Equal("OK", session.IBMi.GetLastSpoolFile("INVOICE", last));
            Assert.Equal(new[] { "INVOICE 4712", "Total 12.00", "Paid" }, last);
            // Clear first, so the assertion sees only what the second call returns. The two reads
            // above leave this user with no spool files.
            ofUser.Clear();
            session.IBMi.MakeSpoolFileListForUser("QUSER", ofUser);
            Assert.Empty(ofUser);
            // Spool file number 9 does not exist for this job, so the read fails.
            Assert.Equal("ER", session.IBMi.GetSpoolFile("INVOICE", "PRTJOB", "QUSER", 123456, 9, new List<string>()));
        }

        [Fact]
        public void TableMemberReadAsTextAndBinary()
        {
            Session session = host.Open();
            List<string> text = new List<string>();
            Assert.Equal("OK", session.IBMi.ReadTableAsText("CUSTOMERS", "DEMOLIB", "CUST2025", text));
            Assert.Equal(new[] { "CUSTOMERS member CUST2025", "1001 Alpha Industries", "1002 Beta Traders" }, text);
            List<byte[]> binary = new List<byte[]>();
            Assert.Equal("OK", session.IBMi.ReadTableAsBinary("CUSTOMERS", "DEMOLIB", "CUST2024", binary));
            // Each record of the member becomes one byte array; this member has a single record.
            Assert.Equal(System.Text.Encoding.ASCII.GetBytes("1000 Old Customer"), binary.Single());
            Assert.Equal("ER", session.IBMi.ReadTableAsText("CUSTOMERS", "DEMOLIB", "NOPE", new List<string>()));
        }

        [Fact]
        public void ProgramCallTransformsParameters()
        {
            Session session = host.Open();
            string name = "World", greeting = "", length = "";
            Assert.Equal("OK", session.IBMi.IBMi3GLCall("GREETPGM",
                IBMi3GLCallTypes.Alpha, IBMiParameterDirection.InputOnly, ref name,
                IBMi3GLCallTypes.Alpha, IBMiParameterDirection.OutputOnly, ref greeting,
                IBMi3GLCallTypes.Signed_5_0, IBMiParameterDirection.OutputOnly, ref length));
            Assert.Equal("Hello,World", greeting);
            // The Signed_5_0 output, the length of "World", comes back as plain "5".
            Assert.Equal("5", length);
            string qty = "2", price = "1.25", amount = "", withFee = "";
            Assert.Equal("OK", session.IBMi.IBMi3GLCall("PRICEPGM",
                IBMi3GLCallTypes.Signed_15_5, IBMiParameterDirection.InputOnly, ref qty,
                IBMi3GLCallTypes.Signed_15_5, IBMiParameterDirection.InputOnly, ref price,
                IBMi3GLCallTypes.Signed_15_5, IBMiParameterDirection.OutputOnly, ref amount,
                IBMi3GLCallTypes.Signed_15_5, IBMiParameterDirection.OutputOnly, ref withFee));
            // 2 × 1.25 = 2.5, returned with the five decimals of Signed_15_5.
            Assert.Equal("2.50000", amount);
            Assert.Equal("3.00000", withFee);
            string nothing = "";
            Assert.Equal("ER", session.IBMi.IBMi3GLCall("NOPGM", IBMi3GLCallTypes.Alpha, IBMiParameterDirection.InputOnly, ref nothing));
        }

        [Fact]
        public void EmailIsWrittenToTheOutbox()
        {
            Session session = host.Open();
            IBMiEmail mail = session.IBMi.IBMiEmail("Stand In", "standin@example.com");
            mail.AddRecipientMain("ann@example.com");
            mail.AddRecipientCC("Bob", "bob@example.com");
            mail.Subject = "Invoice 4711";
            mail.AddLineOfText("Dear customer,", true);
            mail.AddLineOfText("please pay.", true);
            mail.Importance = IBMiEmailImportance.High;
            Assert.Equal("OK", mail.Send());
            Assert.Equal("OK", mail.Send());
            // The file-name order is taken as the order of the two sends.
            string[] sent = Directory.GetFiles(host.Data("outbox")).OrderBy(f => f).Select(File.ReadAllText).ToArray();
            Assert.Contains("To: ann@example.com", sent[0]);
            Assert.Contains("Cc: Bob <bob@example.com>", sent[0]);
            Assert.Contains("Subject: Invoice 4711", sent[0]);
            // Line endings are normalised so the check holds whichever ending the file uses. The
            // headers end with a blank line before the body.
            Assert.EndsWith("X-IMPORTANCE: HIGH\n\nDear customer,\nplease pay.\n", sent[0].Replace("\r\n", "\n"));
            // a repeated Send doubles no option; the next mail of the session starts with empty lists
            Assert.Equal(sent[0], sent[1]);
            // A mail made with only a name and no recipients fails to send.
            Assert.Equal("ER", session.IBMi.IBMiEmail("Nobody").Send());
        }

        [Fact]
        public void SubmittedJobIsRecorded()
        {
            Session session = host.Open();
            IBMiSubmit submit = session.IBMi.IBMiSubmit("ORDERS", "PRINT01");
            submit.JobName = "PRINTJOB";
            // Fields go as triples of name, type and value; the log records them with the process,
            // function and job name.
            Assert.Equal("OK", submit.SubmitFunction("ORDERNO", FieldType.Packed, 4711m, "COPIES", FieldType.Alpha, "2"));
            string log = File.ReadAllLines(host.Data("submitted.log")).Single();
            Assert.Contains("LOPNPROC=ORDERS", log);
            Assert.Contains("LOPNFUNC=PRINT01", log);
            Assert.Contains("LOPNJOB=PRINTJOB", log);
            Assert.Contains("=4711", log);
            // An empty process name makes the submit fail.
            Assert.Equal("ER", session.IBMi.IBMiSubmit("").SubmitFunction());
        }

        [Fact]
        public void DataQueueKeepsOrder()
        {
            Session session = host.Open();
            Assert.Equal("OK", session.IBMi.SendToDataQueue("ORDERS", 10, "ORDER1"));
            Assert.Equal("OK", session.IBMi.SendToDataQueue("ORDERS", 10, "ORDER2"));
            string data;
            // The entry is compared trimmed because it is read with the queue length of 10. A wait
            // of 0 returns at once.
            Assert.Equal("OK", session.IBMi.ReceiveFromDataQueue("ORDERS", 10, 0, out data));
            Assert.Equal("ORDER1", data.Trim());
            session.IBMi.ReceiveFromDataQueue("ORDERS", 10, 0, out data);
            Assert.Equal("ORDER2", data.Trim());
            // An empty queue gives "NR", which is distinct from the "ER" of an unknown queue.
            Assert.Equal("NR", session.IBMi.ReceiveFromDataQueue("ORDERS", 10, 0, out data));
            Assert.Equal("ER", session.IBMi.SendToDataQueue("NOQ", 10, "X"));
        }

        [Fact]
        public void LocksKeepOtherJobsOut()
        {
            Session first = host.Open();
            Session second = host.Open("QOTHER");
            string job, user, number;
            Assert.Equal("OK", first.ApplyLock(false, "ORDER", "4711", out job, out user, out number));
            Assert.Equal("QUSER", user);
            Assert.Equal("ER", second.ApplyLock(false, "ORDER", "4711", out job, out user, out number));
            // A session cannot release a lock that another session holds.
            Assert.Equal("ER", second.ReleaseLock("ORDER", "4711"));
            Assert.Equal("OK", first.ReleaseLock("ORDER", "4711"));
            Assert.Equal("OK", second.ApplyLock(true, "ORDER", "4711", out job, out user, out number));
            Assert.Equal("QOTHER", user);
            second.Disconnect();
            // The lock taken by the second session still keeps the first one out after the second
            // disconnects.
            Assert.Equal("ER", first.ApplyLock(false, "ORDER", "4711", out job, out user, out number));
        }

        [Fact]
        public void ServerFilesWrittenAndRead()
        {
            Session session = host.Open();
            // true starts the file afresh and false appends. By default trailing blanks are cut
            // and each line ends in a line feed, as the read-back shows.
            Assert.Equal("OK", session.WriteFileAsText("/home/notes.txt", new[] { "line one   ", "line two" }, true));
            Assert.Equal("OK", session.WriteFileAsText("/home/notes.txt", new[] { "line three" }, false));
            Assert.Equal("line one\nline two\nline three\n", File.ReadAllText(host.Data("ifs/home/notes.txt")));
            // With this overload, the trailing blanks of "x  " are kept.
            Assert.Equal("OK", session.WriteFileAsText("/home/blanks.txt", new[] { "x  " }, true, FileLineTerminator.LineFeed, false, ""));
            Assert.Equal("x  \n", File.ReadAllText(host.Data("ifs/home/blanks.txt")));
            List<string> lines = new List<string>();
            Assert.Equal("OK", session.ReadFileAsText("/home/readme.txt", lines));
            Assert.Equal(new[] { "Welcome to the stand-in server.", "Second line." }, lines);
            // The i % 251 pattern repeats every 251 bytes. That does not line up with power-of-two
            // block sizes, so a dropped, repeated or misordered block changes the bytes.
            byte[] content = Enumerable.Range(0, 50000).Select(i => (byte)(i % 251)).ToArray();
            Assert.Equal("OK", session.WriteFileAsBinary("/home/data.bin", content, true));
            List<byte> bytes = new List<byte>();
            Assert.Equal("OK", session.ReadFileAsBinary("/home/data.bin", bytes));
            Assert.Equal(content, bytes.ToArray());
            Assert.Equal("ER", session.ReadFileAsText("/home/missing.txt", new List<string>()));
        }

        [Fact]
        public void FilesCopiedToAndFromTheServer()
        {
            Session session = host.Open();
            string local = Path.Combine(host.DataFolder, "local.bin");
            // (byte)i wraps every 256 bytes across the 20000.
            File.WriteAllBytes(local, Enumerable.Range(0, 20000).Select(i => (byte)i).ToArray());
            Assert.Equal("OK", session.CopyFileToServer(local, "/home/copy.bin"));
            Assert.Equal(File.ReadAllBytes(local), File.ReadAllBytes(host.Data("ifs/home/copy.bin")));
            string back = Path.Combine(host.DataFolder, "readme.copy");
            Assert.Equal("OK", session.CopyFileToClient("/home/readme.txt", back, FileMode.Text));
            // In text mode, each line arrives ending in a line feed.
            Assert.Equal("Welcome to the stand-in server.\nSecond line.\n", File.ReadAllText(back));
            Assert.Equal("ER", session.CopyFileToClient("/home/missing.txt", back));
            // a text file with a character from 0x80 to 0xFF
            string cafe = Path.Combine(host.DataFolder, "cafe.txt");
            // File.WriteAllText writes UTF-8, where é takes two bytes. On the server it must be
            // the single byte of code page 28591, as the read-back shows.
            File.WriteAllText(cafe, "Caf\u00e9 au lait\n");
            Assert.Equal("OK", session.CopyFileToServer(cafe, "/home/cafe.txt", FileMode.Text));
            Assert.Equal("Caf\u00e9 au lait\n", File.ReadAllText(host.Data("ifs/home/cafe.txt"), System.Text.Encoding.GetEncoding(28591)));
        }

        [Fact]
        public void SystemVariablesFromDataFileAndJob()
        {
            Session session = host.Open();
            SystemVariableQueryResult[] values = session.GetSystemVariableValues(
                new SystemVariableInfo { Name = "*COMPANY", DataType = SystemVariableDataType.String, Length = 50 },
                new SystemVariableInfo { Name = "VATRATE", DataType = SystemVariableDataType.Numeric, Length = 5, Decimals = 1 },
                new SystemVariableInfo { Name = "*USER", DataType = SystemVariableDataType.String, Length = 10 },
                new SystemVariableInfo { Name = "*NOSUCH", DataType = SystemVariableDataType.String, Length = 10 });
            Assert.Equal("Stand-in Trading Company", values[0].StringValue);
            // VATRATE has length 5 and 1 decimal, giving 19.5.
            Assert.Equal(19.5m, values[1].NumberValue);
            Assert.Equal("QUSER", values[2].StringValue);
            // An unknown variable is reported through Exists rather than an exception.
            Assert.False(values[3].Exists);
        }
    }
}
