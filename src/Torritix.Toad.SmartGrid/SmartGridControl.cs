using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Quest.FastData;
using Torritix.Toad.Interface;
using Torritix.Toad.SmartGrid.Model;
using Torritix.Toad.SmartGrid.Wizard;

namespace Torritix.Toad.SmartGrid
{
    /// <summary>
    /// The grid dashboard: one grid per query of its model, each filled from every schema of every
    /// connection of the model.
    /// </summary>
    public class SmartGridControl : UserControl
    {
        public bool autoRefreshEnable;
        readonly Timer timer = new Timer();
        readonly TableLayoutPanel panel = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1 };
        SmartGridModel model = new SmartGridModel();

        public SmartGridControl()
        {
            Dock = DockStyle.Fill;
            Controls.Add(panel);
            timer.Tick += (s, e) => RunModel();
        }

        /// <summary>
        /// Opens a new grid document in the host on the model.
        /// </summary>
        public static void CreateDocument(SmartGridModel model)
        {
            IDocumentControl document = PluginInterface.Instance.CreateDocumentControl(typeof(SmartGridControl));
            SmartGridControl control = (SmartGridControl)document.ClientControl;
            control.model = model;
            control.RunModel();
            document.ShowDocument();
        }

        /// <summary>
        /// Shows this control in the document and answers its Refresh, Save, SaveAs and Open.
        /// </summary>
        public void InitializeDocument(IDocumentControl document)
        {
            document.Control.Controls.Add(this);
            document.SupportsFiles = true;
            document.QueryAction += (s, e) => e.Available |= e.Operation == "Refresh" || e.Operation == "Save" || e.Operation == "SaveAs";
            document.InvokeAction += Document_InvokeAction;
        }

        void Document_InvokeAction(object sender, DocumentActionArgs e)
        {
            switch (e.Operation)
            {
                case "Refresh":
                    RunModel();
                    break;
                case "Save":
                case "SaveAs":
                    using (Stream stream = File.Create((string)e.Argument))
                        Formatter().Serialize(stream, model);
                    break;
                case "Open":
                    model = LoadModel((string)e.Argument);
                    RunModel();
                    break;
            }
        }

        internal static SmartGridModel LoadModel(string file)
        {
            using (Stream stream = File.OpenRead(file))
                return (SmartGridModel)Formatter().Deserialize(stream);
        }

        static BinaryFormatter Formatter()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            PluginInterface.Instance.PrepareFormatter(formatter);
            return formatter;
        }

        /// <summary>
        /// Rebuilds the grids. A query that fails is shown to the user, and the others still run.
        /// </summary>
        void RunModel()
        {
            foreach (Control old in panel.Controls.Cast<Control>().ToArray())
                old.Dispose();
            panel.RowStyles.Clear();
            panel.RowCount = model.Queries.Length;
            IToadConnection[] available = PluginInterface.Instance.AvailableConnections;
            foreach (SmartGridQuery query in model.Queries)
            {
                IGridControl grid = PluginInterface.Instance.CreateGridViewControl();
                grid.Control.Dock = DockStyle.Fill;
                GroupBox box = new GroupBox { Text = query.Name, Dock = DockStyle.Fill };
                box.Controls.Add(grid.Control);
                panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f / model.Queries.Length));
                panel.Controls.Add(box);
                try
                {
                    grid.ExportConnection = Fill(grid, query, available);
                }
                catch (Exception exc)
                {
                    PluginInterface.Instance.HandleException(exc, true);
                }
            }
        }

        /// <summary>
        /// Runs the query's last version on every schema of every connection of the model found among
        /// the available ones, each row led by the connection's name and the schema. Gives the last
        /// connection used.
        /// </summary>
        IToadConnection Fill(IGridControl grid, SmartGridQuery query, IToadConnection[] available)
        {
            string sql = query.Versions[query.Versions.Length - 1].Query;
            FastTable table = new FastTable();
            IToadConnection last = null;
            foreach (SmartGridConnection entry in model.Connections)
            {
                IToadConnection connection = available.FirstOrDefault(c => c.Identifier == entry.ConnectionIdentifier);
                if (connection == null)
                    continue;
                foreach (string schema in entry.Schemas)
                {
                    IDbConnection handle = connection.GetConnection();
                    try
                    {
                        connection.ChangeSchema(handle, schema);
                        DataTable part = new DataTable();
                        connection.Adapter(handle, sql).Fill(part);
                        part.Columns.Add("Connection").SetOrdinal(0);
                        part.Columns.Add("Schema").SetOrdinal(1);
                        foreach (DataRow row in part.Rows)
                        {
                            row[0] = connection.Name;
                            row[1] = schema;
                        }
                        table.Merge(part);
                    }
                    finally
                    {
                        connection.ReleaseConnection(handle);
                    }
                }
                last = connection;
            }
            grid.DataSource = table;
            return last;
        }

        /// <summary>
        /// The wizard on the model; OK replaces the model and runs it.
        /// </summary>
        public void EditModel()
        {
            using (SmartGridWizardForm wizard = new SmartGridWizardForm(model))
            {
                if (wizard.ShowDialog(this) == DialogResult.OK)
                {
                    model = wizard.GetModel();
                    RunModel();
                }
            }
        }

        /// <summary>
        /// Switches the re-run of the model every given number of seconds on or off.
        /// </summary>
        public void RunAutorefresh(int seconds)
        {
            autoRefreshEnable = !autoRefreshEnable;
            timer.Interval = seconds * 1000;
            timer.Enabled = autoRefreshEnable;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
