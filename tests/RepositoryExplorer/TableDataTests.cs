// Jobs of a table's data in the explorer: view it in a tab, edit it (update, insert, delete a row, set
// DB null) and save with validate-then-commit, or cancel; the rows come from the stand-in's database.
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Daltavo.VisualStudio;
using Daltavo.VisualStudio.RepositoryExplorer;
using Tests.StandIn;
using Xunit;
using static Tests.RepositoryExplorer.Answers;
using static Tests.RepositoryExplorer.Explorer;

namespace Tests.RepositoryExplorer
{
    /// <summary>
    /// xUnit passes the shared StandInHost to the constructor; the tests that commit rows, or that
    /// need the first four rows exactly, start their own host instead.
    /// </summary>
    [Collection("StandIn")]
    public class TableDataTests
    {
        private readonly StandInHost host;

        public TableDataTests(StandInHost host)
        {
            this.host = host;
        }

        /// <summary>The table CUSTOMERS of a connected repository node.</summary>
        private static TableEntity Customers(Explorer x)
        {
            SchemaEntity repository = x.Repository();
            // The cast assumes the single child under letter C is a TableEntity.
            return (TableEntity)Children(Letter(Child<TableGroup>(repository), "C")).Single();
        }

        /// <summary>Views a table's data in a tab as the designer's main form does.</summary>
        private static TableDocumentUI View(Entity table, Form tab = null)
        {
            TableDocumentUI shown = null;
            // ViewDataHandler is static; it is replaced on each call so that the UI the view
            // command hands over is captured in shown, and it stays set after the test.
            TableEntity.ViewDataHandler = (entity, ui) => shown = ui;
            Run(table, Res("ViewDataRepositoryObject"));
            // Without a tab the UI is only read; with a tab it is docked and shown, so grid edits
            // and toolbar buttons act as they would on screen.
            if (tab != null)
            {
                shown.Dock = DockStyle.Fill;
                tab.Controls.Add(shown);
                tab.Show();
            }
            return shown;
        }

        private static T Part<T>(TableDocumentUI ui, string name)
        {
            // Reads a private field by name; a wrong name makes GetField return null and the call
            // throw.
            return (T)typeof(TableDocumentUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ui);
        }

        private static void Click(TableDocumentUI ui, string button)
        {
            Part<ToolStripButton>(ui, button).PerformClick();
        }

        private static DataTable Data(TableDocumentUI ui)
        {
            // The grid's data source is the DataTable that edits go into, so row states and values
            // are read there.
            return (DataTable)Part<DataGridView>(ui, "dataGridView").DataSource;
        }

        private static string[] Rows(TableDocumentUI ui)
        {
            // An empty filter and sort with CurrentRows leave out deleted rows and keep added
            // ones; each row's values are joined by '|', and a DBNull gives an empty field, as in
            // 1||150|1.
            return Data(ui).Select("", "", DataViewRowState.CurrentRows).Select(r => string.Join("|", r.ItemArray)).ToArray();
        }

        [Fact]
        public void ViewingDataShowsTheRowsOfATableAndOfALogicalTable()
        {
            using (StandInHost own = new StandInHost())
            using (Explorer x = new Explorer(own, "ENG"))
            {
                TableEntity customers = Customers(x);
                TableDocumentUI ui = View(customers);
                Assert.Equal("CUSTOMERS | 127.0.0.1", ui.Title);
                // @RRN comes after the table's three columns.
                Assert.Equal(new[] { "CUSTNO", "CUSTNAME", "BALANCE", "@RRN" }, Data(ui).Columns.Cast<DataColumn>().Select(c => c.ColumnName));
                Assert.Equal(new[] { "1|Acme Ltd|150|1", "2|Bolt and Nut Co|-20.5|2", "3|Cogs Inc|0|3", "4|Acme Trading|75.25|4" }, Rows(ui));
                // The logical table lists the same rows sorted by name, with Acme Trading before
                // Bolt, while @RRN keeps each row's number from the table.
                Assert.Equal(new[] { "1|Acme Ltd|150|1", "4|Acme Trading|75.25|4", "2|Bolt and Nut Co|-20.5|2", "3|Cogs Inc|0|3" },
                    Rows(View(Child<TableEntity>(Child<LogicalTableGroup>(customers)))));
            }
        }

