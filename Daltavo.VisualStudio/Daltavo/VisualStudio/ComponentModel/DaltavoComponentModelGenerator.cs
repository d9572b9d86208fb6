using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;
using VSLangProj2;
using VSLangProj;
using VSLangProj80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.VSHelp;
using Microsoft.VisualStudio.TemplateWizard;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.ComponentModelHost;

namespace Daltavo.VisualStudio.ComponentModel
{
    [ComVisible(true)]
    [Guid("66444E93-FEAF-4408-BE85-56E6135D074B")]        // Generator class id. Must match codebehind attribute [Generator("")]
    [CodeGeneratorRegistration(typeof(DaltavoComponentModelGenerator), "C# Generator",    vsContextGuids.vsContextGuidVCSProject, GeneratesDesignTimeSource = true)]
    [CodeGeneratorRegistration(typeof(DaltavoComponentModelGenerator), "VB Generator",    vsContextGuids.vsContextGuidVBProject,  GeneratesDesignTimeSource = true)]
    [ProvideObject(typeof(DaltavoComponentModelGenerator))]
    public class DaltavoComponentModelGenerator : BaseCodeGeneratorWithSite
    {
        protected override byte[] GenerateCode(string inputFileContent)
        {
            System.CodeDom.Compiler.CodeDomProvider codeDomProvider = this.GetCodeProvider();
            try
            {
                MemoryStream stream = new MemoryStream();
                byte[] preamble = Encoding.Unicode.GetPreamble();
                // The mark is written by hand first, so the stream's position is already past it
                // when the StreamWriter opens and the writer does not prepend a second one.
                stream.Write(preamble, 0, preamble.Length);
                stream.Flush();

                using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.Unicode))
                {
                    Debug.Assert(codeDomProvider != null, "CodeDom Provider is not accessible");

                    CodeGenerator codeGenerator = new CodeGenerator();

                    codeGenerator.GenerateCode(inputFileContent, codeDomProvider, streamWriter);

                    if (this.CodeGeneratorProgress != null)
                    {
                        // Progress is reported only when the host supplied a progress callback,
                        // and then as 100 of 100, meaning complete.
                        this.CodeGeneratorProgress.Progress(100, 100);
                    }

                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack trace, becomes the error message;
                // returning null tells the caller that no output was produced.
                GeneratorError(4, ex.ToString(), 1, 1);
                return null;
            }
        }
    }
}
