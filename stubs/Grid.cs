// Stand-in for the host application's data grids (Quest.Toad.Grid): a DataGridView with the host's
// context menu and a row count in place of the navigator. Bands are not drawn.
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraGrid.Views.Grid;
using Quest.Toad.Db;

namespace Quest.Toad.Grid
{
    public enum SettingOverride { Default, Enable, Disable, True, False }

    public class ToadGridControl : UserControl
    {
        readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false };
        readonly Label navigator = new Label { Dock = DockStyle.Bottom, Height = 18 };
        readonly ToolStripMenuItem cardView = new ToolStripMenuItem("Card view"), gridView = new ToolStripMenuItem("Grid view"),
            print = new ToolStripMenuItem("Print"), export = new ToolStripMenuItem("Export"), histogram = new ToolStripMenuItem("Data histogram");
        SettingOverride showNavigatorPanel;

        public ToadGridControl()
        {
            PopupMenu = new PopupMenu(cardView, gridView, print, export, histogram);
            grid.MouseUp += (s, e) =>
            {
                if (e.Button == MouseButtons.Right && ShowContextMenu)
                    PopupMenu.ShowPopup(grid, e.Location);
            };
            grid.DataBindingComplete += (s, e) => navigator.Text = grid.Rows.Count + " rows";
            Controls.Add(grid);
            Controls.Add(navigator);
        }

        public PopupMenu PopupMenu { get; private set; }
        public GridView GridView { get; } = new GridView();
        public IConnection Connection { get; set; }
        public bool ShowContextMenu { get; set; } = true;

        public object DataSource
        {
            get { return grid.DataSource; }
            set { grid.DataSource = value; }
        }

        public SettingOverride ShowNavigatorPanel
        {
            get { return showNavigatorPanel; }
            set
            {
                showNavigatorPanel = value;
                navigator.Visible = value != SettingOverride.Disable && value != SettingOverride.False;
            }
        }

        public bool AllowCardView { get { return cardView.Available; } set { cardView.Available = value; } }
        public bool AllowGridView { get { return gridView.Available; } set { gridView.Available = value; } }
        public bool AllowPrint { get { return print.Available; } set { print.Available = value; } }
        public bool AllowDataHistogram { get { return histogram.Available; } set { histogram.Available = value; } }
        public bool ExportOptionsInvisible { get { return !export.Available; } set { export.Available = !value; } }
    }

    public class ToadBandedGridControl : ToadGridControl { }
}
