/*
 * Declares a COM-imported project interface with two read-only properties reached by dispatch ID:
 * Object, marshaled as an IDispatch pointer, and CodeModel, returned as the CodeModel interface.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace EnvDTE
{
    [ComImport()]
    [DefaultMember("Name")]
    [TypeIdentifier()]
    [SuppressMessage("Microsoft.Design", "CA1050:DeclareTypesInNamespaces")]
    [Guid("866311E6-C887-4143-9833-645F5B93F6F1")]
    public interface Project
    {
        [DispId(205)]
        object Object { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(205)] get; }

        [DispId(217)]
        CodeModel CodeModel { [return: MarshalAs(UnmanagedType.Interface)] [DispId(217)] get; }
    }
}
