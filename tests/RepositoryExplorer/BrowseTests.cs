// Jobs of browsing a repository in the explorer: A-Z grouping, tables with their columns, logical
// tables and relationships, functions, fields, multilingual and system variables, languages and a
// field's help text, each read by the schema model from the stand-in server.
using System;
using System.Linq;
using System.Windows.Forms;
using Daltavo.VisualStudio;
using Daltavo.VisualStudio.RepositoryExplorer;
using Daltavo.VisualStudio.SchemaModel;
using Tests.StandIn;
using Xunit;
using static Tests.RepositoryExplorer.Answers;
using static Tests.RepositoryExplorer.Explorer;

namespace Tests.RepositoryExplorer
{
    /// <summary>
    /// Runs in the StandIn collection and gets its StandInHost from that collection's fixture.
    /// </summary>
    [Collection("StandIn")]
    public class BrowseTests
    {
        private readonly StandInHost host;

        public BrowseTests(StandInHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// The display texts of an entity's child nodes, in tree order.
        /// </summary>
        private static string[] Texts(Entity entity)
        {
            return Children(entity).Select(e => e.Text).ToArray();
        }

        [Fact]
        public void AlphabeticalGroupingCanBeSwitchedOffAndOn()
        {
            // The explorer is opened in ENG and disposed at the end of the block; Saved() is read
            // only after that.
            using (Explorer x = new Explorer(host, "ENG"))
            {
                SchemaEntity repository = x.Repository();
                TableGroup tables = Child<TableGroup>(repository);
                // With grouping on, the table group holds one node per letter, 26 in all, and each
                // table sits under its initial.
                Assert.Equal(26, Children(tables).OfType<AlphaGroupEntity>().Count());
                Assert.Equal(new[] { "CUSTOMER_MASTER" }, Texts(Letter(tables, "C")));

                Run(tables, Res("DispDoNotGroupAlphabetically"));
                // Without grouping the tables are listed directly, and GROUP_TABLE is recorded in
                // the connection's NoAlphaGroupingList.
                Assert.Equal(new[] { "CUSTOMER_MASTER", "ORDER_HEADERS" }, Texts(tables));
                Assert.Equal(new[] { "GROUP_TABLE" }, repository.Connection.NoAlphaGroupingList);

                Run(tables, Res("DispGroupAlphabetically"));
                Assert.Equal(26, Children(tables).OfType<AlphaGroupEntity>().Count());
                // Grouping is switched off again before the block ends, so the setting saved with
                // the connection is the off state.
                Run(tables, Res("DispDoNotGroupAlphabetically"));
            }
            Assert.Equal(new[] { "GROUP_TABLE" }, Saved().Single().NoAlphaGroupingList);
        }

        [Fact]
        public void TablesShowColumnsLogicalTablesAndRelationshipsWithTheirKeys()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            {
                SchemaEntity repository = x.Repository();
                TableEntity customers = (TableEntity)Children(Letter(Child<TableGroup>(repository), "C")).Single();
                Assert.Equal(new[] { Res("RepositoryExplorerColumnGroup"), Res("RepositoryExplorerLogicalTableGroup"), Res("RepositoryExplorerRelationshipGroup") }, Texts(customers));
                ColumnGroup columns = Child<ColumnGroup>(customers);
                Assert.Equal(new[] { "CUSTOMER_NUMBER", "CUSTOMER_NAME", "ACCOUNT_BALANCE" }, Texts(columns));
                // Only the first column, CUSTOMER_NUMBER, shows the key image.
                Assert.Equal(new[] { true, false, false }, Children(columns).Select(c => c.Image == Resources.KeyColumn));
                customers.AssociatedObject.ClearCache();   // as a refresh of the table's nodes does
                // After the cache is cleared, the key images must come out the same when the
                // columns are read again.
                Assert.Equal(new[] { true, false, false }, Children(columns).Select(c => c.Image == Resources.KeyColumn));

                TableEntity byName = Child<TableEntity>(Child<LogicalTableGroup>(customers));
                Assert.Equal("CUSTOMERS_BY_NAME", byName.Text);
                // The logical table shows the same columns as its base table.
                Assert.Equal(Texts(columns), Texts(Child<ColumnGroup>(byName)));

                RelationshipGroup relationships = Child<RelationshipGroup>(customers);
                Assert.Equal(new[] { "CUSTORD", "NEXTORD" }, Texts(relationships));
                // A relationship's children are its join conditions; the second compares
                // ORDERS.ORDNO with *NEXTORDER rather than with a column.
                Assert.Equal(new[] { "ORDERS.CUSTNO = CUSTOMERS.CUSTNO", "ORDERS.ORDNO = *NEXTORDER" }, Texts(Child<RelationshipEntity>(relationships, "NEXTORD")));
            }
        }

        [Fact]
        public void FunctionsFieldsVariablesAndLanguagesAreListed()
        {
            // Opened in FRA, the customer number's description is expected in French while
            // ACCOUNT_BALANCE's is expected as Account balance.
            using (Explorer x = new Explorer(host, "FRA"))
            {
                SchemaEntity repository = x.Repository();
                Assert.Equal(new[] { "ORDER_TOTALS" }, Texts(Letter(Child<FunctionGroup>(repository), "O")));
                FieldGroup fields = Child<FieldGroup>(repository);
                Assert.Equal(new[] { "CUSTOMER_NAME", "CUSTOMER_NUMBER" }, Texts(Letter(fields, "C")));
                Assert.Equal("Numéro du client", ((Field)Child<FieldEntity>(Letter(fields, "C"), "CUSTOMER_NUMBER").AssociatedObject).Description);
                Assert.Equal("Account balance", ((Field)Child<FieldEntity>(Letter(fields, "B"), "ACCOUNT_BALANCE").AssociatedObject).Description);
                ItemEntity welcome = (ItemEntity)Children(Letter(Child<MultilingualVariableGroup>(repository), "W")).Single();
                Assert.Equal("Bienvenue", ((Daltavo.VisualStudio.SchemaModel.MultilingualVariable)welcome.AssociatedObject).Value);
                Assert.Equal(new[] { "COMPANY" }, Texts(Letter(Child<SystemVariableGroup>(repository), "C")));
                // Both languages of the repository are listed as nodes, ENG before FRA.
                Assert.Equal(new[] { "ENG", "FRA" }, Texts(Child<LanguageGroup>(repository)));
            }
        }

        [Fact]
        public void HelpTextOfAFieldIsShown()
        {
            using (Explorer x = new Explorer(host, "ENG"))
            {
                SchemaEntity repository = x.Repository();
                FieldEntity number = Child<FieldEntity>(Letter(Child<FieldGroup>(repository), "C"), "CUSTOMER_NUMBER");
                // Answers presses OK on each dialog that opens and keeps its text in Shown; the
                // help text appears as the short name, a bar, then the lines joined by
                // Environment.NewLine.
                using (Answers a = new Answers(Press(DialogResult.OK)))
                {
                    Run(number, Res("RepositoryExplorerViewHelpText"));
                    Assert.Equal("CUSTNO|The number that identifies a customer." + Environment.NewLine
                        + "It is given when the customer is created and never changes.", a.Shown.Single());
                }
            }
        }
    }
}
