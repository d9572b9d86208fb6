namespace LorvaVel.EntityModel
{
	/// <summary>
	/// A row of a table that can be read and written by column.
	/// </summary>
	public interface IRowObject
	{
		/// <summary>
		/// The current state of the row.
		/// </summary>
		DataObjectState State { get; }

		/// <summary>
		/// Indicates whether the relative record number is available.
		/// </summary>
		bool HasRRN { get; }

		/// <summary>
		/// The relative record number of the row.
		/// </summary>
		long RRN { get; }

		/// <summary>
		/// Marks the row as new.
		/// </summary>
		void TreatAsNew();

		/// <summary>
		/// Sets the value of a column.
		/// </summary>
		void SetValue(Column column, object value);

		/// <summary>
		/// Gets the value of a column.
		/// </summary>
		object GetValue(Column column);
	}
}
