/*
 * A two-page dialog that edits a grid model: page 0 checks connections and their schemas, and page
 * 1 names queries and edits their SQL. LoadModel copies a model into the controls and the
 * checkedSchemas map, ShowSchemas and ShowQuery redisplay the selected connection or query, and
 * GetModel builds a new model back from them. The showing flag stops ItemCheck from writing while
 * the schema list is refilled from code. Store must run before the shown query changes, or the
 * typed text is lost. A template picked after OpenTemplate replaces the whole state through the
 * same LoadModel.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torritix.Toad.Interface;
using Torritix.Toad.SmartGrid.Model;

namespace Torritix.Toad.SmartGrid.Wizard
{
    /// <summary>
    /// Builds a grid model in two pages: the connections and their schemas, then the queries.
    /// </summary>
    public class SmartGridWizardForm : Form
    {
        readonly Panel[] pages = { new Panel { Dock = DockStyle.Fill }, new Panel { Dock = DockStyle.Fill } };
        readonly ComboBox templates = new ComboBox { Name = "templates", Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList, Visible = false };
        readonly CheckedListBox connections = new CheckedListBox { Name = "connections", Dock = DockStyle.Fill, CheckOnClick = true };
        readonly CheckedListBox schemas = new CheckedListBox { Name = "schemas", Dock = DockStyle.Right, Width = 220, CheckOnClick = true };
        readonly ListBox queries = new ListBox { Name = "queries", Dock = DockStyle.Fill };
        readonly TextBox queryName = new TextBox { Name = "queryName", Dock = DockStyle.Top };
        /// <summary>
        /// This is created from the host as the form is built, so PluginInterface must already be
        /// registered.
        /// </summary>
        readonly ISqlEditorControl editor = PluginInterface.Instance.CreateSqlEditorControl();
        readonly Button back = new Button { Text = "< Back" }, next = new Button { Text = "Next >" };
        /// <summary>
        /// This is read once. Item x of the connections list is available[x], and LoadModel, the
        /// ItemCheck handler and GetModel rely on that match of indexes.
        /// </summary>
        readonly IToadConnection[] available = PluginInterface.Instance.AvailableConnections;
        // The checked schemas of each connection, by its identifier.
        readonly Dictionary<string, HashSet<string>> checkedSchemas = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// The query whose name and SQL the text box and editor are showing; Store writes the edits
        /// back into it.
        /// </summary>
        QueryItem current;
        /// <summary>
        /// True while ShowSchemas refills the list, when ItemCheck events come from code and must
        /// not change checkedSchemas.
        /// </summary>
        bool showing;

        public SmartGridWizardForm(SmartGridModel model)
        {
            Text = "SmartGrid";
            Size = new Size(700, 480);
            Button add = new Button { Name = "add", Text = "Add", Dock = DockStyle.Bottom }, remove = new Button { Text = "Remove", Dock = DockStyle.Bottom };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK }, cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok, next, back });
            pages[0].Controls.AddRange(new Control[] { connections, schemas, templates });
            Panel list = new Panel { Dock = DockStyle.Left, Width = 180 };
            list.Controls.AddRange(new Control[] { queries, add, remove });
            editor.Control.Dock = DockStyle.Fill;
            editor.Control.Name = "sql";
            pages[1].Controls.AddRange(new Control[] { editor.Control, queryName, list });
            Controls.AddRange(new Control[] { pages[0], pages[1], buttons });
            AcceptButton = ok;
            CancelButton = cancel;

            foreach (IToadConnection connection in available)
                connections.Items.Add(connection.Name);
            connections.SelectedIndexChanged += (s, e) => ShowSchemas();
            schemas.ItemCheck += (s, e) =>
            {
                if (showing)
                    return;
                // Items exist only after ShowSchemas filled them for the selected connection.
                // LoadModel gave every available identifier a set, so the lookup finds one.
                HashSet<string> set = checkedSchemas[available[connections.SelectedIndex].Identifier];
                if (e.NewValue == CheckState.Checked)
                    set.Add((string)schemas.Items[e.Index]);
                else
                    set.Remove((string)schemas.Items[e.Index]);
            };
            queries.SelectedIndexChanged += (s, e) => ShowQuery();
            add.Click += (s, e) =>
            {
                // Names count from the list size, so they can repeat. With NewQuery1 and
                // NewQuery2, removing the first and then adding gives a second NewQuery2.
                // Selecting the new item runs ShowQuery, which stores the previous query first.
                QueryItem item = new QueryItem(new SmartGridQuery { Name = "NewQuery" + (queries.Items.Count + 1) });
                queries.Items.Add(item);
                queries.SelectedItem = item;
            };
            remove.Click += (s, e) =>
            {
                // current is cleared before removal, so ShowQuery does not store the boxes into
                // the removed item. It then shows whatever is selected, or blanks the boxes.
                QueryItem item = current;
                current = null;
                queries.Items.Remove(item);
                ShowQuery();
            };
            back.Click += (s, e) => SetStartPage(0);
            next.Click += (s, e) => SetStartPage(1);
            // Loads the picked file from the template folder, replacing all connections, schemas
            // and queries.
            templates.SelectedIndexChanged += (s, e) =>
                LoadModel(SmartGridControl.LoadModel(Path.Combine(Global.TemplateDirectory, (string)templates.SelectedItem)));

            // A null model starts the dialog empty.
            LoadModel(model ?? new SmartGridModel());
            SetStartPage(0);
        }

        void LoadModel(SmartGridModel model)
        {
            // Every available connection is reset, so one missing from the model ends unchecked
            // with an empty set. Model entries whose identifier is not available are dropped.
            for (int x = 0; x < available.Length; ++x)
            {
                SmartGridConnection entry = model.Connections.FirstOrDefault(c => c.ConnectionIdentifier == available[x].Identifier);
                connections.SetItemChecked(x, entry != null);
                checkedSchemas[available[x].Identifier] = new HashSet<string>(entry == null ? new string[0] : entry.Schemas);
            }
            ShowSchemas();
            // Cleared before the list is emptied so the old editor text is not stored into a query
            // of the previous model.
            current = null;
            queries.Items.Clear();
            foreach (SmartGridQuery query in model.Queries)
                queries.Items.Add(new QueryItem(query));
            // With an empty list no selection event fires, and the call below blanks the name and
            // editor. Otherwise it repeats what selecting index 0 already did.
            if (queries.Items.Count > 0)
                queries.SelectedIndex = 0;
            ShowQuery();
        }

        /// <summary>
        /// The schemas of the selected connection, those of the model checked.
        /// </summary>
        void ShowSchemas()
        {
            showing = true;
            schemas.Items.Clear();
            if (connections.SelectedIndex >= 0)
            {
                IToadConnection connection = available[connections.SelectedIndex];
                // Schemas kept in the set but absent from this list stay checked in checkedSchemas
                // and still reach the model.
                foreach (string schema in connection.GetSchemaList(false))
                    schemas.Items.Add(schema, checkedSchemas[connection.Identifier].Contains(schema));
            }
            showing = false;
        }

        void ShowQuery()
        {
            // Runs first, so edits to the previously shown query are kept before current moves.
            Store();
            current = queries.SelectedItem as QueryItem;
            queryName.Text = current == null ? "" : current.Name;
            editor.Text = current == null ? "" : current.Sql;
            editor.IsModified = false;
        }

        void Store()
        {
            // Nothing is stored when current was cleared on purpose, as after a removal or a load.
            if (current != null)
            {
                current.Name = queryName.Text;
                current.Sql = editor.Text;
            }
        }

        /// <summary>
        /// Shows page 0 (connections) or page 1 (queries).
        /// </summary>
        public void SetStartPage(int page)
        {
            // Any page number other than 0 or 1 hides both pages.
            pages[0].Visible = page == 0;
            pages[1].Visible = page == 1;
            back.Enabled = page > 0;
            next.Enabled = page < 1;
        }

        /// <summary>
        /// The checked connections with their checked schemas (the default schema when none is
        /// checked), and the queries.
        /// </summary>
        public SmartGridModel GetModel()
        {
            // Stores first, so the text being edited reaches its QueryItem before ToQuery reads
            // it.
            Store();
            List<SmartGridConnection> list = new List<SmartGridConnection>();
            for (int x = 0; x < available.Length; ++x)
            {
                // Follows the check boxes, not the sets: an unchecked connection is left out even
                // if it has schemas checked.
                if (connections.GetItemChecked(x))
                {
                    HashSet<string> set = checkedSchemas[available[x].Identifier];
                    // A checked connection with an empty set gets Schemas holding just its
                    // DefaultSchema.
                    list.Add(new SmartGridConnection
                    {
                        ConnectionIdentifier = available[x].Identifier,
                        Schemas = set.Count > 0 ? set.ToArray() : new[] { available[x].DefaultSchema }
                    });
                }
            }
            // Queries keep the list order, and each one is a new SmartGridQuery built by ToQuery.
            return new SmartGridModel { Connections = list.ToArray(), Queries = queries.Items.Cast<QueryItem>().Select(q => q.ToQuery()).ToArray() };
        }

        /// <summary>
        /// Offers the templates of Global.TemplateDirectory above the connections and loads the first;
        /// picking another loads that one.
        /// </summary>
        public void OpenTemplate()
        {
            // Cleared first, so a second call refills the list instead of appending to it.
            templates.Items.Clear();
            if (Directory.Exists(Global.TemplateDirectory))
                templates.Items.AddRange(Directory.GetFiles(Global.TemplateDirectory).Select(Path.GetFileName).OrderBy(f => f).ToArray());
            templates.Visible = true;
            // Selecting index 0 fires the change handler, which loads that template over the
            // current model; with no files nothing is loaded.
            if (templates.Items.Count > 0)
                templates.SelectedIndex = 0;
        }

        /// <summary>
        /// Keeps the edited name and SQL apart from the wrapped query, which is not changed;
        /// ToQuery builds a new one from them.
        /// </summary>
        class QueryItem
        {
            readonly SmartGridQuery query;

            public QueryItem(SmartGridQuery query)
            {
                this.query = query;
                Name = query.Name;
                // A query with no versions starts with empty SQL, as those from the Add button do.
                Sql = query.Versions == null || query.Versions.Length == 0 ? "" : query.Versions[query.Versions.Length - 1].Query;
            }

            public string Name { get; set; }
            public string Sql { get; set; }

            /// <summary>
            /// The list box shows each item by this name.
            /// </summary>
            public override string ToString() => Name;

            /// <summary>
            /// A changed statement is added as a new version after the earlier ones.
            /// </summary>
            public SmartGridQuery ToQuery()
            {
                SmartGridVersion[] versions = query.Versions ?? new SmartGridVersion[0];
                // A version is added only when the SQL differs from the last one. Unchanged text
                // keeps 3 versions at 3, an edit makes 4, and a query with none always gets one,
                // even with empty SQL.
                if (versions.Length == 0 || versions[versions.Length - 1].Query != Sql)
                    versions = versions.Concat(new[] { new SmartGridVersion { Query = Sql } }).ToArray();
                // Formats are carried over unchanged.
                return new SmartGridQuery { Name = Name, Formats = query.Formats, Versions = versions };
            }
        }
    }
}
