/*
 * Adapts the host grid control to the plugin's grid interface, exposing its view, popup menu,
 * navigator setting, context-menu switch and data source. Each time the context menu is about to
 * open, view switching, printing, export options and the data histogram are turned off.
 * ExportConnection puts the wrapped host connection on the control and, when the data is a
 * FastTable, also in that table's "Connection" extended property.
 */
using Quest.Toad.Grid;
using Quest.Toad.Db;
using Quest.FastData;
using Torritix.Toad.Interface;
using DevExpress.XtraGrid.Views.Grid;

namespace Torritix.Toad.Implementation
{
    class PluginGridControl : ToadGridControl, IGridControl
    {
        public PluginGridControl()
        {
            PopupMenu.BeforePopup += new System.ComponentModel.CancelEventHandler(PopupMenu_BeforePopup);
        }

        /// <summary>
        /// Runs before every popup, so these options are reapplied each time and override any
        /// earlier change to them.
        /// </summary>
        private void PopupMenu_BeforePopup(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.AllowCardView = false;
            this.AllowGridView = false;
            this.AllowPrint = false;
            this.ExportOptionsInvisible = true;
            this.AllowDataHistogram = false;
        }

        GridView IGridControl.GridView
        {
            get
            {
                return this.GridView;
            }
        }

        public bool ShowNavigator
        {
            get
            {
                // Any setting other than Disable reads as shown. Writing always stores an explicit
                // Enable or Disable, replacing whatever setting was there before.
                return ShowNavigatorPanel != SettingOverride.Disable;
            }
            set
            {
                if (value)
                    ShowNavigatorPanel = SettingOverride.Enable;
                else
                    ShowNavigatorPanel = SettingOverride.Disable;
            }
        }

        System.Windows.Forms.Control IGridControl.Control
        {
            get
            {
                return this;
            }
        }

        public DevExpress.XtraBars.PopupMenu CustomPopupMenu
        {
            get
            {
                return this.PopupMenu;
            }
        }

        public IToadConnection ExportConnection
        {
            set
            {
                // A null value, or one that is not a ToadConnection, clears the connection to
                // null.
                IConnection connection = null;
                if (value != null && value is ToadConnection)
                {
                    ToadConnection toadConnection = value as ToadConnection;
                    connection = toadConnection.Connection;
                }
                this.Connection = connection;
                // Only the data source present at this moment gets the property. A table assigned
                // later through DataSource receives the connection only if ExportConnection is set
                // again.
                if (this.DataSource != null && this.DataSource is FastTable)
                {
                    FastTable table = this.DataSource as FastTable;
                    table.ExtendedProperties["Connection"] = connection;
                }
            }
        }

        object IGridControl.DataSource
        {
            set
            {
                this.DataSource = value;
            }
        }

        bool IGridControl.ShowContextMenu
        {
            get
            {
                return this.ShowContextMenu;
            }
            set
            {
                this.ShowContextMenu = value;
            }
        }
    }
}
