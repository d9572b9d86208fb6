/*
 * Wraps a persistent object as an item entity that always reports itself terminal; each
 * constructor passes its arguments unchanged to the base class.
 */
namespace Daltavo.VisualStudio.ComponentModel
{
    internal class TerminalItemEntity : ItemEntity
    {

        //
        // Constructors
        // 
        public TerminalItemEntity(PersistentObject po)
            : base(po)
        {
        }

        public TerminalItemEntity(PersistentObject po, ItemEntityOptions options)
            : base(po, options)
        {
        }

        public TerminalItemEntity(PersistentObject po, ItemEntityOptions options, EntityAction[] miscActions)
            : base(po, options, miscActions)
        {
        }

        /// <summary>
        /// Returns true unconditionally, whatever object, options or actions were supplied at
        /// construction.
        /// </summary>
        public override bool IsTerminal
        {
            get
            {
                return true;
            }
        }

    }
}
