/*
 * Exercises the plugin interface implementation through PluginInterface.Instance, with every test
 * body running on the UI thread through Host.Run. The tests cover connections, grid and editor
 * controls, background processes, host services and the ToadDocument that forwards its commands to
 * the add-on. The tests share global state such as Global.CurrentConnection, open connections,
 * registered providers and notification lists, and Host disables parallel test runs. Several tests
 * reset what they change, for example by setting CurrentConnection back to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Quest.FastData;
using Quest.Toad.ActionManagement;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Editor;
using Quest.Toad.Grid;
using Quest.Toad.Grouping;
using Quest.Toad.Help;
using Quest.Toad.Notification;
using Quest.Toad.Plugin;
using Quest.Toad.Processing;
using Quest.Toad.Util;
using Torritix.Toad.Implementation;
using Torritix.Toad.Implementation.SmartGrid;
using Torritix.Toad.Interface;
using Xunit;

namespace Tests
{
    public class ImplementationTests
    {
        static PluginInterface Plugin => PluginInterface.Instance;

        [Fact]
        public void PluginStartRegistersTheInterfaceTemplatesAndIcons() => Host.Run(() =>
        {
            Assert.IsType<ToadPluginImplementation>(Plugin);
            string templates = Torritix.Toad.SmartGrid.Global.TemplateDirectory;
            Assert.Equal(Path.Combine(Global.ApplicationDirectory, "Templates", "SmartGrid"), templates);
            Assert.True(File.Exists(Path.Combine(templates, "Sample.smartgrid")));
            // Finds the plugin assembly through the action it registered. The document's icon is
            // expected at the plugin's image index 0, and the plugin's index 3 is expected to
            // equal the global image count, one past the last image.
            PluginAssembly plugin = ActionManager.GetActionByName("SmartGrid.CreateDocument").Module.AssemblyPaths.Single();
            Assert.Equal(plugin.GetImageIndex(0), new SmartGridDocument().ImageIndex);
            Assert.Equal(plugin.GetImageIndex(3), Global.ImageList.Images.Count);
        });

        [Fact]
        public void ConnectionsAreTheVisibleLeavesAndTheCurrentOneIsMatchedByName() => Host.Run(() =>
        {
            string folder = Directory.CreateDirectory(Path.Combine(Host.Root, "hidden")).FullName;
            // A real folder, so the mediator can connect, but marked invisible.
            ConnectMediator hidden = new ConnectMediator { Name = "hidden", Identifier = folder, ProviderType = "SQLite", Visible = false };
            ConnectionHierarchy.Instance.Root.Add(new Node(hidden));
            // Only leaves of the connection tree are listed, in tree order: shop under Prod/EU and
            // then dev. The folders Prod and EU and the invisible node are left out.
            Assert.Equal(new[] { "shop", "dev" }, Plugin.AvailableConnections.Select(c => c.Name));

            Plugin.CurrentConnection = Plugin.AvailableConnections[0];
            Assert.Equal(Host.Shop, Plugin.CurrentConnection.Identifier);
            // Points the host at a connection that is not in AvailableConnections. The plugin
            // finds no visible match by name, so it reports null.
            Global.CurrentConnection = ConnectionFacade.GetConnection(hidden, false, null);
            Assert.Null(Plugin.CurrentConnection);
            // Setting null on the plugin side clears the host's current connection as well.
            Plugin.CurrentConnection = null;
            Assert.Null(Global.CurrentConnection);

            Assert.Equal(new[] { "SQLite" }, Plugin.GetConnectionTypes());
            // Requesting a provider by name registers its type for the rest of the run. The test
            // expects the new types ahead of SQLite, in the order they were requested.
            Provider.Instance("Any");
            Provider.Instance("Access");
            Assert.Equal(new[] { "Any", "Access", "SQLite" }, Plugin.GetConnectionTypes());
        });

        [Fact]
        public void ToadConnectionDescribesItselfAndClosesOnlyWhatItOpened() => Host.Run(() =>
        {
            // Closes every global connection so that State starts Closed, whatever earlier tests
            // left open.
            foreach (Connection open in Global.Connections.ToArray())
                open.Close();
            ToadConnection shop = (ToadConnection)Plugin.AvailableConnections[0];
            Assert.Equal(ConnectionState.Closed, shop.State);
            // The parent groups are the names of the folder nodes above the leaf, from the top
            // down.
            Assert.Equal(new[] { "Prod", "EU" }, shop.ParentGroups);
            Assert.Equal("SQLite files in " + Host.Shop, shop.Description);
            Assert.NotNull(shop.Image);
            Assert.Null(shop.CategoryImage);
            Assert.Equal("SQLite", shop.ConnectionType);
            // Between the two State checks, one of the property reads is expected to open the
            // connection.
            Assert.Equal(ConnectionState.Open, shop.State);
            Assert.Equal(3, shop.DatabaseVersion.Major);
            Assert.Equal("alpha", shop.DefaultSchema);
            Assert.Equal("Database file", shop.SchemaLabel);
            Assert.Equal(new[] { "alpha", "beta" }, shop.GetSchemaList(false));
            // With system schemas included, sqlite_sys joins the list. Without them, only the two
            // data files appear.
            Assert.Equal(new[] { "alpha", "beta", "sqlite_sys" }, shop.GetSchemaList(true));

            // A second wrapper over the same leaf shares the connection the first wrapper opened,
            // as the Same assertion checks.
            ToadConnection reuser = (ToadConnection)Plugin.AvailableConnections[0];
            Connection opened = (Connection)shop.Connection;
            Assert.Same(opened, reuser.Connection);
            // Closing the wrapper that did not open the connection leaves it open. Only shop,
            // which opened it, really closes it.
            reuser.Close();
            Assert.True(opened.Open);
            shop.Close();
            // A second Close is expected to be harmless.
            shop.Close();
            Assert.False(opened.Open);
            Assert.Equal(ConnectionState.Closed, shop.State);
            ((Connection)shop.Connection).Close();
            // The test expects Connecting, not Closed, once the underlying connection has been
            // closed directly rather than through the wrapper.
            Assert.Equal(ConnectionState.Connecting, shop.State);

            // A wrapper built straight from a mediator with a non-SQLite provider and a coloured
            // category. It gets the generic schema label and a category image.
            ToadConnection other = new ToadConnection(new Node(new ConnectMediator { Name = "x", Identifier = "x", ProviderType = "Access", Category = new ConnectionCategory { Color = Color.Red } }));
            Assert.Equal("Database", other.SchemaLabel);
            Assert.NotNull(other.CategoryImage);
        });

        [Fact]
        public void ToadConnectionRunsSqlOnAnySchemaWithCommitAndRollback() => Host.Run(() =>
        {
            IToadConnection shop = Plugin.AvailableConnections[0];
            IDbConnection handle = shop.GetConnection();
            // CurrrentSchema is spelled this way in the interface. The default schema is alpha.
            Assert.Equal("alpha", shop.CurrrentSchema(handle));
            shop.ChangeSchema(handle, "beta");
            Assert.Equal("beta", shop.CurrrentSchema(handle));
            // Creates log in beta, the schema selected just before.
            shop.Execute(handle, "CREATE TABLE log (n INTEGER)");
            shop.SetAutoCommit(handle, false);
            IDataParameter n = shop.CreateParameter(handle.CreateCommand(), "n");
            n.Value = 7;
            // Inside the manual transaction, the parameter named n binds to @n and Execute reports
            // 1 affected row.
            Assert.Equal(1, shop.Execute(handle, "INSERT INTO log VALUES (@n)", n));
            // Trace of the log table: the rollback discards the first 7, the second 7 is
            // committed, and the 8 is inserted after the commit and never committed before
            // ReleaseConnection. The reader below therefore sees only the row 7.
            shop.RollbackConnection(handle);
            shop.Execute(handle, "INSERT INTO log VALUES (7)");
            shop.CommitConnection(handle);
            shop.Execute(handle, "INSERT INTO log VALUES (8)");
            shop.ReleaseConnection(handle);

            handle = shop.GetConnection();
            // Switches the new handle to beta explicitly, so the query reads the log table created
            // there.
            shop.ChangeSchema(handle, "beta");
            using (IDataReader reader = shop.Query(handle, "SELECT n FROM log"))
            {
                Assert.True(reader.Read());
                // SQLite returns INTEGER values as Int64, so the expected value is the long 7L.
                Assert.Equal(7L, reader.GetInt64(0));
                Assert.False(reader.Read());
            }
            DataTable table = new DataTable();
            shop.Adapter(handle, "SELECT name FROM items").Fill(table);
            // The adapter runs on beta, whose only item is b1.
            Assert.Equal("b1", table.Rows[0][0]);
            shop.ReleaseConnection(handle);
        });

        [Fact]
        public void GridControlsShowTheNavigatorExportTheConnectionAndTrimTheirMenu() => Host.Run(() =>
        {
            IToadConnection shop = Plugin.AvailableConnections[0];
            // Both grid kinds go through the same checks.
            foreach (IGridControl grid in new[] { Plugin.CreateGridViewControl(), Plugin.CreateBandedViewControl() })
            {
                ToadGridControl control = (ToadGridControl)grid.Control;
                grid.ShowNavigator = false;
                Assert.False(grid.ShowNavigator);
                grid.ShowNavigator = true;
                Assert.True(grid.ShowNavigator);

                FastTable table = new FastTable();
                grid.DataSource = table;
                // Setting an export connection stores the wrapper's underlying connection on the
                // control and in the table's Connection extended property. Setting null clears the
                // property.
                grid.ExportConnection = shop;
                Assert.Same(((ToadConnection)shop).Connection, control.Connection);
                Assert.Same(control.Connection, table.ExtendedProperties["Connection"]);
                grid.ExportConnection = null;
                Assert.Null(table.ExtendedProperties["Connection"]);

                // These options are switched on first, so the assertions after ShowPopup prove the
                // menu turned them off.
                control.AllowPrint = control.AllowCardView = true;
                control.ExportOptionsInvisible = false;
                // Cancelling BeforePopup stops the menu from actually showing. The options are
                // still expected to be trimmed by the ShowPopup call.
                grid.CustomPopupMenu.BeforePopup += (s, e) => e.Cancel = true;
                grid.CustomPopupMenu.ShowPopup(control, Point.Empty);
                Assert.False(control.AllowPrint || control.AllowCardView || control.AllowGridView || control.AllowDataHistogram);
                Assert.True(control.ExportOptionsInvisible);
            }
        });

        [Fact]
        public void SqlEditorControlStartsOnTheCurrentConnection() => Host.Run(() =>
        {
            // A new editor takes the plugin's current connection, so this must be set before
            // CreateSqlEditorControl.
            Plugin.CurrentConnection = Plugin.AvailableConnections[0];
            ISqlEditorControl editor = Plugin.CreateSqlEditorControl();
            EditorControl control = (EditorControl)editor.Control;
            Assert.Equal(Host.Shop, editor.Connection.Identifier);
            // The interface's SelectedSchema maps onto the control's SelectedDatabase.
            editor.SelectedSchema = "beta";
            Assert.Equal("beta", control.SelectedDatabase);
            editor.Text = "SELECT 1";
            // Text typed straight into the inner editor shows through the interface and marks the
            // control as modified.
            control.Editor.AppendText(" AS one");
            Assert.Equal("SELECT 1 AS one", editor.Text);
            Assert.True(control.IsModified);
            editor.IsModified = false;
            Assert.False(control.IsModified);
            editor.Connection = null;
            Assert.Null(editor.Connection);
            // Resets the shared current connection so that later tests start without one.
            Plugin.CurrentConnection = null;
        });

        [Fact]
        public void BackgroundProcessPassesThroughToTheHostTaskAndReportsItsCancel() => Host.Run(() =>
        {
            IBackgroundProcess process = Plugin.CreateBackgroundProcess();
            // The process just created is expected to be the last entry in Running.
            SimpleBackgroundTask task = BackgroundProcess.Running.Last().Task;
            process.Description = "Loading";
            process.TotalSteps = 4;
            process.FinishedSteps = 1;
            process.Processing = process.CanCancel = true;
            // Compares all five forwarded values in one tuple.
            Assert.Equal(("Loading", 4, 1, true, true), (task.Description, task.TotalSteps, task.FinishedSteps, task.Processing, task.CanCancel));
            int cancelled = 0;
            process.Cancelled += (s, e) => cancelled++;
            // Cancelling the host task raises the plugin process's Cancelled event exactly once.
            task.Cancel();
            Assert.Equal(1, cancelled);
            process.Dispose();
            // Dispose removes the task. Empty also requires that no other background task is still
            // running.
            Assert.Empty(BackgroundProcess.Running);
        });

        [Fact]
        public void HostServicesFormatReportInvokeAndBind()
        {
            // This test runs on the test thread, not inside Host.Run, so an invoke is required
            // here.
            Assert.True(Plugin.InvokeRequired);
            bool ran = false;
            // BeginInvoke marshals the lambda onto the UI thread, where no invoke is required, and
            // EndInvoke waits for it to finish.
            Host.Form.EndInvoke(Plugin.BeginInvoke((Action)(() => ran = !Plugin.InvokeRequired)));
            Assert.True(ran);
            Host.Run(() =>
            {
                // The format string and its arguments are combined as string.Format would: 3 and t
                // give "3 rows in t".
                Assert.Equal("3 rows in t", Plugin.GetString(typeof(ImplementationTests), "{0} rows in {1}", 3, "t"));
                Exception quiet = new Exception("quiet"), loud = new Exception("loud");
                // The flag decides whether the user sees the exception. Both exceptions are
                // logged; only the loud one is shown.
                Plugin.HandleException(quiet, false);
                Plugin.HandleException(loud, true);
                Assert.Contains(quiet, NotificationManager.Logged);
                Assert.DoesNotContain(quiet, NotificationManager.Shown);
                Assert.Contains(loud, NotificationManager.Shown);
                BinaryFormatter formatter = new BinaryFormatter();
                Plugin.PrepareFormatter(formatter);
                Assert.IsType<LazyTypeBinder>(formatter.Binder);
                Plugin.ShowHelpTopic("SmartGrid");
                Assert.Equal("SmartGrid", HelpSystem.LastTopic);
                Assert.Equal("Database IDE - Torritix.Toad.Implementation", Plugin.GetApplicationName());
            });
        }

        [Fact]
        public void ToadDocumentForwardsItsCommandsToTheAddOn() => Host.Run(() =>
        {
            // Without handlers, the document can close and handle anything but cannot copy.
            ToadDocument document = new ToadDocument();
            Assert.True(document.CanClose);
            Assert.False(document.CanCopy);
            Assert.True(document.CanHandle(null));
            List<DocumentActionQueryArgs> asked = new List<DocumentActionQueryArgs>();
            List<DocumentActionArgs> done = new List<DocumentActionArgs>();
            document.QueryAction += (s, e) =>
            {
                asked.Add(e);
                // Only the Copy and SelectUndo queries are answered as available; every other
                // operation, closing included, is reported as unavailable.
                e.Available = e.Operation == "Copy" || e.Operation == "SelectUndo";
            };
            document.InvokeAction += (s, e) => done.Add(e);
            // CanUndo is answered through the SelectUndo query.
            Assert.True(document.CanCopy && document.CanUndo);
            // Once a handler is attached, it also decides CanClose, which it leaves false.
            Assert.False(document.CanClose);
            document.DoUndo();
            // Forwarded as SaveAs. The document also records the file name itself.
            document.DoFileSaveAs("a.grid");
            document.DoPrint(false);
            Assert.Equal(new[] { "SelectUndo", "SaveAs", "Print" }, done.Select(a => a.Operation));
            Assert.Equal("a.grid", document.FileName);
            // DoPrint's flag travels as the action's argument, boxed.
            Assert.Equal(false, done[2].Argument);
            document.Connection = ((ToadConnection)Plugin.AvailableConnections[1]).Connection;
            IConnection shop = ((ToadConnection)Plugin.AvailableConnections[0]).Connection;
            // CanHandleUI asks the handler with HandleConnectionUI, passing a ToadConnection
            // wrapped around the given connection. The handler does not make it available, so the
            // answer is false.
            Assert.False(document.CanHandleUI(shop));
            Assert.Same(shop, ((ToadConnection)asked.Last().Argument).Connection);
            Assert.Equal("HandleConnectionUI", asked.Last().Operation);
            Assert.Equal(Host.Shop, ((IToadConnection)asked.Last().Argument).Identifier);
        });
    }
}
