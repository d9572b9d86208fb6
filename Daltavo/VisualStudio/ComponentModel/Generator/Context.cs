/*
 * Builds a CodeDOM compile unit for one schema document. Generate walks the document's tables,
 * views, fields, functions, programs, languages, variables and host objects, and emits into two
 * namespaces a context class plus generated types for each schema object. Every step creates
 * members through the CodeTypeInfo and CodeMethodInfo helpers and calls Include on the ones that
 * should appear. Per-object details come from info objects cached by GetInfo, so every step that
 * touches the same object sees the same generated types and definition fields. The container types
 * are created in the constructor, but only the Generate steps fill and include them, several of
 * them only when the schema has matching entries.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using Daltavo.VisualStudio.SchemaModel;
using LorvaVel.EntityModel;
using L = Daltavo.VisualStudio;
using L2 = Daltavo.VisualStudio.ComponentModel;
using Field = LorvaVel.EntityModel.Field;
using View = LorvaVel.EntityModel.View;
using SystemVariable = LorvaVel.EntityModel.SystemVariable;
using MultilingualVariable = LorvaVel.EntityModel.MultilingualVariable;


namespace Daltavo.VisualStudio.ComponentModel.Generator
{
    /// <summary>
    /// Holds all generation state for one document. The info register and the language and resource
    /// counters only grow during the life of an instance.
    /// </summary>
    class Context
    {
        #region Global declarations

        /// <summary>
        /// Namespace named from the schema's Namespace setting, or Model by default. It receives
        /// the context class, the Language enum and the DataSet type.
        /// </summary>
        public readonly CodeNamespaceInfo PrimaryNamespace;
        /// <summary>
        /// Named as the primary namespace plus ".Misc", for example Model.Misc when no namespace is
        /// set. It holds the container types, such as Fields, SysVarDefs and the entity groups.
        /// </summary>
        public readonly CodeNamespaceInfo SecondaryNamespace;
        /// <summary>
        /// Owns both namespaces. It is created when the field is initialised, so the constructor
        /// can already add namespaces to it.
        /// </summary>
        public readonly CodeCompileUnitInfo CodeCompileUnit = new CodeCompileUnitInfo();
        /// <summary>
        /// The generated context class, named from Schema.ContextClass or DataContext when that
        /// setting is blank. Most Generate steps add properties or overrides to it.
        /// </summary>
        public readonly CodeTypeInfo ContextType;
        /// <summary>
        /// GenerateLanguages turns this into an int-based enum with one member per language.
        /// GenerateMisc also uses it as the type argument of the generated connection settings.
        /// </summary>
        public readonly CodeTypeInfo LanguageEnum;
        /// <summary>
        /// Holds one static definition field per field, plus the _register dictionary and the
        /// AddFields and GetField methods made by GenerateFields.
        /// </summary>
        public readonly CodeTypeInfo FieldDefContainerType;
        /// <summary>
        /// Included by Generate in every run, whatever the schema contains.
        /// </summary>
        public readonly CodeTypeInfo SysVarDefContainerType;
        /// <summary>
        /// Passed to the context type's AddBase by Generate. It receives the GetTexts override, the
        /// static texts table and one property per multilingual variable.
        /// </summary>
        public readonly CodeTypeInfo MultilingualContainerType;
        /// <summary>
        /// Each entity group container from here to LogicalLockContainerType is included, and
        /// exposed as a context property, only when the matching schema list has at least one
        /// entry.
        /// </summary>
        public readonly CodeTypeInfo SpoolFileCollContainerType;
        public readonly CodeTypeInfo IbmOSCommandContainerType;
        public readonly CodeTypeInfo IbmDataAreaContainerType;
        public readonly CodeTypeInfo IbmDataQueueContainerType;
        public readonly CodeTypeInfo LogicalLockContainerType;
        /// <summary>
        /// Exposed as the context's SystemVariables property, and only when Schema.SystemVariables
        /// is not empty.
        /// </summary>
        public readonly CodeTypeInfo SysVarContainerType;
        /// <summary>
        /// The GFields entity group, exposed as the context's Fields property only when
        /// Schema.Fields is not empty. It is separate from FieldDefContainerType, which holds the
        /// definitions themselves.
        /// </summary>
        public readonly CodeTypeInfo FieldContainerType;
        /// <summary>
        /// Gets one property per table from GenerateDataSet. It is also code 1 in the type code
        /// tables.
        /// </summary>
        public readonly CodeTypeInfo DataSetType;
        /// <summary>
        /// Source of all schema objects. Document.Root is reached through the Schema property.
        /// </summary>
        public readonly Document Document;
        /// <summary>
        /// The provider the output targets. AddNewMemberFlagIfRequired checks it for Visual Basic.
        /// </summary>
        public readonly CodeDomProvider DomProvider;
        /// <summary>
        /// Created in the constructor so that GenerateMisc can reference it in any step order.
        /// GenerateFields fills in its signature and body.
        /// </summary>
        public readonly CodeMethodInfo GetFieldMethod;

        /// <summary>
        /// Info objects keyed by RuntimeIdentity; see GetInfo for how entries are added and reused.
        /// </summary>
        private readonly Dictionary<RuntimeIdentity, PersistentObjectInfo> objectInfoRegister = new Dictionary<RuntimeIdentity, PersistentObjectInfo>();
        /// <summary>
        /// Next value returned by GetNextLanguageNumber. It starts at 1, so the first language
        /// number is 1.
        /// </summary>
        private int nextLanguageNumber = 1;
        #endregion
        #region Constructor

        /// <summary>
        /// Only creates the namespaces and empty types and calls Include on none of them. Generate
        /// and its steps decide which of them are emitted and fill them in. The provider is stored
        /// for later checks only.
        /// </summary>
        public Context(Document document, CodeDomProvider provider)
        {
            this.DomProvider = provider;
            this.Document = document;

            // Get turns a null or blank Namespace setting into the default. For example, "  "
            // gives "Model" and " Acme " gives "Acme".
            string coreNamespaceName = Get(Schema.Namespace, "Model");
            this.PrimaryNamespace = CodeCompileUnit.CreateNamespace(coreNamespaceName);
            this.SecondaryNamespace = CodeCompileUnit.CreateNamespace(coreNamespaceName + ".Misc");
            this.ContextType = PrimaryNamespace.CreateType(Get(Schema.ContextClass, "DataContext"));
            this.FieldDefContainerType = SecondaryNamespace.CreateType("Fields");
            this.SysVarDefContainerType = SecondaryNamespace.CreateType("SysVarDefs");
            this.LanguageEnum = PrimaryNamespace.CreateType("Language");
            this.MultilingualContainerType = SecondaryNamespace.CreateType("MultilingualTexts");
            this.SysVarContainerType = SecondaryNamespace.CreateType("SystemVariables");
            this.FieldContainerType = SecondaryNamespace.CreateType("GFields");
            this.SpoolFileCollContainerType = SecondaryNamespace.CreateType("SpoolFileColls");
            this.IbmOSCommandContainerType = SecondaryNamespace.CreateType("OSCommands");
            this.IbmDataAreaContainerType = SecondaryNamespace.CreateType("DataAreas");
            this.IbmDataQueueContainerType = SecondaryNamespace.CreateType("DataQueues");
            this.LogicalLockContainerType = SecondaryNamespace.CreateType("LogicalLocks");
            this.DataSetType = PrimaryNamespace.CreateType("DataSet");
            GetFieldMethod = this.FieldDefContainerType.CreateMethod("GetField");
        }
        #endregion
        /// <summary>
        /// Returns value trimmed, or defaultValue when value is null, empty or only whitespace.
        /// When the value is used, the trimmed text is returned, not the raw input.
        /// </summary>
        static string Get(string value, string defaultValue)
        {
            string ret = value;
            if (ret != null)
            {
                ret = ret.Trim();
                if (ret.Length == 0)
                    ret = null;
            }
            if (ret == null)
                ret = defaultValue;
            return ret;
        }

        #region GetInfo
        /// <summary>
        /// Returns the info object for obj. It creates and initialises the object on the first
        /// request and reuses it afterwards, so every Generate step sees the same generated types
        /// for that object. The cached entry is cast to T, so an object must always be requested
        /// with the same info type, or the cast throws InvalidCastException.
        /// </summary>
        public T GetInfo<T>(PersistentObject obj)
            where T: PersistentObjectInfo, new()
        {
            PersistentObjectInfo info;
            if (obj != null)
            {
                var key = obj.RuntimeIdentity;
                // The lookup is keyed by the object's RuntimeIdentity, so two requests for the
                // same object share one entry.
                if (!objectInfoRegister.TryGetValue(key, out info))
                {
                    info = new T();
                    // Initialize receives this context so the info object can use it. The entry is
                    // added to the register only after Initialize returns.
                    info.Initialize(obj, this);
                    objectInfoRegister.Add(key, info);
                }
            }
            else
            {
                // A null object is never cached: each call builds and initialises a new info
                // object with a null source. GenerateLanguages does this for the default language
                // when the document has no languages.
                info = new T();
                info.Initialize(null, this);
            }

            return (T)info;
        }
        #endregion
        #region Generate

        /// <summary>
        /// Runs every generation step once, in a fixed order, after the validation gate. Tables
        /// come first. Later steps, such as GenerateTypeCodeConversion and GenerateMisc, read the
        /// table infos that step has set up through GetInfo.
        /// </summary>
        public void Generate()
        {
            // When validation fails nothing is added, not even the two namespaces.
            if (!ValidateBeforeGenerate())
                return;

            // Include global containers
            this.PrimaryNamespace.Include();
            this.SecondaryNamespace.Include();

            this.ContextType.Include();
            // The entity model Context is given as the base, with the multilingual container, the
            // data set type and the language enum as further AddBase arguments. GenerateLanguages
            // and GenerateDataSet fill the types referenced here later.
            this.ContextType.AddBase(typeof(LorvaVel.EntityModel.Context), MultilingualContainerType, this.DataSetType, this.LanguageEnum);

            this.FieldDefContainerType.Include();
            // FieldContainerBase provides AddFieldsBase and GetFieldBase, which the generated
            // AddFields and GetField call.
            this.FieldDefContainerType.AddBase(typeof(FieldContainerBase));

            this.SysVarDefContainerType.Include();

            // Tables go first. They create the TableInfo entries and request the field infos for
            // their key and column fields, so later steps that call GetInfo for the same objects
            // find these entries.
            GenerateTables();
            GenerateFields();
            GenerateFunctions();
            GeneratePrograms();
            GenerateLanguages();
            GenerateMultilingualVariables();
            GenerateSystemVariables();
            // Must follow GenerateTables, because it reads the row and sublist types from every
            // table info.
            GenerateTypeCodeConversion();
            GenerateDataSet();
            GenerateSpoolFileCollections();
            GenerateOSCommands();
            GenerateDataAreas();
            GenerateDataQueues();
            GenerateLogicalLocks();
            // The constructors made here include the two-argument one that CreateFromSerialized
            // calls, so these two steps go together.
            GenerateConstructors();
            GenerateDeserializers();
            GenerateMisc();
        }

        /// <summary>
        /// Emits two public constructors on the context type: (bool updatable) and (ContextType
        /// parentContext, bool updatable). Each forwards its parameters, in declaration order, to
        /// the base constructor.
        /// </summary>
        private void GenerateConstructors()
        {
            for (int iCtr = 0; iCtr < 2; iCtr++)
            {
                var ctor = this.ContextType.CreateConstructor();
                ctor.Include();
                ctor.Attributes = MemberAttributes.Public | MemberAttributes.Final;

                // Only the second pass adds the parent parameter. It is added before updatable, so
                // it comes first in both the signature and the base call.
                if (iCtr == 1)
                {
                    var paramParentContext = ctor.CreateParam("parentContext", ContextType);
                    paramParentContext.Include();
                    ctor.BaseConstructorArgs.Add(paramParentContext.Reference);
                }

                var paramUpdatable = ctor.CreateParam("updatable", typeof(bool));
                paramUpdatable.Include();
                ctor.BaseConstructorArgs.Add(paramUpdatable.Reference);
            }
        }

        /// <summary>
        /// Adds two static CreateFromSerialized overloads to the context class. The two-argument
        /// overload builds a new context with the given parent and updatable set to false, calls
        /// Deserialize on it with the string, and returns it. The one-argument overload calls the
        /// two-argument one with a null parent.
        /// </summary>
        private void GenerateDeserializers()
        {
            // Create Context.CreateFromSerialized(parentContext, serializedString)
            const string methodName = "CreateFromSerialized";
            var attrs = MemberAttributes.Public | MemberAttributes.Static;
            var classType = this.ContextType;
            var refMethod = classType.CreateMethod(methodName);
            refMethod.MustUseAssignedName = true;
            refMethod.AddAttribute(attrs);
            refMethod.Include();
            refMethod.ReturnType(classType);

            var paramParent = refMethod.CreateParam("parentContext", classType);
            paramParent.Include();
            var paramStr = refMethod.CreateParam("serializedString", typeof(string));
            paramStr.Include();

            // The new context is built with the parent passed through and false for updatable,
            // using the two-argument constructor from GenerateConstructors.
            var resultVar = refMethod.CreateLocalVar("result", classType, 
                Expr.CreateObj(classType, paramParent.Reference, Expr.Prim(false)));
            resultVar.Include();
            
            var deserializeCall = new CodeMethodInvokeExpression(
                resultVar.Reference, "Deserialize", paramStr.Reference);
            // Deserialize's result, if any, is discarded. The method returns the context it was
            // called on.
            refMethod.AddStatement(new CodeExpressionStatement(deserializeCall));
            refMethod.AddStatement(new CodeMethodReturnStatement(resultVar.Reference));

            // Create Context.CreateFromSerialized(serializedString)
            var refMethod2 = classType.CreateMethod(methodName);
            refMethod2.MustUseAssignedName = true;
            refMethod2.AddAttribute(attrs);
            refMethod2.Include();
            refMethod2.ReturnType(classType);

            var paramStr2 = refMethod2.CreateParam("serializedString", typeof(string));
            paramStr2.Include();

            // Static call to the first overload with null as parentContext, so both overloads end
            // in the same Deserialize path.
            var callExpr = new CodeMethodInvokeExpression(refMethod.StaticReference, Expr.Null, paramStr2.Reference);
            var retStat = new CodeMethodReturnStatement(callExpr);
            refMethod2.AddStatement(retStat);

        }

        /// <summary>
        /// Adds the context overrides that rely on other steps: model version, field lookup,
        /// connection settings, the list of all views, and the shared events object.
        /// </summary>
        private void GenerateMisc()
        {
            var mGetModelVersion = ContextType.CreateMethod(null);
            mGetModelVersion.Override(typeof(LorvaVel.EntityModel.Context), "GetModelVersion");
            mGetModelVersion.Include();
            var versionConst = Expr.Prim(Schema.Version);
            // The version is written as a literal taken from the schema. GetModelVersion therefore
            // returns the value the schema had when the code was generated.
            mGetModelVersion.AddStatement(new CodeMethodReturnStatement(versionConst));

            var mGetField = ContextType.CreateMethod(null);
            CodeMethodParamInfo[] args;
            // The out argument returns the parameters of the overridden method. The first one is
            // forwarded to the static GetField of the definition container.
            mGetField.Override(typeof(LorvaVel.EntityModel.Context), "GetField", out args);
            mGetField.Include();
            var getFieldCall = new CodeMethodInvokeExpression(this.GetFieldMethod.StaticReference, args[0].Reference);
            mGetField.AddStatement(new CodeMethodReturnStatement(getFieldCall));

            var mCreateConnectionSettings = ContextType.CreateMethod(null);
            mCreateConnectionSettings.Override(typeof(LorvaVel.EntityModel.Context), "CreateConnectionSettings");
            mCreateConnectionSettings.Include();
            // The generated method returns new ContextConnectionSettings<Language>(this), closing
            // the generic settings type over the generated Language enum.
            var settingsRefType = Utility.GetCodeTypeReference(typeof(ContextConnectionSettings<>), this.LanguageEnum);
            var settingsCreateObj = Expr.CreateObj(settingsRefType, Expr.This);
            mCreateConnectionSettings.AddStatement(new CodeMethodReturnStatement(settingsCreateObj));

            var mGetAllViews = ContextType.CreateMethod(null);
            mGetAllViews.Override(typeof(LorvaVel.EntityModel.Context), "GetAllViews");
            mGetAllViews.Include();
            var allViewsList = new List<CodeExpression>();
            // Tables are listed before views, each in schema order. Each array entry reads the
            // context property that GenerateTableInstance created for that table or view.
            foreach (L2.PersistentObjects.TableBase table in this.Document.Root.Tables)
            {
                var ti = GetInfo<TableInfo>(table);
                CodeExpression getViewCall = ti.ContextMember.GetPropertyReferenceExpression(Expr.This);
                allViewsList.Add(getViewCall);
            }
            foreach (L2.PersistentObjects.TableBase view in this.Document.Root.Views)
            {
                var ti = GetInfo<TableInfo>(view);
                CodeExpression getViewCall = ti.ContextMember.GetPropertyReferenceExpression(Expr.This);
                allViewsList.Add(getViewCall);
            }
            // The array is typed as View and built fresh on every call of GetAllViews.
            var allViews = Expr.CreateArray(typeof(View), allViewsList.ToArray());
            mGetAllViews.AddStatement(new CodeMethodReturnStatement(allViews));

            // A single static ContextEvents instance, created once per generated context class, is
            // shared by all its instances. The static Events property and the GetContextEvents
            // override both return it.
            var contextEventsField = Expr.CreateObj(typeof(ContextEvents));
            var contextEventsVar = ContextType.CreateField("contextEvents", typeof(ContextEvents), contextEventsField);
            contextEventsVar.AddAttribute(MemberAttributes.Static | MemberAttributes.Private | MemberAttributes.Final);
            contextEventsVar.Include();

            var contextEventsProp = ContextType.CreateProperty("Events", typeof(ContextEvents));
            contextEventsProp.MustUseAssignedName = true;
            contextEventsProp.AddAttribute(MemberAttributes.Static | MemberAttributes.Public | MemberAttributes.Final);
            contextEventsProp.Include();
            contextEventsProp.AddGet(new CodeMethodReturnStatement(contextEventsVar.StaticReference));

            var mGetContextEvents = ContextType.CreateMethod(null);
            mGetContextEvents.Override(typeof(LorvaVel.EntityModel.Context), "GetContextEvents");
            mGetContextEvents.Include();
            mGetContextEvents.AddStatement(new CodeMethodReturnStatement(contextEventsVar.StaticReference));
        }

        /// <summary>
        /// Gate for Generate. When it returns false, Generate adds nothing.
        /// </summary>
        bool ValidateBeforeGenerate()
        {
            return true;
        }
        #endregion

        #region Public helper methods

        /// <summary>
        /// Returns 1 on the first call, 2 on the next, and so on. The counter belongs to this
        /// context instance.
        /// </summary>
        public int GetNextLanguageNumber()
        {
            return this.nextLanguageNumber++;
        }

        int nextResourceId = 0;
        /// <summary>
        /// Reserves resourceCount consecutive ids and returns the first. Starting from 0, a call
        /// with 3 returns 0 and moves the counter to 3. A following call with 2 returns 3, so the
        /// blocks 0-2 and 3-4 do not overlap. A count of 0 returns the current value without
        /// reserving anything.
        /// </summary>
        public int GetNextResourceId(int resourceCount)
        {
            int startId = this.nextResourceId;
            this.nextResourceId += resourceCount;
            return startId;
        }
        #endregion

        #region Protected helper methods

        /// <summary>
        /// For the Visual Basic provider, adds the New flag to attrs. For any other provider, attrs
        /// is returned as given.
        /// </summary>
        private MemberAttributes AddNewMemberFlagIfRequired(MemberAttributes attrs)
        {
            if (this.DomProvider is Microsoft.VisualBasic.VBCodeProvider)
                attrs |= MemberAttributes.New;

            return attrs;
        }

        /// <summary>
        /// Builds a backing field name from a property name; for example, Total gives _Total.
        /// </summary>
        private string GetFieldNameForProperty(string propertyName)
        {
            return "_" + propertyName;
        }
        #endregion
        
        /// <summary>
        /// Shorthand for the document root. The generation steps read the schema's own lists
        /// through it.
        /// </summary>
        PersistentObjects.Schema Schema
        {
            get
            {
                return this.Document.Root;
            }
        }

        #region GenerateSysVarsList
        /// <summary>
        /// First includes a definition field for every system variable object in the document.
        /// Then, only if the schema lists any variables, it emits the SystemVariables entity group
        /// and one class per variable, with its Definition override and context member.
        /// </summary>
        private void GenerateSystemVariables()
        {
            // This loop runs over every SystemVariable object in the document before the count
            // check, so the definition fields exist even when the schema's own list is empty. The
            // link expressions in GenerateChildTables refer to these fields.
            foreach (var sysVar in this.Document.GetObjects<PersistentObjects.SystemVariable>())
            {
                var info = GetInfo<SystemVariableInfo>(sysVar);
                info.DefinitionField.Include();
            }

            if (this.Schema.SystemVariables.Count == 0)
                return;

            SysVarContainerType.Include();
            SysVarContainerType.AddBase(typeof(EntityGroup));

            var prop = this.ContextType.CreateProperty("SystemVariables", SysVarContainerType);
            prop.Include();
            prop.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            var expr = Expr.InvokeGeneric("GetEntityGroup", SysVarContainerType);
            prop.AddGet(expr);

            foreach (var sysVar in this.Schema.SystemVariables)
            {
                var info = GetInfo<SystemVariableInfo>(sysVar);
                info.ClassType.Include();
                
                Type baseType;
                // Picks the base class by data type. Numeric with 0 decimals gives
                // IntSystemVariable; numeric with, for example, 2 decimals gives
                // DecimalSystemVariable; any non-numeric type gives StringSystemVariable.
                if (sysVar.DataType == SysVarDataType.Numeric)
                {
                    if (sysVar.Decimals == 0)
                        baseType = typeof(IntSystemVariable);
                    else
                        baseType = typeof(DecimalSystemVariable);
                }
                else
                    baseType = typeof(StringSystemVariable);

                info.ClassType.AddBase(baseType);

                // Definition returns the static definition field that the first loop included.
                var defProp = info.ClassType.CreateProperty(null, typeof(SysVarDefinition));
                defProp.Override(typeof(SystemVariable), "Definition");
                defProp.Include();
                var defRef = info.DefinitionField.StaticReference;
                defProp.AddGet(defRef);
                

                // Member property
                info.Member.Include();
                info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                // The member getter returns GetEntity<T>() for the variable's class. The same
                // getter pattern is used by every entity group member in this class.
                var memberGet = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                info.Member.AddGet(memberGet);
            }
        }
        #endregion
        #region GenerateTableBaseDetails
        /// <summary>
        /// Only tables get this. For a view AsTable is null and nothing is added. The template
        /// base's HasIdentityColumn returns the table's HasRRN flag as a literal.
        /// </summary>
        private void GenerateBaseTableDetails(TableInfo tableInfo)
        {
            var table = tableInfo.AsTable;
            if (table == null)
                return;

            var hasRRNProp = tableInfo.TableTemplateBaseType.CreateProperty(null, typeof(bool));
            hasRRNProp.Override(typeof(ViewTemplate), "HasIdentityColumn");
            hasRRNProp.Include();
            var hasRRNVal = Expr.Prim(table.HasRRN);
            hasRRNProp.AddGet(hasRRNVal);
        }
        #endregion
        #region GenerateTableUpdateMultiple
        /// <summary>
        /// Adds DirectUpdate and DirectDelete overloads to the table type, one per key prefix, each
        /// forwarding to DirectUpdateBase or DirectDeleteBase. It also adds one more DirectDelete
        /// that takes a condition.
        /// </summary>
        private void GenerateTableUpdateMultiple(TableInfo tableInfo)
        {
            var tableType = tableInfo.TableType;

            // Build lists of all key to handle, and all key to exclude depending on lookup procedure
            var methods = new[] {"DirectUpdate", "DirectDelete"};
            var keyList = new List<L2.PersistentObjects.KeyColumn>();
            // The key columns in key order. The overloads take growing prefixes of this list.
            keyList.AddRange(tableInfo.TableOrView.KeyColumns.OrderedByKey());

            // Loop over (update,delete); need 2x overloads
            for (int methodIndex = 0; methodIndex < methods.Length; ++methodIndex)
            {
                var methodName = methods[methodIndex];
                // keyListRemove starts empty for each method name and grows by one key per
                // overload. With keys A and B, the loop makes DirectUpdate(update, columns, A) and
                // DirectUpdate(update, columns, A, B), then DirectDelete(A) and DirectDelete(A,
                // B). A table with no keys gets no keyed overloads.
                var keyListRemove = new List<L2.PersistentObjects.KeyColumn>();

                // Loop over each key
                foreach (L2.PersistentObjects.KeyColumn processKey in keyList)
                {
                    // Create version of method (only once per key type)
                    var method = tableType.CreateMethod(methodName);
                    method.MustUseAssignedName = true;
                    method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                    method.Include();

                    // Pass update object and column list
                    var paramUpd = method.CreateParam("update", tableInfo.RowType);
                    var paramCols = method.CreateParam("columns", new CodeTypeReference(tableInfo.ColumnTypeRef, 1));
                    // Only DirectUpdate takes the update row and the column list as parameters.
                    if (methodIndex == 0)
                    {
                        paramUpd.Include();
                        paramCols.Include();
                    }

                    // Create params list for base method
                    var argsList = new List<CodeExpression>();

                    // And params for key fields
                    if (processKey != null)
                        keyListRemove.Add(processKey);
                    // Each key parameter is named after the column's LocalName and typed with the
                    // field's CLR type. Its value goes into the object array passed last.
                    foreach (L2.PersistentObjects.KeyColumn keyColumn in keyListRemove)
                    {
                        // Key param only
                        L2.PersistentObjects.Column column = keyColumn.BaseColumn;
                        L2.PersistentObjects.Field field = column.Field;
                        var paramKey = method.CreateParam(column.LocalName, field.CLRDataType);
                        paramKey.Include();
                        argsList.Add(paramKey.Reference);
                    }

                    // Pass update object and column list to base method
                    var baseArgsList = new List<CodeExpression>();
                    if (methodIndex == 0)
                    {
                        baseArgsList.Add(paramUpd.Reference);
                        baseArgsList.Add(paramCols.Reference);
                    }
                    // (Pass key params)
                    baseArgsList.Add(Expr.CreateArray(typeof(object), argsList.ToArray()));

                    // Call base method
                    var callExpr = Expr.Invoke(Expr.Base, methodName + "Base", baseArgsList.ToArray());
                    // The generated body is base.DirectUpdateBase(update, columns, new object[] {
                    // keys }) or base.DirectDeleteBase(new object[] { keys }). The generated
                    // method returns nothing.
                    method.AddStatement(new CodeExpressionStatement(callExpr));
                }
            }

            // Delete by expr
            var methodName2 = methods[1];
            {
                // This DirectDelete overload takes a boolean expression over the table and passes
                // it unchanged to DirectDeleteBase.
                var method = tableType.CreateMethod(methodName2);
                method.MustUseAssignedName = true;
                method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                method.Include();
                {
                    var paramExpr = method.CreateParam("condition", tableInfo.ExpressionTypeRef(typeof (BooleanExpression<>)));
                    paramExpr.Include();

                    {
                        // Call base method
                        var callExpr = Expr.Invoke(Expr.Base, methodName2 + "Base", paramExpr.Reference);
                        method.AddStatement(new CodeExpressionStatement(callExpr));
                    }
                }
            }
        }
        #endregion
        #region GenerateLogicalLocks
        /// <summary>
        /// Only runs when the schema has logical locks. It emits the LogicalLocks entity group and,
        /// for each lock, a class with Name, IsPermanent and IdCount overrides. Each class also
        /// gets one Lock method taking every identifier, and Unlock overloads for every identifier
        /// prefix.
        /// </summary>
        private void GenerateLogicalLocks()
        {
            if (this.Schema.LogicalLocks.Count <= 0) 
                return;

            LogicalLockContainerType.Include();
            LogicalLockContainerType.AddBase(typeof(EntityGroup));

            var prop = this.ContextType.CreateProperty("LogicalLocks", LogicalLockContainerType);
            prop.Include();
            prop.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            CodeExpression expr = Expr.InvokeGeneric("GetEntityGroup", LogicalLockContainerType);
            prop.AddGet(expr);

            foreach (L2.PersistentObjects.LogicalLock logicalLock in this.Schema.LogicalLocks)
            {
                var info = this.GetInfo<LogicalLockInfo>(logicalLock);
                info.ClassType.Include();
                info.ClassType.AddBase(typeof (LogicalLock));

                var logNameProp = info.ClassType.CreateProperty(null, typeof (string));
                logNameProp.Override(typeof (LogicalLock), "Name");
                logNameProp.Include();
                var logNameVal = Expr.Prim(logicalLock.LogicalName);
                logNameProp.AddGet(logNameVal);

                var isPermanentProp = info.ClassType.CreateProperty(null, typeof (bool));
                isPermanentProp.Override(typeof (LogicalLock), "IsPermanent");
                isPermanentProp.Include();
                // IsPermanent returns the lock's IsPersistent setting as a literal.
                var isPermanentExpr = Expr.Prim(logicalLock.IsPersistent);
                isPermanentProp.AddGet(isPermanentExpr);

                var idCountProp = info.ClassType.CreateProperty(null, typeof(int));
                idCountProp.Override(typeof(LogicalLock), "IdCount");
                idCountProp.Include();
                // IdCount is the identifier count at generation time, which equals the parameter
                // count of Lock.
                var idCountExpr = Expr.Prim(logicalLock.Identifiers.Count);
                idCountProp.AddGet(idCountExpr);
                // Generate ids list as required
                var idsList = new List<L2.PersistentObjects.LogicalLockIdentifier>();
                idsList.AddRange(logicalLock.Identifiers);

                // Create locks by list
                var lockMethod = info.ClassType.CreateMethod("Lock");
                lockMethod.MustUseAssignedName = true;
                lockMethod.Include();
                lockMethod.AddAttribute(
                    MemberAttributes.Public | MemberAttributes.Final | MemberAttributes.Overloaded);
                // Lock takes one typed parameter per identifier, in list order, and passes the
                // values to base.Lock boxed in an object array.
                var lockIdsList = new List<CodeExpression>();
                foreach (L2.PersistentObjects.LogicalLockIdentifier identifier in idsList)
                {
                    Type type = ToCLRType(identifier.DataType);
                    var lockIdParam = lockMethod.CreateParam(identifier.LocalName, type);
                    lockIdParam.Include();
                    lockIdsList.Add(lockIdParam.Reference);
                }
                var idsRefExpr = Expr.CreateArray(typeof (object), lockIdsList.ToArray());
                CodeExpression lockCallExpr = new CodeMethodInvokeExpression(Expr.Base, "Lock", idsRefExpr);
                lockMethod.AddStatement(new CodeExpressionStatement(lockCallExpr));

                // Create unlock by subsets of the list
                for (int i = 0; i <= idsList.Count; i++)
                {
                    // The loop runs Count + 1 times. With identifiers A and B it emits Unlock(),
                    // Unlock(A) and Unlock(A, B), each passing its values to base.Unlock in an
                    // object array. With no identifiers, only Unlock() is made.
                    var unlockMethod = info.ClassType.CreateMethod("Unlock");
                    unlockMethod.MustUseAssignedName = true;
                    unlockMethod.Include();
                    unlockMethod.AddAttribute(MemberAttributes.Public | MemberAttributes.Final |
                                              MemberAttributes.Overloaded);
                    var unlockIdsList = new List<CodeExpression>();
                    for (int j = 0; j < i; j++)
                    {
                        L2.PersistentObjects.LogicalLockIdentifier identifier = idsList[j];
                        Type type = ToCLRType(identifier.DataType);
                        var unlockIdParam = unlockMethod.CreateParam(identifier.LocalName, type);
                        unlockIdParam.Include();
                        unlockIdsList.Add(unlockIdParam.Reference);
                    }
                    var unlockIdsRefExpr = Expr.CreateArray(typeof (object), unlockIdsList.ToArray());
                    CodeExpression unlockCallExpr = new CodeMethodInvokeExpression(Expr.Base, "Unlock", unlockIdsRefExpr);
                    unlockMethod.AddStatement(new CodeExpressionStatement(unlockCallExpr));
                }

                info.Member.Include();
                info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                CodeExpression getExpr = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                info.Member.AddGet(getExpr);
            }
        }

        /// <summary>
        /// Maps an identifier data type to the CLR type of its generated parameter. Any value not
        /// listed, including the string type, maps to string.
        /// </summary>
        private static Type ToCLRType(L2.PersistentObjects.LogicalLockIdentifierDataType dataType)
        {
            switch (dataType)
            {
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Byte:
                    return typeof (byte);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Decimal:
                    return typeof (decimal);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Double:
                    return typeof (double);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Int16:
                    return typeof (short);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Int32:
                    return typeof (int);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Int64:
                    return typeof (long);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.UInt16:
                    return typeof (ushort);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.UInt32:
                    return typeof (uint);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.UInt64:
                    return typeof (ulong);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Single:
                    return typeof (float);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Char:
                    return typeof (char);
                case L2.PersistentObjects.LogicalLockIdentifierDataType.Boolean:
                    return typeof (bool);
                default: // string:
                    return typeof (string);
            }
        }
        #endregion
        #region GenerateDataQueues
        /// <summary>
        /// Only runs when the schema has data queues. It adds the DataQueues group and one class
        /// per queue, whose Name and MaxLength return the schema values as literals.
        /// </summary>
        private void GenerateDataQueues()
        {
            if (this.Schema.IbmDataQueues.Count <= 0) 
                return;

            IbmDataQueueContainerType.Include();
            IbmDataQueueContainerType.AddBase(typeof(EntityGroup));

            var prop = this.ContextType.CreateProperty("DataQueues", IbmDataQueueContainerType);
            prop.Include();
            prop.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            CodeExpression expr = Expr.InvokeGeneric("GetEntityGroup", IbmDataQueueContainerType);
            prop.AddGet(expr);

            foreach (L2.PersistentObjects.IbmDataQueue dq in this.Schema.IbmDataQueues)
            {
                var info = this.GetInfo<DataQueueInfo>(dq);
                info.ClassType.Include();
                info.ClassType.AddBase(typeof(IbmDataQueue));

                var logNameProp = info.ClassType.CreateProperty(null, typeof(string));
                logNameProp.Override(typeof(IbmDataQueue), "Name");
                logNameProp.Include();
                var logNameVal = Expr.Prim(dq.LogicalName);
                logNameProp.AddGet(logNameVal);

                var dataLenProp = info.ClassType.CreateProperty(null, typeof(int));
                dataLenProp.Override(typeof(IbmDataQueue), "MaxLength");
                dataLenProp.Include();
                var dataLenExpr = Expr.Prim(dq.MaxLength);
                dataLenProp.AddGet(dataLenExpr);

                info.Member.Include();
                info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var getExpr = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                info.Member.AddGet(getExpr);

            }
        }
        #endregion
        #region GenerateDataAreas
        /// <summary>
        /// Only runs when the schema has data areas. Each class gets Name and Library literals and
        /// a base chosen by the data area's runtime kind.
        /// </summary>
        private void GenerateDataAreas()
        {
            if (this.Schema.IbmDataAreas.Count <= 0) 
                return;

            IbmDataAreaContainerType.Include();
            IbmDataAreaContainerType.AddBase(typeof(EntityGroup));

            var prop = this.ContextType.CreateProperty("DataAreas", IbmDataAreaContainerType);
            prop.Include();
            prop.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            CodeExpression expr = Expr.InvokeGeneric("GetEntityGroup", IbmDataAreaContainerType);
            prop.AddGet(expr);

            foreach (L2.PersistentObjects.IbmDataAreaBase data in this.Schema.IbmDataAreas)
            {
                var info = this.GetInfo<DataAreaInfo>(data);
                info.ClassType.Include();

                var logNameProp = info.ClassType.CreateProperty(null, typeof(string));
                logNameProp.Override(typeof(DataArea), "Name");
                logNameProp.Include();
                var logNameVal = Expr.Prim(data.LogicalName);
                logNameProp.AddGet(logNameVal);

                var libNameProp = info.ClassType.CreateProperty(null, typeof(string));
                libNameProp.Override(typeof(DataArea), "Library");
                libNameProp.Include();
                var libNameVal = Expr.Prim(data.Library);
                libNameProp.AddGet(libNameVal);

                // Any data area that is not a string data area is given the numeric base.
                if (data is L2.PersistentObjects.IbmStringDataArea)
                    info.ClassType.AddBase(typeof(StringDataAreaBase));
                else
                    info.ClassType.AddBase(typeof(NumericDataAreaBase));

                info.Member.Include();
                info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var getExpr = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                info.Member.AddGet(getExpr);
            }
        }

        #endregion

        #region GenerateOSCommands
        /// <summary>
        /// Only runs when the schema has OS commands. Each command class returns its command text,
        /// describes its parameters, and gets an Execute method with one string argument per
        /// parameter.
        /// </summary>
        private void GenerateOSCommands()
        {
            if (this.Schema.IbmOSCommands.Count <= 0) 
                return;

            IbmOSCommandContainerType.Include();
            IbmOSCommandContainerType.AddBase(typeof(EntityGroup));

            var prop = this.ContextType.CreateProperty("OSCommands", IbmOSCommandContainerType);
            prop.Include();
            prop.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            CodeExpression expr = Expr.InvokeGeneric("GetEntityGroup", IbmOSCommandContainerType);
            prop.AddGet(expr);

            foreach (L2.PersistentObjects.IbmOSCommand osCommand in this.Schema.IbmOSCommands)
            {
                var info = this.GetInfo<IbmOSCommandInfo>(osCommand);
                info.ClassType.Include();

                info.ClassType.AddBase(typeof(IbmOSCommand));
                var paramList =  osCommand.Parameters;

                var cmdProp = info.ClassType.CreateProperty(null, typeof(string));
                cmdProp.Override(typeof(IbmOSCommand), "CommandText");
                cmdProp.Include();
                var cmdVal = Expr.Prim(osCommand.Command);
                cmdProp.AddGet(cmdVal);

                // Param collection
                var paramProp = info.ClassType.CreateProperty(null, typeof(OSCommandParameter), 1);
                paramProp.Override(typeof(IbmOSCommand), "Parameters");
                paramProp.Include();
                var paramExprList = new List<CodeExpression>();
                foreach (L2.PersistentObjects.OSCommandParameter param in paramList)
                {
                    var paramExpr = Expr.CreateObj(typeof(OSCommandParameter), Expr.Prim(param.LocalName), Expr.Prim(param.IsString), Expr.Prim(param.MaxLength));
                    paramExprList.Add(paramExpr);
                }
                var paramArrayRefExpr = Expr.CreateArray(typeof(OSCommandParameter), paramExprList.ToArray());
                paramProp.AddGet(paramArrayRefExpr);

                // Execute( params... )
                var executeMethod = info.ClassType.CreateMethod("Execute");
                executeMethod.MustUseAssignedName = true;
                executeMethod.Include();
                executeMethod.AddAttribute(MemberAttributes.Public | MemberAttributes.Final |
                                           MemberAttributes.Overloaded);

                // Execute takes every parameter as a string, whatever its IsString setting. It
                // passes the values to base.Execute as a string array, in schema order.
                var paramValList = new List<CodeExpression>();
                foreach (L2.PersistentObjects.OSCommandParameter param in paramList)
                {
                    var paramVal = executeMethod.CreateParam(param.LocalName, typeof(string));
                    paramVal.Include();
                    paramValList.Add(paramVal.Reference);
                }
                var valArrayRefExpr = Expr.CreateArray(typeof(string), paramValList.ToArray());
                var invokeExpr = new CodeMethodInvokeExpression(Expr.Base, "Execute", valArrayRefExpr);
                executeMethod.AddStatement(new CodeExpressionStatement(invokeExpr));


                info.Member.Include();
                info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var getExpr = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                info.Member.AddGet(getExpr);
            }
        }
        #endregion
        #region GenerateSpoolFileCollections
        /// <summary>
        /// Only runs when the schema has spool file collections. Each class derives
        /// SpoolFileCollection and overrides either UserName, or Queue and Library.
        /// </summary>
        private void GenerateSpoolFileCollections()
        {
            if (Schema.IbmSpoolFileCollections.Count <= 0) 
                return;

            SpoolFileCollContainerType.Include();
            SpoolFileCollContainerType.AddBase(typeof(EntityGroup));

            var containerProp = ContextType.CreateProperty("SpoolFileCollections", SpoolFileCollContainerType);
            containerProp.Include();
            containerProp.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            CodeExpression expr = Expr.InvokeGeneric("GetEntityGroup", SpoolFileCollContainerType);
            containerProp.AddGet(expr);

            foreach (L2.PersistentObjects.SpoolFileCollectionBase sfc in Schema.IbmSpoolFileCollections)
            {
                var info = GetInfo<SpoolFileCollectionInfo>(sfc);
                info.ClassType.Include();
                info.ClassType.AddBase(typeof(SpoolFileCollection));

                // A user collection overrides UserName. Every other collection is cast to a queue
                // collection, so the schema may hold only these two kinds, or the cast throws
                // InvalidCastException.
                if (sfc is L2.PersistentObjects.UserSpoolFileCollection)
                {
                    // As with the user name
                    var userNameSfc = (L2.PersistentObjects.UserSpoolFileCollection) sfc;

                    var userNameProp = info.ClassType.CreateProperty(null, typeof(string));
                    userNameProp.Override(typeof(SpoolFileCollection), "UserName");
                    userNameProp.Include();
                    var userNameVal = Expr.Prim(userNameSfc.UserName);
                    userNameProp.AddGet(userNameVal);
                }
                else
                {
                    var queueSfc = (Daltavo.VisualStudio.ComponentModel.PersistentObjects.QueueSpoolFileCollection) sfc;

                    var queueProp = info.ClassType.CreateProperty(null, typeof(string));
                    queueProp.Override(typeof(SpoolFileCollection), "Queue");
                    queueProp.Include();
                    var queueVal = Expr.Prim(queueSfc.QueueName);
                    queueProp.AddGet(queueVal);

                    var libraryProp = info.ClassType.CreateProperty(null, typeof(string));
                    libraryProp.Override(typeof(SpoolFileCollection), "Library");
                    libraryProp.Include();
                    var libraryVal = Expr.Prim(queueSfc.LibraryName);
                    libraryProp.AddGet(libraryVal);
                }

                info.Member.Include();
                info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var getExpr = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                info.Member.AddGet(getExpr);
            }
        }
        #endregion
        #region GenerateChildTables
        /// <summary>
        /// For each relationship of a table, fills in the sublist type. It sets the base type, adds
        /// the relationship's Retrieve overloads and the foreign key transfer settings, and adds
        /// the static link expressions that tie child columns to parent columns, values or system
        /// variables.
        /// </summary>
        private void GenerateChildTables(TableInfo tableInfo)
        {
            if (tableInfo.Relationships.Length <= 0)
                return;

            foreach (TableInfo.Relationship relInfo in tableInfo.Relationships)
            {
                // Create a sublist type containing the relationship between these tables
                var relPO = relInfo.PersistentObject;
                var childTable = relPO.AssociatedTable;
                var childTableInfo = GetInfo<TableInfo>(childTable);
                var relType = relInfo.SubListType;
                relType.Include();

                // Put in much of the necessary stuff for it
                relPO = relInfo.PersistentObject;
                // A to-many relationship derives from SubList<childRow, childTable>. Any other
                // type derives from SubObject<childRow, childTable> and also overrides
                // ForeignKeysLocation.
                if (relPO.RelationshipType == L2.PersistentObjects.RelationshipType.Many)
                {
                    relType.AddBase(typeof(SubList<,>), childTableInfo.RowType, childTableInfo.TableType);
                }
                else
                {
                    relType.AddBase(typeof(SubObject<,>), childTableInfo.RowType, childTableInfo.TableType);

                    var prop = relType.CreateProperty(null, typeof(RelationshipForeignKeysLocation));
                    prop.Override(typeof(SubObject), "ForeignKeysLocation");
                    prop.Include();
                    var loc = Map(relPO.ForeignKeysLocation);
                    var locRef = Expr.EnumMember(loc);
                    prop.AddGet(locRef);
                }

                // Passing null together with relInfo makes GenerateTableRetrieve work on the
                // sublist type with the child table's columns. The true flag makes the generated
                // methods call RetrieveList.
                GenerateTableRetrieve(null, relInfo, true);

                // Create subroutines to handle the foreign key management
                var keyMgtProp = relType.CreateProperty(null, typeof(RelationshipAutoTransferForeignKeyValues));
                keyMgtProp.Override(typeof(SubListBase), "ForeignKeysAutoTransfer");
                keyMgtProp.Include();
                // Map returns 0 for any value other than BeforeDatabaseUpdate and
                // AfterDatabaseUpdate.
                var keyMgt = Map(relPO.ForeignKeysAutoTransfer);
                var keyMgtRef = Expr.EnumMember(keyMgt);
                keyMgtProp.AddGet(keyMgtRef);

                var keyMgtForProp = relType.CreateProperty(null, typeof(RelationshipAutoTransferForeignKeyValuesFor));
                keyMgtForProp.Override(typeof(SubListBase), "ForeignKeysAutoTransferFor");
                keyMgtForProp.Include();
                // The setting is emitted as its int value cast to the entity model enum, so both
                // enums must share numeric values. For example, a schema value of 2 becomes
                // (RelationshipAutoTransferForeignKeyValuesFor)2.
                var keyMgtFor = (int)relPO.ForeignKeysAutoTransferFor;
                CodeExpression keyMgtForVal = Expr.Prim(keyMgtFor);
                keyMgtForVal = Expr.Cast(typeof(RelationshipAutoTransferForeignKeyValuesFor), keyMgtForVal);
                keyMgtForProp.AddGet(keyMgtForVal);

                // Create link expressions for each relationship key
                var linkExprList = new List<CodeExpression>();
                // One link expression per relationship key, in key order. A key whose Type is none
                // of Field, Value or Variable puts a null entry into the array.
                foreach (L2.PersistentObjects.RelationshipKey key in relPO.Keys.Ordered())
                {
                    // The child side of each link is the key column's field definition. The parent
                    // side depends on the key type.
                    var columnField = GetInfo<FieldInfo>(key.Column.BaseColumn.Field).DefinitionField.StaticReference;
                    CodeExpression linkExpr = null;
                    if (key.Type == L2.PersistentObjects.KeyExpressionType.Field)
                    {
                        var parent = GetInfo<FieldInfo>(key.ParentTableColumn.Field).DefinitionField.StaticReference;
                        linkExpr = Expr.CreateObj(typeof(ColumnLinkExpression), columnField, parent);
                    }
                    else if (key.Type == L2.PersistentObjects.KeyExpressionType.Value)
                    {
                        linkExpr = Expr.CreateObj(typeof(ValueLinkExpression), columnField, Expr.Prim(key.Value));
                    }
                    else if (key.Type == L2.PersistentObjects.KeyExpressionType.Variable)
                    {
                        // Variable links use the system variable's definition field, which
                        // GenerateSystemVariables includes for every variable in the document.
                        var sysVarInfo = this.GetInfo<SystemVariableInfo>(key.Variable);
                        linkExpr = Expr.CreateObj(typeof(VariableLinkExpression), columnField, 
                            sysVarInfo.DefinitionField.StaticReference);
                    }

                    linkExprList.Add(linkExpr);
                }

                // Create link as property (used by subexpr)
                var linkRef = Expr.CreateArray(typeof(LinkExpression), linkExprList.ToArray());
                // A static field, so the link array is built once per sublist type rather than
                // once per instance. The Links override returns it.
                var linkField = relType.CreateField("_Links", typeof(LinkExpression), 1, linkRef);
                linkField.Attributes = MemberAttributes.Static | MemberAttributes.Private;
                linkField.Include();

                // Always include reference to keys
                var linkProp = relType.CreateProperty(null, typeof(LinkExpression), 1);
                linkProp.Override(typeof(SubListBase), "Links");
                linkProp.AddGet(linkField.StaticReference);
                linkProp.Include();
            }
        }

        /// <summary>
        /// Converts the schema setting to the entity model enum by name. An unlisted value leaves
        /// the result at 0.
        /// </summary>
        private static RelationshipAutoTransferForeignKeyValues Map(PersistentObjects.RelationshipAutoTransferForeignKeyValues value)
        {
            RelationshipAutoTransferForeignKeyValues result = 0;
            switch (value)
            {
                case PersistentObjects.RelationshipAutoTransferForeignKeyValues.AfterDatabaseUpdate:
                    result = RelationshipAutoTransferForeignKeyValues.AfterDatabaseUpdate;
                    break;
                case PersistentObjects.RelationshipAutoTransferForeignKeyValues.BeforeDatabaseUpdate:
                    result = RelationshipAutoTransferForeignKeyValues.BeforeDatabaseUpdate;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Same conversion for the foreign key location. Any value other than Child or Parent gives
        /// 0.
        /// </summary>
        static RelationshipForeignKeysLocation Map(PersistentObjects.RelationshipForeignKeysLocation value)
        {
            RelationshipForeignKeysLocation result = 0;
            switch (value)
            {
                case PersistentObjects.RelationshipForeignKeysLocation.Child:
                    result = RelationshipForeignKeysLocation.Child;
                    break;
                case PersistentObjects.RelationshipForeignKeysLocation.Parent:
                    result = RelationshipForeignKeysLocation.Parent;
                    break;
            }
            return result;
        }
        #endregion
        #region Dataset

        /// <summary>
        /// DataSet derives from the entity model DataSet and gets one property per table, not per
        /// view. Each property returns GetList&lt;Row&gt;() for that table's row type.
        /// </summary>
        private void GenerateDataSet()
        {
            DataSetType.Include();
            DataSetType.AddBase(typeof(LorvaVel.EntityModel.DataSet));

            // Add table fields
            foreach (L2.PersistentObjects.Table table in this.Document.GetObjects<L2.PersistentObjects.Table>())
            {
                var tableInfo = this.GetInfo<TableInfo>(table);
                var prop = tableInfo.DataSetMember;
                prop.AddAttribute(MemberAttributes.Public | MemberAttributes.Final);
                prop.Include();
                var getListCall = new CodeMethodReferenceExpression(Expr.This, "GetList", tableInfo.RowType);
                prop.AddGet(new CodeMethodInvokeExpression(getListCall));
            }
        }
        #endregion
        #region GenerateFields
        /// <summary>
        /// Emits the definition container. It holds a definition field for every field object in
        /// the document, a static name register, and an AddFields method that passes all
        /// definitions to FieldContainerBase.AddFieldsBase. It also holds an internal static
        /// GetField(name) built on GetFieldBase. When the schema has its own fields, it also emits
        /// the GFields entity group.
        /// </summary>
        private void GenerateFields()
        {
            var context = this;
            // Create general fields list
            var fieldList = new List<CodeExpression>();
            // The definitions cover every Field object in the document, so fields used only by
            // table columns or parameters are registered too.
            foreach (L2.PersistentObjects.Field field in this.Document.GetObjects<L2.PersistentObjects.Field>())
            {
                FieldInfo info = context.GetInfo<FieldInfo>(field);
                info.DefinitionField.Include();

                // Add to array creation code
                fieldList.Add(info.DefinitionField.StaticReference);
            }

            // Add field container
            var nameDictType = Utility.GetCodeTypeReference(typeof(Dictionary<,>), new CodeTypeReference(typeof(string)), new CodeTypeReference(typeof(Field)));
            var dictCall = Expr.CreateObj(nameDictType);
            // A static Dictionary<string, Field> shared by all uses of the container. It is handed
            // to both AddFieldsBase and GetFieldBase.
            var dictVar = context.FieldDefContainerType.CreateField("_register", nameDictType, dictCall);
            dictVar.AddAttribute(MemberAttributes.Static | MemberAttributes.Private);
            dictVar.Include();

            // Add fields to field container
            var arrayCreateCall = Expr.CreateArray(typeof(Field), fieldList.ToArray());

            var addFieldRef = new CodeMethodReferenceExpression(
                new CodeTypeReferenceExpression(typeof (FieldContainerBase)), "AddFieldsBase");
            // AddFields calls FieldContainerBase.AddFieldsBase(_register, new Field[] { ... })
            // with the definitions in document order.
            var addFieldCall = new CodeMethodInvokeExpression(addFieldRef, dictVar.StaticReference, arrayCreateCall);

            var methodAddFields = context.FieldDefContainerType.CreateMethod("AddFields");
            methodAddFields.MustUseAssignedName = true;
            methodAddFields.AddAttribute(MemberAttributes.Static);
            methodAddFields.AddStatement(new CodeExpressionStatement(addFieldCall));
            methodAddFields.Include();

            // Create field container GetField method
            var mGetDefinition = context.GetFieldMethod;
            // Static and internal, so GetField can be called within the generated assembly. The
            // context's public GetField override from GenerateMisc forwards to it.
            mGetDefinition.AddAttribute(MemberAttributes.Static | MemberAttributes.Assembly);
            mGetDefinition.ReturnType(typeof (Field));
            {
                var mGetDefParam = mGetDefinition.CreateParam("name", typeof (string));
                mGetDefParam.Include();

                mGetDefinition.Include();
                {
                    var containerRef = new CodeTypeReferenceExpression(typeof (FieldContainerBase));
                    var delegateCreateExpr = new CodeDelegateCreateExpression(new CodeTypeReference(typeof(FieldContainerBase.AddFieldsDelegate)), 
                        context.FieldDefContainerType, "AddFields");
                    var getFieldRef = new CodeMethodReferenceExpression(containerRef, "GetFieldBase");
                    // The body is return FieldContainerBase.GetFieldBase(name, _register,
                    // AddFields), which hands the base helper both the register and a delegate to
                    // AddFields.
                    var getFieldCall = new CodeMethodInvokeExpression(getFieldRef, mGetDefParam.Reference, dictVar.StaticReference, delegateCreateExpr);
                    mGetDefinition.AddStatement(new CodeMethodReturnStatement(getFieldCall));

                    // Create field container members
                    if (context.Schema.Fields.Count > 0)
                    {
                        context.FieldContainerType.Include();
                        context.FieldContainerType.AddBase(typeof(EntityGroup));

                        // Context member for field container
                        var prop = context.ContextType.CreateProperty("Fields", context.FieldContainerType);
                        prop.Include();
                        prop.Attributes = MemberAttributes.Final | MemberAttributes.Public;
                        CodeExpression expr = Expr.InvokeGeneric("GetEntityGroup", context.FieldContainerType);
                        prop.AddGet(expr);

                        // Field definition members
                        foreach (L2.PersistentObjects.Field field in context.Schema.Fields)
                        {
                            // Each schema field gets a class deriving GlobalField, whose
                            // Definition returns the static definition. It also gets a member on
                            // the GFields group that returns GetEntity<T>().
                            FieldInfo info = context.GetInfo<FieldInfo>(field);
                            info.ClassType.Include();
                            info.ClassType.AddBase(typeof (GlobalField));

                            var definitionProp = info.ClassType.CreateProperty(null, typeof (Field));
                            definitionProp.Override(typeof (GlobalField), "Definition");
                            definitionProp.Include();
                            var definitionRef = info.DefinitionField.StaticReference;
                            definitionProp.AddGet(definitionRef);

                            info.Member.Include();
                            info.Member.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                            var memberGet = Expr.InvokeGeneric("GetEntity", info.ClassType.Reference);
                            info.Member.AddGet(memberGet);
                        }
                    }
                }
            }
        }
        #endregion
        #region GenerateFunctionParameters
        /// <summary>
        /// Fills the input and output parameter classes of a function. The input class gets In and
        /// Both parameters, and the output class gets Out and Both. So with a In, b Out and c Both,
        /// the input properties are a and c and the output properties are b and c. GetFields
        /// returns the matching definitions in parameter order.
        /// </summary>
        private void GenerateFunctionParameters(FunctionInfo info)
        {
            var context = this;
            var function = info.PersistentObject;

            // Create a class to allow user access to the parameters
            var paramTypes = new[] { info.InParamType, info.OutParamType };

            foreach (var paramType in paramTypes)
            {
                paramType.Include();
                paramType.AddBase(typeof (FunctionParameters));
                var isInput = (paramType == info.InParamType);

                var paramFields = new List<CodeExpression>();
                foreach (L2.PersistentObjects.FunctionParameter parameter in function.Parameters)
                {
                    var canUse = (isInput && parameter.Direction == L2.PersistentObjects.FunctionParameterDirection.In
                        || !isInput && parameter.Direction == L2.PersistentObjects.FunctionParameterDirection.Out
                        || parameter.Direction == L2.PersistentObjects.FunctionParameterDirection.Both);

                    if (canUse)
                    {
                        L2.PersistentObjects.Field field = parameter.Field;
                        var fInfo = context.GetInfo<FieldInfo>(field);

                        var paramProp = paramType.CreateProperty(parameter.LocalName, field.CLRDataType);
                        paramProp.Include();
                        paramProp.Attributes = MemberAttributes.Public | MemberAttributes.Final;

                        // The getter is (T)GetValue(definition) and the setter is
                        // SetValue(definition, value), with T the field's CLR type.
                        CodeExpression propGetCall = Expr.Invoke("GetValue", fInfo.DefinitionField.StaticReference);
                        propGetCall = Expr.Cast(field.CLRDataType, propGetCall);
                        paramProp.AddGet(propGetCall);

                        var propSetCall = Expr.Invoke("SetValue", fInfo.DefinitionField.StaticReference, Expr.PropertySetVar);
                        paramProp.AddSet(propSetCall);

                        // Add to list of fields to return
                        paramFields.Add(fInfo.DefinitionField.StaticReference);
                    }
                }

                // Create method
                var method = paramType.CreateMethod(null);
                method.Override(typeof(FunctionParameters), "GetFields");
                method.Include();
                var paramFieldList = new CodeArrayCreateExpression(typeof(Field), paramFields.ToArray());
                var methodReturn = new CodeMethodReturnStatement(paramFieldList);
                method.AddStatement(methodReturn);
            }
        }
        #endregion
        #region GenerateFunctions

        /// <summary>
        /// For every schema function, emits its function class, its context member, its invoke info
        /// type, its parameter and working list types, and the CreateInvokeInfo and Invoke methods.
        /// </summary>
        private void GenerateFunctions()
        {
            var context = this;
            foreach (var function in context.Schema.Functions)
            {
                var info = context.GetInfo<FunctionInfo>(function);
                info.FunctionType.Include();
                // Function<,,,> is closed over the invoke info, input, output and working list
                // container types, all taken from the function's info object.
                info.FunctionType.AddBase(typeof(Function<,,,>), info.InvokeInfoType, info.InParamType, info.OutParamType, info.WorkingListContainerType);

                var funcName = info.FunctionType.CreateProperty(null, typeof (EntityName));
                funcName.Override(typeof (Function<,,,>), "Name");
                funcName.Include();
                var name = Expr.CreateObj(typeof (EntityName), Expr.Prim(function.LogicalName),
                                          Expr.Prim(function.DaltavoName));
                funcName.AddGet(name);

                // Add class member
                var memberInfo = info.ContextMember;
                memberInfo.Include();
                memberInfo.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var memberGet = Expr.InvokeGeneric("GetEntity", info.FunctionType.Reference);
                memberInfo.AddGet(memberGet);

                // Create full invokeinfo instance
                info.InvokeInfoType.Include();
                // The invoke info type derives FunctionInvokeInfo<In, Out, WorkingLists>, using
                // the same types as the function class.
                info.InvokeInfoType.AddBase(typeof (FunctionInvokeInfo<,,>), info.InParamType, info.OutParamType,
                                            info.WorkingListContainerType);

                // Create local parameters instances
                GenerateFunctionParameters(info);

                // Create statements for working lists embedded in function
                GenerateFunctionWorkingLists(info);

                // Create invokeinfo method
                var createMethod = info.FunctionType.CreateMethod("CreateInvokeInfo");
                // CreateInvokeInfo returns a new invoke info. Invoke(info), made below, passes
                // that object to base.InvokeBase and returns nothing.
                createMethod.MustUseAssignedName = true;
                createMethod.AddAttribute(MemberAttributes.Public | MemberAttributes.Final);
                createMethod.ReturnType(info.InvokeInfoType);
                createMethod.Include();

                var createExpr = Expr.CreateObj(info.InvokeInfoType);
                var createRet = new CodeMethodReturnStatement(createExpr);
                createMethod.AddStatement(createRet);

                // Create invoke method
                var invokeMethod = info.FunctionType.CreateMethod("Invoke");
                invokeMethod.MustUseAssignedName = true;
                invokeMethod.AddAttribute(MemberAttributes.Public | MemberAttributes.Final);
                invokeMethod.Include();

                var paramInfo = invokeMethod.CreateParam("info", info.InvokeInfoType);
                paramInfo.Include();
                
                var baseRef = new CodeMethodReferenceExpression(Expr.Base, "InvokeBase");
                var baseInvoke = new CodeMethodInvokeExpression(baseRef, paramInfo.Reference);
                var baseStat = new CodeExpressionStatement(baseInvoke);
                invokeMethod.AddStatement(baseStat);
            }
        }
        #endregion
        #region GenerateFunctionWorkingLists
        /// <summary>
        /// Builds the working list container of a function. For each working list it adds a field
        /// and property, plus a list type and an item type whose properties read and write through
        /// field definitions.
        /// </summary>
        private void GenerateFunctionWorkingLists(FunctionInfo info)
        {
            var context = this;
            var function = info.PersistentObject;

            // Create working lists definitions for the function
            var paramList = new List<CodeExpression>();
            foreach (FunctionInfo.WorkingList workingListInfo in info.WorkingLists)
            {
                var workingList = workingListInfo.PersistentObject;
                var fieldExpr = new CodeObjectCreateExpression(workingListInfo.WorkingListType);
                // Each working list is a private instance field named "_" + LocalName, created
                // together with the container, and exposed through a public property named
                // LocalName. The same field reference is collected for GetWorkingLists.
                var field = info.WorkingListContainerType.CreateField("_" + workingList.LocalName, workingListInfo.WorkingListType, fieldExpr);
                field.AddAttribute(MemberAttributes.Private);
                field.Include();

                var wlProperty = info.WorkingListContainerType.CreateProperty(workingList.LocalName, workingListInfo.WorkingListType);
                wlProperty.AddAttribute(MemberAttributes.Public | MemberAttributes.Final);
                wlProperty.Include();
                wlProperty.AddGet(field.GetFieldReferenceExpression(Expr.This));

                paramList.Add(field.GetFieldReferenceExpression(Expr.This));

                // Create actual representation of working list and item, plus properties for its field references
                var wlType = workingListInfo.WorkingListType;
                wlType.Include();
                // The list type derives WorkingList<Item>. Name returns the Daltavo name and
                // MaxItemCount returns the schema limit, both as literals.
                wlType.AddBase(typeof(LorvaVel.EntityModel.WorkingList<>), workingListInfo.WorkingListItemType);

                var wlName = wlType.CreateProperty(null, typeof(string));
                wlName.Include();
                wlName.Override(typeof(LorvaVel.EntityModel.WorkingList<>), "Name");
                wlName.AddGet(Expr.Prim(workingList.DaltavoName));

                var wlMaxItemCount = wlType.CreateProperty(null, typeof(int));
                wlMaxItemCount.Include();
                wlMaxItemCount.Override(typeof(LorvaVel.EntityModel.WorkingList<>), "MaxItemCount");
                wlMaxItemCount.AddGet(Expr.Prim(workingList.MaxItemCount));

                var fieldList = new List<CodeExpression>();
                var wliType = workingListInfo.WorkingListItemType;
                wliType.Include();
                wliType.AddBase(typeof(LorvaVel.EntityModel.WorkingListItem));
                // Item properties keep the working list field's LocalName but read and write
                // through the source field's definition.
                foreach (L2.PersistentObjects.WorkingListField wlField in workingList.Fields)
                {
                    var fieldSource = wlField.Field;
                    var fieldDst = GetInfo<FieldInfo>(fieldSource);
                    fieldList.Add(fieldDst.DefinitionField.StaticReference);

                    // Add exist element property with legacy name
                    var wliProp = wliType.CreateProperty(wlField.LocalName, fieldSource.CLRDataType);
                    wliProp.Include();
                    wliProp.Attributes = MemberAttributes.Public | MemberAttributes.Final;

                    CodeExpression propGetCall = Expr.Invoke("GetValue", fieldDst.DefinitionField.StaticReference);
                    propGetCall = Expr.Cast(fieldSource.CLRDataType, propGetCall);
                    wliProp.AddGet(propGetCall);

                    var propSetCall = Expr.Invoke("SetValue", fieldDst.DefinitionField.StaticReference, Expr.PropertySetVar);
                    wliProp.AddSet(propSetCall);
                }

                // Create GetFields method on working list
                var mGetFields = wlType.CreateMethod(null);
                mGetFields.Override(typeof(LorvaVel.EntityModel.WorkingList<>), "GetFields");
                mGetFields.Include();
                var fieldListExpr = new CodeArrayCreateExpression(typeof(Field), fieldList.ToArray());
                var getReturn = new CodeMethodReturnStatement(fieldListExpr);
                mGetFields.AddStatement(getReturn);
            }

            // Add a workinglists method
            info.WorkingListContainerType.Include();
            info.WorkingListContainerType.AddBase(typeof(WorkingListContainer));

            var mWorkingLists = info.WorkingListContainerType.CreateMethod(null);
            mWorkingLists.Include();
            mWorkingLists.Override(typeof(WorkingListContainer), "GetWorkingLists");
            var paramListExpr = new CodeArrayCreateExpression(typeof(WorkingList), paramList.ToArray());
            mWorkingLists.AddStatement(new CodeMethodReturnStatement(paramListExpr));
        }
        #endregion

        #region GenerateLanguages
        /// <summary>
        /// Fills the Language enum and the language lookup overrides on the context. It also builds
        /// the static texts table of the multilingual container from every field and multilingual
        /// variable.
        /// </summary>
        private void GenerateLanguages()
        {
            var context = this;
            LanguageEnum.Enumeration(typeof(int));
            LanguageEnum.Include();

            var langList = Document.GetObjects<L2.PersistentObjects.Language>();
            L2.PersistentObjects.Language defaultLanguage = null;
            // The default is the last language flagged IsDefault, or the first language if none is
            // flagged. With A, B (default) and C (default): A is taken because nothing is set yet,
            // then B, then C.
            foreach (var lang in langList)
            {
                if (lang.IsDefault || defaultLanguage == null)
                    defaultLanguage = lang;
            }
            if (defaultLanguage != null)
            {
                var langInfo = this.GetInfo<LanguageInfo>(defaultLanguage);
                var mGetDefault = context.ContextType.CreateMethod(null);
                CodeMethodParamInfo[] defParams;
                mGetDefault.Override(typeof (LorvaVel.EntityModel.Context), "GetDefaultLanguage", out defParams);
                mGetDefault.Include();
                // GetDefaultLanguage returns the chosen language's Index. When the document has no
                // languages, this override is not emitted.
                mGetDefault.AddStatement(new CodeMethodReturnStatement(Expr.Prim(langInfo.Index)));
            }

            var mGetLanguage = context.ContextType.CreateMethod(null);
            CodeMethodParamInfo[] parameters;
            mGetLanguage.Override(typeof(LorvaVel.EntityModel.Context), "GetLanguage", out parameters);
            // The first parameter of GetLanguage is the language number compared in the chain
            // below.
            var paramLang = parameters[0];
            mGetLanguage.Include();

            // Create hardcoded replacements for language supplied in constructor
            var langInfoList = new List<LanguageInfo>();

            // Start of an if-else chain built inside out. Each language wraps the previous
            // statement as its else branch, so the innermost fallback is return null and the last
            // language becomes the first test. For A then B the code reads: if (lang == B.Index)
            // return B; else if (lang == A.Index) return A; else return null.
            CodeStatement ifStatement = new CodeMethodReturnStatement(Expr.Null);
            if (langList.Length > 0)
            {
                foreach (var lang in langList)
                {
                    var langInfo = context.GetInfo<LanguageInfo>(lang);
                    langInfoList.Add(langInfo);

                    langInfo.EnumMember.Include();
                    var ifCondition = new CodeBinaryOperatorExpression(paramLang.Reference, CodeBinaryOperatorType.ValueEquality, Expr.Prim(langInfo.Index));
                    // The Lang object gets the two names, the code page and Index - 1, so a
                    // language with Index 1 is given 0.
                    var ifReturn = new CodeMethodReturnStatement(Expr.CreateObj(typeof(Lang), Expr.Prim(lang.LogicalName),
                        Expr.Prim(lang.DaltavoName), Expr.Prim(lang.CodePage), Expr.Prim(langInfo.Index - 1)));
                    ifStatement = new CodeConditionStatement(ifCondition, new[] {ifReturn}, new[] {ifStatement});
                }
                mGetLanguage.AddStatement(ifStatement);
            }
            else
            {
                // Add a default language (assume only one exists in all other instances)
                var langInfo = this.GetInfo<LanguageInfo>(null); // Null = default behaviour only
                // The uncached default info still adds an enum member, so the Language enum gets a
                // member here too. GetLanguage then returns null for any argument.
                langInfo.EnumMember.Include();

                CodeStatement returnStat = new CodeMethodReturnStatement(Expr.Null);
                mGetLanguage.AddStatement(returnStat);
            }

            // Multilingual stuff
            this.MultilingualContainerType.Include();
            // CultureSpecific supplies the GetTexts method overridden below.
            this.MultilingualContainerType.AddBase(typeof(CultureSpecific));

            var resInfoList = new List<IResourceInfo>(); // classes with resource ids
            var cultProp = this.MultilingualContainerType.CreateMethod(null);
            cultProp.Override(typeof(CultureSpecific), "GetTexts");
            cultProp.Include();

            int maxResourceId = 0;

            // Resources come from every field and every multilingual variable in the document.
            // maxResourceId ends as the highest end of any block: a field at id 0 with 2 texts and
            // a variable at id 2 with 1 text give 3.
            var resourceList = new Daltavo.Util.Enumerable<PersistentObject>(
                this.Document.GetObjects<PersistentObjects.Field>(),
                this.Document.GetObjects<PersistentObjects.MultilingualVariable>());

            foreach (PersistentObject po in resourceList)
            {
                IResourceInfo info = null;
                if (po is L2.PersistentObjects.Field)
                      info = context.GetInfo<FieldInfo>(po as L2.PersistentObjects.Field);
                else if (po is L2.PersistentObjects.MultilingualVariable)
                    info = context.GetInfo<MultilingualVariableInfo>(po as L2.PersistentObjects.MultilingualVariable);

                if (info != null)
                {
                    maxResourceId = Math.Max(maxResourceId, info.ResourceId + info.ResourceCount);
                    resInfoList.Add(info);
                }
            }

            // For each language - need a string array containing each texts for each res id (or null)
            var langTexts = new CodeExpression[langInfoList.Count];
            // One text array per language, in the order the languages were listed above. Each
            // array has maxResourceId slots, and slots that no resource covers stay null.
            for (int i = 0; i < langInfoList.Count; i++)
            {
                var langInfo = langInfoList[i];
                var texts = new CodeExpression[maxResourceId];
                foreach (IResourceInfo info in resInfoList)
                {
                    for (int resCount = 0; resCount < info.ResourceCount; resCount++)
                    {
                        int resId = info.ResourceId + resCount;
                        if (info.EmbedResources)
                        {
                            // TextContainer is indexed by position within the owner's block and by
                            // the language's Daltavo name. With ResourceId 2 and count 1, the
                            // single text lands in slot 2; owners that do not embed resources get
                            // null there.
                            texts[resId] = Expr.Prim(info.TextContainer[resCount, langInfo.Language.DaltavoName]);
                        }
                        else
                            texts[resId] = Expr.Null;
                    }
                }
                langTexts[i] = Expr.CreateArray(typeof (string[]), texts);
            }
            {
                CodeExpression textExpr;
                // With no languages, the texts table is left out and GetTexts returns null.
                if (langTexts.Length > 0)
                {
                    var staticTextExpr = new CodeArrayCreateExpression(typeof (string[][]), langTexts);
                    var staticTextField = this.MultilingualContainerType.CreateField("texts", typeof (string[][]),
                        staticTextExpr);
                    staticTextField.Include();
                    // Static, so the table is built once per generated class, not once per context
                    // instance.
                    staticTextField.AddAttribute(MemberAttributes.Static);
                    textExpr = staticTextField.StaticReference;
                }
                else
                {
                    textExpr = Expr.Null;
                }
                cultProp.AddStatement(new CodeMethodReturnStatement(textExpr));
            }
        }
        #endregion
        #region GenerateMultilingualVariables

        /// <summary>
        /// Adds one property per multilingual variable to the multilingual container, named by its
        /// LocalName. Each get returns a new MultilingualVariable built from this object, the
        /// variable's resource id and its Daltavo name.
        /// </summary>
        private void GenerateMultilingualVariables()
        {
            var context = this;
            foreach (var mlVar in this.Document.Root.MultilingualVariables)
            {
                var info = context.GetInfo<MultilingualVariableInfo>(mlVar);
                var prop = context.MultilingualContainerType.CreateProperty(info.PersistentObject.LocalName, typeof (MultilingualVariable));
                prop.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                prop.Include();
                var expr = Expr.CreateObj(typeof (MultilingualVariable), Expr.This, Expr.Prim(info.ResourceId),
                                          Expr.Prim(mlVar.DaltavoName));
                prop.AddGet(expr);
            }
        }
        #endregion
        #region GeneratePrograms

        /// <summary>
        /// For every schema program, emits a Program class with a Name literal, a context member,
        /// and an Invoke method. Invoke packs its arguments into ProgramParameter objects, calls
        /// base.Invoke, then copies output values back into the out and ref arguments.
        /// </summary>
        private void GeneratePrograms()
        {
            var context = this;
            foreach (var lPrg in context.Schema.IbmPrograms)
            {
                var info = context.GetInfo<ProgramInfo>(lPrg);
                info.ProgramType.Include();
                info.ProgramType.AddBase(typeof (Program));

                var nameProp = info.ProgramType.CreateProperty(null, typeof(string));
                nameProp.Override(typeof (Program), "Name");
                nameProp.Include();
                var nameVal = Expr.Prim(lPrg.DaltavoName);
                nameProp.AddGet(nameVal);

                info.ContextMember.Include();
                info.ContextMember.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var memberGet = Expr.InvokeGeneric("GetEntity", info.ProgramType.Reference);
                info.ContextMember.AddGet(memberGet);

                var invokeMethod = info.ProgramType.CreateMethod("Invoke");
                invokeMethod.MustUseAssignedName = true;
                invokeMethod.Include();
                invokeMethod.AddAttribute(MemberAttributes.Public | MemberAttributes.Final | MemberAttributes.Overloaded);

                var invokeParams = new List<CodeExpression>();
                var invokeRetStatements = new List<CodeStatement>();
                var invokeParamVar = invokeMethod.CreateLocalVar("paramObjList", typeof (ProgramParameter[]), null);
                invokeParamVar.Include();
                var paramIndex = 0;
                foreach (var param in lPrg.Parameters)
                {
                    CodeTypeReference argType = null;
                    // argType is taken from CLRType only for primitive parameters. For other kinds
                    // it stays null.
                    if (param is L2.PersistentObjects.ProgramPrimitiveParameter)
                        argType = new CodeTypeReference(((L2.PersistentObjects.ProgramPrimitiveParameter)param).CLRType);

                    var methodParam = invokeMethod.CreateParam(param.LocalName, argType);
                    methodParam.Include();
                    var isInputField = param.Direction == L2.PersistentObjects.ProgramParameterDirection.In || param.Direction == L2.PersistentObjects.ProgramParameterDirection.Both;
                    var isOutputField = param.Direction == L2.PersistentObjects.ProgramParameterDirection.Out || param.Direction == L2.PersistentObjects.ProgramParameterDirection.Both;

                    // Direction maps In to a by-value parameter and Out to out. Anything else,
                    // including Both, becomes ref.
                    switch (param.Direction)
                    {
                        case L2.PersistentObjects.ProgramParameterDirection.In:
                            methodParam.Direction = System.CodeDom.FieldDirection.In;
                            break;
                        case L2.PersistentObjects.ProgramParameterDirection.Out:
                            methodParam.Direction = System.CodeDom.FieldDirection.Out;
                            break;
                        default:
                            methodParam.Direction = System.CodeDom.FieldDirection.Ref;
                            break;
                    }

                    // Length info is passed for string parameters, and length plus decimals for
                    // numeric ones. Other kinds pass null.
                    CodeExpression paramInfo = null;
                    if (param is L2.PersistentObjects.ProgramStringParameter)
                    {
                        var stringParam = (L2.PersistentObjects.ProgramStringParameter)param;
                        paramInfo = Expr.CreateObj(typeof(ProgramStringParamInfo), Expr.Prim(stringParam.Length));
                    }
                    else if (param is L2.PersistentObjects.ProgramNumericParameter)
                    {
                        var numericParam = (L2.PersistentObjects.ProgramNumericParameter)param;
                        paramInfo = Expr.CreateObj(typeof(ProgramNumericParamInfo), Expr.Prim(numericParam.Length), Expr.Prim(numericParam.Decimals));
                    }

                    CodeExpression valueExpr = methodParam.Reference;
                    // An out-only parameter has no value to send, so its argument becomes an empty
                    // string for string parameters and default(T) otherwise.
                    if (!isInputField)
                    {
                        // Always initialize input data so no VB warnings
                        if (param is L2.PersistentObjects.ProgramStringParameter)
                            valueExpr = Expr.Prim(string.Empty);
                        else
                            valueExpr = new CodeDefaultValueExpression(argType);
                    }
                    // Each entry is new ProgramParameter(value, isInput, isOutput, info). For A In
                    // and a string B Out the array is { new ProgramParameter(A, true, false, ...),
                    // new ProgramParameter("", false, true, ...) }.
                    var createVarRef = Expr.CreateObj(typeof(ProgramParameter), valueExpr,
                         Expr.Prim(isInputField), Expr.Prim(isOutputField), paramInfo);
                    invokeParams.Add(createVarRef);

                    // Add output statements
                    if (isOutputField)
                    {
                        // After the call, each out or ref parameter is assigned
                        // (T)paramObjList[i].Value. Here i counts all parameters, not just
                        // outputs, so in the example B reads index 1.
                        CodeExpression assignRef = new CodeArrayIndexerExpression(invokeParamVar.Reference, Expr.Prim(paramIndex));
                        assignRef = new CodePropertyReferenceExpression(assignRef, "Value");
                        assignRef = Expr.Cast(argType, assignRef);

                        var assignVar = new CodeAssignStatement(methodParam.Reference, assignRef);
                        invokeRetStatements.Add(assignVar);
                    }

                    paramIndex++;
                }
                // The array is set as the local's initializer only after the loop, once every
                // parameter expression exists.
                invokeParamVar.InitExpression = Expr.CreateArray(typeof(ProgramParameter), invokeParams.ToArray());

                var invokeBaseCall = new CodeMethodInvokeExpression(Expr.Base, "Invoke", invokeParamVar.Reference);
                // The assignments collected above are added after base.Invoke, so output values
                // are copied back only once the call has returned.
                invokeMethod.AddStatement(new CodeExpressionStatement(invokeBaseCall));

                foreach (var invokeRetStatement in invokeRetStatements)
                    invokeMethod.AddStatement(invokeRetStatement);
            }
        }
        #endregion
        #region GenerateTableColumns

        /// <summary>
        /// Builds the column container of a table and the template's CreateColumnContainer factory.
        /// It also builds the CreateColumn dispatch, the AllFields list, and the static simple
        /// column and expression lookups.
        /// </summary>
        private void GenerateTableColumns(TableInfo tableInfo)
        {
            var context = this;
            var containerType = tableInfo.ColumnContainerType;
            containerType.AddBase(typeof(ColumnContainer));
            containerType.Include();

            // ViewTemplate property
            var templateProp = containerType.CreateProperty(null, typeof (ViewTemplate));
            templateProp.Override(typeof(ColumnContainer), "ViewTemplate");
            templateProp.AddGet(tableInfo.ViewTemplateInstance.StaticReference);
            templateProp.Include();

            // Constructor
            var ccCtor = tableInfo.ColumnContainerType.CreateConstructor();
            // An internal constructor that takes the runtime context and passes it to
            // ColumnContainer. The template's CreateColumnContainer override calls it.
            ccCtor.Attributes = MemberAttributes.Assembly;
            ccCtor.Include();
            var ctorContextParam = ccCtor.CreateParam("context", typeof (LorvaVel.EntityModel.Context));
            ctorContextParam.Include();
            ccCtor.BaseConstructorArgs.Add(ctorContextParam.Reference);

            // Create template method
            var templateMethod = tableInfo.TableTemplateBaseType.CreateMethod(null);
            templateMethod.Include();
            CodeMethodParamInfo[] templateParams;
            templateMethod.Override(typeof (ViewTemplate), "CreateColumnContainer", out templateParams);
            var templateExpr = Expr.CreateObj(tableInfo.ColumnContainerType, templateParams[0].Reference);
            templateMethod.AddStatement(new CodeMethodReturnStatement(templateExpr));

            // Create 'CreateColumn' method
            var createMethod = tableInfo.ColumnContainerType.CreateMethod(null);
            createMethod.Include();
            CodeMethodParamInfo[] createParams;
            createMethod.Override(typeof (ColumnContainer), "CreateColumn", out createParams);
            // CreateColumn(p0, p1) is another inside-out if chain. It compares p1 by reference
            // with each included column's field definition, returns a new typed column on a match,
            // and returns null otherwise.
            CodeStatement createSw = new CodeMethodReturnStatement(Expr.Null);

            tableInfo.ExpressionContainerType.Include();
            var exprList = new List<CodeExpression>();
            foreach (TableInfo.Column column in tableInfo.Columns)
            {
                var componentColumn = column.PersistentObject;
                // A column is included when it has access or is a key. A key column without access
                // still gets a CreateColumn branch and an AllFields entry, but its container
                // member is not included.
                var isIncludedColumn = (componentColumn.ColumnAccess != L2.PersistentObjects.ColumnAccess.None || componentColumn.IsKey);
                if (isIncludedColumn)
                {
                    if (componentColumn.ColumnAccess != L2.PersistentObjects.ColumnAccess.None)
                        column.ColumnContainerMember.Include();
                    column.ColumnContainerMember.Attributes = MemberAttributes.Public | MemberAttributes.Final;

                    // Column create code ...
                    var columnType = tableInfo.ColumnTypeRefSpecific(componentColumn.Field.CLRDataType);
                    // The constructor arguments are the context parameter, the template, the
                    // logical name, the field definition, the column type and access, the
                    // NoConflictDetection flag and the local name. Column type and access are cast
                    // through int, so the schema and entity model enums must share numeric values.
                    var columnExpr = Expr.CreateObj(columnType, createParams[0].Reference, tableInfo.ViewTemplateInstance.StaticReference,
                        Expr.Prim(componentColumn.LogicalName), createParams[1].Reference,
                        Expr.Cast(typeof(LorvaVel.EntityModel.ColumnType), Expr.Prim((int)componentColumn.ColumnType)),
                        Expr.Cast(typeof(ColumnAccess), Expr.Prim((int)componentColumn.ColumnAccess)),
                        Expr.Prim(componentColumn.NoConflictDetection), Expr.Prim(componentColumn.LocalName));

                    // If (parameter[1] == field definition) return new column
                    var fieldDefReference = context.GetInfo<FieldInfo>(componentColumn.Field).DefinitionField.StaticReference;
                    var ifCondition = new CodeBinaryOperatorExpression(createParams[1].Reference, 
                        CodeBinaryOperatorType.IdentityEquality, fieldDefReference);
                    var ifReturn = new CodeMethodReturnStatement(columnExpr);
                    
                    createSw = new CodeConditionStatement(ifCondition, new[] {ifReturn}, new[] { createSw });

                    // If we want it available on Columns...
                    CodeExpression columnRef = Expr.Invoke("GetColumn", context.GetInfo<FieldInfo>(((TableInfo.Column)column).PersistentObject.Field).DefinitionField.StaticReference);
                    columnRef = Expr.Cast(columnType, columnRef);
                    column.ColumnContainerMember.AddGet(columnRef);

                    // Create an Exprs class
                    if (componentColumn.ColumnType == L.SchemaModel.ColumnType.Real)
                    {
                        // Expression members exist only for Real columns. The implementation
                        // getter calls the static Column method of the member's type, passing the
                        // field's Daltavo name.
                        column.ExprContainerMember.Include();
                        column.ExprContainerMember.AddGet();

                        // And implementation
                        column.ExprImplMember.Include();
                        column.ExprImplMember.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                        var colImplCall = Expr.Invoke(Expr.TypeRef(column.ExprImplMember.CodeObject.Type), "Column",
                            Expr.Prim(componentColumn.Field.DaltavoName));
                        column.ExprImplMember.AddGet(colImplCall);
                    }

                    var fieldInfo = context.GetInfo<FieldInfo>(componentColumn.Field);
                    exprList.Add(fieldInfo.DefinitionField.StaticReference);
                }
            }
            // Added after the loop so the statement holds the complete chain, with the last
            // included column tested first.
            createMethod.AddStatement(createSw);

            #region Create "AllFields" property
            // Replace fields from context with all fields
            var allFieldExpr = new CodeArrayCreateExpression(typeof(Field), exprList.ToArray());

            // An instance field on the template base that holds the included columns' definitions
            // in column order. AllFields returns it.
            var allFieldField = tableInfo.TableTemplateBaseType.CreateField("_AllFields", typeof(Field), 1, allFieldExpr);
            allFieldField.AddAttribute(MemberAttributes.Private);
            allFieldField.Include();
            var allFieldProp = tableInfo.TableTemplateBaseType.CreateProperty(null, typeof(Field), 1);
            allFieldProp.Override(typeof(ViewTemplate), "AllFields");
            allFieldProp.AddGet(allFieldField.GetFieldReferenceExpression(Expr.This));
            allFieldProp.Include();

            // Create simple columns property
            var simpleColumns = tableInfo.SimpleColumnsType;
            simpleColumns.Include();
            simpleColumns.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            var simpleExprs = tableInfo.SimpleExprsType;
            simpleExprs.Include();
            simpleExprs.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            // Simple columns and expressions are static lookup types. Only columns with access are
            // listed here, so key-only columns are left out. Each column gets a private static
            // field, initialised with a column built with a null context, and a public static
            // property that returns it.
            foreach (TableInfo.Column column in tableInfo.Columns)
            {
                var componentColumn = column.PersistentObject;
                var isIncludedColumn = (componentColumn.ColumnAccess != L2.PersistentObjects.ColumnAccess.None);
                if (isIncludedColumn)
                {
                    // Generate quick reference for column
                    var field = componentColumn.Field;
                    var refType = tableInfo.ColumnTypeRefSpecific(componentColumn.Field.CLRDataType);
                    var refExpr = Expr.CreateObj(refType, Expr.Null, tableInfo.ViewTemplateInstance.StaticReference,
                        Expr.Prim(componentColumn.LogicalName), context.GetInfo<FieldInfo>(componentColumn.Field).DefinitionField.StaticReference,
                        Expr.Cast(typeof(LorvaVel.EntityModel.ColumnType), Expr.Prim((int)componentColumn.ColumnType)),
                        Expr.Cast(typeof(ColumnAccess), Expr.Prim((int)componentColumn.ColumnAccess)),
                        Expr.Prim(componentColumn.NoConflictDetection), Expr.Prim(componentColumn.LocalName));

                    // Static field names use the field's DaltavoName and the public names use the
                    // column's LocalName, so two columns built on the same field would produce two
                    // fields with the same name.
                    var refProp = simpleColumns.CreateField("_" + field.DaltavoName, refType, refExpr);
                    refProp.Include();
                    refProp.AddAttribute(MemberAttributes.Static | MemberAttributes.Private);
                    var refProp2 = simpleColumns.CreateProperty(componentColumn.LocalName, refType);
                    refProp2.Include();
                    refProp2.AddAttribute(MemberAttributes.Public | MemberAttributes.Static);
                    refProp2.AddGet(refProp.StaticReference);

                    // And Expr refs
                    CodeExpression exprRefRef = Expr.Invoke(Expr.TypeRef(column.ExprImplMember.CodeObject.Type), "Column", Expr.Prim(componentColumn.Field.DaltavoName));
                    var refExprProp = simpleExprs.CreateField("_" + field.DaltavoName, column.ColumnExpressionType, exprRefRef);
                    refExprProp.Include();
                    refExprProp.AddAttribute(MemberAttributes.Static | MemberAttributes.Private);
                    var refExprProp2 = simpleExprs.CreateProperty(componentColumn.LocalName, column.ColumnExpressionType);
                    refExprProp2.Include();
                    refExprProp2.AddAttribute(MemberAttributes.Public | MemberAttributes.Static);
                    refExprProp2.AddGet(refExprProp.StaticReference);
                }
            }
            #endregion
        }
        #endregion
        #region GenerateTableDetails

        /// <summary>
        /// Adds the naming, template, column container and expression container properties to a
        /// table or view type.
        /// </summary>
        private void GenerateTableDetails(TableInfo tableInfo)
        {
            var view = tableInfo.TableOrView;
            var tableType = tableInfo.TableType;

            var nameProp = tableType.CreateProperty(null, typeof(EntityName));
            nameProp.Override(typeof(View<>), "Name");
            nameProp.Include();
            var nameExpr = Expr.CreateObj(typeof(EntityName), Expr.Prim(view.LogicalName), Expr.Prim(view.DaltavoName));
            nameProp.AddGet(nameExpr);

            {
                // BaseName is added only for schema views and names the view's base table.
                var vw = view as Daltavo.VisualStudio.ComponentModel.PersistentObjects.View;
                if (vw != null)
                {
                    var baseNameProp = tableType.CreateProperty(null, typeof(EntityName));
                    baseNameProp.Override(typeof(View<>), "BaseName");
                    baseNameProp.Include();
                    var baseNameExpr = Expr.CreateObj(typeof(EntityName), Expr.Prim(vw.BaseTable.LogicalName), Expr.Prim(vw.BaseTable.DaltavoName));
                    baseNameProp.AddGet(baseNameExpr);
                }
            }

            // GetTemplate methods
            var templateProp = tableType.CreateProperty(null, typeof(ViewTemplate));
            templateProp.Override(typeof(View<>), "Template");
            templateProp.Include();
            // Template returns this table's static template instance, and BaseTemplate returns the
            // base template instance.
            templateProp.AddGet(tableInfo.ViewTemplateInstance.StaticReference);

            var baseTemplateProp = tableType.CreateProperty(null, typeof(ViewTemplate));
            baseTemplateProp.Override(typeof(View<>), "BaseTemplate");
            baseTemplateProp.Include();
            baseTemplateProp.AddGet(tableInfo.ViewTemplateBaseInstance.StaticReference);

            // Generate columns container
            var columnsProp = tableType.CreateProperty("Columns", tableInfo.ColumnContainerType);
            columnsProp.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            columnsProp.Include();
            // Columns casts base.GetColumnContainer() to the generated container type.
            CodeExpression columnsExpr = Expr.Cast(tableInfo.ColumnContainerType, 
                new CodeMethodInvokeExpression(Expr.Base, "GetColumnContainer"));
            columnsProp.AddGet(columnsExpr);

            // Generate expressions container
            var exprsProp = tableType.CreateProperty("Exprs", tableInfo.ExpressionContainerType);
            exprsProp.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            exprsProp.Include();
            // Exprs returns the static template instance, which for tables also derives from the
            // expression container type.
            exprsProp.AddGet(tableInfo.ViewTemplateInstance.StaticReference);
        }
        #endregion
        #region GenerateTableInstance

        /// <summary>
        /// Adds the context property for the table or view, but only when it appears in this
        /// schema's Tables or Views lists.
        /// </summary>
        private void GenerateTableInstance(TableInfo tableInfo)
        {
            // Create a list of all tables and views
            var tableviewList = new List<PersistentObjects.TableBase>();
            foreach (PersistentObjects.TableBase tbl in this.Schema.Tables)
                tableviewList.Add(tbl);

            foreach (PersistentObjects.TableBase tbl in this.Schema.Views)
                tableviewList.Add(tbl);

            // Put in an instance of the table in the context container
            // Note: must be careful NOT to instantiate cross-schema container references
            if (tableviewList.Contains(tableInfo.TableOrView))
            {
                tableInfo.ContextMember.Include();
                tableInfo.ContextMember.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                var contextGet = Expr.InvokeGeneric("GetEntity", tableInfo.TableType.Reference);
                tableInfo.ContextMember.AddGet(contextGet);
            }
        }
        #endregion
        #region GenerateTableRetrieve
        /// <summary>
        /// Creates the Retrieve overloads for a table or view, or for a relationship's sublist
        /// type. Every generated overload forwards to a single base method. Non-key parameters go
        /// in fixed positions (a missing one is passed as null), and key values are collected into
        /// an object array.
        /// </summary>
        private void GenerateTableRetrieve(TableInfo tableInfo, TableInfo.Relationship relInfo, bool isList)
        {
            var context = this;
            // Create Retrieve(...) methods for the table or view, or the child types
            // depending on what the INFO object contains (relationship info or not)
            var keylist = new List<L2.PersistentObjects.KeyColumn>();

            CodeTypeInfo classType;
            var isRelationship = (relInfo != null);
            var isRelLookup = false;
            // List retrieval calls base RetrieveList and item retrieval calls base RetrieveItem.
            // For a relationship the generated methods are all named Retrieve but still call
            // RetrieveList.
            var methodName = isList ? "RetrieveList" : "RetrieveItem";
            var baseMethodName = isRelationship ? "Retrieve" : methodName;

            if (isRelationship)
            {
                // Methods go on the sublist type, with the child table's columns
                tableInfo = context.GetInfo<TableInfo>(relInfo.PersistentObject.AssociatedTable);
                // The tableInfo argument is replaced by the child table's info, so callers pass
                // null for relationships.
                classType = relInfo.SubListType;

                // A to-one relationship uses only the item patterns and sends no key array. This
                // gives Retrieve() and Retrieve(columns).
                if (relInfo.PersistentObject.RelationshipType == L2.PersistentObjects.RelationshipType.One)
                {
                    // Sub-object has its own unique method
                    isRelLookup = true;
                }
                else
                {
                    // For a to-many relationship, the child's first keys, one per relationship
                    // key, are dropped because the relationship already supplies them. With child
                    // keys Order and Line and one relationship key, only Line is left.
                    keylist.AddRange(tableInfo.TableOrView.KeyColumns.OrderedByKey());

                    // Omit keys already in reverse search path as parent searches are mapped
                    for (int relCount = 0; relCount < relInfo.PersistentObject.Keys.Count; relCount++)
                    {
                        keylist.RemoveAt(0);
                    }
                }
            }
            else
            {
                // Create main table/view methods
                classType = tableInfo.TableType;
                keylist.AddRange(tableInfo.TableOrView.KeyColumns.OrderedByKey());
            }

            // The four list patterns are: no extras, condition only, columns only, and columns
            // with condition. A null slot stays in the generated call as a null argument, so every
            // base call has the same shape.
            var listDecl = new[]
                {
                    new ParameterDecl[2],
                    new[]
                        {
                            null,
                            new ParameterDecl(tableInfo.ExpressionTypeRef(typeof (BooleanExpression<>)), "condition"),
                        }, 
                    new[]
                        {
                            new ParameterDecl(tableInfo.ColumnTypeRef, "columns", true),
                            null,
                        },
                    new[]
                        {
                            new ParameterDecl(tableInfo.ColumnTypeRef, "columns", true), 
                            new ParameterDecl(tableInfo.ExpressionTypeRef(typeof (BooleanExpression<>)), "condition"),
                        },
                };

            // Item patterns, used for to-one relationships: no columns, or a columns array.
            var itemDecl = new[]
                {
                    new ParameterDecl[1],
                    new[]
                        {
                            new ParameterDecl(tableInfo.ColumnTypeRef, "columns", true),
                        },
                };

            var argsList = new List<ParameterDecl[]>();
            var chkList = new List<L2.PersistentObjects.KeyColumn>();
            var keyCheckList = new List<L2.PersistentObjects.KeyColumn>();
            // The leading null produces the signatures that take no key values.
            keyCheckList.Add(null);
            foreach (L2.PersistentObjects.KeyColumn keyColumn in keylist)
            {
                keyCheckList.Add(keyColumn);
            }

            // Sub-objects only use the item declarations
            var argsDecls = listDecl;
            if (isRelLookup)
                argsDecls = itemDecl;

            CodeTypeReference returnType;
            if (isRelationship)
                returnType = null;
            else if (isList)
                returnType = new CodeTypeReference((CodeTypeReference)tableInfo.RowType, 1);
            else
                returnType = tableInfo.RowType;

            // Build the signatures: each declaration, followed by an increasing number of key values
            foreach (L2.PersistentObjects.KeyColumn keyCheckColumn in keyCheckList)
            {
                // chkList grows by one key per pass, so for keys K1 and K2 the passes use no keys,
                // then K1, then K1 and K2. Each pass repeats every pattern, so a table with two
                // keys gets 3 × 4 = 12 RetrieveList and 12 RetrieveItem overloads.
                if (keyCheckColumn != null)
                    chkList.Add(keyCheckColumn);

                foreach (ParameterDecl[] argsDecl in argsDecls)
                {
                    var decls = new List<ParameterDecl>(argsDecl);
                    // Top-level list methods with at least one key get a bool exactKeyMatch
                    // parameter, placed before the key values.
                    if (!isRelationship && isList && chkList.Count > 0)
                        decls.Add(new ParameterDecl(new CodeTypeReference(typeof(bool)), "exactKeyMatch"));

                    foreach (L2.PersistentObjects.KeyColumn chkColumn in chkList)
                    {
                        var column = chkColumn.BaseColumn;
                        var field = column.Field;
                        var keyDecl = new ParameterDecl(new CodeTypeReference(field.CLRDataType), column.LocalName);
                        keyDecl.IsKey = true;
                        decls.Add(keyDecl);
                    }
                    argsList.Add(decls.ToArray());
                }
            }

            // Create a method for each signature
            foreach (ParameterDecl[] argsDecl in argsList)
            {
                var method = classType.CreateMethod(baseMethodName);
                method.MustUseAssignedName = true;
                // The return type is null for relationship methods, an array of rows for top-level
                // lists, and a single row for items.
                method.ReturnType(returnType);
                method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                method.Include();

                var topArgs = new List<CodeExpression>();
                var keyArgs = new List<CodeExpression>();

                foreach (ParameterDecl parmDecl in argsDecl)
                {
                    CodeMethodParamInfo methodParam = null;
                    if (parmDecl != null)
                    {
                        methodParam = parmDecl.ToParam(method);
                        methodParam.Include();
                    }

                    if (parmDecl == null || !parmDecl.IsKey)
                    {
                        // Pass the parameter, or null if there is none
                        CodeExpression outArgRef;
                        if (methodParam != null)
                            outArgRef = methodParam.Reference;
                        else
                            outArgRef = Expr.Null;
                        topArgs.Add(outArgRef);
                    }
                    else
                    {
                        keyArgs.Add(methodParam.Reference);
                    }
                }

                // Keyless list calls still pass false for exactKeyMatch, so base RetrieveList
                // always receives columns, condition, exactKeyMatch and the key array. For
                // example, RetrieveList(columns, exactKeyMatch, K1) becomes return
                // base.RetrieveList(columns, null, exactKeyMatch, new object[] { K1 }).
                if (!isRelationship && isList && keyArgs.Count == 0)
                    topArgs.Add(Expr.Prim(false));

                // Key values are passed as an object array
                if (!isRelLookup)
                    topArgs.Add(Expr.CreateArray(typeof(object), keyArgs.ToArray()));

                var invokeExpr = Expr.Invoke(Expr.Base, methodName, topArgs.ToArray());
                CodeStatement invokeStat = new CodeExpressionStatement(invokeExpr);
                var returnStat = new CodeMethodReturnStatement(invokeExpr);
                // Relationship methods call the base as a plain statement; table methods return
                // its result.
                method.AddStatement(isRelationship ? invokeStat : returnStat);
            }
        }

        /// <summary>
        /// Describes one generated parameter. IsKey marks key values, which go into the object
        /// array instead of the direct argument list.
        /// </summary>
        class ParameterDecl
        {
            public ParameterDecl(CodeTypeReference type, string name) : this(type, name, false) { }
            public ParameterDecl(CodeTypeReference type, string name, bool isArray)
            {
                this.type = type;
                this.name = name;
                this.isArray = isArray;
            }

            readonly CodeTypeReference type;
            readonly string name;
            readonly bool isArray;
            /// <summary>
            /// Set by the caller after construction; defaults to false.
            /// </summary>
            public bool IsKey;

            /// <summary>
            /// Creates the parameter on the method, as a one-dimensional array of the type when
            /// isArray is set. The caller still has to include it.
            /// </summary>
            public CodeMethodParamInfo ToParam(CodeMethodInfo method)
            {
                CodeTypeReference argType = type;
                if (isArray)
                    argType = new CodeTypeReference(argType, 1); // ARRAY RANK

                return method.CreateParam(name, argType);
            }
        }
        #endregion
        #region GenerateTableRow

        /// <summary>
        /// Builds the row class of a table: its bases, one property per accessible column, the
        /// sublist members, the AllSubLists and OriginalValues properties, and the base template
        /// link.
        /// </summary>
        private void GenerateTableRow(TableInfo tableInfo)
        {
            tableInfo.RowType.Include();
            // Marked partial so other source files can add members to the row class.
            tableInfo.RowType.IsPartial = true;
            tableInfo.RowType.AddBase(typeof (DataObject<>), tableInfo.TableType);
            // The row also derives the original value container type, which is why OriginalValues
            // below can return this.
            tableInfo.RowType.AddBase(tableInfo.OrgValueContainerType);
            tableInfo.OrgValueContainerType.Include();

            // Create columns
            foreach (TableInfo.Column column in tableInfo.Columns)
            {
                if (column.PersistentObject.ColumnAccess != L2.PersistentObjects.ColumnAccess.None)
                {
                    this.CreateColumn(tableInfo, column);
                }
            }

            // Create link to sublists
            var links = new List<CodeExpression>();
            foreach (TableInfo.Relationship relInfo in tableInfo.Relationships)
            {
                relInfo.Member.Include();
                relInfo.Member.Attributes = MemberAttributes.Final | MemberAttributes.Public;
                // Each relationship member returns GetSubList<T>() for its sublist type.
                // AllSubLists evaluates the same calls into a new array on every get.
                CodeExpression refExpr = Expr.InvokeGeneric("GetSubList", relInfo.Member.CodeObject.Type);
                relInfo.Member.AddGet(refExpr);
                links.Add(refExpr);
            }
            var linksExpr = new CodeArrayCreateExpression(typeof(SubListBase), links.ToArray());
            var allSubListsProp = tableInfo.RowType.CreateProperty(null, typeof(SubListBase), 1);
            allSubListsProp.Override(typeof(DataObject), "AllSubLists");
            allSubListsProp.AddGet(new CodeMethodReturnStatement(linksExpr));
            allSubListsProp.Include();

            // Create reference to updated columns
            var ovProp = tableInfo.RowType.CreateProperty("OriginalValues", tableInfo.OrgValueContainerType);
            ovProp.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            ovProp.Include();
            var ovStmt = new CodeMethodReturnStatement(Expr.This);
            ovProp.AddGet(ovStmt);

            var baseViewProp = tableInfo.RowType.CreateProperty(null, typeof(ViewTemplate));
            baseViewProp.Override(typeof(DataObject), "BaseViewTemplate");
            baseViewProp.Include();
            var baseViewInstance = tableInfo.ViewTemplateBaseInstance.StaticReference;
            baseViewProp.AddGet(baseViewInstance);
        }

        /// <summary>
        /// Adds the row property for one column and its original value member. Both read through
        /// the column field's definition and cast to the field's CLR type.
        /// </summary>
        private void CreateColumn(TableInfo tableInfo, TableInfo.Column columnInfo)
        {
            var columnPO = columnInfo.PersistentObject;
            var colMember = columnInfo.RowMember;
            colMember.Include();
            colMember.Attributes = MemberAttributes.Public | MemberAttributes.Final;

            // Create definition for proposed access type, cast to original type
            var fieldInfo = this.GetInfo<FieldInfo>(columnPO.Field);
            var fieldRef = fieldInfo.DefinitionField.StaticReference;

            // Getter for width column
            CodeExpression propGetCall = Expr.Invoke("Val", fieldRef);
            // The getter is (T)Val(definition), with T the field's CLR type.
            propGetCall = Expr.Cast(columnPO.Field.CLRDataType, propGetCall);
            colMember.AddGet(propGetCall);

            // Add setter if width column is to be writeable
            if (columnPO.ColumnType != L.SchemaModel.ColumnType.VirtualRead 
                && columnPO.ColumnAccess != L2.PersistentObjects.ColumnAccess.Read)
            {
                // A setter Val(definition, value) is added unless the column is virtual read-only
                // or has read access only.
                var propSetCall = Expr.Invoke("Val", fieldRef, Expr.PropertySetVar);
                colMember.AddSet(propSetCall);
            }

            // Add original value column member
            columnInfo.OrgValueContainerMember.Include();
            // The original value member on the container type gets a get accessor. The row's
            // implementation returns (T)GetOriginalValue(definition).
            columnInfo.OrgValueContainerMember.AddGet();

            // Reference to column on container
            var orgValueProp = columnInfo.OrgValueImplMember;
            orgValueProp.Include();
            orgValueProp.Attributes = MemberAttributes.Public | MemberAttributes.Final;

            // Getter for width column
            var orgValueFieldInfo = this.GetInfo<FieldInfo>(columnPO.Field);
            var orgValueFieldRef = orgValueFieldInfo.DefinitionField.StaticReference;
            CodeExpression orgValueGetCall = Expr.Invoke("GetOriginalValue", orgValueFieldRef);
            orgValueGetCall = Expr.Cast(columnPO.Field.CLRDataType, orgValueGetCall);
            orgValueProp.AddGet(orgValueGetCall);
        }
        #endregion
        #region GenerateTables

        /// <summary>
        /// Generates every table and view object in the document, in document order, with tables
        /// and views mixed.
        /// </summary>
        private void GenerateTables()
        {
            foreach (L2.PersistentObjects.TableBase tableOrView in this.Document.GetObjects<L2.PersistentObjects.TableBase>())
            {
                // Build basic type
                var context = this;
                var tableInfo = context.GetInfo<TableInfo>(tableOrView);
                tableInfo.TableType.Include();
                // Every table or view type derives View<Row>. Retrieve methods, details, template,
                // context member and update methods are made for both kinds.
                tableInfo.TableType.AddBase(typeof (View<>), tableInfo.RowType);

                // Create each top level Retrieve... method
                this.GenerateTableRetrieve(tableInfo, null, true);
                this.GenerateTableRetrieve(tableInfo, null, false);

                // Create type details
                this.GenerateTableDetails(tableInfo);

                // Create template type
                this.GenerateTableTemplate(tableInfo);

                // Link table to context container
                this.GenerateTableInstance(tableInfo);

                // Generate dependant methods
                this.GenerateTableUpdateMultiple(tableInfo);

                // Column container
                var isTable = (tableOrView is L2.PersistentObjects.Table);
                // Only tables get the template base, the columns, the relationships and the row
                // type. GenerateBaseTableDetails runs after the template base has its bases.
                if (isTable)
                {
                    // Table details
                    tableInfo.TableTemplateBaseType.Include();
                    tableInfo.TableTemplateBaseType.AddBase(typeof (ViewTemplate));
                    tableInfo.TableTemplateBaseType.AddBase(tableInfo.ExpressionContainerType);
                    this.GenerateBaseTableDetails(tableInfo);

                    // Add column structure (*NEEDS* to dependant on tables)
                    this.GenerateTableColumns(tableInfo);

                    // Add any relationships
                    this.GenerateChildTables(tableInfo);

                    // Now the row type too
                    this.GenerateTableRow(tableInfo);
                }
            }
        }
        #endregion
        #region GenerateTableTemplate
        /// <summary>
        /// Includes the concrete template type on top of the template base. It overrides KeyFields
        /// with the key field definitions in key order and includes the shared template instance.
        /// </summary>
        private void GenerateTableTemplate(TableInfo tableInfo)
        {
            var context = this;

            tableInfo.TableTemplateType.Include();
            tableInfo.TableTemplateType.AddBase(tableInfo.TableTemplateBaseType);

            var keyList = new List<CodeExpression>();
            foreach (L2.PersistentObjects.KeyColumn keyColumn in tableInfo.TableOrView.KeyColumns.OrderedByKey())
            {
                var field = keyColumn.BaseColumn.Field;
                var fieldInfo = context.GetInfo<FieldInfo>(field);
                keyList.Add(fieldInfo.DefinitionField.StaticReference);
            }
            var keyProp = tableInfo.TableTemplateType.CreateProperty(null, typeof (Field), 1);
            keyProp.Override(typeof (ViewTemplate), "KeyFields");
            keyProp.Include();
            var keyVal = Expr.CreateArray(typeof (Field), keyList.ToArray());
            keyProp.AddGet(keyVal);

            // Include the template instance
            tableInfo.ViewTemplateInstance.Include();
            // Static and internal, so one template instance serves every use of the table within
            // the generated assembly.
            tableInfo.ViewTemplateInstance.Attributes = MemberAttributes.Static | MemberAttributes.Assembly;
        }
        #endregion

        #region GenerateTypeCodeConversion
        /// <summary>
        /// Assigns numeric codes to the data set, row and sublist types. It then emits three
        /// context overrides that map a code to a type, a type to a code, and a code to a new
        /// instance.
        /// </summary>
        private void GenerateTypeCodeConversion()
        {
            var context = this;
            var classList = new List<CodeTypeInfo>();

            // Note: DataSet is cross-class (since it can be more than one table)
            classList.Add(context.DataSetType);

            foreach (var tableOrView in context.Document.GetObjects<L2.PersistentObjects.TableBase>())
            {
                var tableInfo = context.GetInfo<TableInfo>(tableOrView);
                classList.Add(tableInfo.RowType);
                foreach (TableInfo.Relationship relInfo in tableInfo.Relationships)
                {
                    classList.Add(relInfo.SubListType);
                }
            }

            // Codes start at 1, so 0 can mean no type. DataSet is 1, then each table's row type
            // followed by its sublist types. For T1 with one relationship R and then T2: DataSet
            // 1, T1 row 2, R sublist 3, T2 row 4.
            long classCode = 1;
            var idDict = new Dictionary<long, CodeTypeInfo>();
            foreach (CodeTypeInfo classTypeInfo in classList)
            {
                idDict[classCode++] = classTypeInfo;
            }

            // CreateByNumber S->C
            var gtMethod = context.ContextType.CreateMethod(null);
            gtMethod.Include();
            {
                CodeMethodParamInfo[] gtParams;
                gtMethod.Override(typeof (LorvaVel.EntityModel.Context), "GetTypeFromCode", out gtParams);

                CodeStatement stat = new CodeMethodReturnStatement(Expr.Null);
                // The chain compares the code by value. An unknown code returns null.
                foreach (var pair in idDict)
                {
                    var condExpr = new CodeBinaryOperatorExpression(gtParams[0].Reference, CodeBinaryOperatorType.ValueEquality, Expr.Prim(pair.Key));
                    var retCond = new CodeMethodReturnStatement(Expr.TypeOf(pair.Value));
                    stat = new CodeConditionStatement(condExpr, new[] {retCond}, new[] {stat});
                }
                gtMethod.AddStatement(stat);
            }

            // GetByNumber C->S
            var gnMethod = context.ContextType.CreateMethod(null);
            gnMethod.Include();
            {
                CodeMethodParamInfo[] gnParams;
                gnMethod.Override(typeof (LorvaVel.EntityModel.Context), "GetCodeFromType", out gnParams);

                CodeStatement stat = new CodeMethodReturnStatement(Expr.Prim(0));
                foreach (var pair in idDict)
                {
                    // Types are compared by reference. An unknown type returns 0.
                    var condExpr = new CodeBinaryOperatorExpression(gnParams[0].Reference, CodeBinaryOperatorType.IdentityEquality, Expr.TypeOf(pair.Value));
                    var retCond = new CodeMethodReturnStatement(Expr.Prim(pair.Key));
                    stat = new CodeConditionStatement(condExpr, new[] {retCond}, new[] {stat});
                }
                gnMethod.AddStatement(stat);
            }

            // Create from code
            var cgMethod = context.ContextType.CreateMethod(null);
            cgMethod.Include();
            CodeMethodParamInfo[] cgParams;
            cgMethod.Override(typeof (LorvaVel.EntityModel.Context), "CreateObjectFromCode", out cgParams);

            CodeStatement stat2 = new CodeMethodReturnStatement(Expr.Null);
            foreach (var pair in idDict)
            {
                var condExpr = new CodeBinaryOperatorExpression(cgParams[0].Reference, CodeBinaryOperatorType.ValueEquality, Expr.Prim(pair.Key));
                // Creates a new instance of the type for the code, or returns null for an unknown
                // code.
                var retCond = new CodeMethodReturnStatement(Expr.CreateObj(pair.Value));
                stat2 = new CodeConditionStatement(condExpr, new[] {retCond}, new[] {stat2});
            }
            cgMethod.AddStatement(stat2);
        }
        #endregion
    } // End of class
}
