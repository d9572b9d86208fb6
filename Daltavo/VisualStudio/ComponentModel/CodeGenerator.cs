using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.IO;
using System.CodeDom;
using System.ComponentModel.Design;
using System.Resources;

namespace Daltavo.VisualStudio.ComponentModel
{
	public class CodeGenerator
	{
		public void GenerateCode(string inputFileContent,
			CodeDomProvider codeDomProvider, 
			TextWriter writer)
		{
			// Parse the Schema
			Document schema = new Document(null);
			using (StringReader reader = new StringReader(inputFileContent))
			{
				schema.Load(reader);
			}

			// Make sure we have a provider
			CodeDomProvider provider = codeDomProvider;
			if (provider == null)
			{
				provider = CodeDomProvider.CreateProvider("CSharp");
			}

			// Run the code generation
			Generator.Context gc = new Generator.Context(schema, provider);
			gc.Generate();
			
			// Add missing includes for referenced classes
			gc.CodeCompileUnit.Include();

			// Now, some housekeeping
			gc.CodeCompileUnit.Preprocess();

			CodeCompileUnit compileUnit = gc.CodeCompileUnit;
			if (compileUnit != null)
			{
				CodeGeneratorOptions options = new CodeGeneratorOptions();
				// Compact output with braces on their own lines.
				options.BlankLinesBetweenMembers = false;
				options.BracingStyle = "C";

				provider.GenerateCodeFromCompileUnit(compileUnit, writer, options);

				// Make sure the output stream is flushed
				writer.Flush();
			}
		}
	}
}
