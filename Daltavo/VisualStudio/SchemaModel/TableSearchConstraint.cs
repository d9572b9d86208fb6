/*
 * Defines TableRef, a case-normalised table name plus library, and the table search constraints
 * that filter by index or by a list of such references. NameIn snapshots its names into an array
 * and records whether logical tables are included.
 */
using System;
using System.Collections.Generic;

namespace Daltavo.VisualStudio.SchemaModel
{
	struct TableRef
	{
		public readonly string Name;
		public readonly string Library;

		public TableRef(string name, string library)
		{
			// Name must be non-null, and a null library becomes empty, so e.g. (" cust ", null)
			// and ("CUST", "") are equal.
			this.Name = name.Trim().ToUpperInvariant();
            this.Library = (library ?? "").Trim().ToUpperInvariant();
		}

		public TableRef AsLogicalTableRef
		{
			get
			{
				return new TableRef(Name, null);
			}
		}

		public override int GetHashCode()
		{
			// Concatenation can give equal hashes for different refs, such as AB+C and A+BC;
			// Equals still tells them apart.
			return (Name + Library).GetHashCode();
		}

		public override bool Equals(object obj)
		{
			bool result = false;
			if (obj is TableRef)
			{
				TableRef r = (TableRef)obj;
				result = string.Compare(Name, r.Name, StringComparison.InvariantCultureIgnoreCase) == 0
					&& string.Compare(Library, r.Library, StringComparison.InvariantCultureIgnoreCase) == 0;
			}
			return result;
		}
	}

	class TableSearchConstraint
	{
		public TableSearchConstraint() { }

		public readonly static TableSearchConstraint None = new TableSearchConstraint();

		public class Alpha : TableSearchConstraint, IAlphaSearchConstraint
		{
			int index;

			public Alpha(int index)
			{
				this.index = index;
			}

			public int Index
			{
				get
				{
					return index;
				}
			}
		}

		public class NameIn : TableSearchConstraint
		{
			bool includeLogical = false;
			TableRef[] names;

			public NameIn(params TableRef[] names) : this(false, names)
			{
			}

			public NameIn(bool includeLogical, params TableRef[] names) : this(includeLogical, (IEnumerable<TableRef>)names)
			{
			}

			public NameIn(IEnumerable<TableRef> names) : this(false, names)
			{
			}

			public NameIn(bool includeLogical, IEnumerable<TableRef> names)
			{
				this.includeLogical = includeLogical;
				// Either way a new array is made, so later changes to the caller's list do not
				// reach the constraint.
				if (names is List<TableRef>)
				{
					this.names = ((List<TableRef>)names).ToArray();
				}
				else
				{
					List<TableRef> list = new List<TableRef>(names);
					this.names = list.ToArray();
				}
			}

			public bool IncludeLogical
			{
				get
				{
					return includeLogical;
				}
			}

			public TableRef[] Names
			{
				get
				{
					return names;
				}
			}
		}
	}
}
