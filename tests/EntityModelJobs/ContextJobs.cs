// Jobs of a generated context as a whole: serialized with its tracked changes and read back in
// another context that submits them, logging of a caller program (LOPENNETENTITYLOG), which the
// entity model reads once a process, and the texts of fields and multilingual variables, which the
// model (Dynamic texts) loads from the server in the session's language.
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LorvaVel.EntityModel;
using Microsoft.CSharp;
using Tests.StandIn;
using Xunit;
using File = System.IO.File;

namespace Tests.EntityModelJobs
{
    /// <summary>
    /// The Collection attribute puts these jobs in the EntityModelJobs collection, whose fixture
    /// gives every job class in it the same StandInHost; xUnit runs the tests of one collection one
    /// after another, so two jobs never change the server's data at once.
    /// </summary>
    [Collection("EntityModelJobs")]
    public class ContextJobs
    {
        private readonly StandInHost host;

        /// <summary>
        /// xUnit passes in the collection's StandInHost fixture.
        /// </summary>
        public ContextJobs(StandInHost host)
        {
            this.host = host;
        }

        [Fact]
        public void ContextSerializedAndReadBack()
        {
            dynamic model = GeneratedModel.BehindTheCheck(host);
            Context context = model;
            dynamic juliet = GeneratedModel.New("StandIn.Customer");
            juliet.CustomerNumber = 741;
            juliet.CustomerName = "Juliet";
            context.Attach(juliet);
            // Customer 741 is submitted and the context cleared first, so the later name change is
            // an update of a stored row and not part of an insert.
            context.SubmitChanges();
            // Clear drops the tracked objects, so RetrieveItem below reads row 741 back from the
            // server before it is changed.
            context.Clear();
            model.Customers.RetrieveItem(741).CustomerName = "Juliet Ltd";
            dynamic added = GeneratedModel.New("StandIn.Customer");
            added.CustomerNumber = 742;
            added.CustomerName = "Kilo Inc";
            context.Attach(added);
            // At this point the context holds one modified row (741) and one new row (742),
            // neither submitted, so the serialized text has to carry both kinds of change.
            string serialized = context.Serialize();

            // CreateFromSerialized is reached through reflection because the context type exists
            // only in the model assembly compiled at run time; the method is static, hence the
            // null target.
            Context restored = (Context)GeneratedModel.Type("StandIn.StandInContext").GetMethod("CreateFromSerialized", new[] { typeof(string) }).Invoke(null, new object[] { serialized });
            GeneratedModel.BehindTheCheck(restored, host);
            restored.SubmitChanges();

            // A third, separate context reads both rows from the server, so the checks see what
            // the restored context wrote and not objects it still tracks.
            dynamic check = GeneratedModel.BehindTheCheck(host);
            Assert.Equal("Juliet Ltd", (string)check.Customers.RetrieveItem(741).CustomerName);
            Assert.Equal("Kilo Inc", (string)check.Customers.RetrieveItem(742).CustomerName);
        }

        [Fact]
        public void CallerProgramLogsToTheFileNamedByTheEnvironment()
        {
            string folder = Path.GetDirectoryName(GeneratedModel.AssemblyPath);
            // The entity model and BouncyCastle assemblies are copied beside the generated model,
            // so the caller program built and run from that folder can load them.
            foreach (string dll in new[] { typeof(Context).Assembly.Location, typeof(Org.BouncyCastle.Crypto.IDigest).Assembly.Location })
                File.Copy(dll, Path.Combine(folder, Path.GetFileName(dll)), true);
            // The caller goes through the real Connect; the licence check refuses it, and the exit
            // code 3 tells the test that the call got as far as that refusal.
            const string caller = @"
                class Caller
                {
                    static int Main(string[] args)
                    {
                        var context = new StandIn.StandInContext(true);
                        try { context.Connect(""127.0.0.1"", int.Parse(args[0]), ""P1"", ""QUSER"", ""secret""); }
                        catch (LorvaVel.LicenceInvalid) { return 3; }
                        return 0;
                    }
                }";
            var options = new CompilerParameters(new[] { "System.dll", typeof(Context).Assembly.Location, GeneratedModel.AssemblyPath }, Path.Combine(folder, "Caller.exe"));
            options.GenerateExecutable = true;
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, caller);
            // Only errors fail the test; compiler warnings are allowed.
            Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning));

            string log = Path.Combine(folder, "entity.log");
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the program is started through the mono runtime with its path as first
            // argument; otherwise it runs by itself and gets only the port. UseShellExecute has to
            // be false for EnvironmentVariables to be applied.
            var start = new ProcessStartInfo(mono ? "mono" : results.PathToAssembly, (mono ? "\"" + results.PathToAssembly + "\" " : "") + host.Port) { UseShellExecute = false };
            // The variable is set only in the child's environment, so the test process's own
            // logging is left as it is.
            start.EnvironmentVariables["LOPENNETENTITYLOG"] = log;
            using (Process process = Process.Start(start))
            {
                process.WaitForExit();
                Assert.Equal(3, process.ExitCode);
            }
            // The log's first line shows that logging began with the connect attempt, before the
            // refusal.
            Assert.Equal("Start Connect", File.ReadAllLines(log).First());
        }

        [Fact]
        public void DynamicTextsComeFromTheServerInTheSessionsLanguage()
        {
            // This context is given no language, and its texts are expected in English.
            dynamic english = GeneratedModel.BehindTheCheck(host);
            dynamic number = english.Localized[english.Fields.CUSTOMER_NUMBER];
            Assert.Equal(new[] { "Customer", "Number", "Customer number" }, new string[] { number.Label, number.Heading2, number.Description });
            Assert.Equal("The number that identifies a customer.\r\nIt is given when the customer is created and never changes.", (string)number.HelpText);
            Assert.Equal("Name", (string)english.Localized[english.Fields.CUSTOMER_NAME].Label);
            // A field without a label on the server yields an empty string rather than null or an
            // exception.
            Assert.Equal("", (string)english.Localized[english.Fields.ITEM].Label);
            dynamic texts = english.Localized;
            ((CultureSpecific)texts).Ready(texts.Welcome, texts.Thanks, texts.Goodbye);
            Assert.Equal(new[] { "Welcome", "", "Goodbye" }, new string[] { texts.Welcome.Text, texts.Thanks.Text, texts.Goodbye.Text });

            Context context = GeneratedModel.NewContext();
            // LanguageNo is set from the generated Language enum by name before BehindTheCheck,
            // because the session is opened in the context's LanguageCode.
            context.Properties.LanguageNo = (int)Enum.Parse(GeneratedModel.Type("StandIn.Language"), "French");
            dynamic french = GeneratedModel.BehindTheCheck(context, host);
            number = french.Localized[french.Fields.CUSTOMER_NUMBER];
            Assert.Equal(new[] { "Client", "Numéro", "Numéro du client" }, new string[] { number.Label, number.Heading2, number.Description });
            Assert.Equal("Nom", (string)french.Localized[french.Fields.CUSTOMER_NAME].Label);
            Assert.Equal("Balance", (string)french.Localized[french.Fields.ACCOUNT_BALANCE].Label);
            Assert.Equal(new[] { "Bienvenue", "Au revoir" }, new string[] { french.Localized.Welcome.Text, french.Localized.Goodbye.Text });
        }
    }
}
