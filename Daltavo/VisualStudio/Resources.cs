/*
 * Supplies the designer's images and a second set of texts through static properties. Texts are
 * read from an embedded resource set through a lazily created ResourceManager and an optional
 * Culture override. This follows the same scheme as Daltavo.VisualStudio.Localizable.Resources,
 * but with its own base name and its own culture field. Images do not come from the resource set:
 * GetImage creates a 16x16 Bitmap the first time a name is asked for and caches it in a static
 * dictionary, so each image property always returns the same instance. That stable identity is
 * what lets ResourceImageList.GetIndex, which keys its index table by Image reference, add each
 * image to the shared ImageList only once.
 */
namespace Daltavo.VisualStudio
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    /// <summary>
    /// Strings (Resources.resx) and images of the designer.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Built on the first read of ResourceManager and kept for the process. It is separate from
        /// the manager in the Localizable class, which reads a different base name.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Null until Culture is set; with null, lookups use the thread's CurrentUICulture. It
        /// governs only the string properties, because the image properties never consult culture,
        /// so a Culture change never swaps an image.
        /// </summary>
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must match the manifest name of the embedded Resources.resx. If it
                // does not, construction still succeeds, and the failure appears as
                // MissingManifestResourceException on the first string lookup. The image
                // properties never touch this manager, so they keep working even then.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Daltavo.VisualStudio.Resources", typeof(Resources).Assembly);
                // Later reads return the stored manager, so the base name and assembly chosen on
                // the first call stay fixed.
                return resourceMan;
            }
        }

        /// <summary>
        /// Setting it changes the next lookup of every string property in this class, but not those
        /// of Localizable.Resources, whose culture is kept separately.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Each string property calls this on every read. Example: with Culture null and the UI
        /// culture de-DE, a read of DispColumn tries de-DE, then de, then the neutral resources. A
        /// key found in none of them returns null.
        /// </summary>
        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, resourceCulture);
        }

        /// <summary>
        /// Maps each image name to its bitmap. Entries are only added, never removed or disposed,
        /// so a bitmap lives as long as the process and its reference never changes once created.
        /// </summary>
        private static readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        /// <summary>
        /// The images are blank 16x16 placeholders, one per name.
        /// </summary>
        private static Bitmap GetImage(string name)
        {
            Bitmap image;
            // The first request for a name creates and stores the bitmap; every later request
            // returns the stored one. Example: the first read of Build misses, so a bitmap is
            // created and stored under "Build", and ResourceImageList.GetIndex adds it to the
            // ImageList at, say, index 0. A second read of Build hits the cache and returns the
            // same object. GetIndex then finds index 0 in its reference-keyed table instead of
            // appending a second copy, because Image keeps reference equality.
            if (!images.TryGetValue(name, out image))
            {
                // The 16x16 size equals the ImageSize that ResourceImageList gives its ImageList.
                // The Bitmap(int, int) constructor produces 32-bit ARGB pixels, matching that
                // list's 32-bit colour depth.
                image = new Bitmap(16, 16);
                images[name] = image;
            }
            // The same instance is handed to every caller. Drawing on it or disposing it would
            // therefore change or break the image for every tree node, action and entity that
            // holds it.
            return image;
        }

        /// <summary>
        /// Each image property passes its own name as the cache key. Distinct names give distinct
        /// bitmaps even though all are created the same way, so each name gets its own slot in the
        /// shared ImageList.
        /// </summary>
        internal static Bitmap Build { get { return GetImage("Build"); } }
        internal static Bitmap Close { get { return GetImage("Close"); } }
        internal static Bitmap ComponentModelRoot { get { return GetImage("ComponentModelRoot"); } }
        internal static Bitmap Connect { get { return GetImage("Connect"); } }
        internal static Bitmap DeleteItem { get { return GetImage("DeleteItem"); } }
        internal static Bitmap Disconnect { get { return GetImage("Disconnect"); } }
        internal static Bitmap Edit { get { return GetImage("Edit"); } }
        internal static Bitmap Field { get { return GetImage("Field"); } }
        internal static Bitmap File { get { return GetImage("File"); } }
        internal static Bitmap Function { get { return GetImage("Function"); } }
        internal static Bitmap Ibm { get { return GetImage("Ibm"); } }
        internal static Bitmap Info { get { return GetImage("Info"); } }
        internal static Bitmap KeyColumn { get { return GetImage("KeyColumn"); } }
        internal static Bitmap Language { get { return GetImage("Language"); } }
        internal static Bitmap List { get { return GetImage("List"); } }
        internal static Bitmap LoadingImage { get { return GetImage("LoadingImage"); } }
        internal static Bitmap LogicalView { get { return GetImage("LogicalView"); } }
        internal static Bitmap MVar { get { return GetImage("MVar"); } }
        internal static Bitmap NewItem { get { return GetImage("NewItem"); } }
        internal static Bitmap Number { get { return GetImage("Number"); } }
        internal static Bitmap OSCommand { get { return GetImage("OSCommand"); } }
        internal static Bitmap Parameter { get { return GetImage("Parameter"); } }
        internal static Bitmap QueueSpoolFiles { get { return GetImage("QueueSpoolFiles"); } }
        internal static Bitmap Refresh { get { return GetImage("Refresh"); } }
        internal static Bitmap Relationship { get { return GetImage("Relationship"); } }
        internal static Bitmap Repository { get { return GetImage("Repository"); } }
        internal static Bitmap RepositoryRoot { get { return GetImage("RepositoryRoot"); } }
        internal static Bitmap Save { get { return GetImage("Save"); } }
        internal static Bitmap SpoolFileCollection { get { return GetImage("SpoolFileCollection"); } }
        /// <summary>
        /// Inside this class the simple name String binds to this property rather than to
        /// System.String. Any type reference to System.String within the class has to use the
        /// string keyword or the full name.
        /// </summary>
        internal static Bitmap String { get { return GetImage("String"); } }
        internal static Bitmap SysVar { get { return GetImage("SysVar"); } }
        internal static Bitmap TableContent { get { return GetImage("TableContent"); } }
        internal static Bitmap TreeViewFolderImage { get { return GetImage("TreeViewFolderImage"); } }
        internal static Bitmap UserSpoolFiles { get { return GetImage("UserSpoolFiles"); } }
        internal static Bitmap VirtualField { get { return GetImage("VirtualField"); } }

        /// <summary>
        /// Each string property uses a key literal equal to its own name, listed alphabetically. A
        /// rename on either side, property or .resx entry, makes the property return null.
        /// </summary>
        internal static string CancelEditTableContent { get { return GetString("CancelEditTableContent"); } }
        internal static string ComponentModelEditorTableGroup { get { return GetString("ComponentModelEditorTableGroup"); } }
        internal static string DeleteRowInEditTableContent { get { return GetString("DeleteRowInEditTableContent"); } }
        internal static string DescColumnDataType { get { return GetString("DescColumnDataType"); } }
        internal static string DescColumnField { get { return GetString("DescColumnField"); } }
        internal static string DescDaltavoName { get { return GetString("DescDaltavoName"); } }
        internal static string DescDescription { get { return GetString("DescDescription"); } }
        internal static string DescDtaLibrary { get { return GetString("DescDtaLibrary"); } }
        internal static string DescDtaQMaxLength { get { return GetString("DescDtaQMaxLength"); } }
        internal static string DescDtaType { get { return GetString("DescDtaType"); } }
        internal static string DescFieldDataType { get { return GetString("DescFieldDataType"); } }
        internal static string DescFieldDecimal { get { return GetString("DescFieldDecimal"); } }
        internal static string DescFieldDefaultValue { get { return GetString("DescFieldDefaultValue"); } }
        internal static string DescFieldEditMask { get { return GetString("DescFieldEditMask"); } }
        internal static string DescFieldIncludeHelpText { get { return GetString("DescFieldIncludeHelpText"); } }
        internal static string DescFieldLength { get { return GetString("DescFieldLength"); } }
        internal static string DescFieldReference { get { return GetString("DescFieldReference"); } }
        internal static string DescFieldResourceType { get { return GetString("DescFieldResourceType"); } }
        internal static string DescFuncParamDir { get { return GetString("DescFuncParamDir"); } }
        internal static string DescFuncParamField { get { return GetString("DescFuncParamField"); } }
        internal static string DescFunctionProcessName { get { return GetString("DescFunctionProcessName"); } }
        internal static string DescIbmObjectName { get { return GetString("DescIbmObjectName"); } }
        internal static string DescLLockIDDataType { get { return GetString("DescLLockIDDataType"); } }
        internal static string DescLLockIsPersistent { get { return GetString("DescLLockIsPersistent"); } }
        internal static string DescLangCodepage { get { return GetString("DescLangCodepage"); } }
        internal static string DescLangIsDefault { get { return GetString("DescLangIsDefault"); } }
        internal static string DescLocalName { get { return GetString("DescLocalName"); } }
        internal static string DescMVarResourceType { get { return GetString("DescMVarResourceType"); } }
        internal static string DescPgmNumParmDec { get { return GetString("DescPgmNumParmDec"); } }
        internal static string DescPgmNumParmLength { get { return GetString("DescPgmNumParmLength"); } }
        internal static string DescPgmParmDir { get { return GetString("DescPgmParmDir"); } }
        internal static string DescPgmStrParmLength { get { return GetString("DescPgmStrParmLength"); } }
        internal static string DescRelationshipAssocTable { get { return GetString("DescRelationshipAssocTable"); } }
        internal static string DescRelationshipFKLoc { get { return GetString("DescRelationshipFKLoc"); } }
        internal static string DescRelationshipFKUpdateFor { get { return GetString("DescRelationshipFKUpdateFor"); } }
        internal static string DescRelationshipType { get { return GetString("DescRelationshipType"); } }
        internal static string DescTableColumnAccess { get { return GetString("DescTableColumnAccess"); } }
        internal static string DescTableColumnType { get { return GetString("DescTableColumnType"); } }
        internal static string DescTableNoConflictDetection { get { return GetString("DescTableNoConflictDetection"); } }
        internal static string DispAssocTable { get { return GetString("DispAssocTable"); } }
        internal static string DispColumn { get { return GetString("DispColumn"); } }
        internal static string DispColumnDataType { get { return GetString("DispColumnDataType"); } }
        internal static string DispColumnField { get { return GetString("DispColumnField"); } }
        internal static string DispColumns { get { return GetString("DispColumns"); } }
        internal static string DispDaltavoModel { get { return GetString("DispDaltavoModel"); } }
        internal static string DispDataAreaLibrary { get { return GetString("DispDataAreaLibrary"); } }
        internal static string DispDataAreaType { get { return GetString("DispDataAreaType"); } }
        internal static string DispDataQueue { get { return GetString("DispDataQueue"); } }
        internal static string DispDataQueueMaxLength { get { return GetString("DispDataQueueMaxLength"); } }
        /// <summary>
        /// DispDescription, DispFields, DispLanguages, DispLogicalName, DispSysVars, DispTable,
        /// DispTableLibraryName and DispView have namesakes in Localizable.Resources. Code in the
        /// Daltavo.VisualStudio namespace resolves Resources to this class first, so it reads these
        /// values from Resources.resx even when the Localizable namespace is imported.
        /// </summary>
        internal static string DispDescription { get { return GetString("DispDescription"); } }
        internal static string DispField { get { return GetString("DispField"); } }
        internal static string DispFieldCLRDataType { get { return GetString("DispFieldCLRDataType"); } }
        internal static string DispFieldDataType { get { return GetString("DispFieldDataType"); } }
        internal static string DispFieldDecimals { get { return GetString("DispFieldDecimals"); } }
        internal static string DispFieldDefaultValue { get { return GetString("DispFieldDefaultValue"); } }
        internal static string DispFieldEditMask { get { return GetString("DispFieldEditMask"); } }
        internal static string DispFieldIncludeHelpText { get { return GetString("DispFieldIncludeHelpText"); } }
        internal static string DispFieldLength { get { return GetString("DispFieldLength"); } }
        internal static string DispFieldReferencedField { get { return GetString("DispFieldReferencedField"); } }
        internal static string DispFieldResourceType { get { return GetString("DispFieldResourceType"); } }
        internal static string DispFields { get { return GetString("DispFields"); } }
        internal static string DispFunction { get { return GetString("DispFunction"); } }
        internal static string DispFunctionLocalField { get { return GetString("DispFunctionLocalField"); } }
        internal static string DispFunctionLocalFields { get { return GetString("DispFunctionLocalFields"); } }
        internal static string DispFunctionParam { get { return GetString("DispFunctionParam"); } }
        internal static string DispFunctionParamDir { get { return GetString("DispFunctionParamDir"); } }
        internal static string DispFunctionParamField { get { return GetString("DispFunctionParamField"); } }
        internal static string DispFunctionPrimitiveParams { get { return GetString("DispFunctionPrimitiveParams"); } }
        internal static string DispFunctionProcessName { get { return GetString("DispFunctionProcessName"); } }
        internal static string DispFunctionWorkingListParams { get { return GetString("DispFunctionWorkingListParams"); } }
        internal static string DispFunctions { get { return GetString("DispFunctions"); } }
        internal static string DispIbmObjects { get { return GetString("DispIbmObjects"); } }
        internal static string DispKeyColumn { get { return GetString("DispKeyColumn"); } }
        internal static string DispLangCodePage { get { return GetString("DispLangCodePage"); } }
        internal static string DispLangDefLang { get { return GetString("DispLangDefLang"); } }
        internal static string DispLanguage { get { return GetString("DispLanguage"); } }
        internal static string DispLanguages { get { return GetString("DispLanguages"); } }
        internal static string DispLocalName { get { return GetString("DispLocalName"); } }
        internal static string DispLogicalLock { get { return GetString("DispLogicalLock"); } }
        internal static string DispLogicalLockIdentifier { get { return GetString("DispLogicalLockIdentifier"); } }
        internal static string DispLogicalLockIdentifierType { get { return GetString("DispLogicalLockIdentifierType"); } }
        internal static string DispLogicalLockIsPersistent { get { return GetString("DispLogicalLockIsPersistent"); } }
        internal static string DispLogicalLocks { get { return GetString("DispLogicalLocks"); } }
        internal static string DispLogicalName { get { return GetString("DispLogicalName"); } }
        internal static string DispMVar { get { return GetString("DispMVar"); } }
        internal static string DispMVarResourceType { get { return GetString("DispMVarResourceType"); } }
        internal static string DispMVarValue { get { return GetString("DispMVarValue"); } }
        internal static string DispMultilingualTexts { get { return GetString("DispMultilingualTexts"); } }
        internal static string DispProgram { get { return GetString("DispProgram"); } }
        internal static string DispProgramNumParam { get { return GetString("DispProgramNumParam"); } }
        internal static string DispProgramParamDir { get { return GetString("DispProgramParamDir"); } }
        internal static string DispProgramParams { get { return GetString("DispProgramParams"); } }
        internal static string DispProgramStrParam { get { return GetString("DispProgramStrParam"); } }
        internal static string DispRelationship { get { return GetString("DispRelationship"); } }
        internal static string DispRelationshipAssocTable { get { return GetString("DispRelationshipAssocTable"); } }
        internal static string DispRelationshipForeignKeysAutoTransfer { get { return GetString("DispRelationshipForeignKeysAutoTransfer"); } }
        internal static string DispRelationshipForeignKeysAutoTransferFor { get { return GetString("DispRelationshipForeignKeysAutoTransferFor"); } }
        internal static string DispRelationshipForeignKeysLocation { get { return GetString("DispRelationshipForeignKeysLocation"); } }
        internal static string DispRelationshipKey { get { return GetString("DispRelationshipKey"); } }
        internal static string DispRelationshipName { get { return GetString("DispRelationshipName"); } }
        internal static string DispRelationshipRelType { get { return GetString("DispRelationshipRelType"); } }
        internal static string DispRelationships { get { return GetString("DispRelationships"); } }
        internal static string DispSchema { get { return GetString("DispSchema"); } }
        internal static string DispServerLanguage { get { return GetString("DispServerLanguage"); } }
        internal static string DispServerName { get { return GetString("DispServerName"); } }
        internal static string DispServerPartition { get { return GetString("DispServerPartition"); } }
        internal static string DispServerPort { get { return GetString("DispServerPort"); } }
        internal static string DispSysVar { get { return GetString("DispSysVar"); } }
        internal static string DispSysVarDataType { get { return GetString("DispSysVarDataType"); } }
        internal static string DispSysVarDecimals { get { return GetString("DispSysVarDecimals"); } }
        internal static string DispSysVarIsDynamic { get { return GetString("DispSysVarIsDynamic"); } }
        internal static string DispSysVarLength { get { return GetString("DispSysVarLength"); } }
        internal static string DispSysVars { get { return GetString("DispSysVars"); } }
        internal static string DispTable { get { return GetString("DispTable"); } }
        internal static string DispTableColumnAccess { get { return GetString("DispTableColumnAccess"); } }
        internal static string DispTableColumnType { get { return GetString("DispTableColumnType"); } }
        internal static string DispTableLibraryName { get { return GetString("DispTableLibraryName"); } }
        internal static string DispTableNoConflictDetection { get { return GetString("DispTableNoConflictDetection"); } }
        internal static string DispView { get { return GetString("DispView"); } }
        internal static string DispViews { get { return GetString("DispViews"); } }
        internal static string EditTableContent { get { return GetString("EditTableContent"); } }
        internal static string FieldAttrOverridden { get { return GetString("FieldAttrOverridden"); } }
        /// <summary>
        /// The HintDrag texts can become EntityHint objects through its implicit conversion from
        /// string. The hint stores the text once, at conversion time, so it keeps the language that
        /// was current then.
        /// </summary>
        internal static string HintDragFunction { get { return GetString("HintDragFunction"); } }
        internal static string HintDragFunctionField { get { return GetString("HintDragFunctionField"); } }
        /// <summary>
        /// HintDragFunctionField, HintDragFunctionField2 and HintDragFunctionField3 are independent
        /// keys, as are HintDragToCreateLocalField1 and HintDragToCreateLocalField2. The numeric
        /// suffix is part of the key string and implies no ordering in the lookup.
        /// </summary>
        internal static string HintDragFunctionField2 { get { return GetString("HintDragFunctionField2"); } }
        internal static string HintDragFunctionField3 { get { return GetString("HintDragFunctionField3"); } }
        internal static string HintDragLanguage { get { return GetString("HintDragLanguage"); } }
        internal static string HintDragMVar { get { return GetString("HintDragMVar"); } }
        internal static string HintDragToCreateLocalField1 { get { return GetString("HintDragToCreateLocalField1"); } }
        internal static string HintDragToCreateLocalField2 { get { return GetString("HintDragToCreateLocalField2"); } }
        /// <summary>
        /// The ModelEditor texts are looked up each time they are read. An EntityAction built from
        /// one copies the text in its constructor, so that action keeps the language of that
        /// moment, while code that reads the property again follows a Culture change.
        /// </summary>
        internal static string ModelEditorDeleteObject { get { return GetString("ModelEditorDeleteObject"); } }
        internal static string ModelEditorMoveDown { get { return GetString("ModelEditorMoveDown"); } }
        internal static string ModelEditorMoveUp { get { return GetString("ModelEditorMoveUp"); } }
        internal static string ModelEditorNewDataQueue { get { return GetString("ModelEditorNewDataQueue"); } }
        internal static string ModelEditorNewLocalField { get { return GetString("ModelEditorNewLocalField"); } }
        internal static string ModelEditorNewLogicalLock { get { return GetString("ModelEditorNewLogicalLock"); } }
        internal static string ModelEditorNewNumericDataArea { get { return GetString("ModelEditorNewNumericDataArea"); } }
        internal static string ModelEditorNewOSCommand { get { return GetString("ModelEditorNewOSCommand"); } }
        internal static string ModelEditorNewOSCommandParam { get { return GetString("ModelEditorNewOSCommandParam"); } }
        internal static string ModelEditorNewPgmNumParam { get { return GetString("ModelEditorNewPgmNumParam"); } }
        internal static string ModelEditorNewPgmStrParam { get { return GetString("ModelEditorNewPgmStrParam"); } }
        internal static string ModelEditorNewProgram { get { return GetString("ModelEditorNewProgram"); } }
        internal static string ModelEditorNewQueueSpoolFiles { get { return GetString("ModelEditorNewQueueSpoolFiles"); } }
        internal static string ModelEditorNewStringDataArea { get { return GetString("ModelEditorNewStringDataArea"); } }
        internal static string ModelEditorNewUserSpoolFiles { get { return GetString("ModelEditorNewUserSpoolFiles"); } }
        internal static string ModelEditorRefreshObjects { get { return GetString("ModelEditorRefreshObjects"); } }
        internal static string ModelEditorViewBaseFieldProperties { get { return GetString("ModelEditorViewBaseFieldProperties"); } }
        internal static string ModelEditorViewBaseTableProperties { get { return GetString("ModelEditorViewBaseTableProperties"); } }
        internal static string ModelEditorViewRelationAssocTableProperties { get { return GetString("ModelEditorViewRelationAssocTableProperties"); } }
        internal static string NotConnectedAnymore { get { return GetString("NotConnectedAnymore"); } }
        internal static string ObjectDroppedAlreadyExists { get { return GetString("ObjectDroppedAlreadyExists"); } }
        internal static string PhysicalTableNoPrimaryKeys { get { return GetString("PhysicalTableNoPrimaryKeys"); } }
        /// <summary>
        /// PropCategoryDaltavo, PropCategoryIbm and PropCategoryLocal share names with
        /// Localizable.Resources but are read from this class's own resource set, so their texts
        /// can be edited independently.
        /// </summary>
        internal static string PropCategoryDaltavo { get { return GetString("PropCategoryDaltavo"); } }
        internal static string PropCategoryIbm { get { return GetString("PropCategoryIbm"); } }
        internal static string PropCategoryLocal { get { return GetString("PropCategoryLocal"); } }
        internal static string PropertyValueBlankNotAllowed { get { return GetString("PropertyValueBlankNotAllowed"); } }
        internal static string PropertyValueNotUniqueWithinCollection { get { return GetString("PropertyValueNotUniqueWithinCollection"); } }
        internal static string QueryCancelTableContentEdit { get { return GetString("QueryCancelTableContentEdit"); } }
        internal static string QueryCommitTableContentEdit { get { return GetString("QueryCommitTableContentEdit"); } }
        /// <summary>
        /// RepositoryExplorerNoConnection likewise has a namesake in Localizable.Resources with
        /// separate storage.
        /// </summary>
        internal static string RepositoryExplorerNoConnection { get { return GetString("RepositoryExplorerNoConnection"); } }
        internal static string SaveTableContent { get { return GetString("SaveTableContent"); } }
        /// <summary>
        /// The four SchemaRefreshMsg entries are separate keys, one for each combination of the 1
        /// or 2 and Connected or Connecting suffixes.
        /// </summary>
        internal static string SchemaRefreshMsg1Connected { get { return GetString("SchemaRefreshMsg1Connected"); } }
        internal static string SchemaRefreshMsg1Connecting { get { return GetString("SchemaRefreshMsg1Connecting"); } }
        internal static string SchemaRefreshMsg2Connected { get { return GetString("SchemaRefreshMsg2Connected"); } }
        internal static string SchemaRefreshMsg2Connecting { get { return GetString("SchemaRefreshMsg2Connecting"); } }
        internal static string ServerSynchronisationFailedNoLanguageDefined { get { return GetString("ServerSynchronisationFailedNoLanguageDefined"); } }
        internal static string SetDbNullInEditTableContent { get { return GetString("SetDbNullInEditTableContent"); } }
        /// <summary>
        /// Like every entry above, this one is looked up afresh on each read, so it reflects
        /// Culture at the moment of access.
        /// </summary>
        internal static string TableContentEditNoChange { get { return GetString("TableContentEditNoChange"); } }
    }
}
