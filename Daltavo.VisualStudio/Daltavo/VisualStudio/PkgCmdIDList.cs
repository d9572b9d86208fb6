/*
 * Holds numeric command and menu identifiers as constants, with missing-XML-comment warnings
 * suppressed for them.
 */
#pragma warning disable 1591

namespace Daltavo.VisualStudio
{

    static class PkgCmdIDList
    {
        public const uint commandRepositoryExplorer = 0x0100;

        public const int IDM_TLB_ComponentModelEditor = 0x0001;

        public const int IDMX_ComponentModelEditor = 0x0002;
    };
}
