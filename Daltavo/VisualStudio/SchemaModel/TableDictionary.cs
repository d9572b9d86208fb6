/*
 * Indexes tables by a TableRef of trimmed, upper-cased name and library; only real Table instances
 * supply a library, and all others use an empty one.
 */
using System.Collections.Generic;
namespace Daltavo.VisualStudio.SchemaModel
{
	class TableDictionary : Map<TableRef, TableBase>
	{
		public TableDictionary(ICollection<TableBase> tables)
		{
			foreach (TableBase tb in tables)
			{
				TableRef key;
				if (tb is Table)
				{
					key = new TableRef(tb.Name, ((Table)tb).LibraryPhysicalName);
				}
				else
				{
					key = new TableRef(tb.Name, null);
				}
				this[key] = tb;
			}
		}
	}
}
