// Guids.cs
// MUST match guids.h
using System;

namespace Daltavo.VisualStudio
{
    /// <summary>
    /// Each GUID appears twice: as a string constant for attributes, which need compile-time
    /// values, and as a parsed Guid for runtime calls. Each pair must stay equal.
    /// </summary>
    internal static class GuidList
    {
        public const string guidDaltavoVsPackagePkgString = "c8b7525b-b826-43d6-93c4-a90e6f6d4cef";
        public const string guidDaltavoVsPackageCmdSetString = "3274656d-403b-4561-81f5-1ae27fbcba80";
        /// <summary>
        /// Same value as the Guid attribute on DaltavoToolWindow.
        /// </summary>
        public const string guidToolWindowPersistanceString = "c91da625-442d-404e-8823-97d1606e1534";
        public const string guidComponentModelEditorFactoryString = "6b444679-f972-4a50-85dd-daf61d38cf2f";
        /// <summary>
        /// The string form names RepositoryDocumentFactory in its Guid attribute, and the Guid form
        /// is passed when opening table documents, so both must identify the same factory.
        /// </summary>
        public const string guidRepositoryDocumentFactoryString = "391EC384-3C6A-4aee-B6C2-7B8562ADB50F";

        public static readonly System.Guid guidDaltavoVsPackagePkg = new System.Guid(guidDaltavoVsPackagePkgString);
        public static readonly System.Guid guidDaltavoVsPackageCmdSet = new System.Guid(guidDaltavoVsPackageCmdSetString);
        public static readonly System.Guid guidToolWindowPersistance = new System.Guid(guidToolWindowPersistanceString);
        public static readonly System.Guid guidComponentModelEditorFactory = new System.Guid(guidComponentModelEditorFactoryString);
        public static readonly System.Guid guidRepositoryDocumentFactory = new System.Guid(guidRepositoryDocumentFactoryString);

    };
}
