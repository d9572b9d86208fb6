/*
 * Loads a table's columns, key fields, relationships and logical tables by calling remote
 * functions through the session, each given this table's physical name and library. Every loader
 * follows the same steps: it builds LorvaVel fields, binds them to working lists, passes the name
 * and library, calls the function, and then reads the list rows back through the same field
 * objects into the register the base class handed in. Rows become results only when the return
 * code is "OK"; otherwise the register stays empty. The base Table decides when these loaders run
 * and caches what they produce.
 */
#region Namespace Imports
using System;
using System.Collections.Generic;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel.DaltavoParser;
using LorvaVel;
#endregion

namespace Daltavo.VisualStudio.SchemaModel.Raw
{
	using FieldType = LorvaVel.FieldType;
	internal class Table: Daltavo.VisualStudio.SchemaModel.Table
	{
		#region Constructors

		/// <summary>
		/// The library argument is what every remote call below sends as the file's library.
		/// physicalLibraryName goes to the base, which uses it for display and the unique key.
		/// </summary>
		public Table(Schema repository, string name, string physicalName, string library, string description, string physicalLibraryName): base(repository, name, physicalName, description, physicalLibraryName)
		{
			this.library = library;
		}

		public Table(Schema repository, string name, string alternateName, string physicalName, string physicalAlternateName, string library, string description, string physicalLibraryName): base(repository, name, alternateName, physicalName, physicalAlternateName, description, physicalLibraryName)
		{
			this.library = library;
		}
		#endregion

		#region Fields

		readonly string library;
		#endregion

		#region Methods

		/// <summary>
		/// Fills all three registers from one call. Each returned field name becomes its own column
		/// name, and its one-letter type code picks a column type. Names coded "K" are collected as
		/// keys and then resolved to full Field objects in a single repository search.
		/// </summary>
		protected override void GetColumns(ColumnNameToFieldNameRegister result, KeyFieldRegister keyFieldResult, FieldNameToTypeRegister fieldTypeResult)
		{
			var function = Session.Function("LOSY052");
			var filnam = Util.Field<string>("FILNAM", FieldType.Alpha, 10);
			var fillib = Util.Field<string>("FILLIB", FieldType.Alpha, 10);
			var fldname = Util.Field<string>("FLDNAME", FieldType.Alpha, 10);
			var fldtype = Util.Field<string>("FLDTYPE", FieldType.Alpha, 1);
			var retcode = Util.Field<string>( "RETCODE", FieldType.Alpha, 2 );
			// These fields both define the list's layout and receive each row, so after every
			// GetFirstRecord or GetNextRecord they hold the current row's values.
			var inArguments = new LorvaVel.Field[]{fldname, fldtype};
			var list1 = function.WorkingList("LIST_OUT", 9999, inArguments);
			filnam.Value = PhysicalName;
			fillib.Value = library;

			function.PassFields(new LorvaVel.Field[]{filnam, fillib});
			function.ReceiveFields(new LorvaVel.Field[]{retcode});
			function.Call();
            ExceptionHelper.ThrowOnFail( function ); 
			// Any other return code leaves all three registers empty.
			if(retcode.Value == "OK")
			{
				var keyFieldNames = new List<string>();
				bool keepGoing = list1.GetFirstRecord(inArguments);
				while (keepGoing)
				{
					var name1 = fldname.ValueAsString();
					var fieldType = fldtype.ValueAsString();
					result[name1] = name1;
					// Example: "R" gives VirtualRead and "B" gives VirtualReadWrite, while "K" and
					// any unlisted code fall to Real, so a key field is always a real column.
					switch(fieldType)
					{
						case "V": case "R":
							fieldTypeResult[name1] = ColumnType.VirtualRead;
							break;
						case "W":
							fieldTypeResult[name1] = ColumnType.VirtualWrite;
							break;
						case "B":
							fieldTypeResult[name1] = ColumnType.VirtualReadWrite;
							break;
						default:
							fieldTypeResult[name1] = ColumnType.Real;
							break;
					}
					if (fieldType == "K")
					{
						keyFieldNames.Add(name1);
					}
					keepGoing = list1.GetNextRecord(inArguments);
				}
				var fields1 = new FieldSearchInfo();
				fields1.Constraint= new FieldSearchConstraint.NameIn(keyFieldNames.ToArray());
				fields1.RetrieveExtended = true;
				// The order in which the repository returns the fields becomes the key order that
				// IsKeyColumn reports and GetKeyColumns follows.
				foreach(Field field in Repository.GetFields(fields1))
				{
					keyFieldResult.Add(field);
				}
			}
		}

