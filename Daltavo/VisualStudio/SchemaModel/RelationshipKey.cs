/*
 * Represents one condition of a relationship: a child key column equated to a link, which is a
 * parent column, a literal value or a system variable, chosen from the key expression's type.
 * ToString renders the pair as Table.Column = link and also serves as the display name. The unique
 * key combines the relationship's key with the child column's key.
 */
using Daltavo.VisualStudio.Localizable;

namespace Daltavo.VisualStudio.SchemaModel
{
	class RelationshipKey : SchemaObject
	{
		readonly RelationshipLink link;
		readonly KeyColumn childColumn;

		public RelationshipKey(Relationship parent, KeyColumn childColumn,
			object keyExprValue, ExpressionType keyExprType, FieldNameToColumnDictionary columnDict) : this(parent, childColumn)
		{
			// Field expressions name a parent column that is looked up in columnDict, and string
			// and number values share ValueLink; any other expression type leaves link null.
			switch (keyExprType)
			{
				case ExpressionType.Field:
					Column c = columnDict[(string)keyExprValue];
					link = new ParentColumnLink(c);
					break;
				case ExpressionType.StringValue:
				case ExpressionType.NumberValue:
					link = new ValueLink(keyExprValue);
					break;
				case ExpressionType.Variable:
					link = new VariableLink((SystemVariable)keyExprValue);
					break;
			}
		}

		/// <keyword term="Unique key" />
        /// <include file="..\Documents\ObjectIdentification.xml" path="docs/item[@name='RelationshipKey_UniqueKey']/*" />
		public override string UniqueKey
		{
			get
			{
				return CreateUniqueKey("RelationshipKey", Parent.UniqueKey, ChildColumn.UniqueKey);
			}
		}

		RelationshipKey(Relationship parent, KeyColumn childColumn) : base(parent)
		{
			this.childColumn = childColumn;
		}

		public override string ToString()
		{
			// E.g. child column ORDERS.CUSTNO linked to parent CUSTOMER.ID gives ORDERS.CUSTNO =
			// CUSTOMER.ID, and a string value ABC gives ORDERS.CUSTNO = 'ABC'.
			string fmt = "{0}.{1} = {2}";
			return string.Format(fmt, ChildColumn.Parent.Name, ChildColumn.BaseColumn.Name, Link);
		}

		public override string DisplayClassName
		{
			get
			{
				return Resources.DispRelationshipKey;
			}
		}

		public override string DisplayObjectName
		{
			get
			{
				return ToString();
			}
		}

		public RelationshipLink Link
		{
			get
			{
				return link;
			}
		}

		public KeyColumn ChildColumn
		{
			get
			{
				return childColumn;
			}
		}


		public abstract class RelationshipLink
		{
			protected RelationshipLink() { }
		}

		public class ParentColumnLink : RelationshipLink
		{
			readonly Column parentColumn;

			public ParentColumnLink(Column parentColumn)
			{
				this.parentColumn = parentColumn;
			}

			public Column ParentColumn
			{
				get
				{
					return parentColumn;
				}
			}
			
			public override string ToString()
			{
				return ParentColumn.Parent.Name + "." + ParentColumn.Name;
			}
		}

		public class ValueLink : RelationshipLink
		{
			readonly object value;

			public ValueLink(object value)
			{
				this.value = value;
			}

			public object Value
			{
				get
				{
					return value;
				}
			}

			public override string ToString()
			{
				// Only strings get quotes, so the number 5 prints bare; a null value makes
				// ToString throw.
				string v = Value.ToString();
				if (Value is string)
				{
					v = "'" + v + "'";
				}
				return v;
			}
		}

		public class VariableLink : RelationshipLink
		{
			readonly SystemVariable variable;

			public VariableLink(SystemVariable variable)
			{
				this.variable = variable;
			}

			public SystemVariable Variable
			{
				get
				{
					return variable;
				}
			}

			public override string ToString()
			{
				// A variable prints with a leading asterisk, e.g. a variable USER prints as *USER.
				return "*" + variable.Name;
			}
		}
	}
}
