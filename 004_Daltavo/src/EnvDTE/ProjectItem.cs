/*
 * Declares a COM-imported project item interface with a BSTR-returning indexer taking a short
 * index, plus Object and ContainingProject.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace EnvDTE
{
    [ComImport()]
    [SuppressMessage("Microsoft.Design", "CA1050:DeclareTypesInNamespaces")]
    [Guid("0B48100A-473E-433C-AB8F-66B9739AB620")]
    [TypeIdentifier()]
    public interface ProjectItem
    {
        /// <summary>
        /// The indexer is exposed under the name FileNames, and Wizard reads it as FileNames[0].
        /// </summary>
        [IndexerName("FileNames")]
        [DispId(11)]
        string this[[In] short index] { [return: MarshalAs(UnmanagedType.BStr)] [DispId(11)] get; }
        [DispId(108)]
        object Object { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(108)] get; }

        [DispId(121)]
        Project ContainingProject { [return: MarshalAs(UnmanagedType.Interface)] [DispId(121)] get; }
    }
}
