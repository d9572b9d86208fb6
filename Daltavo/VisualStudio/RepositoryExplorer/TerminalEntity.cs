namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using Daltavo.VisualStudio.SchemaModel;

	/// <summary>
	/// This is a terminal entity and represents ILogicalName items
	/// </summary>
	/// 
	internal class TerminalEntity : ItemEntity
	{
		/// <summary>
		/// A leaf node; its label comes from the logical name of the associated object, if it has
		/// one.
		/// </summary>
		public override bool IsTerminal
		{
			get
			{
				return true;
			}
		}

		public TerminalEntity()
		{
		}       

		public TerminalEntity(SchemaObject associatedObject)
			: base(associatedObject)
		{
		}
	}
}
