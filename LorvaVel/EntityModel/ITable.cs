/*
 * Contract for a database table. It gives the table's name and columns, makes new rows, and
 * retrieves a list or a single row. The retrieval overloads combine an optional column subset, key
 * values and a condition string, and the list overloads also take an exact-key-match flag. Direct
 * update and delete act by key values or by a condition.
 */
namespace LorvaVel.EntityModel
{
  /// <summary>
  /// Representation of a table in a database.
  /// </summary>
  public interface ITable
  {
    string Name { get; }
    Column[] GetAllColumns();
    IRowObject NewDataObject();
    Column GetColumnByName(string name);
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
    /// Takes a row, a column set and key values; this is the only write operation besides the two
    /// deletes.
    /// </summary>
    void DirectUpdate(IRowObject row, Column[] columns, object[] keyValues);
    void DirectDelete(object[] keyValues);
    void DirectDelete(string condition);
  }
}