		/// <summary>
		/// Header rows describe each relationship and its target file, and detail rows hold key
		/// expressions as text. A header's start and end select a 1-based, inclusive run of detail
		/// rows. Each expression in that run supplies the value for the target's key column at the
		/// same position.
		/// </summary>
		protected override void GetRelationships(RelationshipRegister result)
		{
			var function = Session.Function("LOSY053");
			var accnameField = Util.Field<string>("ACCNAME", FieldType.Alpha,10);
			var filnamField = Util.Field<string>("FILNAM", FieldType.Alpha, 10);
			var fillibField = Util.Field<string>("FILLIB", FieldType.Alpha, 10);
			var accdescField = Util.Field<string>("ACCDESC", FieldType.Alpha, 40);
			var accstartField = Util.Field<string>("ACCSTART", FieldType.Alpha, 5);
			var accendField = Util.Field<string>("ACCEND", FieldType.Alpha, 5);
			var accdetField = Util.Field<string>("ACCRFLD", FieldType.Alpha, 20);
			var maxrecField = Util.Field<string>("MAXREC", FieldType.Alpha, 1);
			var retcode = Util.Field<string>("RETCODE", FieldType.Alpha, 2 );

			var hdrFields = new LorvaVel.Field[]{accnameField, filnamField, accdescField, maxrecField, accstartField, accendField, fillibField};
			var detFields = new LorvaVel.Field[]{accdetField};
			var list1 = function.WorkingList("OUT_HDR", 9999, hdrFields);
			var list2 = function.WorkingList("OUT_DET", 9999, detFields);

			filnamField.Value = this.PhysicalName;
			fillibField.Value = library;
			function.PassFields(new LorvaVel.Field[]{filnamField, fillibField});
			function.ReceiveFields(new LorvaVel.Field[]{retcode});
			function.Call();
            ExceptionHelper.ThrowOnFail( function ); 
			if(retcode.Value == "OK")
			{
				// Get the detail records
				var detailExpressions = new List<Expression>();
				var parser = new Parser();
				// Every detail row is parsed before the headers are read, because header ranges
				// index into this list by position.
				bool keepGoing = list2.GetFirstRecord(detFields);
				while (keepGoing)
				{
					var accdet = accdetField.ValueAsString();
					var expression = parser.ParseExpression(accdet);
					detailExpressions.Add(expression);
					keepGoing = list2.GetNextRecord(detFields);
				}
				// Collect the header records
				var tableRefs = new List<string[]>();
				var fileIds = new List<TableRef>();
				{
					bool keepGoing1 = list1.GetFirstRecord(hdrFields);
					while (keepGoing1)
					{
						var fileId = filnamField.ValueAsString();
						var fileLibrary = fillibField.Value.Trim();
						// A blank library or "*FIRST" falls back to this table's own library, both
						// for the table lookup and for the stored reference.
						if (fileLibrary.Length == 0 || fileLibrary == "*FIRST")
						{
							fileLibrary = library;
						}
						fileIds.Add(new TableRef(fileId, fileLibrary));
						// The slots are 0 file, 1 description, 2 start, 3 end, 4 name, 5 library
						// and 6 MAXREC, and the unpacking below reads them by the same indexes.
						var item = new string[]{fileId, accdescField.ValueAsString(), accstartField.ValueAsString(), accendField.ValueAsString(), accnameField.ValueAsString(), fileLibrary, maxrecField.Value};
						tableRefs.Add(item);
						keepGoing1 = list1.GetNextRecord(hdrFields);
					}
				}
				// Now load the tables that are used in the relationships
				var constraint = new TableSearchConstraint.NameIn(true, fileIds);
				TableDictionary tables = new TableDictionary(Repository.GetTables(constraint));
				// Now create the relationships
				foreach(string[] item1 in tableRefs)
				{
					string fileId = item1[0];
					string desc = item1[1];
					int begin = int.Parse(item1[2]);
					int end = int.Parse(item1[3]);
					string name = item1[4];
					string fileLibrary = item1[5];
					string type = item1[6];

					// A start of 0 or less creates no relationship.
					if (begin > 0)
					{
						var reference = new TableRef(fileId, fileLibrary);
						var file = tables[reference];
						// When the reference matches neither a table nor a logical table, the
						// header is dropped.
						if (file == null)
						{
							file = tables[reference.AsLogicalTableRef];// Try logical
						}
						if (file != null)
						{
							var section = new List<Expression>();
							var fields = new List<string>();
							// Example: begin 3 and end 5 take detail indexes 2, 3 and 4. Names
							// from field expressions are collected so that those columns of this
							// table can be resolved for the keys.
							for(int i = begin - 1; i < end; ++i)
							{
								var exp = detailExpressions[i];
								section.Add(exp);
								if (exp is FieldExpression)
								{
									var fieldExp = (FieldExpression)exp;
									fields.Add(fieldExp.Name);
								}
							}
							var fieldConstraint = new ColumnSearchConstraint.FieldNameIn(fields);
							var fieldRegister = new FieldNameToColumnDictionary(GetColumns(fieldConstraint));
							// Create the relationship
							var schema = this.GetAncestor<Daltavo.VisualStudio.SchemaModel.Schema>();
							// MAXREC "N" (any number of records) gives a one-to-many relationship; any other value gives
							// one-to-one.
							var relationship = new Relationship(name, this, file, desc, type == "N" ? RelationshipType.Many : RelationshipType.One);
							// Then create the keys
							var columns = Daltavo.Util.Utility.ToArray(file.GetKeyColumns());
							int i1 = 0;
							foreach(Expression expression in section)
							{
								var column = columns[i1++];
								object value;
								ExpressionType type1;
								schema.ProcessExpression(expression, out value, out type1);
								var key = new RelationshipKey(relationship, column, value, type1, fieldRegister);
								relationship.AddKey(key);
							}
							result[relationship.Name] = relationship; 
						}
					}
				}
			}
		}

