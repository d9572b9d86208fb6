/*
 * Records a conflict on one column of a tracked DataObject together with the value found in the
 * database. Resolving writes that value into the object's original value and, when overwriting,
 * into its current value as well.
 */
namespace LorvaVel.EntityModel
{
	public class MemberChangeConflict
	{
		private readonly DataObject @object;
		private readonly Column column;
		private readonly Field field;
		private readonly object databaseValue;

		public Column Column { get { return this.column; } }

		public object OriginalValue
		{ 
			get { return @object.GetOriginalValue(field);} 
			private set { @object.SetOriginalValue(field, value);}
		}

		public object CurrentValue
		{
			get { return @object.GetValue(field); }
			set { @object.SetValue(field, value, true); }
		}

		public object DatabaseValue { get { return this.databaseValue; } }

		internal MemberChangeConflict(DataObject row, Column column, object databaseValue)
		{
			this.@object = row;
			this.databaseValue = databaseValue;
			this.column = column;
			this.field = column.Field;
		}

		/// <summary>
		/// KeepCurrentValues sets only the original value to the database value,
		/// OverwriteCurrentValues sets both values, and any other mode changes nothing.
		/// </summary>
		public void Resolve(ConflictResolveMode resolveMode)
		{
			switch (resolveMode)
			{
				case ConflictResolveMode.KeepCurrentValues:
					Resolve(null);
					break;
                case ConflictResolveMode.OverwriteCurrentValues:
					OriginalValue = DatabaseValue;
					CurrentValue = DatabaseValue;
					break;
			}
		}

		private void Resolve(object value)
		{
			OriginalValue = DatabaseValue;

			if (value != null)
			{
				CurrentValue = value;
			}
		}
	}
}
