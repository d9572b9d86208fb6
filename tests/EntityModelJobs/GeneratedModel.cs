// Test helper: the typed context a caller of the entity model uses. The designer's CodeGenerator
// (in Daltavo.exe) turns the model StandIn.lcm (tables, a view, a function, a program, system
// variables and IBM objects of the stand-in server) into C#, which is compiled against
// EntityModel.dll; tests then use the generated classes as a caller's code does.
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using LorvaVel.EntityModel;
using Microsoft.CSharp;
using Tests.StandIn;
using Xunit;

namespace Tests.EntityModelJobs
{
    public static class GeneratedModel
    {
        static readonly Lazy<Assembly> assembly = new Lazy<Assembly>(Build);

        static Assembly Build()
        {
            string root = Path.GetDirectoryName(typeof(GeneratedModel).Assembly.Location);
            while (!Directory.Exists(Path.Combine(root, "Daltavo"))) root = Path.GetDirectoryName(root);
            Assembly designer = Assembly.LoadFrom(Path.Combine(root, "Daltavo", "bin", "Release", "net48", "Daltavo.exe"));
            Type generatorType = designer.GetType("Daltavo.VisualStudio.ComponentModel.CodeGenerator", true);
            var code = new StringWriter();
            generatorType.GetMethod("GenerateCode").Invoke(Activator.CreateInstance(generatorType),
                new object[] { File.ReadAllText(Path.Combine(root, "tests", "EntityModelJobs", "StandIn.lcm")), null, code });

            string folder = Path.Combine(Path.GetTempPath(), "model-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            EventHandler removeFolder = delegate { try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { } };
            AppDomain.CurrentDomain.DomainUnload += removeFolder;
            AppDomain.CurrentDomain.ProcessExit += removeFolder;
            var options = new CompilerParameters(new[] { "System.dll", "System.Core.dll", typeof(Context).Assembly.Location },
                Path.Combine(folder, "StandIn.Model.dll"));
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, code.ToString());
            foreach (CompilerError error in results.Errors)
                if (!error.IsWarning) throw new InvalidOperationException("Generated model: " + error);
            return Assembly.LoadFrom(results.PathToAssembly);
        }

        /// <summary>The compiled model assembly, beside which a caller program can be built.</summary>
        public static string AssemblyPath
        {
            get { return assembly.Value.Location; }
        }

        public static Type Type(string name)
        {
            return assembly.Value.GetType(name, true);
        }

        /// <summary>A new updatable StandIn.StandInContext.</summary>
        public static dynamic NewContext()
        {
            return Activator.CreateInstance(Type("StandIn.StandInContext"), new object[] { true });
        }

        public static dynamic New(string type)
        {
            return Activator.CreateInstance(Type(type));
        }

        /// <summary>
        /// A new context that runs on a session the stand-in host opened up to the licence check,
        /// as Connect would leave it had the check passed.
        /// </summary>
        public static dynamic BehindTheCheck(StandInHost host, string user = "QUSER")
        {
            return BehindTheCheck((Context)NewContext(), host, user);
        }

        /// <summary>The given context, put on such a session in the context's language.</summary>
        public static dynamic BehindTheCheck(Context context, StandInHost host, string user = "QUSER")
        {
            context.RootData.Session = new SessionHandle(host.Open(user, context.Properties.LanguageCode));
            return context;
        }
    }

    /// <summary>The jobs run on a stand-in server of their own, so its data is theirs alone.</summary>
    [CollectionDefinition("EntityModelJobs")]
    public class EntityModelJobsCollection : ICollectionFixture<StandInHost>
    {
    }
}
