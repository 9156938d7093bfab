// Stand-in for the DevExpress bar, editor and grid library: the bar items, the popup menu and the
// spin edit settings that the add-on uses. The host's MainForm shows the bar items.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public class BarManager { }

    public class BarItem : Component
    {
        public BarManager Manager { get; set; }
        public string Caption { get; set; }
        public bool Enabled { get; set; } = true;
        public int ImageIndex { get; set; } = -1;
    }

    public enum BarButtonStyle { Default, Check }

    public class BarButtonItem : BarItem
    {
        public BarButtonStyle ButtonStyle { get; set; }
    }

    public class BarEditItem : BarItem
    {
        object editValue;

        public RepositoryItem Edit { get; set; }
        public int Width { get; set; }

        public object EditValue
        {
            get { return editValue; }
            set
            {
                if (Equals(editValue, value))
                    return;
                editValue = value;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;
    }

    /// <summary>A context menu that raises BeforePopup, which may cancel it, each time before it shows.</summary>
    public class PopupMenu
    {
        readonly ContextMenuStrip strip = new ContextMenuStrip();

        public PopupMenu(params ToolStripItem[] items) { strip.Items.AddRange(items); }

        public event CancelEventHandler BeforePopup;

        public void ShowPopup(Control control, Point location)
        {
            CancelEventArgs args = new CancelEventArgs();
            BeforePopup?.Invoke(this, args);
            if (!args.Cancel)
                strip.Show(control, location);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItem { }

    public class RepositoryItemSpinEdit : RepositoryItem
    {
        public Controls.TextEditStyles TextEditStyle { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; } = 100;
        public bool IsFloatValue { get; set; } = true;
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>The grid's view; the add-on reads it but calls none of its members.</summary>
    public class GridView { }
}
