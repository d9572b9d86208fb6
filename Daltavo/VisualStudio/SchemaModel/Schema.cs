/*
 * Serves as the abstract root of a schema model, answering requests for tables, fields, functions,
 * multilingual variables, system variables and languages. Each kind lives in a per-schema cache
 * that derived classes fill through protected abstract loaders. Each public Get method creates its
 * cache on first use, picks a retrieval path from the concrete type of the constraint, and hands
 * the cache plus the matching loader to shared GetObjects helpers. Tables use their own cache
 * keyed by table reference and fetch only the names not yet cached. The class also turns parsed
 * expressions into a value and a kind, and maps language codes to default code pages.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using LorvaVel;
using Daltavo.Util;
using Utility = Daltavo.Util.Utility;
using Daltavo.VisualStudio.Localizable;
using Daltavo.VisualStudio.SchemaModel.DaltavoParser;

namespace Daltavo.VisualStudio.SchemaModel
{
    internal abstract class Schema : SchemaObject, ILogicalName
    {
        #region Constructor

        /// <summary>
        /// Passing null to the base leaves a schema without a parent, which is why its unique key
        /// is built from the name alone.
        /// </summary>
        public Schema(Server server, string name)
            : base(null)
        {
            this.server = server;
            this.name = name;
        }

        #endregion

        #region ICore Members

        /// <summary>
        /// Drops the table, field and function caches so the next request for those rebuilds them
        /// through the loaders; the multilingual variable, system variable and language caches are
        /// kept.
        /// </summary>
        public override void ClearCache()
        {
            this.tableRegister = null;
            this.fieldCache = null;
            this.functionCache = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Uses a language fetch as a probe of the server. Any exception thrown while loading
        /// languages is shown in a message box and turns into false; a normal return gives true.
        /// </summary>
        public bool IsServerCompatibleWithClient()
        {
            bool result = true;

            try
            {
                GetLanguages();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                result = false;
            }

            return result;
        }

        #region Tables

        /// <summary>
        /// Returns a read-only list of tables matching the constraint, loading into the table cache
        /// first. With a NameIn constraint only the references missing from the cache are fetched;
        /// with any other constraint the loader is called with a null filter.
        /// </summary>
        public ICollection<TableBase> GetTables(TableSearchConstraint constraint)
        {
            var result = new List<TableBase>();

            if (this.tableRegister == null)
                this.tableRegister = new TableCache();

            bool isTableRegisterInitialized = true;
            TableSearchConstraint.NameIn toRetrieveFilter = null;

            if (constraint is TableSearchConstraint.NameIn)
            {
                var siNameIn = (TableSearchConstraint.NameIn)constraint;
                // Collapses repeated references by the key Name + "_" + Library: CUST in library A
                // given twice becomes one entry keyed CUST_A, while CUST in library B stays
                // separate.
                var sNames = Utility.EliminateDuplicates(siNameIn.Names, obj => obj.Name + "_" + obj.Library);

                // The constraint itself is rebuilt from the cleaned list, so the lookup loop
                // further down also sees each table only once.
                constraint = siNameIn = new TableSearchConstraint.NameIn(siNameIn.IncludeLogical, sNames);

                var list = new List<TableRef>();

                // Keeps only the references the cache has no table for; these become the filter
                // handed to the loader.
                foreach (TableRef cTableRef in siNameIn.Names)
                    if (this.tableRegister[cTableRef] == null)
                        list.Add(cTableRef);

                toRetrieveFilter = new TableSearchConstraint.NameIn(siNameIn.IncludeLogical, list);
                // When every requested table is already cached the list is empty, and the loader
                // call below is skipped.
                isTableRegisterInitialized = list.Count > 0;
            }

            // For constraints other than NameIn the flag stays true and the filter stays null, so
            // the loader runs on every such call.
            if (isTableRegisterInitialized)
                GetTables(toRetrieveFilter, this.tableRegister);

            if (constraint == null || constraint == TableSearchConstraint.None)
            {
                Utility.Copy(this.tableRegister.Contents, result);
            }
            else if (constraint is TableSearchConstraint.Alpha)
            {
                var iAlpha = (TableSearchConstraint.Alpha)constraint;
                // Index 1 gives 'A' (1 - 1 + 65) and index 3 gives 'C'. The StartsWith test is
                // case-sensitive, so only names beginning with that upper-case letter are
                // returned.
                var cPrefix = ((char)(iAlpha.Index - 1 + 65)).ToString().ToUpperInvariant();

                foreach (var cKeyValuePair in this.tableRegister.Entries)
                {
                    var sTableRef = cKeyValuePair.Key;
                    if (sTableRef.Name.StartsWith(cPrefix))
                        result.Add(cKeyValuePair.Value);
                }
            }
            else if (constraint is TableSearchConstraint.NameIn)
            {
                var siNameIn = (TableSearchConstraint.NameIn)constraint;
                List<string> logicalNames = null;

                if (siNameIn.IncludeLogical)
                    logicalNames = new List<string>();

                foreach (var sTableRef in siNameIn.Names)
                {
                    // A reference still missing after loading is either dropped or, when
                    // IncludeLogical is set, kept by name for the logical-table lookup below.
                    var oTable = this.tableRegister[sTableRef];

                    if (oTable != null)
                    {
                        result.Add(oTable);
                    }
                    else if (logicalNames != null)
                    {
                        logicalNames.Add(sTableRef.Name);
                    }
                }

                // logicalNames exists only when IncludeLogical is set, and the first check guards
                // that before Count is read.
                if (siNameIn.IncludeLogical && logicalNames.Count > 0)
                {
                    var cLogicalTablesConstraint = new LogicalTableSearchConstraint.NameIn(logicalNames.ToArray());

                    // Finds the physical tables behind the requested logical names, then asks each
                    // of them for its logical tables under the same constraint and appends those
                    // to the result.
                    var resultP = GetPhysicalOfLogicalTables(cLogicalTablesConstraint);
                    foreach (var p in resultP)
                    {
                        var resultL = p.GetLogicalTables(cLogicalTablesConstraint);
                        Utility.Copy(resultL, result);
                    }
                }
            }

            return result.AsReadOnly();
        }

        public abstract Language CurrentLanguage { get; }

        /// <summary>
        /// Derived classes load tables into the given cache. The filter can be null, since
        /// GetTables passes null for every constraint that is not NameIn.
        /// </summary>
        protected abstract void GetTables(TableSearchConstraint.NameIn constraint, TableCache result);

        protected abstract ICollection<Table> GetPhysicalOfLogicalTables(LogicalTableSearchConstraint.NameIn constraint);

        #endregion

        #region Fields

        public ICollection<Field> GetFields(FieldSearchInfo info)
        {
            // A null info is treated as a default search info, and its constraint then decides the
            // branch below.
            if (info == null)
                info = new FieldSearchInfo();

            if (this.fieldCache == null)
                this.fieldCache = new Map<Field>();

            ICollection<Field> fields;

            // NameIn and alpha constraints go to separate GetObjects overloads along with the
            // cache and the matching abstract loader; the two overloads take the cache and the
            // extended flag in different orders. Any other constraint, including None, goes to the
            // unfiltered loader.
            if (info.Constraint is FieldSearchConstraint.NameIn)
            {
                var mapsConstraint = info.Constraint as FieldSearchConstraint.NameIn;

                fields = GetObjects(mapsConstraint, info.RetrieveExtended, fieldCache, GetFields);
            }
            else if (info.Constraint is IAlphaSearchConstraint)
            {
                var alphaConstraint = info.Constraint as IAlphaSearchConstraint;

                fields = GetObjects(alphaConstraint, fieldCache, info.RetrieveExtended, GetFields);
            }
            else
            {
                fields = GetObjects(fieldCache, info.RetrieveExtended, GetFields);
            }

            return fields;
        }

        protected abstract void GetFields(FieldSearchConstraint.NameIn constraint, bool extendedInfo, Map<Field> result);
        protected abstract void GetFields(Map<Field> result, bool extendedInfo);

        #endregion

        #region Functions

        /// <summary>
        /// Uses the same dispatch as GetFields, over the function cache and the function loaders.
        /// </summary>
        public ICollection<Function> GetFunctions(FunctionSearchInfo info)
        {
            if (info == null)
                info = new FunctionSearchInfo();

            var constraint = info.Constraint;

            if (this.functionCache == null)
                this.functionCache = new Map<Function>();

            ICollection<Function> functions = null;

            if (constraint is FunctionSearchConstraint.NameIn)
            {
                var mapsConstraint = constraint as FunctionSearchConstraint.NameIn;

                functions = GetObjects(mapsConstraint, info.RetrieveExtended, functionCache, GetFunctions);
            }
            else if (constraint is IAlphaSearchConstraint)
            {
                var alphaConstraint = constraint as IAlphaSearchConstraint;

                functions = GetObjects(alphaConstraint, functionCache, info.RetrieveExtended, GetFunctions);
            }
            else
            {
                functions = GetObjects(functionCache, info.RetrieveExtended, GetFunctions);
            }

            return functions;
        }

        protected abstract void GetFunctions(FunctionSearchConstraint.NameIn constraint, bool extendedInfo, Map<Function> result);
        protected abstract void GetFunctions(Map<Function> result, bool extendedInfo);

        #endregion

        #region MultilingualVariables

        /// <summary>
        /// Uses the same dispatch again, for multilingual variables; ClearCache leaves this cache
        /// in place.
        /// </summary>
        public ICollection<MultilingualVariable> GetMultilingualVariables(MultilingualVarSearchInfo info)
        {
            if (info == null)
                info = new MultilingualVarSearchInfo();

            var constraint = info.Constraint;

            if (this.mvarCache == null)
                this.mvarCache = new Map<MultilingualVariable>();

            ICollection<MultilingualVariable> mvars = null;

            if (constraint is MultilingualVarSearchConstraint.NameIn)
            {
                var mapsConstraint = constraint as MultilingualVarSearchConstraint.NameIn;

                mvars = GetObjects(mapsConstraint, info.RetrieveExtended, this.mvarCache, GetMultilingualVariables);
            }
            else if (constraint is IAlphaSearchConstraint)
            {
                var alphaConstraint = constraint as IAlphaSearchConstraint;

                mvars = GetObjects(alphaConstraint, mvarCache, info.RetrieveExtended, GetMultilingualVariables);
            }
            else
            {
                mvars = GetObjects(mvarCache, info.RetrieveExtended, GetMultilingualVariables);
            }

            return mvars;
        }

        protected abstract void GetMultilingualVariables(MultilingualVarSearchConstraint.NameIn constraint, bool extendedInfo, Map<MultilingualVariable> result);
        protected abstract void GetMultilingualVariables(Map<MultilingualVariable> result, bool extendedInfo);

        #endregion

        #region System Variables

        /// <summary>
        /// Takes a bare constraint instead of search info and never asks for extended data. A null
        /// constraint matches neither type test and so takes the unfiltered branch.
        /// </summary>
        public ICollection<SystemVariable> GetSystemVariables(SysVarSearchConstraint constraint)
        {
            if (this.sysVarCache == null)
                this.sysVarCache = new Map<SystemVariable>();

            ICollection<SystemVariable> variables = null;

            if (constraint is SysVarSearchConstraint.NameIn)
            {
                var mapsConstraint = constraint as SysVarSearchConstraint.NameIn;

                variables = GetObjects(mapsConstraint, false, this.sysVarCache, GetSystemVariables);
            }
            else if (constraint is IAlphaSearchConstraint)
            {
                var alphaConstraint = constraint as IAlphaSearchConstraint;

                variables = GetObjects(alphaConstraint, this.sysVarCache, false, GetSystemVariables);
            }
            else
            {
                variables = GetObjects(sysVarCache, false, GetSystemVariables);
            }

            return variables;
        }

        protected abstract void GetSystemVariables(SysVarSearchConstraint.NameIn constraint, bool extendedInfo, Map<SystemVariable> result);
        protected abstract void GetSystemVariables(Map<SystemVariable> result, bool extendedInfo);

        #endregion

        #region Languages

        /// <summary>
        /// Languages take no filter: the whole set is always requested through the unfiltered path,
        /// without extended data.
        /// </summary>
        public ICollection<Language> GetLanguages()
        {
            if (this.languageCache == null)
                this.languageCache = new Map<Language>();

            return GetObjects(languageCache, false, GetLanguages);
        }

        protected abstract void GetLanguages(Map<Language> result, bool extendedInfo);

        #endregion

        #region Parser

        /// <summary>
        /// Builds a new Parser on every call, then hands the parsed tree to ProcessExpression for
        /// classification.
        /// </summary>
        public void ParseExpression(string expr, out object value, out ExpressionType type)
        {
            var parser = new Parser();
            var expression = parser.ParseExpression(expr);
            ProcessExpression(expression, out value, out type);
        }

        /// <summary>
        /// The outputs start as null and Empty, and they keep those values for any expression kind
        /// not tested below.
        /// </summary>
        public void ProcessExpression(Expression expression, out object value, out ExpressionType type)
        {
            value = null;
            type = ExpressionType.Empty;

            if (expression is FieldExpression)
            {
                value = ((FieldExpression)expression).Name;
                type = ExpressionType.Field;
            }
            else if (expression is StringValueExpression)
            {
                value = ((StringValueExpression)expression).Value;
                type = ExpressionType.StringValue;
            }
            else if (expression is NumberValueExpression)
            {
                value = ((NumberValueExpression)expression).Value;
                type = ExpressionType.NumberValue;
            }
            else if (expression is VariableExpression)
            {
                // Resolves the name through the system variable cache. The output value is the
                // SystemVariable object itself, and when Utility.First yields null both outputs
                // stay at their empty defaults.
                string sSystemVariableName = ((VariableExpression)expression).Name;
                var result = GetSystemVariables(new SysVarSearchConstraint.NameIn(sSystemVariableName));

                var sysvar = Utility.First(result);
                if (sysvar != null)
                {
                    value = sysvar;
                    type = ExpressionType.Variable;
                }
            }
        }

        #endregion

        #region Codepages

        public static int GetDefaultCodepage(string language)
        {
            // Normalizes the code, so " eng " becomes "ENG" and maps to 1252. A null argument
            // throws at this line.
            language = language.ToUpperInvariant().Trim();

            // The table is rebuilt on every call. Keys are matched exactly after normalizing, so
            // only the listed codes hit.
            var codepages = new Dictionary<string, int>
            {
                { "ENG", 1252 },
                { "ARA", 1256 },
                { "CAT", 1252 },
                { "CES", 1250 },
                { "CZE", 1250 },
                { "DAN", 1252 },
                { "DEU", 1252 },
                { "DUT", 1252 },
                { "ELL", 1253 },
                { "ESP", 1252 },
                { "FIN", 1252 },
                { "FRA", 1252 },
                { "FRB", 1252 },
                { "FRC", 1252 },
                { "GRE", 1253 },
                { "HEB", 1255 },
                { "ITL", 1252 },
                { "JPN", 932 },
                { "KOR", 949 },
                { "NOR", 1252 },
                { "POR", 1252 },
                { "SCHI", 936 },
                { "SFRA", 1252 },
                { "SWE", 1252 },
                { "TCHI", 950 },
                { "THA", 874 },
                { "TRK", 1254 },
                { "TUR", 1254 }
            };

            int codepage;
            // Any code missing from the table falls back to 1252.
            if (!codepages.TryGetValue(language, out codepage))
                codepage = 1252;

            return codepage;
        }

        #endregion

        #endregion

        #region Public properties

        /// <summary>
        /// A new array is built on every read. These descriptors read their values from the
        /// schema's Server, not from the schema itself.
        /// </summary>
        public override PropertyDescriptor[] DisplayProperties
        {
            get
            {
                return new PropertyDescriptor[] { ServerNameProperty, PortNumberProperty, PartitionProperty, LanguageProperty };
            }
        }

        /// <summary>
        /// Each name string must match a public property of Server, because the descriptors are
        /// created for typeof(Server).
        /// </summary>
        private static PropertyDescriptor ServerNameProperty = new ServerPropertyDescriptor("Name", Resources.DispServerName);
        private static PropertyDescriptor PortNumberProperty = new ServerPropertyDescriptor("PortNumber", Resources.DispServerPort);
        private static PropertyDescriptor PartitionProperty = new ServerPropertyDescriptor("Partition", Resources.DispServerPartition);
        private static PropertyDescriptor LanguageProperty = new ServerPropertyDescriptor("Language", Resources.DispServerLanguage);

        public override string DisplayClassName
        {
            get { return Resources.DispSchema; }
        }

        public override string UniqueKey
        {
            get
            {
                // A schema has no parent, so its key uses only its name.
                return CreateUniqueKey("SCH", this.Name);
            }
        }

        /// <summary>
        /// Holds an arbitrary user interface object; the schema stores it and never reads it.
        /// </summary>
        public object UI
        {
            get
            {
                return ui;
            }
            set
            {
                ui = value;
            }
        }

        /// <summary>
        /// Takes the session from the owning server instead of holding one of its own.
        /// </summary>
        protected override Session Session
        {
            get { return this.Server.Session; }
        }

        #endregion

        #region ILogicalName Members

        public string Name
        {
            get { return name; }
        }

        public string AlternateName
        {
            get { return alternateName; }
        }

        #endregion

        #region Internal Properties

        public Server Server
        {
            get { return server; }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Null until first use by GetTables, and reset to null by ClearCache.
        /// </summary>
        private TableCache tableRegister;
        private Map<Field> fieldCache;
        private Map<Function> functionCache;
        private Map<MultilingualVariable> mvarCache;
        private Map<SystemVariable> sysVarCache;
        private Map<Language> languageCache;
        private readonly Server server;
        private object ui;
        private readonly string name;
        private readonly string alternateName;

        /// <summary>
        /// GetTables treats a null indexer result as a table that has not been loaded yet.
        /// </summary>
        protected class TableCache : Map<TableRef, Table>
        {
            public TableCache() { }
        }

        #endregion

        #region PropertyDescriptors

        private class ServerPropertyDescriptor : SchemaObjectPropertyDescriptor
        {
            public ServerPropertyDescriptor(string propertyName, string displayName)
                : base(typeof(Server), propertyName, displayName)
            {
            }

            /// <summary>
            /// The grid passes in the schema, and the descriptor swaps in its Server so the base
            /// lookup reads the Server's property. A component that is not a Schema leaves oSchema
            /// null, and the next line then throws.
            /// </summary>
            public override object GetValue(object component)
            {
                var oSchema = component as Schema;
                var oServer = oSchema.Server;
                return base.GetValue(oServer);
            }
        }

        #endregion
    }
}
