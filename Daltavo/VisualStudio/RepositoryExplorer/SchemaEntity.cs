/*
 * Represents one saved connection as a tree node bound to a Schema, taken from a Server built from
 * the connection's server, port, partition and language. Connect, Disconnect, Delete and Edit
 * actions drive that server's connection state; Edit rebuilds the Schema from the changed
 * settings, and Delete removes the connection from the parent RootEntity's list. Children are
 * built in levels: six main groups, then alphabetical subgroups unless the group's key is listed
 * in NoAlphaGroupingList, then entities fetched from the Schema, filtered to the chosen letter
 * group. The node and its Schema refer to each other through AssociatedObject and Schema.UI. The
 * group classes at the end supply each main group's key, caption, icon and number.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using Daltavo.VisualStudio.Localizable;
using Daltavo.Util;
using System.ComponentModel.Design.Serialization;
using System.Resources;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
	/// <summary>
	/// Represents a descriptino of connection to a schema within a DALTAVO server.
	/// </summary>
	class SchemaEntity : ItemEntity
    {
        #region Actions associated with entities on a repository explorer tree.
        #region Entity actions
        /// <summary>
        /// Shared by all schema nodes and matched by reference in ExecuteAction.
        /// </summary>
        static readonly EntityAction actionConnect = new EntityAction(Localizable.Resources.RepositoryExplorerConnect, Resources.Connect);
        static readonly EntityAction actionDisconnect = new EntityAction(Localizable.Resources.RepositoryExplorerDisconnect, Resources.Disconnect);
        static readonly EntityAction actionDelete = new EntityAction(Localizable.Resources.RepositoryExplorerDeleteRepository, Resources.DeleteItem);
        static readonly EntityAction actionEditProperties = new EntityAction(Localizable.Resources.RepositoryExplorerEditConnProps, Resources.Edit);
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// The reference never changes, but the object does: Edit and Connect write into it, and it
        /// is the same instance stored in RootEntity's list, so those changes are what gets saved.
        /// </summary>
        readonly Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects.Connection connection;
        /// <summary>
        /// Repository connection description.
        /// </summary>
        public Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects.Connection Connection
        {
            get { return this.connection; }
        }
        public override Image Image
        {
            get { return Resources.Repository; }
        }
        public override string Key
        {
            // Combines the connection's key with the schema's, so the Key changes after an edit
            // replaces both.
            get { return connection.UniqueKey + "_" + AssociatedObject.UniqueKey; }
        }
        private Daltavo.VisualStudio.SchemaModel.Schema Schema
        {
            get { return this.AssociatedObject as Daltavo.VisualStudio.SchemaModel.Schema; }
            // Only the edit action uses the setter, to swap in a Schema rebuilt from new settings.
            set { this.AssociatedObject = value; }
        }
        #endregion

        #region RepositoryExplorer interfaces.

        /// <summary>
		/// Gets text.
		/// </summary>
		public override string Text
		{
			get
			{
				// When the base text is blank, a label is built from the settings; for example
				// server "srv", port 1200, partition "01" and language "EN" give "srv:1200 - 01 -
				// EN".
				string sText = base.Text.Trim();
				if (sText.Length == 0)
				{
					sText = connection.Server + ":" + connection.PortNumber + " - " + connection.Partition + " - " + connection.Language;
				}
				return sText;
			}
		}

		/// <summary>
		/// Gets description.
		/// </summary>
		public override string Description
		{
			get { return ""; }
		}

		/// <summary>
		/// Gets a value indicating whether repository is connected.
		/// </summary>
		public bool IsConnected
		{
			get 
			{
				// The null check also covers an associated object that is not a Schema.
				return Schema != null && Schema.Server.IsConnected;
			}
		}

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connection"></param>
        public SchemaEntity(Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects.Connection connection)
            : base(GetSchema(connection))
        {
            // GetSchema has already run, inside the base constructor call, which is why it is
            // static; the back-link below lets the Schema reach this node.
            this.connection = connection;
            this.Schema.UI = this;
        }

        static Daltavo.VisualStudio.SchemaModel.Schema GetSchema(Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects.Connection connection)
        {
            // Each call builds a new Server object, so every SchemaEntity, and every edit, gets
            // its own.
            Daltavo.VisualStudio.SchemaModel.Server server = new Daltavo.VisualStudio.SchemaModel.Server(connection.Server, connection.PortNumber, connection.Partition, connection.Language);
            return server.GetSchema(connection.SchemaName);
        }

        /// <summary>
        /// Generates children.
        /// </summary>
        /// <returns></returns>
        /// <remarks>Child generating should be deferred until GenerateChildren method is called.</remarks>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            // Unlike TableEntity, even root-level expansion needs a live connection here.
            EnsureConnected<GetChildrenInterruptedException>();
            List<Entity> children = new List<Entity>();

            Entity entity = null;
            AlphaGroupEntity subgroup = null;
            // Element 0 is the main group being expanded; element 1, when present and an
            // AlphaGroupEntity, is the chosen letter group. Later elements are ignored.
            if (filters != null)
            {
                entity = filters[0];
                if (filters.Length > 1)
                {
                    subgroup = filters[1] as AlphaGroupEntity;
                }
            }
            bool createsubgroup = true;
            // Letter subgroups are skipped only for a main group whose key is in
            // NoAlphaGroupingList; a listed table group, for example, lists every table directly
            // with a null constraint.
            if (subgroup == null && entity is MainGroupEntity)
            {
                string mainKey = ((MainGroupEntity)entity).Key;
                createsubgroup = !Connection.NoAlphaGroupingList.Contains(mainKey);
            }
            if (entity == null)
            {
                // Root level, create MainGoup entities.
                children.Add(new FunctionGroup());
                children.Add(new TableGroup());
                children.Add(new FieldGroup());
                children.Add(new MultilingualVariableGroup());
                children.Add(new SystemVariableGroup());
                children.Add(new LanguageGroup());
            }
            else
            {
                // Languages are handled before the subgroup test, so they are never split
                // alphabetically.
                if (entity is LanguageGroup)
                {
                    // Language are not searchable.
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.Language> iterator = Schema.GetLanguages();
                    foreach (Daltavo.VisualStudio.SchemaModel.Language language in iterator)
                    {
                        TerminalDraggableItemEntity item = new TerminalDraggableItemEntity(language);
                        children.Add(item);
                    }
                }
                else if (createsubgroup && subgroup == null)
                {
                    // create sub alphabet entries.
                    AlphaGroupEntity.AddAll(children);
                }
                else if (entity is TableGroup)
                {
                    // With no letter group the constraint is null, which is passed as is, so the
                    // unfiltered listing is left to GetTables; otherwise Alpha narrows it by the
                    // subgroup's Index.
                    Daltavo.VisualStudio.SchemaModel.TableSearchConstraint constraint = subgroup != null ? new Daltavo.VisualStudio.SchemaModel.TableSearchConstraint.Alpha(subgroup.Index) : null;
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.TableBase> iterator = Schema.GetTables(constraint);
                    foreach (Daltavo.VisualStudio.SchemaModel.TableBase file in iterator)
                    {
                        TableEntity fileEntity = new TableEntity(file);
                        children.Add(fileEntity);
                    }
                }
                else if (entity is FunctionGroup)
                {
                    // Functions follow the same null-or-Alpha constraint pattern as tables.
                    Daltavo.VisualStudio.SchemaModel.FunctionSearchConstraint constraint = subgroup != null ? new Daltavo.VisualStudio.SchemaModel.FunctionSearchConstraint.Alpha(subgroup.Index) : null;
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.Function> iterator = Schema.GetFunctions(constraint);
                    foreach (Daltavo.VisualStudio.SchemaModel.Function function in iterator)
                    {
                        FunctionEntity functionEntity = new FunctionEntity(function);
                        children.Add(functionEntity);
                    }
                }
                else if (entity is FieldGroup)
                {
                    // Fields follow the same pattern; FieldEntity nodes are built from each
                    // returned Field.
                    Daltavo.VisualStudio.SchemaModel.FieldSearchConstraint constraint = subgroup != null ? new Daltavo.VisualStudio.SchemaModel.FieldSearchConstraint.Alpha(subgroup.Index) : null;
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.Field> iterator = Schema.GetFields(constraint);
                    foreach (Daltavo.VisualStudio.SchemaModel.Field field in iterator)
                    {
                        FieldEntity fieldEntity = new FieldEntity(field);
                        children.Add(fieldEntity);
                    }
                }
                else if (entity is MultilingualVariableGroup)
                {
                    Daltavo.VisualStudio.SchemaModel.MultilingualVarSearchConstraint constraint = subgroup != null ? new Daltavo.VisualStudio.SchemaModel.MultilingualVarSearchConstraint.Alpha(subgroup.Index) : null;
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.MultilingualVariable> iterator = Schema.GetMultilingualVariables(constraint);
                    foreach (Daltavo.VisualStudio.SchemaModel.MultilingualVariable variable in iterator)
                    {
                        MultilingualVariableEntity variableEntity = new MultilingualVariableEntity(variable);
                        children.Add(variableEntity);
                    }
                }
                else if (entity is SystemVariableGroup)
                {
                    // System variables follow the same pattern, with their own constraint type.
                    Daltavo.VisualStudio.SchemaModel.SysVarSearchConstraint constraint = subgroup != null ? new Daltavo.VisualStudio.SchemaModel.SysVarSearchConstraint.Alpha(subgroup.Index) : null;
                    IEnumerable<Daltavo.VisualStudio.SchemaModel.SystemVariable> iterator = Schema.GetSystemVariables(constraint);
                    foreach (Daltavo.VisualStudio.SchemaModel.SystemVariable variable in iterator)
                    {
                        SystemVariableEntity variableEntity = new SystemVariableEntity(variable);
                        children.Add(variableEntity);
                    }
                }
            }

            // A filter entity that matches none of the groups yields an empty list.
            return children;
        }

        /// <summary>
        /// Actions for self.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<EntityAction> GetActions()
        {
            List<EntityAction> actions = new List<EntityAction>();
            // The list is rebuilt on each call, so Connect or Disconnect follows the live state;
            // Delete and Edit are always offered.
            if (IsConnected)
            {
                actions.Add(actionDisconnect);
            }
            else
            {
                actions.Add(actionConnect);
            }
            actions.Add(actionDelete);
            actions.Add(actionEditProperties);
            return actions;
        }

		/// <summary>
		/// This method is called when the object of this adapter is being disposed.
		/// </summary>
		protected override void Dispose()
		{
			base.Dispose ();
			// Disposing a connected node closes its server connection.
			if (IsConnected)
			{
				Disconnect();
			}
		}

        /// <summary>
        /// Executes an action.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == actionConnect)
            {
                // The node expands only after a successful connect; a cancelled credentials dialog
                // leaves it collapsed.
                if (Connect())
                {
                    Expand();
                }
            }
            else if (action == actionDisconnect)
            {
                Disconnect();
            }
            else if (action == actionDelete)
            {
                // Confirm deletion
                if (Utility.Ask(Localizable.Resources.RepositoryExplorerAskDeleteConnection))
                {
                    // Disconnects first, then drops the connection from RootEntity's list and
                    // refreshes the parent so this node disappears. The refresh runs even when the
                    // parent is not a RootEntity.
                    Disconnect();
                    RootEntity p = Parent as RootEntity;
                    if (p != null)
                    {
                        p.RemoveConnection(this.connection);
                    }
                    Parent.Refresh(EntityRefreshBehaviour.ImmediateSubEntities);
                }
            }
            else if (action == actionEditProperties)
            {
                bool okToEdit = true;
                // Settings can only change while disconnected; declining the prompt cancels the
                // edit.
                if (Schema.Server.IsConnected)
                {
                    // Must disconnect.
                    okToEdit = Utility.Ask(Localizable.Resources.RepositoryExplorerAskDisconnect);
                    if (okToEdit)
                    {
                        Disconnect();
                    }
                }
                if (okToEdit)
                {
                    using (EditConnectionControl connectUI = new EditConnectionControl())
                    {
                        using (DialogBox dlgConnect = new DialogBox(connectUI))
                        {
                            // This local refers to the field's instance, so accepted dialog values
                            // change the stored connection directly.
                            Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects.Connection connection = this.connection;
                            connectUI.Server = connection.Server;
                            connectUI.PortNumber = connection.PortNumber;
                            connectUI.CodePage = connection.LanguageCodepage;
                            connectUI.Partition = connection.Partition;
                            connectUI.Language = connection.Language;
                            connectUI.SaveAuthenticationInfo = connection.SaveCredential;
                            connectUI.UserName = connection.UserName;
                            connectUI.Password = connection.Password;
                            if (dlgConnect.ShowDialog() == DialogResult.OK)
                            {
                                connection.Server = connectUI.Server;
                                connection.PortNumber = connectUI.PortNumber;
                                connection.LanguageCodepage = connectUI.CodePage;
                                // As for a new connection, the schema name is cleared.
                                connection.SchemaName = "";
                                connection.Partition = connectUI.Partition;
                                connection.Language = connectUI.Language;
                                connection.SaveCredential = connectUI.SaveAuthenticationInfo;
                                connection.UserName = connectUI.UserName;
                                connection.Password = connectUI.Password;

                                // Replaces the schema with a fresh one built from the new
                                // settings, dropping the old server object, and links it back to
                                // this node as the constructor does.
                                this.Schema = GetSchema(connection);
                                this.Schema.UI = this;
                                // Refreshing only this node updates its text and key to the new
                                // settings.
                                Refresh(EntityRefreshBehaviour.Self);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Connect to DALTAVO server.
        /// A RepositoryUI must exist before calling this method.
        /// </summary>
        /// <returns></returns>
        public bool Connect()
        {
            bool bConnected = false;
            bool tryAgain;
            // The retry counter decides whether a failure is reported: the first connect failure
            // is silent and goes straight to the credentials dialog; each later one first shows
            // the collected messages.
            int retry = 0;
            do
            {
                try
                {
                    // Any existing session is closed and cached schema data dropped, so a
                    // reconnect starts clean.
                    if (Schema.Server.IsConnected)
                    {
                        Schema.Server.Disconnect();
                    }
                    // Plug everything in.
                    Schema.ClearCache();
                    Schema.Server.Connect(connection.UserName, connection.Password);
                    // An incompatible server is disconnected, with errors from that disconnect
                    // swallowed, and a plain Exception is thrown; it is not a
                    // ServerConnectException, so it escapes Connect rather than retrying.
                    if (!Schema.IsServerCompatibleWithClient())
                    {
                        try
                        {
                            Schema.Server.Disconnect();
                        }
                        catch { }
                        throw new Exception(Localizable.Resources.ServerNotCompatible);
                    }
                    bConnected = true;
                    tryAgain = false;
                }
                catch (Daltavo.VisualStudio.SchemaModel.ServerConnectException cex)
                {
                    // Collects only the inner exceptions' messages, one per line; the outer
                    // exception's own message is left out.
                    string msg = "";
                    Exception ex = cex;
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                        if (msg.Length > 0)
                        {
                            msg += "\n";
                        }
                        msg += ex.Message;
                    }
                    // Trace: first failure, retry 0 is not above 0, so no message and retry
                    // becomes 1; second failure, 1 is above 0, so the message is shown.
                    if (retry++ > 0)
                    {
                        MessageBox.Show(msg, Text);
                    }
                    tryAgain = true;
                }
                if (tryAgain)
                {
                    using (AuthenticationDetailsControl authenticateDetailsUI = new AuthenticationDetailsControl())
                    {
                        using (DialogBox dlgConnect = new DialogBox(authenticateDetailsUI))
                        {
                            if (dlgConnect.ShowDialog() == DialogResult.OK)
                            {
                                // New credentials go straight into the stored connection;
                                // SaveCredential then decides whether they are saved with the
                                // connection list.
                                connection.UserName = authenticateDetailsUI.UserName;
                                connection.Password = authenticateDetailsUI.Password;
                                connection.SaveCredential = authenticateDetailsUI.SaveAuthenticationInfo;
                            }
                            else
                            {
                                // Cancelling ends the loop and Connect returns false.
                                tryAgain = false;
                            }
                        }
                    }
                }
            } while (tryAgain);
            return bConnected;
        }

        /// <summary>
        /// Disconnect from DALTAVO server.
        /// A RepositoryUI parent must exist before calling this method.
        /// </summary>
        public void Disconnect()
        {
            // Does nothing when not connected; otherwise it closes the server connection and
            // collapses this node and all its children.
            if (Schema != null && Schema.Server.IsConnected)
            {
                Schema.Server.Disconnect();
                Collapse(true); // self and children.
            }
        }
        #endregion
    }

    /// <summary>
    /// Represents a "Table" grouping node.
    /// </summary>
    internal class TableGroup : MainGroupEntity
    {
        public TableGroup()
            : base("GROUP_TABLE", Localizable.Resources.RepositoryExplorerTableGroup, Resources.File, 1)
        {
        }
    }

    /// <summary>
    /// Represents a "Function" grouping node.
    /// </summary>
    internal class FunctionGroup : MainGroupEntity
    {
        public FunctionGroup()
            : base("GROUP_FUNCTION", Localizable.Resources.RepositoryExplorerFunctionGroup, Resources.Function, 2)
        {
        }
    }

    /// <summary>
    /// Represents a "Multilingual Variable" grouping node.
    /// </summary>
    internal class MultilingualVariableGroup : MainGroupEntity
    {
        public MultilingualVariableGroup()
            : base("GROUP_MVAR", Localizable.Resources.RepositoryExplorerMultilingualVariableGroup, Resources.MVar, 3)
        {
        }
    }

    /// <summary>
    /// Represents a "System Variable" grouping node.
    /// </summary>
    internal class SystemVariableGroup : MainGroupEntity
    {
        public SystemVariableGroup()
            : base("GROUP_SVAR", Localizable.Resources.DispSysVars, Resources.SysVar, 4)
        {
        }
    }

    /// <summary>
    /// Represents a "Field" grouping node.
    /// </summary>
    internal class FieldGroup : MainGroupEntity
    {
        public FieldGroup()
            : base("GROUP_FIELD", Localizable.Resources.DispFields, Resources.Field, 5)
        {
        }
    }

    /// <summary>
    /// Represents a "Language" grouping node.
    /// </summary>
    internal class LanguageGroup : MainGroupEntity
    {
        /// <summary>
        /// LanguageGroup is tested before the letter-subgroup step in GenerateChildren, so its
        /// languages are never split alphabetically.
        /// </summary>
        public LanguageGroup()
            : base("GROUP_LANG", Localizable.Resources.DispLanguages, Resources.Language, 6)
        {
        }
    }
}
