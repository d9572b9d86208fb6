namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using Daltavo.VisualStudio.SchemaModel;

	/// <summary>
	/// This is a terminal item that you can drag and drop
	/// </summary>
	internal class TerminalDraggableItemEntity : DraggableItemEntity
	{
		/// <summary>
		/// A leaf for any schema object that needs no specialised handling.
		/// </summary>
		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public TerminalDraggableItemEntity(SchemaObject obj)
			: base(obj)
		{
		}
	}
}