		/// <summary>
		/// Each view row carries a name, long name, description and a start/end range. The field
		/// list is one flat run of physical field names, and each view takes the 1-based, inclusive
		/// slice that its range gives.
		/// </summary>
		protected override void  GetLogicalTables(LogicalTableRegister result)
		{
			var function = Session.Function("LOSY54A");
			var filenameField = Util.Field<string>("LOSY054A_FileIdentifier", FieldType.Alpha, 10);
			var filelibField = Util.Field<string>("LOSY054A_FileLibrary", FieldType.Alpha, 10);
			var descField = Util.Field<string>("LOSY054A_TempDescription", FieldType.Alpha, 40);
			var startField = Util.Field<string>("LOSY054A_TempStart", FieldType.Alpha, 5);
			var endField = Util.Field<string>("LOSY054A_TempEnd", FieldType.Alpha, 5);
			var nameField = Util.Field<string>("LOSY054A_TempName", FieldType.Alpha, 10);
			var lnameField = Util.Field<string>("LOSY054A_TempLongName", FieldType.NVarchar, 256);
			var retcodeField = Util.Field<string>("LOSY054A_ReturnCode", FieldType.Alpha, 2 );

			var outArgs = new LorvaVel.Field[]{nameField, lnameField, descField, startField, endField};
			var inArgs = new LorvaVel.Field[]{nameField};
			var list1 = function.WorkingList("LIST_LV", 9999, outArgs);
			// nameField belongs to both lists, so the field-name list is read to the end before
			// the view list is read; interleaved reads would overwrite each other's names.
			var list2 = function.WorkingList("LIST_LVDT", 9999, inArgs);
			list1.ClearList();
			list2.ClearList();

			filenameField.Value = this.PhysicalName;
			filelibField.Value = this.library;
			function.PassFields(new LorvaVel.Field[]{filenameField, filelibField});
			function.ReceiveFields(new LorvaVel.Field[]{retcodeField});
			function.Call();
            ExceptionHelper.ThrowOnFail( function );
			var physFieldNames = new List<string>();
			var keepGoing = list2.GetFirstRecord(inArgs);
			while (keepGoing)
			{
				var physicalField = nameField.ValueAsString();
				physFieldNames.Add(physicalField);
				keepGoing = list2.GetNextRecord(inArgs);
			}
			if(retcodeField.Value == "OK")
			{

				var keepGoing1 = list1.GetFirstRecord(outArgs);
				while (keepGoing1)
				{
					var name = nameField.ValueAsString();
					var lname = lnameField.ValueAsString();
					var desc = descField.ValueAsString();
					var start = int.Parse(startField.ValueAsString());
					var end = int.Parse(endField.ValueAsString());
					var physFields = new List<string>();
					// Example: start 2 and end 4 take the physical fields at indexes 1 to 3, and
					// start 0 gives a view with no fields.
					if (start > 0)
					{
						for(int i = start - 1; i < end; ++i)
						{
							var physField = physFieldNames[i];
							physFields.Add(physField);
						}
					}
					// The view's name and long name also serve as its physical names.
					var view = new View(Repository, name, lname, name, lname, desc, this, physFields.ToArray());

					result[view.Name] = view;
					keepGoing1 = list1.GetNextRecord(outArgs);
				}
			}
		}
		#endregion
	}
}
