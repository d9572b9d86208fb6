/*
 * Declares a COM-imported automation interface, identified by its GUID, that exposes one read-only
 * Language string fetched through dispatch ID 3 and marshaled as a BSTR.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace EnvDTE
{
    [ComImport()]
    [TypeIdentifier()]
    [SuppressMessage("Microsoft.Design", "CA1050:DeclareTypesInNamespaces")]
    [Guid("0CFBC2B4-0D4E-11D3-8997-00C04F688DDE")]
    public interface CodeModel
    {
        [DispId(3)]
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes")]
        string Language { [return: MarshalAs(UnmanagedType.BStr)] [DispId(3)] get; }
    }
}