        [Fact]
        public void EditedRowsAreCommittedAfterTheyValidate()
        {
            using (StandInHost own = new StandInHost())
            using (Explorer x = new Explorer(own, "ENG"))
            using (Form tab = new Form())
            {
                TableEntity customers = Customers(x);
                TableDocumentUI ui = View(customers, tab);
                DataGridView grid = Part<DataGridView>(ui, "dataGridView");
                // Edit mode makes the grid writable; the steps below rename row 1, add row 5,
                // delete grid row 2 (Cogs Inc) and null row 0's name.
                Click(ui, "editButton");
                Data(ui).Rows[1]["CUSTNAME"] = "Bolt & Nut Company";
                Data(ui).Rows.Add(5L, "Dynamo plc", 10m);
                grid.CurrentCell = grid.Rows[2].Cells[0];
                Click(ui, "deleteRowButton");
                grid.CurrentCell = grid.Rows[0].Cells[1];
                Click(ui, "insertDbNullButton");
                Assert.Equal(DBNull.Value, Data(ui).Rows[0]["CUSTNAME"]);
                grid.CurrentCell = grid.Rows[0].Cells[3];
                Click(ui, "insertDbNullButton");
                // The null button leaves @RRN at 1, so that column is not set to DBNull.
                Assert.Equal(1L, Data(ui).Rows[0]["@RRN"]);
                using (Answers a = new Answers(Press(DialogResult.Yes)))
                {
                    Click(ui, "saveButton");
                    // Row 0's null name and row 1's new name make 2 modified, Dynamo plc makes 1
                    // added and Cogs Inc 1 deleted; Yes answers the confirmation that shows these
                    // counts.
                    Assert.Contains("(2 modified, 1 added, 1 deleted rows)", a.Shown.Single());
                }
                Assert.True(grid.ReadOnly);
                // A fresh view reads back what was committed: Cogs Inc is gone and the added row
                // has @RRN 5.
                Assert.Equal(new[] { "1||150|1", "2|Bolt & Nut Company|-20.5|2", "4|Acme Trading|75.25|4", "5|Dynamo plc|10|5" }, Rows(View(customers)));
            }
        }

        [Fact]
        public void ARowTheServerRefusesIsListedAndNothingIsCommitted()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            using (Form tab = new Form())
            {
                TableEntity customers = Customers(x);
                TableDocumentUI ui = View(customers, tab);
                string[] before = Rows(ui);
                Click(ui, "editButton");
                Data(ui).Rows[0]["CUSTNAME"] = "Changed";
                // CUSTNO 1 already exists, so this added row repeats a key.
                Data(ui).Rows.Add(1L, "Same key", 0m);
                using (new Answers(Press(DialogResult.Yes)))
                    Click(ui, "saveButton");
                // The refused save lists the server's message and keeps the grid editable, and a
                // fresh view shows that even the valid change to row 0 was not committed.
                Assert.Equal(new[] { "LON0104" }, Part<ListView>(ui, "messageListView").Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.False(Part<DataGridView>(ui, "dataGridView").ReadOnly);
                Assert.Equal(before, Rows(View(customers)));
            }
        }

        [Fact]
        public void CancellingAnEditRestoresTheRows()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            using (Form tab = new Form())
            {
                TableDocumentUI ui = View(Customers(x), tab);
                string[] before = Rows(ui);
                Click(ui, "editButton");
                Data(ui).Rows[0]["CUSTNAME"] = "Changed";
                // Answering No keeps the edit and the changed row.
                using (new Answers(Press(DialogResult.No)))
                    Click(ui, "cancelButton");
                Assert.NotEqual(before, Rows(ui));
                // Yes restores the rows as read and leaves edit mode, making the grid read-only.
                using (new Answers(Press(DialogResult.Yes)))
                    Click(ui, "cancelButton");
                Assert.Equal(before, Rows(ui));
                Assert.True(Part<DataGridView>(ui, "dataGridView").ReadOnly);

                // a row still being edited is cancelled too
                DataGridView grid = Part<DataGridView>(ui, "dataGridView");
                Click(ui, "editButton");
                grid.CurrentCell = grid.Rows[0].Cells[1];
                DataRowView editing = (DataRowView)grid.Rows[0].DataBoundItem;
                // BeginEdit leaves Pending as a proposed value that has not been ended yet.
                editing.BeginEdit();
                editing["CUSTNAME"] = "Pending";
                using (new Answers(Press(DialogResult.Yes)))
                    Click(ui, "cancelButton");
                ((CurrencyManager)grid.BindingContext[Data(ui)]).EndCurrentEdit();
                // EndCurrentEdit above would have written Pending into the row had the cancel not
                // dropped the pending edit, so equal rows show that it was dropped.
                Assert.Equal(before, Rows(ui));
            }
        }
    }
}
