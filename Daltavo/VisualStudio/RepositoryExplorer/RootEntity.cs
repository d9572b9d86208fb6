/*
 * Acts as the single top node of the explorer, holding the saved connections and presenting each
 * as a SchemaEntity child. The list is read lazily from the Repositories setting as XML on first
 * use and written back to that setting in Dispose, so changes made between the two persist only
 * when the root is disposed. The new-connection action gathers settings through a dialog, rejects
 * a duplicate of an existing entry and otherwise adds the connection and regenerates the children.
 * SchemaEntity removes its own connection through RemoveConnection when deleted.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects;
using Daltavo.VisualStudio.SchemaModel;
using Daltavo.VisualStudio.Localizable;

using Daltavo.Util;

namespace Daltavo.VisualStudio.RepositoryExplorer
{
	using Connection = Daltavo.VisualStudio.RepositoryExplorer.PersistentObjects.Connection;
	/// <summary>
	/// Represents the root node in DALTAVO repository explorer.
	/// </summary>
	class RootEntity : ItemEntity
	{
        #region Actions associated with entities on a repository explorer tree.

        static readonly EntityAction newConnectionAction = new EntityAction(Localizable.Resources.NewRepositoryConnection, Resources.NewItem);
        /// <summary>
        /// GetActions hands out this same static array each time.
        /// </summary>
        static readonly EntityAction[] actions = new EntityAction[]{newConnectionAction};

        #endregion

        #region Internal and private objects.
        /// <summary>
        /// Gets or sets connections userd by repository explorer.
        /// </summary>
        ConnectionList connections;
        /// <summary>
        /// Gets or sets connections userd by repository explorer.
        /// </summary>
        ConnectionList Connections
        {
            get
            {
                // Loaded once; later calls reuse the same list, which ExecuteAction and
                // RemoveConnection change in place.
                if (connections == null)
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ConnectionList));
                    try
                    {
                        using (StringReader sr = new StringReader(Settings1.Default.Repositories))
                        {
                            connections = (ConnectionList)serializer.Deserialize(sr);
                        }
                    }
                    catch
                    {
                        connections = new ConnectionList();
                    }
                }
                return connections;
            }
        }
        #endregion

        #region RepositoryExplorer interfaces

        /// <summary>
        /// Gets unique key.
        /// </summary>
        public override string Key
        {
            // A fixed key, since there is only one root node.
            get { return "{Root}"; }
        }

        /// <summary>
        /// Actions for self.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<EntityAction> GetActions()
        {
            return actions;
        }

        /// <summary>
        /// Gets initial state.
        /// </summary>
        public override EntityInitialState InitialState
        {
            // The root opens already expanded, so saved connections are visible at once.
            get { return EntityInitialState.ShowChildren; }
        }

        /// <summary>
        /// Gets tex.t
        /// </summary>
        public override string Text
        {
            get { return Localizable.Resources.ToolWindowTitle; }
        }

        /// <summary>
        /// Icon
        /// </summary>
        public override System.Drawing.Image Image
        {
            get { return Resources.RepositoryRoot; }
        }

        /// <summary>
        /// Generates children.
        /// </summary>
        /// <returns></returns>
        protected override ICollection<Entity> GenerateChildren(Entity[] filters)
        {
            List<Entity> children = new List<Entity>();
            // One SchemaEntity per stored Connection, in list order; each wraps the very
            // Connection instance held in the list, so edits made on the child land in what
            // Dispose saves.
            foreach (Connection c in Connections)
            {
                children.Add(new SchemaEntity(c));
            }
            return children;
        }

        /// <summary>
        /// Executes an action.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public override EntityActionExecuteResult ExecuteAction(EntityAction action, Entity item)
        {
            if (action == newConnectionAction)
            {
                using (EditConnectionControl connectUI = new EditConnectionControl())
                {
                    using (DialogBox dlgConnect = new DialogBox(connectUI))
                    {
                        Connection connection = new Connection();
                        // A new Connection starts with the system's default code page, which seeds
                        // the dialog's code page field.
                        connectUI.CodePage = connection.LanguageCodepage;
                        if (dlgConnect.ShowDialog() == DialogResult.OK)
                        {
                            connection.Server = connectUI.Server;
                            connection.PortNumber = connectUI.PortNumber;
                            connection.LanguageCodepage = connectUI.CodePage;
                            // The schema name is reset to empty, which is also the last part of
                            // UniqueKey.
                            connection.SchemaName = "";
                            connection.Partition = connectUI.Partition;
                            connection.Language = connectUI.Language;
                            connection.SaveCredential = connectUI.SaveAuthenticationInfo;
                            connection.UserName = connectUI.UserName;
                            connection.Password = connectUI.Password;
                            bool matched = false;
                            foreach (Connection aConnection in Connections)
                            {
                                // Duplicates are judged on trimmed, case-insensitive server,
                                // partition and language plus an exact port; code page, schema
                                // name and credentials are ignored. Example: "Srv1 " on port 1200
                                // matches an existing "srv1" on 1200 with the same partition and
                                // language, so the message is shown and nothing is added.
                                bool[] flags = new bool[] {
							string.Compare(connection.Server.Trim(), aConnection.Server.Trim(), true) == 0,
							connection.PortNumber == aConnection.PortNumber,
							string.Compare(connection.Partition.Trim(), aConnection.Partition.Trim(), true) == 0,
							string.Compare(connection.Language.Trim(), aConnection.Language.Trim(), true) == 0
						};
                                // Starts true for each existing entry and is cleared by the first
                                // false flag; the outer loop stops at the first full match. With
                                // an empty list, matched stays false and the connection is added.
                                matched = true;
                                foreach (bool flag in flags)
                                {
                                    if (!flag)
                                    {
                                        matched = false;
                                        break;
                                    }
                                }
                                if (matched)
                                {
                                    break;
                                }
                            }
                            if (!matched)
                            {
                                Connections.Add(connection);
                                // Refreshing regenerates the children from Connections, creating
                                // the new SchemaEntity node, and Expand then shows it.
                                Refresh(EntityRefreshBehaviour.ImmediateSubEntities);
                                Expand();
                            }
                            else
                            {
                                Daltavo.Util.Utility.ShowMessage(Localizable.Resources.ConnectionAlreadyDefined);
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes a connection form the list.
        /// </summary>
        /// <param name="connection"></param>
        public void RemoveConnection(Connection connection)
        {
            // Uses the field directly, so it relies on Connections having been loaded already.
            // Connection does not override Equals, so List.Remove removes this exact instance, the
            // one the calling SchemaEntity holds.
            connections.Remove(connection);
        }

        /// <summary>
        /// This method is called when the object of this adapter is being disposed.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose ();
            // The list is saved through the Connections property, so an unloaded list is loaded
            // first and written back. UserName and Password carry XmlIgnore, so credentials reach
            // the stored text only through the Credential pair, which is blank unless
            // SaveCredential is set.
            XmlSerializer serializer = new XmlSerializer(typeof(ConnectionList));
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, Connections);
                Settings1.Default.Repositories = sw.ToString();
                Settings1.Default.Save();
            }
        }

        #endregion
    }
}
