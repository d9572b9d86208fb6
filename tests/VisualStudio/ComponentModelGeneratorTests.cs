using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Daltavo.VisualStudio.ComponentModel;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

namespace Tests.VisualStudio
{
    /// <summary>
    /// The custom tool DaltavoComponentModelGenerator, called as a project calls it on "Run Custom Tool".
    /// </summary>
    public class ComponentModelGeneratorTests
    {
        class Progress : IVsGeneratorProgress
        {
            public readonly List<string> Errors = new List<string>();
            public readonly List<string> Steps = new List<string>();

            public int GeneratorError(int fWarning, uint dwLevel, string bstrError, uint dwLine, uint dwColumn)
            {
                Errors.Add(fWarning + " " + dwLevel + " " + dwLine + "," + dwColumn + " " + bstrError);
                return VSConstants.S_OK;
            }

            public int Progress(uint nComplete, uint nTotal)
            {
                Steps.Add(nComplete + "/" + nTotal);
                return VSConstants.S_OK;
            }
        }

        static int Generate(string model, Progress progress, out byte[] output)
        {
            IVsSingleFileGenerator tool = new DaltavoComponentModelGenerator();
            var buffer = new IntPtr[1];
            uint length;
            int hr = tool.Generate("Orders.lcm", model, "Ignored", buffer, out length, progress);
            output = null;
            if (buffer[0] != IntPtr.Zero)
            {
                output = new byte[length];
                Marshal.Copy(buffer[0], output, 0, (int)length);
                Marshal.FreeCoTaskMem(buffer[0]);
            }
            return hr;
        }

        [Fact]
        public void ModelBecomesCSharpWithOneByteOrderMark()
        {
            string extension;
            Assert.Equal(VSConstants.S_OK, ((IVsSingleFileGenerator)new DaltavoComponentModelGenerator()).DefaultExtension(out extension));
            Assert.Equal(".cs", extension);

            var progress = new Progress();
            byte[] output;
            Assert.Equal(VSConstants.S_OK, Generate(Models.Orders, progress, out output));

            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { output[0], output[1] });
            string code = Encoding.Unicode.GetString(output, 2, output.Length - 2);
            Assert.NotEqual('\uFEFF', code[0]);
            Assert.Contains("namespace Sales", code);
            Assert.Contains("class OrdersContext", code);
            Assert.Equal(new[] { "100/100" }, progress.Steps);
            Assert.Empty(progress.Errors);
        }

        [Fact]
        public void GenerationFailureGoesToTheErrorListAndGivesNoOutput()
        {
            var progress = new Progress();
            byte[] output;
            Assert.Equal(VSConstants.E_FAIL, Generate(Models.BadDefaultValue, progress, out output));

            Assert.Null(output);
            Assert.Empty(progress.Steps);
            var error = Assert.Single(progress.Errors);
            Assert.StartsWith("0 4 0,0 System.FormatException", error);
        }
    }
}
