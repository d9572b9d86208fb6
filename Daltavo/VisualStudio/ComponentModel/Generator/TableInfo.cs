/*
 * Builds, for one schema table or view, the descriptors of the generated types and members that
 * later code generation fills in. Configure reads the persistent object's names and creates types
 * in the context's primary and secondary namespaces, plus one property on the context type and one
 * on the data-set type. For a table it also creates the row type, the column container, the
 * original-value and expression interfaces, and one Column and one Relationship descriptor per
 * schema entry. For a view, the row-level getters go through BaseTableInfo to the TableInfo of its
 * base table. Utility turns an open generic CLR type into a CodeTypeReference with explicit type
 * arguments.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Resources;
using Daltavo.VisualStudio.ComponentModel.PersistentObjects;
using View = Daltavo.VisualStudio.ComponentModel.PersistentObjects.View;
using LorvaVel.EntityModel;

namespace Daltavo.VisualStudio.ComponentModel.Generator
{
	internal class TableInfo : PersistentObjectInfo
	{
		/// <summary>
		/// Configure assigns this before it builds the Column descriptors, because their
		/// constructors reach RowType and the other redirected getters through BaseTableInfo, which
		/// tests this field.
		/// </summary>
		public TableBase TableOrView;

		public Table AsTable
		{
			get
			{
				// This is a hard cast, so it throws InvalidCastException when the object is a
				// View; check TableOrView first.
				return (Table)TableOrView;
			}
		}

		public View AsView
		{
			get
			{
				// This is a hard cast, so it throws InvalidCastException when the object is a
				// Table.
				return (View)TableOrView;
			}
		}

		private CodeTypeInfo tableType;
		public CodeTypeInfo TableType
		{
			get { return this.tableType; }
		}

		private CodeTypeInfo tableTemplateType;
		public CodeTypeInfo TableTemplateType
		{
			get { return this.tableTemplateType; }
		}

		private CodeTypeInfo simpleColumnsType;
		public CodeTypeInfo SimpleColumnsType
		{
			get { return this.simpleColumnsType; }
		}

		private CodeTypeInfo simpleExprsType;
		public CodeTypeInfo SimpleExprsType
		{
			get { return this.simpleExprsType; }
		}

		private CodePropertyInfo contextMember;
		public CodePropertyInfo ContextMember
		{
			get { return this.contextMember; }
		}

		private CodePropertyInfo dataSetMember;
		public CodePropertyInfo DataSetMember
		{
			get { return this.dataSetMember; }
		}

		/// <summary>
		/// Holds the descriptor of the "Instance" field that Configure creates on the template
		/// type, initialised with a new object of that type.
		/// </summary>
		private CodeFieldInfo viewTemplateInstance;
		public CodeFieldInfo ViewTemplateInstance
		{
			get
			{
				return this.viewTemplateInstance;
			}
		}

		// These are only used for tables; views use the ones of their base table
		private CodeTypeInfo tableTemplateBaseType;

		private CodeTypeInfo columnContainerType;

		private CodeTypeInfo rowType;

		private CodeTypeInfo orgValueContainerType;

		private CodeTypeInfo expressionContainerType;

		private CodeTypeReference columnTypeRef;

		/// <summary>
		/// Resolves to this for a table; for a view it resolves to the TableInfo that Context holds
		/// for the view's BaseTable, and the getters below use that one.
		/// </summary>
		private TableInfo BaseTableInfo
		{
			get
			{
				TableInfo baseTableInfo = this;
				View asView = this.TableOrView as View;
				if (asView != null)
				{
					Table baseTable = asView.BaseTable;
					baseTableInfo = this.Context.GetInfo<TableInfo>(baseTable);
				}

				return baseTableInfo;
			}
		}

		// Only used for concrete types ( tables ). They should inherit from
		// the below.
		public CodeTypeInfo TableTemplateBaseType
		{
			get { return this.BaseTableInfo.tableTemplateBaseType; }
		}

		public CodeTypeInfo ColumnContainerType
		{
			get { return this.BaseTableInfo.columnContainerType; }
		}

		// Only used for concrete types (tables). Views use the row type
		// of their base table.
		public CodeTypeInfo RowType
		{
			get { return this.BaseTableInfo.rowType; }
		}

		public CodeTypeInfo OrgValueContainerType
		{
			get { return this.BaseTableInfo.orgValueContainerType; }
		}

		public CodeTypeInfo ExpressionContainerType
		{
			get { return this.BaseTableInfo.expressionContainerType; }
		}

		public CodeTypeReference ColumnTypeRef
		{
			get { return this.BaseTableInfo.columnTypeRef; }
		}

		// Unconditionally refers to the template instance of the base table.

		public CodeFieldInfo ViewTemplateBaseInstance
		{
			get
			{
				return this.BaseTableInfo.viewTemplateInstance;
			}
		}

		private string pluralName;
		public string PluralName
		{
			get { return this.pluralName; }
		}

		public CodeTypeReference ColumnTypeRefSpecific(Type fieldType)
		{
			// Builds LorvaVel.EntityModel.Column with two type arguments, this table's row type
			// and the given field type. It reads the rowType field directly, so it does not go
			// through BaseTableInfo.
			return Utility.GetCodeTypeReference(typeof(LorvaVel.EntityModel.Column), this.rowType.Reference, new CodeTypeReference(fieldType));
		}

		// Column names in order as they appear in the schema
		private Column[] columns;
		public Column[] Columns
		{
			get { return this.BaseTableInfo.columns; }
		}

		private Relationship[] relationships;
		public Relationship[] Relationships
		{
			get { return this.BaseTableInfo.relationships; }
		}

		/// <summary>
		/// Fills every descriptor field. The steps run in this order because the Column and
		/// Relationship constructors create properties on RowType, ColumnContainerType, the
		/// interfaces and TableTemplateBaseType, which must already exist.
		/// </summary>
		protected override void Configure()
		{
			TableBase table = this.PersistentObject as TableBase;
			Context context = this.Context;

			// For names, etc.
			string pluralName = table.ListName;
			// ListName is trimmed, and a blank result counts as missing. For example, "  " trims
			// to "", becomes null and falls back to LocalName.
			if (pluralName != null)
			{
				pluralName = pluralName.Trim();
				if (pluralName == "")
				{
					pluralName = null;
				}
			}
			if (pluralName == null)
			{
				pluralName = table.LocalName;
			}
			this.pluralName = pluralName;

			// Type names are LocalName plus a suffix. For example, LocalName "Customer" gives
			// CustomerTable, CustomerTableTemplate, CustomerCols and CustomerExprs.
			this.tableType = context.SecondaryNamespace.CreateType(table.LocalName + "Table");
			this.tableTemplateType = context.SecondaryNamespace.CreateType(table.LocalName + "TableTemplate");
			this.viewTemplateInstance = this.TableTemplateType.CreateField("Instance", this.TableTemplateType, Expr.CreateObj(this.TableTemplateType));

			// The context property is named by the plural name and typed as the table type.
			this.contextMember = context.ContextType.CreateProperty(pluralName, this.TableType);
			this.simpleColumnsType = context.PrimaryNamespace.CreateType(table.LocalName + "Cols");
			this.simpleExprsType = context.PrimaryNamespace.CreateType(table.LocalName + "Exprs");

			this.TableOrView = table;

			// Only tables get their own row, container and template-base types. Views keep these
			// fields null and read their base table's fields instead.
			if (table is Table)
			{
				Table t = (Table)table;
				this.columnContainerType = context.SecondaryNamespace.CreateType(t.LocalName + "Columns");
				this.rowType = context.PrimaryNamespace.CreateType(t.LocalName);
				this.orgValueContainerType = context.SecondaryNamespace.CreateInterface(t.LocalName + "OriginalValues");
				this.expressionContainerType = context.SecondaryNamespace.CreateInterface(t.LocalName + "Expressions");

				this.tableTemplateBaseType = context.SecondaryNamespace.CreateAbstract(t.LocalName + "TableTemplateBase");
				// This is the non-specific column reference: Column closed over the row type
				// alone.
				this.columnTypeRef = Utility.GetCodeTypeReference(typeof(LorvaVel.EntityModel.Column), this.rowType.Reference);

				List<Column> columnList = new List<Column>();
				foreach (PersistentObjects.Column column in t.Columns)
				{
					// Each Column descriptor is built from one schema column, in schema order, and
					// adds its properties to the types created above.
					columnList.Add(new Column(this,
						column));
				}
				this.columns = columnList.ToArray();

				List<Relationship> relationshipList = new List<Relationship>();
				foreach (PersistentObjects.Relationship relation in t.Relationships)
				{
					relationshipList.Add(new Relationship(context, this, relation));
				}
				this.relationships = relationshipList.ToArray();
			}

			// Pretty much all table properties are the Table content (RowsType).
			CodeTypeReference contentType = Utility.GetCodeTypeReference(typeof(DataSetObjectList<>), this.RowType);
			// The data-set property holds DataSetObjectList closed over RowType. For a view, that
			// is the base table's row type.
			this.dataSetMember = context.DataSetType.CreateProperty(pluralName, contentType);
		}

		/// <summary>
		/// Closes a generic expression type over RowType. For example, StringExpression&lt;&gt;
		/// becomes StringExpression with the row type as its argument.
		/// </summary>
		public CodeTypeReference ExpressionTypeRef(Type type)
		{
			return Utility.GetCodeTypeReference(type, this.RowType);
		}

		public class Column
		{
			/// <summary>
			/// Creates this column's properties: a row property with the field's CLR type, a
			/// container property typed as the specific column reference, an interface property for
			/// the original value with an unnamed row property implementing it, and an expression
			/// interface property with an unnamed template-base property implementing it.
			/// </summary>
			public Column(TableInfo tableInfo,
				PersistentObjects.Column column)
			{
				this.persistentObject = column;

				string tableColumnName = this.PersistentObject.LocalName;

				// Column used to select a specific column in a specific table
				PersistentObjects.Field field = this.PersistentObject.Field;
				this.rowMember = tableInfo.RowType.CreateProperty(tableColumnName, field.CLRDataType);

				// Column container (used for finding all columns in a table)
				this.columnContainerMember = tableInfo.ColumnContainerType.CreateProperty(tableColumnName,
					tableInfo.ColumnTypeRefSpecific(column.Field.CLRDataType));

				// Original value container
				this.orgValueContainerMember = tableInfo.OrgValueContainerType.CreateProperty(tableColumnName, field.CLRDataType);
				// No name is passed here; the property is tied to the original-value interface
				// member through Implements.
				this.orgValueImplMember = tableInfo.RowType.CreateProperty(null, field.CLRDataType);
				this.orgValueImplMember.Implements(this.orgValueContainerMember);

				Type exprType = this.GetExpressionType(column);
				this.columnExpressionType = tableInfo.ExpressionTypeRef(exprType);

				// Expression container (used for finding all expressions in a table)
				this.exprContainerMember = tableInfo.ExpressionContainerType.CreateProperty(tableColumnName, this.columnExpressionType);
				// The implementation sits on the table template base type, so every template
				// derived from it shares the column expressions.
				this.exprImplMember = tableInfo.TableTemplateBaseType.CreateProperty(null, tableInfo.ExpressionTypeRef(exprType));
				this.exprImplMember.Implements(this.exprContainerMember);
			}

			// all column member functions are allocated on the appropriate TableInfo

			private CodePropertyInfo columnContainerMember;
			public CodePropertyInfo ColumnContainerMember
			{
				get { return this.columnContainerMember; }
			}

			private CodePropertyInfo exprContainerMember;
			public CodePropertyInfo ExprContainerMember
			{
				get { return this.exprContainerMember; }
			}

			private CodePropertyInfo orgValueContainerMember;
			public CodePropertyInfo OrgValueContainerMember
			{
				get { return this.orgValueContainerMember; }
			}

			private CodePropertyInfo exprImplMember;
			public CodePropertyInfo ExprImplMember
			{
				get { return this.exprImplMember; }
			}

			private CodePropertyInfo orgValueImplMember;
			public CodePropertyInfo OrgValueImplMember
			{
				get { return this.orgValueImplMember; }
			}

			private CodePropertyInfo rowMember;
			public CodePropertyInfo RowMember
			{
				get { return this.rowMember; }
			}

			// TableInfo.Column 's alias for PersistentObject
			private PersistentObjects.Column persistentObject;
			public PersistentObjects.Column PersistentObject
			{
				get { return this.persistentObject; }
			}

			private CodeTypeReference columnExpressionType;
			public CodeTypeReference ColumnExpressionType
			{
				get { return this.columnExpressionType; }
			}

			/// <summary>
			/// Picks the open generic expression type from the field's effective data type. For
			/// DateTime, the field type further chooses Date, Time or DateTime expressions. Every
			/// data type not listed maps to NumberExpression.
			/// </summary>
			private Type GetExpressionType(PersistentObjects.Column column)
			{
				Type exprType = null;
				PersistentObjects.Field field = column.Field;
				switch (field.EffectiveDataType)
				{
					case LorvaVel.EntityModel.DataType.String:
						exprType = typeof(StringExpression<>);
						break;

					case LorvaVel.EntityModel.DataType.DateTime:
						switch (column.Field.FieldType)
						{
							case SchemaModel.FieldType.Date:
								exprType = typeof(DateExpression<>);
								break;

							case SchemaModel.FieldType.Time:
								exprType = typeof(TimeExpression<>);
								break;

							case SchemaModel.FieldType.Datetime:
								exprType = typeof(DateTimeExpression<>);
								break;
						}
						break;
					case LorvaVel.EntityModel.DataType.Boolean:
						exprType = typeof(BooleanExpression<>);
						break;

					default:
						exprType = typeof(NumberExpression<>);
						break;
				}

				return exprType;
			}
		}

		public class Relationship
		{
			// Pointer to TableInfo.Relationship 's PersistentObject
			private readonly PersistentObjects.Relationship persistentObject;
			public PersistentObjects.Relationship PersistentObject
			{
				get { return this.persistentObject; }
			}

			private CodeTypeInfo subListType;
			public CodeTypeInfo SubListType
			{
				get { return this.subListType; }
			}

			// Exists both for read and write; returns an XXList object
			// that contains all the columns.
			private CodePropertyInfo member;
			public CodePropertyInfo Member
			{
				get { return this.member; }
			}

			/// <summary>
			/// Creates the list type for the relationship and a row property of that type named
			/// after the relationship.
			/// </summary>
			public Relationship(Context context,
				TableInfo tableInfo,
				PersistentObjects.Relationship relationship)
			{
				this.persistentObject = relationship;

				// Get the _member type
				string relationshipListTypeName = tableInfo.TableOrView.LocalName + "_" + relationship.LocalName + "List";
				// The name joins the table name, the relationship name and "List". For example,
				// table "Order" with relationship "Lines" gives "Order_LinesList".
				this.subListType = context.SecondaryNamespace.CreateType(relationshipListTypeName);

				string memberName = relationship.LocalName;
				this.member = tableInfo.RowType.CreateProperty(memberName, this.SubListType);
			}
		}
	}

	static class Utility
	{
		public static string NonGenericName(Type genericType)
		{
			// FullName of an open generic type ends in a backtick and its arity, such as "`1".
			// Cutting at the backtick leaves the plain full name; non-generic names pass through
			// unchanged.
			string name = genericType.FullName;
			int idx = name.IndexOf("`");
			if (idx >= 0)
			{
				name = name.Substring(0, idx);
			}
			return name;
		}

		/// <summary>
		/// The CodeTypeReference constructor that takes a name and type arguments makes a generic
		/// reference, so the arguments replace the stripped arity.
		/// </summary>
		public static CodeTypeReference GetCodeTypeReference(Type genericType, params CodeTypeReference[] parameters)
		{
			return new CodeTypeReference(Utility.NonGenericName(genericType), parameters);
		}
	}
}
