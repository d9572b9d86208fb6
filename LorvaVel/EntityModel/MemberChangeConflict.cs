/*
 * Describes one column of a data object whose database value no longer matches the object's
 * original value. Original and current values are read and written on the object through the
 * column's Field; only DatabaseValue is held here.
 */
using System.Data;

namespace LorvaVel.EntityModel {
	public class MemberChangeConflict {
		
		private readonly DataObject @object;
		private readonly Field field;
		private readonly Column column;
		private readonly object databaseValue;

		public Column Column { get { return this.column; } }
		
		public object OriginalValue { 
			get { 
				return this.@object.GetOriginalValue(this.field); 
			} 
			private set { 
				this.@object.SetOriginalValue(this.field, value); 
			} 
		}
		
		public object CurrentValue { 
			get { 
				return this.@object.GetValue(this.field); 
			} 
			set { 
				this.@object.SetValue(this.field, value, true); 
			} 
		}
		
		public object DatabaseValue { get { return this.databaseValue; }}
		
		internal MemberChangeConflict(DataObject row, Column column, object databaseValue) {
			this.@object = row;
			this.databaseValue = databaseValue;
			this.column = column;
			this.field = column.Field;
		}

		/// <summary>
		/// Both modes make the database value the new original; overwrite also copies it into the
		/// current value. Other modes do nothing.
		/// </summary>
		public void Resolve(ConflictResolveMode resolveMode) {
			switch (resolveMode) {
				case ConflictResolveMode.KeepCurrentValues:
					Resolve(null);
					break;
				case ConflictResolveMode.OverwriteCurrentValues:
					Resolve(null);
					this.CurrentValue = this.DatabaseValue;
					break;
			}
		}

		private void Resolve(object value) {
			this.OriginalValue = this.DatabaseValue;
			if (value != null) {
				this.CurrentValue = value;
			}
		}

	}
}
