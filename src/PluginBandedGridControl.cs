/*
 * Adapts the host's banded grid control to IGridControl, forwarding the grid view, data source,
 * context menu and popup menu, and trimming the popup menu each time before it opens. Setting
 * ExportConnection unwraps a ToadConnection into the host connection and also stamps it onto a
 * FastTable data source, so the data source must be assigned first for the table to carry it.
 */
using System.ComponentModel;
using Torritix.Toad.Interface;
using DevExpress.XtraGrid.Views.Grid;
using Quest.FastData;

namespace Torritix.Toad.Implementation
{
    class PluginBandedGridControl : Quest.Toad.Grid.ToadBandedGridControl, IGridControl
    {
        public PluginBandedGridControl()
        {
            PopupMenu.BeforePopup += new CancelEventHandler(PopupMenu_BeforePopup);
        }

        void PopupMenu_BeforePopup(object sender, CancelEventArgs e)
        {
            // Reapplied before every popup, so these options stay off even if something changed
            // them after the last popup.
            this.AllowCardView = false;
            this.AllowGridView = false;
            this.AllowPrint = false;
            this.AllowDataHistogram = false;
            this.ExportOptionsInvisible = true;
            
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
            // Any setting other than False reads as shown; for example, a value that is neither
            // True nor False returns true. The setter only ever writes True or False.
            get { return ShowNavigatorPanel != Quest.Toad.Grid.SettingOverride.False; }
            set { if(value) ShowNavigatorPanel = Quest.Toad.Grid.SettingOverride.True; else ShowNavigatorPanel = Quest.Toad.Grid.SettingOverride.False; }
        }

        System.Windows.Forms.Control IGridControl.Control
        {
            get { return this; }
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
                Quest.Toad.Db.IConnection connection = null;
                // Null or any other IToadConnection implementation leaves connection null, which
                // clears the grid's connection; reading toadCon.Connection may open a connection.
                if (value != null && value is ToadConnection)
                {
                    ToadConnection toadCon = value as ToadConnection;
                    connection = toadCon.Connection;
                }

                this.Connection = connection;

                if (DataSource != null && DataSource is FastTable)
                {
                    FastTable table = DataSource as FastTable;
                    table.ExtendedProperties["Connection"] = connection;
                }
            }
        }
        object IGridControl.DataSource
        {
            set { this.DataSource = value; }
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
