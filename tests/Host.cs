/*
 * Builds a tree of temporary SQLite files, then starts the example program on a background STA
 * thread that runs its own message loop, and hands the resulting main form to the tests. Tests do
 * not touch the form directly: Run marshals each test body onto that UI thread with a synchronous
 * Invoke and rethrows any failure on the test thread. WithWizard must itself be called inside Run,
 * because its WinForms timer only ticks on the UI thread's message loop, including the nested loop
 * of a modal wizard. Find, Tables and Grids read the live control tree of forms and documents.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Quest.Toad.Grid;
using Quest.Toad.Gui;
using Torritix.Toad.SmartGrid.Wizard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The host, started once by the example's Start on a tree of temporary SQLite folders:
    /// Prod/EU/shop (alpha.db, beta.db, sqlite_sys.db) and dev (main.db). Everything runs on
    /// one UI thread.
    /// </summary>
    static class Host
    {
        /// <summary>
        /// The "N" format gives the Guid as 32 hex digits without hyphens, so each test run gets
        /// its own folder and never reuses files from an earlier run.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "smartgrid-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string Shop = Path.Combine(Root, "Prod", "EU", "shop");
        /// <summary>
        /// Set once at the end of the static constructor and only read afterwards, through Form.
        /// </summary>
        static readonly MainForm form;

        static Host()
        {
            // Sql creates missing folders and, through SQLite, the database file itself, so these
            // four calls build the whole tree. The test expectations depend on these rows: alpha
            // holds two rows, beta holds one, and sqlite_sys and dev's main hold no data.
            Sql(Path.Combine(Shop, "alpha.db"), "CREATE TABLE items (id INTEGER, name TEXT); INSERT INTO items VALUES (1, 'a1'), (2, 'a2')");
            Sql(Path.Combine(Shop, "beta.db"), "CREATE TABLE items (id INTEGER, name TEXT); INSERT INTO items VALUES (3, 'b1')");
            Sql(Path.Combine(Shop, "sqlite_sys.db"), "CREATE TABLE s (x)");
            Sql(Path.Combine(Root, "dev", "main.db"), "CREATE TABLE t (x)");
            // The UI thread must not touch this class while its static constructor waits.
            string root = Root;
            // Written on the UI thread and read here only after WaitOne returns. The event orders
            // the write before the read.
            MainForm main = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                main = Example.Program.Start(root);
                // Reading Handle creates the window on this thread. That binds the form to this
                // thread and lets Invoke from the test threads work; Invoke needs a handle that
                // already exists.
                IntPtr handle = main.Handle;
                // Signals only once the handle exists, so Run can never Invoke on a form without a
                // window.
                ready.Set();
                // Runs the message loop without a main form, so closing windows never ends it.
                // IsBackground lets the process exit while the loop is still running.
                Application.Run();
            }) { IsBackground = true };
            // WinForms dialogs, the clipboard and OLE require a single-threaded apartment. The
            // state must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks the first thread that touches Host until the form is ready.
            ready.WaitOne();
            form = main;
        }

        public static MainForm Form => form;

        /// <summary>
        /// Invoke waits until the test body has finished on the UI thread. The exception is caught
        /// there and rethrown here as a new Exception that carries the same message and keeps the
        /// original, with its stack, as the inner exception.
        /// </summary>
        public static void Run(Action test)
        {
            Exception failure = null;
            form.Invoke((Action)(() =>
            {
                try { test(); } catch (Exception exc) { failure = exc; }
            }));
            if (failure != null)
                throw new Exception(failure.Message, failure);
        }

        /// <summary>
        /// Opens a new connection for each call. ExecuteScalar returns the first column of the
        /// first row, or null when the statements return no rows, as CREATE and INSERT do.
        /// </summary>
        public static object Sql(string file, string sql)
        {
            // Does nothing when the folder exists, and creates every missing level, such as Prod,
            // EU and shop, in one call.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + file))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Runs an action; when it opens the wizard, the user's part acts on it and presses OK (Cancel
        /// if it fails). Gives how many wizards were shown.
        /// </summary>
        public static int WithWizard(Action run, Action<SmartGridWizardForm> user)
        {
            // Counts every tick that finds a visible wizard. If run never shows a modal dialog, no
            // messages are pumped while it runs, so the timer never ticks and the result is 0.
            int shown = 0;
            Exception failure = null;
            // A WinForms timer ticks on the calling thread's message loop. While run is blocked in
            // a wizard's ShowDialog, the dialog's nested loop still pumps these ticks.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Only visible wizards count, which skips forms that are still in OpenForms
                    // but hidden or closing.
                    SmartGridWizardForm wizard = Application.OpenForms.OfType<SmartGridWizardForm>().FirstOrDefault(f => f.Visible);
                    if (wizard == null)
                        return;
                    shown++;
                    try
                    {
                        user(wizard);
                        // Setting DialogResult on a modal form closes it, and its ShowDialog
                        // returns that value.
                        wizard.DialogResult = DialogResult.OK;
                    }
                    catch (Exception exc)
                    {
                        // A later failure overwrites an earlier one, so only the last exception is
                        // rethrown.
                        failure = exc;
                        wizard.DialogResult = DialogResult.Cancel;
                    }
                };
                timer.Start();
                // Disposing the timer at the end of the using block stops it before the failure
                // check.
                run();
            }
            if (failure != null)
                throw failure;
            return shown;
        }

        /// <summary>
        /// Searches all nested controls by Name. Single throws when there is no match and when
        /// there is more than one.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>The tables of the grids of a document, one per query.</summary>
        public static DataTable[] Tables(Control document) => Grids(document).Select(g => (DataTable)g.DataSource).ToArray();

        /// <summary>
        /// Recurses depth-first through child controls and stops at each grid, without looking
        /// inside it.
        /// </summary>
        static ToadGridControl[] Grids(Control parent) => parent.Controls.Cast<Control>()
            .SelectMany(c => c is ToadGridControl ? new[] { (ToadGridControl)c } : Grids(c)).ToArray();
    }
}
