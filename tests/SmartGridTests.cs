/*
 * Drives the SmartGrid add-on end to end on the UI thread. Wizards are answered through
 * Host.WithWizard, documents are built straight from models, and results are read back from the
 * grid tables. Each result row starts with the connection name and schema, as in "shop alpha a1".
 * The tests build on documents the main form holds as active, on the SQLite rows Host creates and
 * on rows earlier steps insert into dev's main.db, so the order of steps inside each test matters.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Quest.Toad.ActionManagement;
using Quest.Toad.Db;
using Quest.Toad.Editor;
using Quest.Toad.Notification;
using Quest.Toad.QueryBuilder;
using Torritix.Toad.Implementation;
using Torritix.Toad.Implementation.SmartGrid;
using Torritix.Toad.Interface;
using Torritix.Toad.SmartGrid;
using Torritix.Toad.SmartGrid.Model;
using Xunit;
using Global = Quest.Toad.Util.Global;

namespace Tests
{
    public class SmartGridTests
    {
        static readonly string Dev = Path.Combine(Host.Root, "dev");

        /// <summary>
        /// The underlying connection of the first available connection, which is shop.
        /// </summary>
        static Connection Shop => (Connection)((ToadConnection)PluginInterface.Instance.AvailableConnections[0]).Connection;

        /// <summary>
        /// The cast throws if the active document is not a grid document.
        /// </summary>
        static SmartGridDocument Active => (SmartGridDocument)Global.MainForm.ActiveDocument;

        /// <summary>
        /// Joins each row's values with spaces. A row holding shop, alpha and a1 becomes "shop
        /// alpha a1".
        /// </summary>
        static string[] Rows(DataTable table) => table.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray)).ToArray();

        /// <summary>A new grid document on dev's main schema, one query a statement.</summary>
        static SmartGridDocument Create(params string[] statements)
        {
            // CreateDocument makes the new document active, which is why Active returns it. Called
            // with no statements, it gives a document with no queries.
            SmartGridControl.CreateDocument(new SmartGridModel
            {
                Connections = new[] { new SmartGridConnection { ConnectionIdentifier = Dev, Schemas = new[] { "main" } } },
                Queries = statements.Select(sql => new SmartGridQuery { Name = "Q", Versions = new[] { new SmartGridVersion { Query = sql } } }).ToArray()
            });
            return Active;
        }

        [Fact]
        public void WizardMakesAGridOfTheRowsOfEveryCheckedSchema() => Host.Run(() =>
        {
            // Exactly one wizard is expected to open.
            Assert.Equal(1, Host.WithWizard(Actions.Wizard, wizard =>
            {
                CheckedListBox connections = Host.Find<CheckedListBox>(wizard, "connections"), schemas = Host.Find<CheckedListBox>(wizard, "schemas");
                connections.SetItemChecked(0, true);
                // Selecting the connection fills the schema list, which shows alpha and beta but
                // not sqlite_sys.
                connections.SelectedIndex = 0;
                Assert.Equal(new object[] { "alpha", "beta" }, schemas.Items.Cast<object>());
                schemas.SetItemChecked(0, true);
                schemas.SetItemChecked(1, true);
                // Jumps to the query page, adds a query and types its SQL there.
                wizard.SetStartPage(1);
                Host.Find<Button>(wizard, "add").PerformClick();
                Host.Find<EditorControl>(wizard, "sql").Editor.Text = "SELECT name FROM items ORDER BY id";
            }));
            // One query run on both checked schemas gives a single table: alpha's rows in id
            // order, then beta's.
            Assert.Equal(new[] { "shop alpha a1", "shop alpha a2", "shop beta b1" }, Rows(Host.Tables(Active).Single()));
        });

        [Fact]
        public void SampleWizardStartsFromTheTemplate() => Host.Run(() =>
        {
            Host.WithWizard(Actions.SampleWizard, wizard =>
            {
                // The sample wizard opens with the template already selected, so only a connection
                // needs checking.
                Assert.Equal("Sample.smartgrid", Host.Find<ComboBox>(wizard, "templates").SelectedItem);
                Host.Find<CheckedListBox>(wizard, "connections").SetItemChecked(0, true);
            });
            DataTable[] tables = Host.Tables(Active);
            Assert.Equal(2, tables.Length);
            Assert.Contains("shop alpha table items", Rows(tables[0]));
        });

        [Fact]
        public void FromEditorOpensTheWizardOnTheStatementAtTheCaret() => Host.Run(() =>
        {
            EditorForm editor = new EditorForm(Shop) { SelectedDatabase = "beta" };
            Global.MainForm.AddDocument(editor);
            // An editor with no text opens no wizard.
            Assert.Equal(0, Host.WithWizard(Actions.FromEditor, wizard => { }));
            editor.Editor.LoadString("SELECT 1; SELECT name FROM items");
            // "SELECT 1; " is 10 characters long, so caret 15 falls inside "SELECT name FROM
            // items", which is the statement taken.
            editor.Editor.Editor.SelectionStart = 15;
            SmartGridModel model = null;
            Host.WithWizard(Actions.FromEditor, wizard =>
            {
                Assert.True(Host.Find<TextBox>(wizard, "queryName").Visible);
                // The model is read before the wizard closes, to check what it was seeded with.
                model = wizard.GetModel();
            });
            Assert.Equal("SELECT name FROM items", model.Queries.Single().Versions.Single().Query);
            Assert.Equal(Host.Shop, model.Connections.Single().ConnectionIdentifier);
            // The schema comes from the editor's SelectedDatabase, beta.
            Assert.Equal(new[] { "beta" }, model.Connections.Single().Schemas);
            Assert.Equal(new[] { "shop beta b1" }, Rows(Host.Tables(Active).Single()));
            EditorForm loose = new EditorForm(null);
            Global.MainForm.AddDocument(loose);
            loose.Editor.LoadString("SELECT 1");
            // An editor without a connection opens no wizard, even though it holds a statement.
            Assert.Equal(0, Host.WithWizard(Actions.FromEditor, wizard => { }));
        });

        [Fact]
        public void FromQueryBuilderOpensTheWizardOnItsSelect() => Host.Run(() =>
        {
            QueryBuilder builder = new QueryBuilder(Shop);
            Global.MainForm.AddDocument(builder);
            builder.Tables.SelectedItem = "items";
            // Checks the second column of items. The resulting grid shows alpha's names only, so
            // the builder's select runs on the default schema alone.
            builder.Columns.SetItemChecked(1, true);
            Assert.Equal(1, Host.WithWizard(Actions.FromQueryBuilder, wizard => { }));
            Assert.Equal(new[] { "shop alpha a1", "shop alpha a2" }, Rows(Host.Tables(Active).Single()));
        });

        [Fact]
        public void GridDocumentIsEditedRefreshedSavedAndOpened() => Host.Run(() =>
        {
            SmartGridDocument document = Create("SELECT x FROM t");
            Assert.Empty(Host.Tables(document)[0].Rows);
            // Inserts outside the document, so the grid only shows the row after DoRefresh runs
            // the query again.
            Host.Sql(Path.Combine(Dev, "main.db"), "INSERT INTO t VALUES (1)");
            Assert.True(document.CanRefresh);
            document.DoRefresh();
            Assert.Equal(new[] { "dev main 1" }, Rows(Host.Tables(document)[0]));

            // EditModel reopens the wizard on the document's model. The new SQL gives 1 and 1 + 1,
            // so the row reads "dev main 1 2".
            Host.WithWizard(document.EditModel, wizard => Host.Find<EditorControl>(wizard, "sql").Editor.Text = "SELECT x, x + 1 FROM t");
            Assert.Equal(new[] { "dev main 1 2" }, Rows(Host.Tables(document)[0]));

            string file = Path.Combine(Host.Root, "saved.smartgrid");
            Assert.True(document.CanSaveFile);
            document.DoFileSave(file);
            Assert.Equal(file, document.FileName);
            // An empty document loads the saved file and runs its query, giving the same rows as
            // the saved document.
            SmartGridDocument opened = Create();
            opened.DoFileOpen(file);
            Assert.Equal(file, opened.FileName);
            Assert.Equal(new[] { "dev main 1 2" }, Rows(Host.Tables(opened)[0]));
        });

        [Fact]
        public void AFailingQueryIsShownToTheUserAndTheOthersStillRun() => Host.Run(() =>
        {
            SmartGridDocument document = Create("SELECT x FROM nowhere", "SELECT 5");
            // The first query's error, which names the missing table, reaches the user. The second
            // query still fills table 1.
            Assert.Contains(NotificationManager.Shown, e => e.Message.Contains("nowhere"));
            Assert.Equal(new[] { "dev main 5" }, Rows(Host.Tables(document)[1]));
        });

        [Fact]
        public void AutoRefreshTogglesTheTimerAndTheButtonImage() => Host.Run(() =>
        {
            Host.Sql(Path.Combine(Dev, "main.db"), "CREATE TABLE ticks (n)");
            SmartGridDocument document = Create("SELECT count(*) FROM ticks");
            // The plugin's first image index. The button shows image offset + 1 while auto refresh
            // is off and offset + 2 while it is on, both as a check button.
            int offset = ActionManager.GetActionByName("SmartGrid.CreateDocument").Module.AssemblyPaths.Single().GetImageIndex(0);
            BarButtonItem button = new BarButtonItem();
            document.ToggleAutoRefreshUpdate(button);
            Assert.Equal((offset + 1, BarButtonStyle.Check), (button.ImageIndex, button.ButtonStyle));
            document.AutoRefreshInterval = 1;
            document.ToggleAutoRefresh();
            document.ToggleAutoRefreshUpdate(button);
            Assert.Equal(offset + 2, button.ImageIndex);

            Host.Sql(Path.Combine(Dev, "main.db"), "INSERT INTO ticks VALUES (1)");
            Stopwatch watch = Stopwatch.StartNew();
            // The test body runs on the UI thread, so the refresh timer only ticks while DoEvents
            // pumps messages. The loop waits up to 5000 ms for the new count to appear.
            while (Rows(Host.Tables(document)[0])[0] == "dev main 0" && watch.ElapsedMilliseconds < 5000)
                Application.DoEvents();
            Assert.Equal(new[] { "dev main 1" }, Rows(Host.Tables(document)[0]));
            document.ToggleAutoRefresh();
            // Toggling a second time turns auto refresh off.
            Assert.False(((SmartGridControl)document.ClientControl).autoRefreshEnable);
        });

        [Fact]
        public void IntervalBoxShowsAndSetsTheActiveGridsInterval() => Host.Run(() =>
        {
            // Expects exactly one NumericUpDown, held by the main form's only FlowLayoutPanel.
            NumericUpDown box = Global.MainForm.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<NumericUpDown>().Single();
            SmartGridDocument first = Create();
            Assert.Equal(15m, box.Value);
            // Changing the box writes into the active document's interval and into
            // ActionBarLevel's private static Text, read here by reflection.
            box.Value = 20;
            Assert.Equal(20, first.AutoRefreshInterval);
            Assert.Equal("20", typeof(ActionBarLevel).GetProperty("Text", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
            Create();
            // Each new document becomes active and brings its own default of 15 into the box.
            Assert.Equal(15m, box.Value);
            Global.MainForm.AddDocument(new EditorForm(null));
            box.Value = 30;
            // With an editor active, changes in the box no longer reach the grid document.
            Assert.Equal(20, first.AutoRefreshInterval);
        });

        /// <summary>
        /// A local target for the automation action. Script records the file passed to
        /// SetupSmartGridScript and is static, so it is shared by the whole run.
        /// </summary>
        public static class Automation
        {
            public static string Script;

            public static void SetupSmartGridScript(string file) => Script = file;
        }

        [Fact]
        public void SendToAutomationStopsAtTheLicenceCheck() => Host.Run(() =>
        {
            ActionManager.Register(new ActionEntry("Automation.ToadAutomation", "Automation", new ActionModule(), new ActionInvoker(typeof(Automation), "Run", null)));
            SmartGridDocument document = Create();
            document.DoFileSave(Path.Combine(Host.Root, "automation.smartgrid"));
            document.SendToAutomation();
            // The test expects the licence check to stop SendToAutomation before
            // SetupSmartGridScript records the file, so Script stays null.
            Assert.Null(Automation.Script);
        });
    }
}
