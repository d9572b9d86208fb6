/*
 * Delegate taking a table entity together with its document UI.
 */
namespace Daltavo.VisualStudio.RepositoryExplorer
{
    internal delegate void TableEntityViewDataHandler(TableEntity entity, TableDocumentUI documentUI);
}
