extern alias vspackage;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;
using DaltavoComponentModelGenerator = vspackage::Daltavo.VisualStudio.ComponentModel.DaltavoComponentModelGenerator;

namespace Tests.VisualStudio
{
    /// <summary>
    /// The custom tool DaltavoComponentModelGenerator, called as a project calls it on "Run Custom Tool".
    /// </summary>
    public class ComponentModelGeneratorTests
    {
        /// <summary>
        /// This records each callback as text so tests can compare calls exactly.
        /// </summary>
        class GeneratorProgress : IVsGeneratorProgress
        {
            public readonly List<string> Errors = new List<string>();
            public readonly List<string> Steps = new List<string>();

            public int GeneratorError(int fWarning, uint dwLevel, string bstrError, uint dwLine, uint dwColumn)
            {
                // The format is "warning level line,column message". A non-warning FormatException
                // at level 4 with no position reads "0 4 0,0 System.FormatException…".
                Errors.Add(fWarning + " " + dwLevel + " " + dwLine + "," + dwColumn + " " + bstrError);
                return VSConstants.S_OK;
            }

            public int Progress(uint nComplete, uint nTotal)
            {
                Steps.Add(nComplete + "/" + nTotal);
                return VSConstants.S_OK;
            }
        }

        /// <summary>
        /// A model as the designer saves it: namespace Sales, context class OrdersContext, one
        /// packed field Quantity whose default value is the number {0}.
        /// </summary>
        const string Model = @"<Document xmlns:c='http://schemas.datacontract.org/2004/07/Daltavo.VisualStudio.ComponentModel' xmlns:p='http://schemas.datacontract.org/2004/07/Daltavo.VisualStudio.ComponentModel.PersistentObjects' xmlns:i='http://www.w3.org/2001/XMLSchema-instance' z:Id='1' xmlns:z='http://schemas.microsoft.com/2003/10/Serialization/' xmlns='www.daltavo.com'>
<c:Alias i:nil='true' />
<c:Parent i:nil='true' />
<c:Key i:nil='true' />
<c:LName z:Id='2' />
<c:Name z:Id='3'>Entity1</c:Name>
<p:Connection z:Id='4'>
<p:Partition z:Ref='2' i:nil='true' />
<p:Port>0</p:Port>
<p:Server z:Ref='2' i:nil='true' />
</p:Connection>
<p:ContextClass z:Id='5'>OrdersContext</p:ContextClass>
<p:Dta z:Id='6' z:Size='0' />
<p:Dtq z:Id='7' z:Size='0' />
<p:FldHlp>false</p:FldHlp>
<p:FldRes>Embedded</p:FldRes>
<p:Flds z:Id='8' z:Size='1'>
<p:Field z:Id='9'>
<c:Alias i:nil='true' />
<c:Parent z:Ref='1' i:nil='true' />
<c:Key i:nil='true' />
<c:LName z:Ref='2' i:nil='true' />
<c:Name z:Id='10'>Quantity</c:Name>
<p:DataType>Packed</p:DataType>
<p:Decimals>0</p:Decimals>
<p:DefVal z:Id='11'>{0}</p:DefVal>
<p:DefValType>NumberValue</p:DefValType>
<p:DefValVar z:Id='12' z:Size='0' />
<p:Desc z:Ref='2' i:nil='true' />
<p:EditMask z:Ref='2' i:nil='true' />
<p:Hlp>Default</p:Hlp>
<p:InAttrs>0</p:InAttrs>
<p:KeyShift>32</p:KeyShift>
<p:Length>5</p:Length>
<p:NumDT>Default</p:NumDT>
<p:Ref z:Id='13' z:Size='0' />
<p:Res>Default</p:Res>
<p:Texts i:nil='true' />
</p:Field>
</p:Flds>
<p:FormatVer>1</p:FormatVer>
<p:Functions z:Id='14' z:Size='0' />
<p:LLocks z:Id='15' z:Size='0' />
<p:Languages z:Id='16' z:Size='0' />
<p:MVarRes>Embedded</p:MVarRes>
<p:MVars z:Id='17' z:Size='0' />
<p:ModelVer z:Id='18'>1.0.0.0</p:ModelVer>
<p:Namespace z:Id='19'>Sales</p:Namespace>
<p:OSCommands z:Id='20' z:Size='0' />
<p:Programs z:Id='21' z:Size='0' />
<p:SVars z:Id='22' z:Size='0' />
<p:SpoolFileCollections z:Id='23' z:Size='0' />
<p:Tables z:Id='24' z:Size='0' />
<p:Views z:Id='25' z:Size='0' />
</Document>";

        /// <summary>
        /// The tool allocates the output buffer with CoTaskMem, so it is copied and then freed
        /// here. Output stays null when the tool leaves the buffer empty.
        /// </summary>
        static int Generate(string model, GeneratorProgress progress, out byte[] output)
        {
            IVsSingleFileGenerator tool = new DaltavoComponentModelGenerator();
            var buffer = new IntPtr[1];
            uint length;
            // The default namespace passed here does not reach the code, which takes the model's
            // namespace Sales.
            int hr = tool.Generate("Orders.lcm", model, "Ignored", buffer, out length, progress);
            output = null;
            if (buffer[0] != IntPtr.Zero)
            {
                output = new byte[length];
                // The uint length is cast to int for Marshal.Copy.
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

            var progress = new GeneratorProgress();
            byte[] output;
            // Model is a format string: any brace added to it besides {0} must be doubled, or
            // string.Format throws.
            Assert.Equal(VSConstants.S_OK, Generate(string.Format(Model, "12"), progress, out output));

            // FF FE is the UTF-16 little-endian byte order mark that Encoding.Unicode reads.
            Assert.Equal(new byte[] { 0xFF, 0xFE }, new[] { output[0], output[1] });
            string code = Encoding.Unicode.GetString(output, 2, output.Length - 2);
            // After the two mark bytes, the text must not begin with another U+FEFF; the mark
            // appears exactly once.
            Assert.NotEqual('\uFEFF', code[0]);
            Assert.Contains("namespace Sales", code);
            Assert.Contains("class OrdersContext", code);
            // Success reports progress exactly once, as 100 of 100.
            Assert.Equal(new[] { "100/100" }, progress.Steps);
            Assert.Empty(progress.Errors);
        }

        [Fact]
        public void GenerationFailureGoesToTheErrorListAndGivesNoOutput()
        {
            var progress = new GeneratorProgress();
            byte[] output;
            // "twelve" as the default of a packed field fails with FormatException. The result is
            // E_FAIL, no buffer, no progress and one error.
            Assert.Equal(VSConstants.E_FAIL, Generate(string.Format(Model, "twelve"), progress, out output));

            Assert.Null(output);
            Assert.Empty(progress.Steps);
            var error = Assert.Single(progress.Errors);
            Assert.StartsWith("0 4 0,0 System.FormatException", error);
        }
    }
}
