/*
 * Shows one language as a leaf node whose only option is that it can be deleted; it adds nothing
 * beyond the base constructor call.
 */
using Daltavo.VisualStudio.ComponentModel.Operations;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.ComponentModel
{
    internal class LanguageEntity : TerminalItemEntity
    {
        public LanguageEntity(PersistentObject obj)
            : base(obj, ItemEntityOptions.AllowDelete)
        {
        }
    }
}
