// Jobs of the explorer with a model: drag a table, field or function from the repository into a
// model, and refresh the model's objects from the server.
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Daltavo.VisualStudio;
using ComponentModelEditor = Daltavo.VisualStudio.ComponentModel.ComponentModelEditor;
using MTextRuntimeContainer = Daltavo.VisualStudio.ComponentModel.MTextRuntimeContainer;
using Daltavo.VisualStudio.RepositoryExplorer;
using Tests.StandIn;
using Xunit;
using static Tests.RepositoryExplorer.Answers;
using static Tests.RepositoryExplorer.Explorer;
using Model = Daltavo.VisualStudio.ComponentModel.PersistentObjects;

namespace Tests.RepositoryExplorer
{
    /// <summary>
    /// Tests in the StandIn collection run one at a time and receive the host through the
    /// constructor, so they do not each start their own.
    /// </summary>
    [Collection("StandIn")]
    public class ModelTests
    {
        private readonly StandInHost host;

        public ModelTests(StandInHost host)
        {
            this.host = host;
        }

        /// <summary>Drops what an explorer node drags onto the model editor's tree.</summary>
        private static void Drop(ComponentModelEditor editor, Entity dragged)
        {
            EntityDragContainer container = new EntityDragContainer();
            container.Add(dragged.DragInfo.DraggedItem);
            // Reflection reaches the editor's private treeHost control and calls
            // Control.OnDragDrop on it, so the drop handler runs without a mouse drag; the zeros
            // are the key state and drop point, and Move is both allowed and chosen.
            Control tree = (Control)typeof(ComponentModelEditor).GetField("treeHost", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tree, new object[] { new DragEventArgs(new DataObject(container), 0, 0, 0, DragDropEffects.Move, DragDropEffects.Move) });
        }

        /// <summary>
        /// A new model in the editor, as the designer's New model opens it, with a table, a field and a
        /// function of the repository dropped on it.
        /// </summary>
        private static ComponentModelEditor NewModel(Form window, SchemaEntity repository)
        {
            ComponentModelEditor editor = new ComponentModelEditor { Dock = DockStyle.Fill };
            window.Controls.Add(editor);
            // The form is shown before the new document is opened, so the editor and its tree have
            // window handles when items are dropped.
            window.Show();
            editor.NewDocument();
            // Single throws unless the C letter group of tables holds exactly one table; the field
            // and the function come from their B and O letter groups.
            Drop(editor, Children(Letter(Child<TableGroup>(repository), "C")).Single());
            Drop(editor, Child<FieldEntity>(Letter(Child<FieldGroup>(repository), "B")));
            Drop(editor, Child<FunctionEntity>(Letter(Child<FunctionGroup>(repository), "O")));
            return editor;
        }

        [Fact]
        public void TablesFieldsAndFunctionsDraggedFromTheRepositoryJoinTheModel()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            using (Form window = new Form())
            {
                SchemaEntity repository = x.Repository();
                ComponentModelEditor editor = NewModel(window, repository);
                Model.Schema model = editor.Document.Root;
                Assert.Equal(new[] { "CUSTOMER_MASTER" }, model.Tables.OfType<Model.Table>().Select(t => t.LogicalName));
                // Dropping the table brings its three columns with it.
                Assert.Equal(3, model.Tables.OfType<Model.Table>().Single().Columns.Count);
                Assert.Equal(new[] { "ACCOUNT_BALANCE" }, model.Fields.OfType<Model.Field>().Select(f => f.LogicalName));
                Assert.Equal(new[] { "ORDER_TOTALS" }, model.Functions.OfType<Model.Function>().Select(f => f.LogicalName));
                // The model's language list holds the explorer's language, and its connection
                // takes the loopback server, the host's port and the DEM partition.
                Assert.Equal(new[] { "ENG" }, model.Languages.OfType<Model.Language>().Select(l => l.LogicalName));
                Assert.Equal("127.0.0.1", model.ConnectionInfo.Server);
                Assert.Equal(host.Port, model.ConnectionInfo.PortNumber);
                Assert.Equal("DEM", model.ConnectionInfo.Partition);
            }
        }

        [Fact]
        public void RefreshObjectsReadsTheModelsObjectsAgainFromTheServer()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            using (Form window = new Form())
            {
                SchemaEntity repository = x.Repository();
                ComponentModelEditor editor = NewModel(window, repository);
                // The multilingual variable of letter W joins the three objects, so the refresh
                // has texts to read as well as descriptions.
                Drop(editor, Children(Letter(Child<MultilingualVariableGroup>(repository), "W")).Single());
                Model.Schema model = editor.Document.Root;
                Model.Table customers = model.Tables.OfType<Model.Table>().Single();
                Model.Field balance = model.Fields.OfType<Model.Field>().Single();
                Model.Function totals = model.Functions.OfType<Model.Function>().Single();
                Model.MultilingualVariable welcome = model.MultilingualVariables.OfType<Model.MultilingualVariable>().Single();
                // All four objects get a local value that the refresh must replace with the
                // server's value.
                customers.Description = balance.Description = totals.Description = "Changed";
                welcome.TextContainer["ENG"] = "Changed";

                // QUSER is the user name that the connection dialog below is filled in with.
                x.Register("ENG", "QUSER");
                // When the connection dialog opens, the callback fills its ConnectionControl and
                // OK is pressed; both refresh flags are set, so schema descriptions and
                // multilingual texts are read again.
                using (new Answers(Press(DialogResult.OK, f =>
                {
                    ConnectionControl c = Content<ConnectionControl>(f);
                    c.UserName = "QUSER";
                    c.ShouldRefreshSchema = true;
                    c.ShouldRefreshMultilingualTexts = true;
                })))
                    Run(editor.Document.EntityContainer.RootEntity, Resources.ModelEditorRefreshObjects);
                // The server's descriptions replace Changed on the table, the field and the
                // function alike.
                Assert.Equal(new[] { "Customer master", "Account balance", "Order totals" }, new[] { customers.Description, balance.Description, totals.Description });
                Assert.Equal("Welcome", welcome.TextContainer["ENG"]);

                // texts are saved as the model is and read back in place, a '!' or '@' included
                welcome.TextContainer[1, "ENG"] = "!Hello @ once";
                // ToString gives the form that is saved with the model, and Parse reads it back;
                // both texts must survive unchanged, including the leading '!' and the '@' in the
                // middle.
                MTextRuntimeContainer saved = MTextRuntimeContainer.Parse(welcome.TextContainer.ToString(), welcome);
                Assert.Equal(new[] { "Welcome", "!Hello @ once" }, new[] { saved[0, "ENG"], saved[1, "ENG"] });
            }
        }
    }
}
