// Stand-in for the host application's SQL editor (Quest.Toad.Editor) and query builder
// (Quest.Toad.QueryBuilder) documents.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Quest.Toad.Db;
using Quest.Toad.Gui;

namespace Quest.Toad.Editor
{
    public class EditorControl : UserControl
    {
        public EditorControl()
        {
            Controls.Add(Editor);
            Editor.TextChanged += (s, e) => IsModified = true;
        }

        public SyntaxEditor Editor { get; } = new SyntaxEditor { Dock = DockStyle.Fill };
        public IConnection Connection { get; set; }
        public string SelectedDatabase { get; set; }
        public bool IsModified { get; set; }

        public void LoadString(string text)
        {
            Editor.Document.Text = text;
            IsModified = false;
        }
    }

    /// <summary>An SQL editor document on a connection and its default schema.</summary>
    public class EditorForm : ActionDocument
    {
        public EditorForm(IConnection connection)
        {
            Connection = connection;
            SelectedDatabase = connection?.DefaultSchema;
            Editor.Dock = DockStyle.Fill;
            Controls.Add(Editor);
        }

        public EditorControl Editor { get; } = new EditorControl();
        public string SelectedDatabase { get; set; }

        /// <summary>The statement at the caret: the text between the semicolons around it.</summary>
        public string CurrentStatement
        {
            get
            {
                int start = 0, caret = Editor.Editor.SelectionStart;
                foreach (string statement in Editor.Editor.Text.Split(';'))
                {
                    if (caret <= start + statement.Length)
                        return statement.Trim();
                    start += statement.Length + 1;
                }
                return "";
            }
        }
    }
}

namespace Quest.Toad.QueryBuilder
{
    /// <summary>A SELECT of the columns the user checks in one table of the default schema.</summary>
    public class QueryBuilder : ActionDocument
    {
        public QueryBuilder(Connection connection)
        {
            Connection = connection;
            SelectedDatabase = connection.DefaultSchema;
            Controls.Add(Columns);
            Controls.Add(Tables);
            Tables.Items.AddRange(Read("SELECT name FROM sqlite_master WHERE type = 'table' ORDER BY name", null));
            Tables.SelectedIndexChanged += (s, e) =>
            {
                Columns.Items.Clear();
                Columns.Items.AddRange(Read("SELECT name FROM pragma_table_info(@table)", (string)Tables.SelectedItem));
            };
        }

        public ComboBox Tables { get; } = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        public CheckedListBox Columns { get; } = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
        public string SelectedDatabase { get; set; }

        /// <summary>Empty when no column is checked.</summary>
        public string SendSql() => Columns.CheckedItems.Count == 0 ? "" :
            "SELECT " + string.Join(", ", Columns.CheckedItems.Cast<string>().Select(Quote)) + " FROM " + Quote((string)Tables.SelectedItem);

        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        object[] Read(string sql, string table)
        {
            Connection connection = (Connection)Connection;
            IDbConnection handle = connection.Db();
            try
            {
                IDbCommand command = handle.CreateCommand();
                IDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = connection.ParameterName("table");
                parameter.Value = table;
                List<object> names = new List<object>();
                using (IDataReader reader = connection.Query(handle, sql, parameter))
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                return names.ToArray();
            }
            finally
            {
                connection.Release(handle);
            }
        }
    }
}
