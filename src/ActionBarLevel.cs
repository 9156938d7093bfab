/*
 * A toolbar spin editor for whole numbers from 1 to 99 that shows and sets the auto-refresh
 * interval of the active SmartGrid document. CreateControl builds one shared item, which the
 * static Instance and Text members expose. When the user edits the value, EditValueChanged pushes
 * it to the active document. When the active document changes, the notification subscription
 * copies that document's interval back into the editor. Each programmatic write detaches the
 * change handler first, so the write does not run the handler.
 */
using System;
using Quest.Toad.ActionManagement;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using Torritix.Toad.Implementation.SmartGrid;
using Quest.Toad.Notification;
using Quest.Toad.Util;
using DevExpress.XtraEditors.Repository;
using System.Windows.Forms;

namespace Torritix.Toad.Implementation
{
    public sealed class ActionBarLevel : BarEditItem, IActionControl, IFocusEventSink
    {
        private System.ComponentModel.IContainer components = null;

        private UIActionEntry entry;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        private RepositoryItemSpinEdit repositorySpinEdit;
        /// <summary>
        /// Set only by CreateControl, so Instance and Text see null until the toolbar item has been
        /// created.
        /// </summary>
        static ActionBarLevel instance;

        /// <summary>
        /// The item subscribes itself to notifications here and unsubscribes only in Dispose, so it
        /// must be disposed to leave the subscriber list.
        /// </summary>
        private ActionBarLevel(UIActionEntry entry, BarManager manager)
        {
            this.entry = entry;
            this.Manager = manager;
            repositorySpinEdit = new RepositoryItemSpinEdit();
            repositorySpinEdit.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard;
            repositorySpinEdit.MinValue = 1;
            repositorySpinEdit.MaxValue = 99;
            // Whole numbers only, together with the 1 to 99 range above.
            repositorySpinEdit.IsFloatValue = false;
            this.Edit = repositorySpinEdit;
            this.Width = 60;
            this.EditValueChanged += new EventHandler(Edit_EditValueChanged);
            NotificationManager.AddSubscriber(this);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                NotificationManager.RemoveSubscriber(this);
            }
            base.Dispose(disposing);
        }

        internal static ActionBarLevel Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The getter returns null before the item exists or while it holds no value. The setter
        /// does nothing before the item exists. It writes with the handler detached, so setting
        /// Text never changes a document's interval.
        /// </summary>
        internal static string Text
        {
            get
            {
                if (Instance == null)
                    return null;
                return Instance.EditValue?.ToString();
            }
            set
            {
                ActionBarLevel item = Instance;
                if (item != null)
                {
                    item.EditValueChanged -= new EventHandler(item.Edit_EditValueChanged);
                    item.EditValue = value;
                    item.EditValueChanged += new EventHandler(item.Edit_EditValueChanged);
                }
            }
        }

        public static BarItem CreateControl(UIActionEntry entry, BarManager manager)
        {
            // Later calls ignore their entry and manager and return the first item.
            if (instance == null)
                instance = new ActionBarLevel(entry, manager);
            return instance;
        }

        public UIActionEntry GetUIActionEntry()
        {
            return this.entry;
        }

        private void Edit_EditValueChanged(object sender, System.EventArgs e)
        {
            SmartGridDocument doc = Global.MainForm.ActiveDocument as SmartGridDocument;
            if (doc != null)
            {
                // For example, the user spins to 15, which gives decimal 15 and then
                // AutoRefreshInterval 15. With no SmartGrid document active, the value stays only
                // in the editor.
                decimal value = (decimal)EditValue;
                doc.AutoRefreshInterval = Convert.ToInt32(value);
            }
        }

        void IFocusEventSink.CurrentControlChanged(object sender, EditControlEventArgs args)
        {
        }

        void IFocusEventSink.CurrentDocumentChanged(object sender, EditControlEventArgs args)
        {
            // Switching to a document that is not a SmartGrid document leaves the shown value
            // unchanged.
            SmartGridDocument doc = args.Control as SmartGridDocument;
            if (doc != null)
            {
                this.EditValueChanged -= new EventHandler(Edit_EditValueChanged);
                // The interval is written as a string, for example 5 becomes "5"; a user edit leaves
                // a decimal, which the Text getter also returns as a string.
                EditValue = String.Format("{0}", doc.AutoRefreshInterval);
                this.EditValueChanged += new EventHandler(Edit_EditValueChanged);
            }
        }

        void IFocusEventSink.ApplicationActivated(object sender, EventArgs args)
        {
        }
    }
}
