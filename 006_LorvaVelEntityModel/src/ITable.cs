/*
 * Gives untyped access to one table by column: it creates rows, looks up columns, retrieves rows
 * and deletes or updates rows without a typed entity class. Rows are retrieved by key values, by a
 * condition string, or both, optionally limited to a given set of columns.
 */
namespace LorvaVel.EntityModel
{
	/// <summary>
	/// Untyped access to a database table.
	/// </summary>
	public interface ITable
	{
		string Name { get; }

		Column[] GetAllColumns();

		IRowObject NewDataObject();

		Column GetColumnByName(string name);

		/// <summary>
		/// Each list overload has a single-row counterpart under RetrieveItem, which returns an
		/// IRowObject instead of an array.
		/// </summary>
		IRowObject[] RetrieveList();
		IRowObject[] RetrieveList(Column[] columns);
		IRowObject[] RetrieveList(bool exactKeyMatch, object[] keyValues);
		IRowObject[] RetrieveList(Column[] columns, bool exactKeyMatch, object[] keyValues);
		IRowObject[] RetrieveList(string condition);
		IRowObject[] RetrieveList(Column[] columns, string condition);
		IRowObject[] RetrieveList(Column[] columns, bool exactKeyMatch, object[] keyValues, string condition);

		IRowObject RetrieveItem();
		IRowObject RetrieveItem(Column[] columns);
		IRowObject RetrieveItem(object[] keyValues);
		IRowObject RetrieveItem(Column[] columns, object[] keyValues);
		IRowObject RetrieveItem(string condition);
		IRowObject RetrieveItem(Column[] columns, string condition);
		IRowObject RetrieveItem(Column[] columns, object[] keyValues, string condition);

		/// <summary>
		/// DirectDelete can select rows either by key values or by a condition string.
		/// </summary>
		void DirectUpdate(IRowObject row, Column[] columns, object[] keyValues);
		void DirectDelete(object[] keyValues);
		void DirectDelete(string condition);
	}
}
