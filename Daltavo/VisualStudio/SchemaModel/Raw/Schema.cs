/*
 * Loads schema metadata (tables, the physical tables behind logical ones, fields, system
 * variables, functions, multilingual variables and languages) by calling named server functions
 * through the LorvaVel field and list API. Each loader turns the returned list entries into model
 * objects stored in the caller's cache or map. Each loader follows the same steps: create typed
 * fields, bind them into input and output lists, set the passed and received fields, then call and
 * check the result with ExceptionHelper.ThrowOnFail. Most loaders repeat the call while the
 * call-level return code is "OV" and send back a received "last" marker so the next call
 * continues; "OK" ends that loop, and any other code ends it with nothing more added. Map results
 * are keyed by upper-cased names, so a later entry with the same key replaces an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorvaVel;
using LorvaVel.EntityModel;
using System.Windows.Forms;
using Daltavo.Util;
using Utility = Daltavo.Util.Utility;

namespace Daltavo.VisualStudio.SchemaModel.Raw
{
    internal class Schema : SchemaModel.Schema
    {
        /// <summary>
        /// Cache for CurrentLanguage. It stays null until a language matching Server.Language is
        /// found, so when none matches, every access searches again and returns null.
        /// </summary>
        private Language currentLanguage = null;
        public override Language CurrentLanguage
        {
            get
            {
                if(currentLanguage == null)
                {
                    // Both sides are trimmed and upper-cased before comparing, so a server
                    // language of " eng" matches a language named "ENG".
                    var language = Server.Language.Trim().ToUpperInvariant();
                    foreach (var l in GetLanguages())
                    {
                        if (language == l.Name.ToUpperInvariant().Trim())
                        {
                            currentLanguage = l;
                            break;
                        }
                    }
                }
                    
                return currentLanguage;
            }
        }

        public Schema(Server parent, string name)
            : base(parent, name)
        {
        }

        protected override void GetTables(TableSearchConstraint.NameIn constraint, TableCache result)
        {
            // aLast is both passed and received below, so the marker returned by one call is sent
            // with the next, which is how an "OV" reply is continued.
            var function = Session.Function("LOSY51A");
            var aFileId = Util.Field<string>("LOSY051A_FileIdentifier", LorvaVel.FieldType.Alpha, 10);
            var aFileLib = Util.Field<string>("LOSY051A_FileLibrary", LorvaVel.FieldType.Alpha, 10);
            var aFileDescription = Util.Field<string>("LOSY051A_FileDescription", LorvaVel.FieldType.Alpha, 40);
            var aFound = Util.Field<string>("LOSY051A_Found", LorvaVel.FieldType.Alpha, 2);
            var aReturnAll = Util.Field<string>("LOSY051A_ReturnAll", LorvaVel.FieldType.Alpha, 1);
            var aLast = Util.Field<string>("LOSY051A_Last", LorvaVel.FieldType.Alpha, 10);
            var aReturnCode = Util.Field<string>("LOSY051A_ReturnCode", LorvaVel.FieldType.Alpha, 2);
            var aFileLongName = Util.Field<string>("LOSY051A_FileLongName", LorvaVel.FieldType.NVarchar, 256);

            var outFields = new LorvaVel.Field[] { aFileId, aFileLib, aFileDescription, aFound, aFileLongName };
            // One working list carries both directions. With a constraint it is filled with the
            // requested name and library pairs before the call, and after the call it holds the
            // matched tables in the same field layout.
            var list = function.WorkingList("LIST_OUT", 9999, outFields);

            // The defaults ask for every table from the start; a constraint switches aReturnAll to
            // "N" below.
            aLast.Value = "";
            aReturnAll.Value = "Y";

            list.ClearList();
            if (constraint != null)
            {
                aReturnAll.Value = "N";
                foreach (var name in constraint.Names)
                {
                    // Names and libraries are sent trimmed and upper-cased, and the output columns
                    // are blanked so no value from an earlier record goes out with the request.
                    aFileId.Value = name.Name.Trim().ToUpperInvariant();
                    aFileLib.Value = name.Library.Trim().ToUpperInvariant();
                    aFileDescription.Value = "";
                    aFound.Value = "";
                    aFileLongName.Value = "";
                    list.AddRecord(outFields);
                }
            }
            function.PassFields(aReturnAll, aLast);

            function.ReceiveFields(aReturnCode, aLast);
            bool moreData;
            do
            {
                function.Call();
                ExceptionHelper.ThrowOnFail(function);

                moreData = false;
                // Any code other than "OK" or "OV" ends the loop without adding tables and without
                // an exception, once ThrowOnFail has passed.
                if (aReturnCode.Value == "OK" || aReturnCode.Value == "OV")
                {
                    bool moveNext = list.GetFirstRecord(outFields);
                    while (moveNext)
                    {
                        // Records marked "ER" in the found column are skipped; every other record
                        // becomes a table.
                        if (aFound.Value != "ER")
                        {
                            // The identifier fills both the name and physical name slots, the long
                            // name fills both long-name slots, and the library fills both library
                            // slots.
                            var table = new Table(this, aFileId.ValueAsString(), aFileLongName.ValueAsString(), aFileId.ValueAsString(),
                                aFileLongName.ValueAsString(), aFileLib.ValueAsString(), aFileDescription.ValueAsString(),
                                aFileLib.ValueAsString());
                            var reference = new TableRef(table.Name, table.LibraryPhysicalName);
                            // Keyed by name and library physical name, so a table returned twice
                            // replaces the earlier entry.
                            result[reference] = table;
                        }
                        moveNext = list.GetNextRecord(outFields);
                    }
                    moreData = aReturnCode.Value == "OV";
                }
                // The list is emptied after every call, so a continuation call carries neither the
                // requested names nor the records just read.
                list.ClearList();
            } while (moreData);
        }

        /// <summary>
        /// The constraint must not be null, because its Names are enumerated directly. All names go
        /// out in one LOSY058 call with no continuation. Each entry comes back with a library and a
        /// type flag, and the entries flagged "Y" are then loaded through GetTables as name and
        /// library pairs.
        /// </summary>
        protected override System.Collections.Generic.ICollection<SchemaModel.Table> GetPhysicalOfLogicalTables(LogicalTableSearchConstraint.NameIn constraint)
        {
            var tables = new List<SchemaModel.Table>();
            var function = Util.Function("LOSY058");

            var fileIn = Util.Field<string>("FILEIN", LorvaVel.FieldType.Alpha, 10);
            var fileLib = Util.Field<string>("FILELIB", LorvaVel.FieldType.Alpha, 10);
            var fileType = Util.Field<string>("FILETYPE", LorvaVel.FieldType.Alpha, 1);
            var inFields = new LorvaVel.Field[] { fileIn, fileLib, fileType };
            var list = Util.List(function, "LIST", inFields);

            foreach (var name in constraint.Names)
            {
                fileIn.Value = name.Trim().ToUpperInvariant();
                // Library and type are sent empty; the call fills them in for each entry read back
                // below.
                fileLib.Value = "";
                fileType.Value = "";

                list.AddEntry();
            }
            function.Call();
            ExceptionHelper.ThrowOnFail(function);
            var oOfLTableNames = new List<TableRef>();
            while (list.MoveNext())
            {
                // Only entries flagged "Y" are kept, and for those the returned name and library
                // form the table reference.
                if (fileType.Value == "Y")
                {
                    var oOfLTableName = new TableRef(fileIn.Value, fileLib.Value);
                    oOfLTableNames.Add(oOfLTableName);
                }
            }
            // With no flagged entries, GetTables is not called and an empty list is returned.
            if (oOfLTableNames.Count > 0)
            {
                var tableConstraint = new TableSearchConstraint.NameIn(false, oOfLTableNames);
                foreach (var oOfLTable in GetTables(tableConstraint))
                {
                    // Only results of this namespace's Table type are added; any other schema
                    // tables from GetTables are dropped.
                    if (oOfLTable is Table)
                    {
                        tables.Add((Table)oOfLTable);
                    }
                }
            }
            return tables;
        }

        /// <summary>
        /// Shared by the field loader and the extended-info callback. It returns Field objects when
        /// includeCore is true, carrying extended info when includeExtended is also true, and bare
        /// FieldExtendedInfo objects when only includeExtended is true. The callers shown always
        /// set at least one flag. Null names asks for every field, paged by "OV"; otherwise the
        /// names are sent in batches.
        /// </summary>
        private ICollection<object> GetFields(IEnumerable<string> names, bool includeCore, bool includeExtended)
        {
            var function = Util.Function("LOSY56A");
            var call1InFieldIdField = Util.Field<string>("LOSY056A_FieldIdentifier", LorvaVel.FieldType.Alpha, 10);
            var call1FieldLongNameField = Util.Field<string>("LOSY056A_FieldLongName", LorvaVel.FieldType.NVarchar, 256);
            var call1FieldTypeField = Util.Field<string>("LOSY056A_FieldType", LorvaVel.FieldType.Alpha, 1);
            var call1FieldLengthField = Util.Field<int>("LOSY056A_FieldLength", LorvaVel.FieldType.Signed, 7, 0);
            var call1FieldDecPlacesField = Util.Field<int>("LOSY056A_FieldDecimalPlaces", LorvaVel.FieldType.Signed, 3, 0);
            var call1FieldDescriptionField = Util.Field<string>("LOSY056A_FieldDescription", LorvaVel.FieldType.Alpha, 40, true);
            var call1FieldReferenceFieldField = Util.Field<string>("LOSY056A_FieldReferenceField", LorvaVel.FieldType.Alpha, 10);
            var call1FieldEditcodeField = Util.Field<string>("LOSY056A_FieldEditCode", LorvaVel.FieldType.Alpha, 20, true);
            var call1FieldDefaultValueField = Util.Field<string>("LOSY056A_FieldDefaultValue", LorvaVel.FieldType.Alpha, 20, true);
            var call1FieldLabelField = Util.Field<string>("LOSY056A_FieldLabel", LorvaVel.FieldType.Alpha, 15, true);
            var call1FieldColumnHeading1Field = Util.Field<string>("LOSY056A_FieldColumnHeading1", LorvaVel.FieldType.Alpha, 20, true);
            var call1FieldColumnHeading2Field = Util.Field<string>("LOSY056A_FieldColumnHeading2", LorvaVel.FieldType.Alpha, 20, true);
            var call1FieldColumnHeading3Field = Util.Field<string>("LOSY056A_FieldColumnHeading3", LorvaVel.FieldType.Alpha, 20, true);
            var call1FieldInputAttributesField = Util.Field<string>("LOSY056A_FieldInputAttributes", LorvaVel.FieldType.Alpha, 40, true);
            var call1FieldKeyboardShiftField = Util.Field<string>("LOSY056A_FieldKeyboardShift", LorvaVel.FieldType.Alpha, 1, true);
            // Per-entry return code, read from each output list entry.
            var call1ReturnCodeField = Util.Field<string>("LOSY056A_ReturnCode", LorvaVel.FieldType.Alpha, 2);
            var call1GetAllFieldsField = Util.Field<string>("LOSY056A_GetAllFields", LorvaVel.FieldType.Alpha, 1);
            var call1TypeOfFieldInfoField = Util.Field<string>("LOSY056A_TypeOfFieldInfo", LorvaVel.FieldType.Alpha, 1);
            // Same remote name as the per-entry code, but this field is received as the call-level
            // return code that drives paging.
            var call1ReturnCodeField2 = Util.Field<string>("LOSY056A_ReturnCode", LorvaVel.FieldType.Alpha, 2);
            var call1LastFieldField = Util.Field<string>("LOSY056A_LastField", LorvaVel.FieldType.Alpha, 10);

            // Each output layout starts with the per-entry code, identifier and long name. The
            // core layout adds type, length, decimals, description and reference field; the
            // extended layout adds edit code, default, label, headings, input attributes and
            // keyboard shift; the all layout carries both.
            var pOutCore = new LorvaVel.Field[] { call1ReturnCodeField, call1InFieldIdField, call1FieldLongNameField, call1FieldTypeField, call1FieldLengthField, call1FieldDecPlacesField, call1FieldDescriptionField, call1FieldReferenceFieldField };
            var pOutExtended = new LorvaVel.Field[] { call1ReturnCodeField, call1InFieldIdField, call1FieldLongNameField, call1FieldEditcodeField, call1FieldDefaultValueField, call1FieldLabelField, call1FieldColumnHeading1Field, call1FieldColumnHeading2Field, call1FieldColumnHeading3Field, call1FieldInputAttributesField, call1FieldKeyboardShiftField };
            var pOutAll = new LorvaVel.Field[] { call1ReturnCodeField, call1InFieldIdField, call1FieldLongNameField, call1FieldTypeField, call1FieldLengthField, call1FieldDecPlacesField, call1FieldDescriptionField, call1FieldReferenceFieldField, call1FieldEditcodeField, call1FieldDefaultValueField, call1FieldLabelField, call1FieldColumnHeading1Field, call1FieldColumnHeading2Field, call1FieldColumnHeading3Field, call1FieldInputAttributesField, call1FieldKeyboardShiftField };

            var listIn = Util.List(function, "LIST_IN", new LorvaVel.Field[] { call1InFieldIdField });
            var listOutCore = Util.List(function, "LIST_OUT1", pOutCore);
            var listOutExtended = Util.List(function, "LIST_OUT2", pOutExtended);
            var listOutAll = Util.List(function, "LIST_OUT3", pOutAll);

            // "N" when names are given, which then travel in LIST_IN.
            call1GetAllFieldsField.Value = ((names != null) ? "N" : "Y");
            call1LastFieldField.Value = "";

            SchemaObject.LNList currentOutList = null;
            // The flag pair picks both the info type sent ("A", "E" or "C") and the single output
            // list read back.
            if (includeExtended && includeCore)
            {
                call1TypeOfFieldInfoField.Value = "A";
                currentOutList = listOutAll;
            }
            else if (includeExtended)
            {
                call1TypeOfFieldInfoField.Value = "E";
                currentOutList = listOutExtended;
            }
            else if (includeCore)
            {
                call1TypeOfFieldInfoField.Value = "C";
                currentOutList = listOutCore;
            }

            // call1LastFieldField is passed and received, so in all-fields mode each call resumes
            // where the previous reply stopped.
            function.PassFields(new LorvaVel.Field[] { call1GetAllFieldsField, call1TypeOfFieldInfoField, call1LastFieldField });
            function.ReceiveFields(new LorvaVel.Field[] { call1ReturnCodeField2, call1LastFieldField });
            // Iterate through names in batches
            System.Collections.Generic.IEnumerator<string> enumerator = null;
            if (names != null)
            {
                enumerator = names.GetEnumerator();
            }
            List<object> constructedObjects = new List<object>();

            // Without names the loop runs at least once. With an empty, non-null sequence of names
            // no call is made and an empty collection is returned.
            bool gotMoreNames = (enumerator != null) ? enumerator.MoveNext() : true;

            while (gotMoreNames)
            {
                // Reset in and out lists in case there are more names to process.
                listOutCore.Clear();
                listOutExtended.Clear();
                listOutAll.Clear();
                listIn.Clear();
                // With names, each call sends the next batch from the enumerator; 250 names, for
                // example, go out as 115, 115 and 20 in three calls.
                if (enumerator != null)
                {
                    // 115 is the maximum number of entries in the inbound list.
                    for (int i = 0; (i < 115) && gotMoreNames; ++i)
                    {
                        call1InFieldIdField.Value = enumerator.Current;
                        listIn.AddEntry();
                        // Advancing after each add keeps gotMoreNames true only while a name
                        // remains, which also ends the outer loop after the last batch.
                        gotMoreNames = enumerator.MoveNext();
                    }
                }
                function.Call();
                ExceptionHelper.ThrowOnFail(function);

                // In names mode, only the enumerator drives the loop and the return code is not
                // used for paging.
                if (enumerator != null)
                {
                    if (call1ReturnCodeField2.Value == "OV")
                    {
                        // Internal error, should never be more than the maximum names in a single batch.
                        throw new Exception("Internal error: IE10025");
                    }
                }
                else
                {
                    // In all-fields mode, "OV" keeps the loop going, and any other code ends it
                    // after this page is read.
                    gotMoreNames = (call1ReturnCodeField2.Value == "OV");
                }
                if (call1ReturnCodeField2.Value == "OK" || call1ReturnCodeField2.Value == "OV")
                {
                    // Reset returns to the start of the list before reading, and only the list
                    // that matches the requested info type is read.
                    currentOutList.Reset();
                    while (currentOutList.MoveNext())
                    {
                        // Entries whose own code is not "OK" are skipped.
                        if (call1ReturnCodeField.Value == "OK")
                        {
                            // Load the field into the Field collection
                            FieldExtendedInfo fieldExtendedInfo = null;
                            // Extended info is built first so it can be attached to the Field;
                            // when includeCore is false it is returned on its own.
                            if (includeExtended)
                            {
                                fieldExtendedInfo = new FieldExtendedInfo(call1FieldEditcodeField.Value, call1FieldDefaultValueField.Value,
                                    call1FieldLabelField.Value, call1FieldColumnHeading1Field.Value, call1FieldColumnHeading2Field.Value,
                                    call1FieldColumnHeading3Field.Value, call1FieldKeyboardShiftField.Value, call1FieldInputAttributesField.Value);
                            }
                            if (includeCore)
                            {
                                // The first character of the returned type code is cast to
                                // LorvaVel.FieldType; an empty type string would throw here, and a
                                // type that ConvertType maps to null would throw on type.Value.
                                FieldType? type = Field.ConvertType((LorvaVel.FieldType)call1FieldTypeField.ValueAsString()[0]);
                                // The extended info built above is null when includeExtended is
                                // false, and GetFieldExtendedInfo is handed to the Field alongside
                                // it.
                                var f = new Field(this, call1InFieldIdField.Value, call1FieldLongNameField.Value,
                                    call1InFieldIdField.Value, call1FieldLongNameField.Value, call1FieldDescriptionField.Value,
                                    type.Value, call1FieldLengthField.Value, call1FieldDecPlacesField.Value,
                                    call1FieldReferenceFieldField.Value, GetFieldExtendedInfo, fieldExtendedInfo);
                                constructedObjects.Add(f);
                            }
                            else if (fieldExtendedInfo != null)
                            {
                                constructedObjects.Add(fieldExtendedInfo);
                            }
                        }
                    }
                }
            }
            return constructedObjects;
        }

        /// <summary>
        /// obj must be a Field. A call with includeCore false and includeExtended true for that
        /// single name makes GetFields return only FieldExtendedInfo objects, which Utility.First
        /// then receives.
        /// </summary>
        private SchemaObjectExtendedInfo GetFieldExtendedInfo(SchemaObject obj)
        {
            var f = obj as Field;
            var names = new string[] { f.Name };
            var xInfo = Utility.First<object, FieldExtendedInfo>(GetFields(names, false, true));
            return xInfo;
        }

        protected override void GetFields(FieldSearchConstraint.NameIn constraint, bool includeExtended, Map<Field> result)
        {
            // A null constraint becomes null names, which asks GetFields for every field.
            var names = (constraint != null) ? constraint.Names : null;
            foreach (var obj in GetFields(names, true, includeExtended))
            {
                // The cast holds because includeCore is passed as true, so every object is a
                // Field; a repeated upper-cased name replaces the earlier entry.
                result[((Field)obj).Name.ToUpperInvariant()] = (Field)obj;
            }
        }

        protected override void GetFields(Map<Field> result, bool extendedInfo)
        {
            // Casting null selects the constraint overload, where a null constraint means all
            // fields.
            GetFields((FieldSearchConstraint.NameIn)null, extendedInfo, result);
        }

        protected override void GetSystemVariables(Map<SystemVariable> result, bool extendedInfo)
        {
            // Casting null selects the constraint overload, where a null constraint sends "Y" in
            // ALL_FLD.
            GetSystemVariables((SysVarSearchConstraint.NameIn)null, extendedInfo, result);
        }

        protected override void GetSystemVariables(SysVarSearchConstraint.NameIn constraint, bool extendedInfo, Map<SystemVariable> result)
        {
            // System variables come from LOSY061, paged by "OV" with lastVarField carrying the
            // continuation point.
            var function = Util.Function("LOSY061");

            var allFields = Util.Field<string>("ALL_FLD", LorvaVel.FieldType.Alpha, 1);
            var getVarField = Util.Field<string>("NAME_FLD", LorvaVel.FieldType.Alpha, 20);
            var descriptionField = Util.Field<string>("DESC_FLD", LorvaVel.FieldType.Alpha, 40);
            var retcFields = Util.Field<string>("RETC_FLD", LorvaVel.FieldType.Alpha, 2);
            var retcodeField = Util.Field<string>("RETCODE", LorvaVel.FieldType.Alpha, 2);
            var lastVarField = Util.Field<string>("LASTVAR", LorvaVel.FieldType.Alpha, 20);
            var derivedField = Util.Field<string>("DERV_FLD", LorvaVel.FieldType.Alpha, 1);
            var dataTypeField = Util.Field<string>("DTTP_FLD", LorvaVel.FieldType.Alpha, 1);
            var lengthField = Util.Field<int>("LENG_FLD", LorvaVel.FieldType.Packed, 3);
            var decimalField = Util.Field<int>("DEC_FLD", LorvaVel.FieldType.Packed, 1);
            var evalField = Util.Field<string>("EVAL_FLD", LorvaVel.FieldType.Alpha, 10);
            var evalTypeField = Util.Field<string>("EVTP_FLD", LorvaVel.FieldType.Alpha, 1);
            var pIn = new LorvaVel.Field[] { getVarField };
            var pOut = new LorvaVel.Field[] { getVarField, descriptionField, derivedField, dataTypeField, lengthField, decimalField, evalField, evalTypeField, retcFields };

            var listIn = Util.List(function, "LIST_IN", pIn);
            listIn.Clear();
            if (constraint != null)
            {
                allFields.Value = "N";
                foreach (var name in constraint.Names)
                {
                    // Names are trimmed, upper-cased and given a leading "*" when it is missing,
                    // so "date" and "*DATE" both become "*DATE".
                    string varName = name.Trim().ToUpperInvariant();
                    if (!varName.StartsWith("*"))
                    {
                        varName = "*" + varName;
                    }
                    getVarField.Value = varName;
                    listIn.AddEntry();
                }
            }
            else
            {
                allFields.Value = "Y";
            }
            // lastVarField starts empty and is both passed and received, so each "OV" reply's
            // marker goes out with the next call.
            lastVarField.Value = "";

            var listOut = Util.List(function, "LIST_OUT", pOut);

            function.PassFields(new LorvaVel.Field[] { allFields, lastVarField });
            function.ReceiveFields(new LorvaVel.Field[] { lastVarField, retcodeField });
            do
            {
                // The output list is cleared before each call, so only the current page is read.
                listOut.Clear();
                function.Call();
                ExceptionHelper.ThrowOnFail(function);

                if (retcodeField.Value == "OV" || retcodeField.Value == "OK")
                {
                    listOut.Reset();
                    while (listOut.MoveNext())
                    {
                        // Only entries whose own code is "OK" become variables.
                        if (retcFields.Value == "OK")
                        {
                            // Data type "N" means numeric and anything else means string; derived
                            // is true for "D", and the final argument is true when the evaluation
                            // type is "F". The returned name fills both the name slots.
                            var systemVariable = new SystemVariable(this, getVarField.Value,
                                getVarField.Value, descriptionField.Value,
                                (dataTypeField.Value == "N" ? SysVarDataType.Numeric : SysVarDataType.String),
                                lengthField.Value, decimalField.Value, derivedField.Value == "D",
                                evalField.Value, evalTypeField.Value == "F"
                            );
                            result[systemVariable.Name.ToUpperInvariant()] = systemVariable;
                        }
                    }
                }
                // The input list is emptied after each call, so continuation calls do not send the
                // requested names again.
                listIn.Clear();
            }
            while (retcodeField.Value == "OV");
        }

        protected override void GetFunctions(Map<SchemaModel.Function> result, bool extendedInfo)
        {
            // Casting null selects the constraint overload, where a null constraint sends "Y" for
            // all functions.
            GetFunctions((FunctionSearchConstraint.NameIn)null, extendedInfo, result);
        }

        protected override void GetFunctions(FunctionSearchConstraint.NameIn constraint, bool extendedInfo, Map<Daltavo.VisualStudio.SchemaModel.Function> result)
        {
            // LOSY55A returns functions spread over nine output lists. The last process and last
            // function are both passed and received, so an "OV" reply continues from that pair.
            var function = Session.Function("LOSY55A");

            var call1GetAllFunctionsField = Util.Field<string>("LOSY055A_GetAllFunctions", LorvaVel.FieldType.Alpha, 1);
            var call1ProcessIdField = Util.Field<string>("LOSY055A_ProcessIdentifier", LorvaVel.FieldType.Alpha, 10);
            var call1ProcessIdLongNameField = Util.Field<string>("LOSY055A_ProcessLongName", LorvaVel.FieldType.NVarchar, 256);
            var call1FunctionIdField = Util.Field<string>("LOSY055A_FunctionIdentifier", LorvaVel.FieldType.Alpha, 7);
            var call1FunctionIdLongNameField = Util.Field<string>("LOSY055A_FunctionLongName", LorvaVel.FieldType.NVarchar, 256);
            var call1FunctionIsRdmlxField = Util.Field<string>("LOSY055A_FunctionIsRdmlx", LorvaVel.FieldType.Alpha, 1);
            var call1FunctionDescription = Util.Field<string>("STD_DESCL", LorvaVel.FieldType.Alpha, 40);
            var call1FoundField = Util.Field<string>("LOSY055A_Found", LorvaVel.FieldType.Alpha, 2);
            var call1LastProcessField = Util.Field<string>("LOSY055A_LastProcess", LorvaVel.FieldType.Alpha, 10);
            var call1LastFunctionField = Util.Field<string>("LOSY055A_LastFunction", LorvaVel.FieldType.Alpha, 7);
            var call1ReturnCodeField = Util.Field<string>("LOSY055A_ReturnCode", LorvaVel.FieldType.Alpha, 2);

            var pOut = new LorvaVel.Field[] { call1ProcessIdField, call1ProcessIdLongNameField, call1FunctionIdField, call1FunctionIdLongNameField, call1FunctionDescription, call1FunctionIsRdmlxField, call1FoundField };
            var pIn = new LorvaVel.Field[] { call1ProcessIdField, call1FunctionIdField };

            var listIn = function.WorkingList("LIST_IN", 9999, pIn);
            // Nine lists named LST_OUT_1 to LST_OUT_9, each with capacity 9999 and the same
            // layout.
            var listOut = new LorvaVel.WorkingList[9];
            for (int i = 0; i < 9; ++i)
            {
                listOut[i] = function.WorkingList("LST_OUT_" + (i + 1), 9999, pOut);
            }

            call1GetAllFunctionsField.Value = constraint == null ? "Y" : "N";
            call1LastProcessField.Value = "";
            call1LastFunctionField.Value = "";

            if (constraint != null)
            {
                foreach (var name in constraint.Names)
                {
                    var elements = name.Trim().Split('/');
                    // A name must be "function/process", the form of the result keys below; other
                    // shapes leave the previous values in the fields and that pair is sent again.
                    if (elements.Length == 2)
                    {
                        // For example, " fn01 / proc1 " sends function "FN01" and process "PROC1".
                        call1ProcessIdField.Value = elements[1].Trim().ToUpperInvariant();
                        call1FunctionIdField.Value = elements[0].Trim().ToUpperInvariant();
                    }
                    listIn.AddRecord(pIn);
                }
            }

            function.ReceiveFields(new LorvaVel.Field[] { call1LastProcessField, call1LastFunctionField, call1ReturnCodeField });
            function.PassFields(new LorvaVel.Field[] { call1LastProcessField, call1LastFunctionField, call1GetAllFunctionsField });
            do
            {
                // All nine lists are cleared before each call, so entries from a previous page are
                // not read again.
                for (int i = 0; i < 9; ++i)
                {
                    listOut[i].ClearList();
                }
                function.Call();
                ExceptionHelper.ThrowOnFail(function);
                if (call1ReturnCodeField.Value == "OK" || call1ReturnCodeField.Value == "OV")
                {
                    for (int i = 0; i < 9; ++i)
                    {
                        var currentList = listOut[i];
                        var moveFirst = currentList.GetFirstRecord(pOut);
                        // Lists are read in order and the first empty one stops the scan, so the
                        // lists after it are not read for this call.
                        if (!moveFirst)
                        {
                            break;
                        }
                        for (; moveFirst; moveFirst = currentList.GetNextRecord(pOut))
                        {
                            // Only entries whose found column is "OK" become functions.
                            if (call1FoundField.Value == "OK")
                            {
                                var loadedFunction = new SchemaModel.Function(this, call1FunctionIdField.ValueAsString(), call1FunctionIdLongNameField.ValueAsString(),
                                    call1FunctionIdField.ValueAsString(), call1FunctionIdLongNameField.ValueAsString(), call1FunctionDescription.ValueAsString(),
                                    call1ProcessIdField.ValueAsString(), call1ProcessIdLongNameField.ValueAsString());

                                // The result key is function then process, as the input names are.
                                string pair = call1FunctionIdField.Value.Trim().ToUpperInvariant() + "/" + call1ProcessIdField.Value.Trim().ToUpperInvariant();
                                result[pair] = loadedFunction;
                            }
                        }
                    }
                }
                // The input list is emptied after each call, so continuation calls do not send the
                // requested pairs again.
                listIn.ClearList();
            }
            while (call1ReturnCodeField.Value == "OV");
        }

        protected override void GetMultilingualVariables(Map<MultilingualVariable> result, bool extendedInfo)
        {
            // Casting null selects the constraint overload, where a null constraint sends "Y" in
            // ALL_FLD.
            GetMultilingualVariables((MultilingualVarSearchConstraint.NameIn)null, extendedInfo, result);
        }

        protected override void GetMultilingualVariables(MultilingualVarSearchConstraint.NameIn constraint, bool extendedInfo, Map<MultilingualVariable> result)
        {
            // Multilingual variables come from LOSY057, paged by "OV" with lastVarField carrying
            // the continuation point.
            var function = Util.Function("LOSY057");
            var nameField = Util.Field<string>("NAME_FLD", LorvaVel.FieldType.Alpha, 20);
            var valueField = Util.Field<string>("VALUE_FLD", LorvaVel.FieldType.Alpha, 78, true);
            var retcFields = Util.Field<string>("RETC_FLD", LorvaVel.FieldType.Alpha, 2);
            var allFields = Util.Field<string>("ALL_FLD", LorvaVel.FieldType.Alpha, 1);
            var retcodeField = Util.Field<string>("RETCODE", LorvaVel.FieldType.Alpha, 2);
            var lastVarField = Util.Field<string>("LASTVAR", LorvaVel.FieldType.Alpha, 20);

            var pIn = new LorvaVel.Field[] { nameField };
            var pOut = new LorvaVel.Field[] { nameField, valueField, retcFields };

            var listIn = Util.List(function, "LIST_IN", pIn);
            listIn.Clear();
            if (constraint != null)
            {
                foreach (var name in constraint.Names)
                {
                    // Names get the "*MTXT" prefix as given, without trimming or upper-casing;
                    // "HELLO" is sent as "*MTXTHELLO".
                    nameField.Value = "*MTXT" + name;
                    listIn.AddEntry();
                }
            }

            allFields.Value = constraint != null ? "N" : "Y";
            lastVarField.Value = "";

            var listOut = Util.List(function, "LIST_OUT", pOut);

            function.PassFields(new LorvaVel.Field[] { allFields, lastVarField });
            function.ReceiveFields(new LorvaVel.Field[] { lastVarField, retcodeField });
            do
            {
                listOut.Clear();
                function.Call();
                ExceptionHelper.ThrowOnFail(function);

                if (retcodeField.Value == "OV" || retcodeField.Value == "OK")
                {
                    listOut.Reset();
                    // Every returned entry is added, because the per-entry code in retcFields is
                    // not checked here.
                    while (listOut.MoveNext())
                    {
                        var backendName = nameField.Value;
                        // Drops as many leading characters as "*MTXT" has, so "*MTXTHELLO" gives
                        // the name "HELLO", while the full value is kept as the backend name.
                        var name = backendName.Substring("*MTXT".Length);
                        var mvar = new MultilingualVariable(this, name, backendName, valueField.Value);

                        result[mvar.Name.ToUpperInvariant()] = mvar;
                    }
                }
                listIn.Clear();
            }
            while (retcodeField.Value == "OV");
        }

        protected override void GetLanguages(Map<Language> result, bool extendedInfo)
        {
            // Languages come from LOSY059 in one call with no continuation, read back through the
            // LANGS list.
            var function = Util.Function("LOSY059");

            var getCodepageField = Util.Field<string>("LANGUAGE", LorvaVel.FieldType.Alpha, 4);
            var getIsDefaultField = Util.Field<string>("DFTLANG", LorvaVel.FieldType.Alpha, 1);
            var getIsDbcsField = Util.Field<string>("ISDBCS", LorvaVel.FieldType.Alpha, 1);
            var getWindowsCodepageField = Util.Field<string>("WINCODEP", LorvaVel.FieldType.Alpha, 5);
            var getCCSIDField = Util.Field<string>("CCSID", LorvaVel.FieldType.Alpha, 5);
            var getLanguageDescField = Util.Field<string>("LANGDESC", LorvaVel.FieldType.Alpha, 20);
            var getQRLTBField = Util.Field<string>("RLTB", LorvaVel.FieldType.Alpha, 1);
            var retcodeField = Util.Field<string>("RETCODE", LorvaVel.FieldType.Alpha, 2);

            var pOut = new LorvaVel.Field[] { getCodepageField, getLanguageDescField, getIsDefaultField, getIsDbcsField, getQRLTBField, getWindowsCodepageField, getCCSIDField };

            var listOut = Util.List(function, "LANGS", pOut);

            function.ReceiveFields(retcodeField);

            listOut.Clear();
            function.Call();
            ExceptionHelper.ThrowOnFail(function);

            // Only "OK" is accepted; any other code throws with the generic unknown-error resource
            // message.
            if (retcodeField.Value == "OK")
            {
                while (listOut.MoveNext())
                {
                    var name = getCodepageField.Value;
                    int codepage;
                    // A Windows codepage that does not parse as an integer, such as a blank one,
                    // falls back to GetDefaultCodepage for the language name.
                    if (!Int32.TryParse(getWindowsCodepageField.Value, out codepage))
                    {
                        codepage = GetDefaultCodepage(name);
                    }
                    var isDefault = getIsDefaultField.Value == "Y";
                    var description = getLanguageDescField.Value;
                    var l = new Language(this, name, name, description, codepage, isDefault);
                    // The code fills both name slots, and the key is trimmed and upper-cased so it
                    // matches the lookup of the server language below.
                    result[l.Name.Trim().ToUpperInvariant()] = l;
                }
            }
            else
            {
                throw new Exception(Localizable.Resources.UnknownError);
            }

            // Make sure main language is always loaded
            string mainLanguageCode = Server.Language;
            mainLanguageCode = mainLanguageCode.Trim().ToUpperInvariant();
            // Added when absent, with an empty description, the default codepage for its code and
            // not marked as the default language.
            if (!result.Contains(mainLanguageCode))
            {
                var language = new Language(this, mainLanguageCode, mainLanguageCode, "", GetDefaultCodepage(mainLanguageCode), false);
                result[mainLanguageCode] = language;
            }

        }
    }
}
