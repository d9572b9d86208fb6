/*
 * Exposes the designer's translatable texts as static string properties, each backed by a lookup
 * in one embedded resource set. The ResourceManager is built on first use and kept in a static
 * field. Every string property goes through GetString, which passes the optional Culture, so one
 * override governs all lookups. No string is cached at this level, so a change to Culture applies
 * to the next read of any property. Code inside Daltavo.VisualStudio.Localizable that names
 * Resources binds to this class, not to the one in Daltavo.VisualStudio, because C# searches the
 * enclosing namespace's own types before outer namespaces.
 */
namespace Daltavo.VisualStudio.Localizable
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;
    /// <summary>
    /// The designer's texts meant for translation (Localizable/Resources.resx).
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Created on the first read of ResourceManager and reused for the rest of the process.
        /// ResourceManager keeps the resource sets it has loaded, so repeated property reads do not
        /// reload the .resources data.
        /// </summary>
        private static ResourceManager resourceMan;
        /// <summary>
        /// Stays null until Culture is set. With null, ResourceManager.GetString uses the current
        /// thread's CurrentUICulture, so the texts follow the UI language by default.
        /// </summary>
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The base name must equal the manifest name of the embedded resources. A mismatch
                // does not fail here; it makes the first GetString throw
                // MissingManifestResourceException. typeof(Resources).Assembly ties the lookup to
                // the assembly that contains this class.
                if (resourceMan == null)
                    resourceMan = new ResourceManager("Daltavo.VisualStudio.Localizable.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the culture for this class only. The Resources class in Daltavo.VisualStudio
        /// keeps its own culture field, so both must be set to switch every designer text. Strings
        /// that callers have already read and stored keep their old language.
        /// </summary>
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Single lookup path for every text property. Example: with Culture set to fr-FR, a read
        /// of Cancel tries the fr-FR set, then fr, then the neutral set. When none of them holds
        /// the key, the result is null rather than an exception, so a misspelt key shows up as a
        /// null text at the caller.
        /// </summary>
        private static string GetString(string name)
        {
            return ResourceManager.GetString(name, resourceCulture);
        }

        /// <summary>
        /// Each property passes its own name as the key literal. Renaming a property or a .resx
        /// entry without the other therefore makes the property return null without any compile
        /// error. The entries are kept in alphabetical order of key.
        /// </summary>
        internal static string Cancel { get { return GetString("Cancel"); } }
        internal static string ConnectionAlreadyDefined { get { return GetString("ConnectionAlreadyDefined"); } }
        internal static string DefaultMessageBoxTitle { get { return GetString("DefaultMessageBoxTitle"); } }
        /// <summary>
        /// Every read, including these Desc entries, calls GetString afresh. Repeated reads stay
        /// cheap only because ResourceManager caches the loaded resource set, not because any
        /// string is stored here.
        /// </summary>
        internal static string DescFunctionWorkingListMax { get { return GetString("DescFunctionWorkingListMax"); } }
        internal static string DescOSCmdParamIsString { get { return GetString("DescOSCmdParamIsString"); } }
        internal static string DescOSCmdParamMaxLength { get { return GetString("DescOSCmdParamMaxLength"); } }
        internal static string DescOSCmdText { get { return GetString("DescOSCmdText"); } }
        internal static string DescPluralRowName { get { return GetString("DescPluralRowName"); } }
        internal static string DescSchemaContextClass { get { return GetString("DescSchemaContextClass"); } }
        internal static string DescSchemaFieldIncludeHelpText { get { return GetString("DescSchemaFieldIncludeHelpText"); } }
        internal static string DescSchemaFieldResourceType { get { return GetString("DescSchemaFieldResourceType"); } }
        internal static string DescSchemaMVarResourceType { get { return GetString("DescSchemaMVarResourceType"); } }
        internal static string DescSchemaModelVersion { get { return GetString("DescSchemaModelVersion"); } }
        internal static string DescSchemaNamespace { get { return GetString("DescSchemaNamespace"); } }
        internal static string DescSpoolFileCollLibName { get { return GetString("DescSpoolFileCollLibName"); } }
        internal static string DescSpoolFileCollQueueName { get { return GetString("DescSpoolFileCollQueueName"); } }
        internal static string DescSpoolFileCollUser { get { return GetString("DescSpoolFileCollUser"); } }
        internal static string DescTableHasRRNColumn { get { return GetString("DescTableHasRRNColumn"); } }
        internal static string DescTableHasUniqueKey { get { return GetString("DescTableHasUniqueKey"); } }
        internal static string DescTableLibraryName { get { return GetString("DescTableLibraryName"); } }
        internal static string DescTablePhysicalTable { get { return GetString("DescTablePhysicalTable"); } }
        internal static string DescWListColField { get { return GetString("DescWListColField"); } }
        internal static string DesignerWindowTitle { get { return GetString("DesignerWindowTitle"); } }
        internal static string DispCancel { get { return GetString("DispCancel"); } }
        internal static string DispCategoryDetails { get { return GetString("DispCategoryDetails"); } }
        internal static string DispCloseCurrentTab { get { return GetString("DispCloseCurrentTab"); } }
        internal static string DispDataAreaNumeric { get { return GetString("DispDataAreaNumeric"); } }
        internal static string DispDataAreaString { get { return GetString("DispDataAreaString"); } }
        internal static string DispDataAreas { get { return GetString("DispDataAreas"); } }
        internal static string DispDataQueues { get { return GetString("DispDataQueues"); } }
        /// <summary>
        /// DispDescription also exists in Daltavo.VisualStudio.Resources, as do DispFields,
        /// DispLanguages, DispLogicalName, DispSysVars, DispTable, DispTableLibraryName and
        /// DispView further down. The two classes read different resource sets, so the same
        /// property name can yield different text depending on which Resources the caller's
        /// namespace resolves to. Code in a third namespace that imports both without qualifying
        /// gets an ambiguity error.
        /// </summary>
        internal static string DispDescription { get { return GetString("DispDescription"); } }
        internal static string DispDoNotGroupAlphabetically { get { return GetString("DispDoNotGroupAlphabetically"); } }
        internal static string DispFields { get { return GetString("DispFields"); } }
        internal static string DispFunctionWorkingListMaxItem { get { return GetString("DispFunctionWorkingListMaxItem"); } }
        internal static string DispGroupAlphabetically { get { return GetString("DispGroupAlphabetically"); } }
        internal static string DispLanguages { get { return GetString("DispLanguages"); } }
        internal static string DispLogicalName { get { return GetString("DispLogicalName"); } }
        internal static string DispLogicalTableBaseTable { get { return GetString("DispLogicalTableBaseTable"); } }
        internal static string DispOK { get { return GetString("DispOK"); } }
        internal static string DispOSCommand { get { return GetString("DispOSCommand"); } }
        internal static string DispOSCommandParam { get { return GetString("DispOSCommandParam"); } }
        internal static string DispOSCommandParamIsString { get { return GetString("DispOSCommandParamIsString"); } }
        internal static string DispOSCommandParamMaxLength { get { return GetString("DispOSCommandParamMaxLength"); } }
        internal static string DispOSCommandText { get { return GetString("DispOSCommandText"); } }
        internal static string DispOSCommands { get { return GetString("DispOSCommands"); } }
        internal static string DispPassword { get { return GetString("DispPassword"); } }
        internal static string DispPluralName { get { return GetString("DispPluralName"); } }
        internal static string DispPrograms { get { return GetString("DispPrograms"); } }
        internal static string DispQueueSpoolFileCollection { get { return GetString("DispQueueSpoolFileCollection"); } }
        internal static string DispRefresh { get { return GetString("DispRefresh"); } }
        internal static string DispRefreshMultilingualTexts { get { return GetString("DispRefreshMultilingualTexts"); } }
        internal static string DispRefreshSchema { get { return GetString("DispRefreshSchema"); } }
        internal static string DispSaveAuthenticationInfo { get { return GetString("DispSaveAuthenticationInfo"); } }
        internal static string DispSchemaContextClassName { get { return GetString("DispSchemaContextClassName"); } }
        internal static string DispSchemaDefFieldResType { get { return GetString("DispSchemaDefFieldResType"); } }
        internal static string DispSchemaDefIncludeFieldHelpText { get { return GetString("DispSchemaDefIncludeFieldHelpText"); } }
        internal static string DispSchemaDefMVarResType { get { return GetString("DispSchemaDefMVarResType"); } }
        internal static string DispSchemaNamespace { get { return GetString("DispSchemaNamespace"); } }
        internal static string DispSchemaVersion { get { return GetString("DispSchemaVersion"); } }
        internal static string DispSpoolFileCollections { get { return GetString("DispSpoolFileCollections"); } }
        internal static string DispSpoolFileLibrary { get { return GetString("DispSpoolFileLibrary"); } }
        internal static string DispSpoolFileQueue { get { return GetString("DispSpoolFileQueue"); } }
        internal static string DispSpoolFileUserName { get { return GetString("DispSpoolFileUserName"); } }
        internal static string DispSysVars { get { return GetString("DispSysVars"); } }
        internal static string DispTable { get { return GetString("DispTable"); } }
        internal static string DispTableHasRRN { get { return GetString("DispTableHasRRN"); } }
        internal static string DispTableHasUniqueKey { get { return GetString("DispTableHasUniqueKey"); } }
        internal static string DispTableLibraryName { get { return GetString("DispTableLibraryName"); } }
        internal static string DispUserName { get { return GetString("DispUserName"); } }
        internal static string DispUserSpoolFileCollection { get { return GetString("DispUserSpoolFileCollection"); } }
        internal static string DispView { get { return GetString("DispView"); } }
        internal static string DispWorkingList { get { return GetString("DispWorkingList"); } }
        internal static string DispWorkingListColumn { get { return GetString("DispWorkingListColumn"); } }
        internal static string DispWorkingListColumnField { get { return GetString("DispWorkingListColumnField"); } }
        internal static string DispWorkingListColumns { get { return GetString("DispWorkingListColumns"); } }
        internal static string FieldNotInRepository { get { return GetString("FieldNotInRepository"); } }
        internal static string HintDragTable { get { return GetString("HintDragTable"); } }
        internal static string HintDragView { get { return GetString("HintDragView"); } }
        /// <summary>
        /// The Menu entries follow the same pattern. Text copied into a control when it is created
        /// keeps the culture active at that moment; rebuilding the control after a Culture change
        /// picks up the new language.
        /// </summary>
        internal static string MenuBuild { get { return GetString("MenuBuild"); } }
        internal static string MenuExit { get { return GetString("MenuExit"); } }
        internal static string MenuFile { get { return GetString("MenuFile"); } }
        internal static string MenuGenerateAssembly { get { return GetString("MenuGenerateAssembly"); } }
        internal static string MenuNewModel { get { return GetString("MenuNewModel"); } }
        internal static string MenuOpenModel { get { return GetString("MenuOpenModel"); } }
        internal static string MenuRecentFiles { get { return GetString("MenuRecentFiles"); } }
        internal static string MenuSave { get { return GetString("MenuSave"); } }
        internal static string MenuSaveAs { get { return GetString("MenuSaveAs"); } }
        internal static string ModelAssemblyGeneratedSuccessfully { get { return GetString("ModelAssemblyGeneratedSuccessfully"); } }
        internal static string ModelBuildErrorColNo { get { return GetString("ModelBuildErrorColNo"); } }
        internal static string ModelBuildErrorDesc { get { return GetString("ModelBuildErrorDesc"); } }
        internal static string ModelBuildErrorLineNo { get { return GetString("ModelBuildErrorLineNo"); } }
        internal static string ModelBuildErrorMessage { get { return GetString("ModelBuildErrorMessage"); } }
        internal static string ModelBuildErrorTitle { get { return GetString("ModelBuildErrorTitle"); } }
        internal static string ModelDocumentCorrupted { get { return GetString("ModelDocumentCorrupted"); } }
        internal static string ModelEditorNewListParam { get { return GetString("ModelEditorNewListParam"); } }
        internal static string NameNotUniqueError { get { return GetString("NameNotUniqueError"); } }
        internal static string NewDocumentIndicator { get { return GetString("NewDocumentIndicator"); } }
        internal static string NewRepositoryConnection { get { return GetString("NewRepositoryConnection"); } }
        /// <summary>
        /// PropCategoryDaltavo, PropCategoryIbm and PropCategoryLocal are also defined in
        /// Daltavo.VisualStudio.Resources. Each class reads them from its own .resx, so editing one
        /// leaves the other unchanged.
        /// </summary>
        internal static string PropCategoryDaltavo { get { return GetString("PropCategoryDaltavo"); } }
        internal static string PropCategoryIbm { get { return GetString("PropCategoryIbm"); } }
        internal static string PropCategoryLocal { get { return GetString("PropCategoryLocal"); } }
        internal static string QuerySave { get { return GetString("QuerySave"); } }
        internal static string RepositoryExplorerAskDeleteConnection { get { return GetString("RepositoryExplorerAskDeleteConnection"); } }
        internal static string RepositoryExplorerAskDisconnect { get { return GetString("RepositoryExplorerAskDisconnect"); } }
        internal static string RepositoryExplorerColumnGroup { get { return GetString("RepositoryExplorerColumnGroup"); } }
        /// <summary>
        /// EntityAction copies the text passed to its constructor into a readonly field. An action
        /// built from one of these RepositoryExplorer strings therefore keeps the language current
        /// when it was created.
        /// </summary>
        internal static string RepositoryExplorerConnect { get { return GetString("RepositoryExplorerConnect"); } }
        internal static string RepositoryExplorerDeleteRepository { get { return GetString("RepositoryExplorerDeleteRepository"); } }
        internal static string RepositoryExplorerDisconnect { get { return GetString("RepositoryExplorerDisconnect"); } }
        internal static string RepositoryExplorerEditConnProps { get { return GetString("RepositoryExplorerEditConnProps"); } }
        internal static string RepositoryExplorerFunctionGroup { get { return GetString("RepositoryExplorerFunctionGroup"); } }
        internal static string RepositoryExplorerLogicalTableGroup { get { return GetString("RepositoryExplorerLogicalTableGroup"); } }
        internal static string RepositoryExplorerMultilingualVariableGroup { get { return GetString("RepositoryExplorerMultilingualVariableGroup"); } }
        /// <summary>
        /// RepositoryExplorerNoConnection has a namesake in Daltavo.VisualStudio.Resources with
        /// separate storage, so the two can diverge.
        /// </summary>
        internal static string RepositoryExplorerNoConnection { get { return GetString("RepositoryExplorerNoConnection"); } }
        internal static string RepositoryExplorerRelationshipGroup { get { return GetString("RepositoryExplorerRelationshipGroup"); } }
        internal static string RepositoryExplorerTableGroup { get { return GetString("RepositoryExplorerTableGroup"); } }
        internal static string RepositoryExplorerViewHelpText { get { return GetString("RepositoryExplorerViewHelpText"); } }
        internal static string ServerNotCompatible { get { return GetString("ServerNotCompatible"); } }
        internal static string ToolWindowTitle { get { return GetString("ToolWindowTitle"); } }
        internal static string TreeLoadingNodeText { get { return GetString("TreeLoadingNodeText"); } }
        internal static string UnknownError { get { return GetString("UnknownError"); } }
        internal static string ViewDataRepositoryObject { get { return GetString("ViewDataRepositoryObject"); } }
        internal static string WizardBack { get { return GetString("WizardBack"); } }
        internal static string WizardFinish { get { return GetString("WizardFinish"); } }
        internal static string WizardNext { get { return GetString("WizardNext"); } }
        /// <summary>
        /// rc_106 is looked up by that exact key, like every other entry.
        /// </summary>
        internal static string rc_106 { get { return GetString("rc_106"); } }
    }
}
