// Stand-in for the host application's window: documents (ActionDocument) in tabs, the document
// commands, the connections, and the registered actions in a menu and a tool bar.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;
using Quest.Toad.ActionManagement;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Editor;
using Quest.Toad.Grouping;
using Quest.Toad.Map;
using Quest.Toad.Notification;
using Quest.Toad.Util;

namespace Quest.Toad.Gui
{
    /// <summary>A document of the main form; the commands it offers are the Can* that it overrides.</summary>
    public class ActionDocument : UserControl
    {
        public IConnection Connection { get; set; }
        public string FileName { get; set; }
        public Guid Guid { get; set; }
        public int ImageIndex { get; set; } = -1;
        public bool SupportsFiles { get; set; }

        public virtual bool CanClose => true;
        public virtual bool CanCopy => false;
        public virtual bool CanCut => false;
        public virtual bool CanPaste => false;
        public virtual bool CanDelete => false;
        public virtual bool CanSelectAll => false;
        public virtual bool CanUndo => false;
        public virtual bool CanRedo => false;
        public virtual bool CanRename => false;
        public virtual bool CanRefresh => false;
        public virtual bool CanPrint => false;
        public virtual bool CanSaveFile => false;
        public virtual bool CanSaveFileAs => false;
        public virtual void DoCopy() { }
        public virtual void DoCut() { }
        public virtual void DoPaste() { }
        public virtual void DoDelete() { }
        public virtual void DoSelectAll() { }
        public virtual void DoUndo() { }
        public virtual void DoRedo() { }
        public virtual void DoRename() { }
        public virtual void DoRefresh() { }
        public virtual void DoPrint(bool prompt) { }
        public virtual void DoPrintPreview() { }
        public virtual void DoFileSave(string file) { }
        public virtual void DoFileSaveAs(string file) { }
        public virtual void DoFileOpen(string file) { }
        public virtual PrintDocument GetPrintDocument() => null;
        public virtual bool CanHandle(IConnection connection) => true;
        public virtual bool CanHandleUI(IConnection connection) => true;
    }

    public class MainForm : Form
    {
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill, ImageList = Global.ImageList };
        readonly FlowLayoutPanel tools = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30 };
        readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
        // Sets up the tool buttons for the active document.
        Action updateTools = delegate { };
        readonly BarManager bars = new BarManager();

        /// <summary>Builds the menus from the connection tree and the actions registered so far.</summary>
        public MainForm()
        {
            Global.MainForm = this;
            Text = MapValidation.GenerateAppTitleFromInstalledPlugins(true);
            Size = new Size(1000, 700);
            ToolStripMenuItem file = new ToolStripMenuItem("File"), edit = new ToolStripMenuItem("Edit"),
                connections = new ToolStripMenuItem("Connections"), actions = new ToolStripMenuItem("SmartGrid");
            Add(file, "New SQL editor", () => AddDocument(new EditorForm(Global.CurrentConnection)));
            Add(file, "New query builder", () => AddDocument(new QueryBuilder.QueryBuilder(Global.CurrentConnection)));
            Command(file, "Open...", d => d.SupportsFiles, d => Ask(new OpenFileDialog(), d.DoFileOpen));
            Command(file, "Save", d => d.CanSaveFile, d => { if (string.IsNullOrEmpty(d.FileName)) Ask(new SaveFileDialog(), d.DoFileSaveAs); else d.DoFileSave(d.FileName); });
            Command(file, "Save as...", d => d.CanSaveFileAs, d => Ask(new SaveFileDialog(), d.DoFileSaveAs));
            Command(file, "Close", d => d.CanClose, d => { d.Parent.Dispose(); DocumentChanged(); });
            Command(edit, "Refresh", d => d.CanRefresh, d => d.DoRefresh());
            Command(edit, "Copy", d => d.CanCopy, d => d.DoCopy());
            Command(edit, "Cut", d => d.CanCut, d => d.DoCut());
            Command(edit, "Paste", d => d.CanPaste, d => d.DoPaste());
            Command(edit, "Delete", d => d.CanDelete, d => d.DoDelete());
            Command(edit, "Select all", d => d.CanSelectAll, d => d.DoSelectAll());
            Command(edit, "Undo", d => d.CanUndo, d => d.DoUndo());
            Command(edit, "Redo", d => d.CanRedo, d => d.DoRedo());
            Command(edit, "Rename", d => d.CanRename, d => d.DoRename());
            Command(edit, "Print", d => d.CanPrint, d => d.DoPrint(true));
            AddConnections(connections, ConnectionHierarchy.Instance.Root);
            foreach (ActionEntry entry in ActionManager.Entries)
                AddAction(actions, entry);
            MenuStrip menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] { file, edit, connections, actions });
            StatusStrip statusStrip = new StatusStrip();
            statusStrip.Items.Add(status);
            Controls.AddRange(new Control[] { tabs, tools, menu, statusStrip });
            MainMenuStrip = menu;
            tabs.SelectedIndexChanged += (s, e) => DocumentChanged();
        }

        public ActionDocument ActiveDocument => tabs.SelectedTab?.Controls.OfType<ActionDocument>().FirstOrDefault();

        /// <summary>Shows the document in a new tab and makes it the active one.</summary>
        public void AddDocument(ActionDocument document)
        {
            TabPage page = new TabPage(document.GetType().Name) { ImageIndex = document.ImageIndex };
            document.Dock = DockStyle.Fill;
            page.Controls.Add(document);
            tabs.TabPages.Add(page);
            tabs.SelectedTab = page;
            DocumentChanged();
        }

        public void ShowStatus(string text) => status.Text = text;

        void DocumentChanged()
        {
            NotificationManager.CurrentDocumentChanged(this, ActiveDocument);
            updateTools();
        }

        ToolStripMenuItem Add(ToolStripMenuItem menu, string text, Action run)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Click += (s, e) => Run(run);
            menu.DropDownItems.Add(item);
            return item;
        }

        /// <summary>A document command, enabled when the active document can do it.</summary>
        void Command(ToolStripMenuItem menu, string text, Func<ActionDocument, bool> can, Action<ActionDocument> run)
        {
            ToolStripMenuItem item = Add(menu, text, () => run(ActiveDocument));
            menu.DropDownOpening += (s, e) => item.Enabled = ActiveDocument != null && can(ActiveDocument);
        }

        void Run(Action run)
        {
            try
            {
                run();
            }
            catch (Exception exc)
            {
                NotificationManager.Exception(this, exc is TargetInvocationException ? exc.InnerException : exc);
            }
            updateTools();
        }

        void Ask(FileDialog dialog, Action<string> run)
        {
            using (dialog)
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    run(dialog.FileName);
        }

        /// <summary>Choosing a connection makes it the current one, opening it when it isn't open.</summary>
        void AddConnections(ToolStripMenuItem menu, Node parent)
        {
            for (int x = 0; x < parent.ChildCount; ++x)
            {
                Node node = parent.Child(x);
                if (node.IsGroup)
                {
                    ToolStripMenuItem group = new ToolStripMenuItem(node.Name);
                    menu.DropDownItems.Add(group);
                    AddConnections(group, node);
                }
                else if (node.ConnectOptions.Visible)
                {
                    Add(menu, node.Name, () =>
                    {
                        Global.CurrentConnection = Global.Connections.Find(c => c.ConnectOptions.IsEqual(node.ConnectOptions, true))
                            ?? ConnectionFacade.GetConnection(node.ConnectOptions, false, this);
                        ShowStatus("Current connection: " + node.Name);
                    });
                }
            }
        }

        /// <summary>
        /// A menu item that runs the action; an action with an update method also gets a tool button
        /// that the active document sets up; a UIActionEntry's control goes to the tool bar.
        /// </summary>
        void AddAction(ToolStripMenuItem menu, ActionEntry entry)
        {
            ActionInvoker invoker = entry.Invoker;
            MethodInfo method = invoker.ActionType.GetMethod(invoker.Method);
            if (entry is UIActionEntry)
            {
                BarEditItem edit = method.Invoke(null, new object[] { entry, bars }) as BarEditItem;
                if (edit != null)
                    tools.Controls.Add(SpinBox(edit));
                return;
            }
            Action run = () =>
            {
                if (method.IsStatic)
                    method.Invoke(null, null);
                else if (invoker.ActionType.IsInstanceOfType(ActiveDocument))
                    method.Invoke(ActiveDocument, null);
            };
            Add(menu, entry.Caption, run).Enabled = !entry.NotLicensed;
            if (invoker.Update == null)
                return;
            BarButtonItem button = new BarButtonItem { Caption = entry.Caption };
            Button tool = new Button { Text = entry.Caption, AutoSize = true, TextImageRelation = TextImageRelation.ImageBeforeText };
            tool.Click += (s, e) => Run(run);
            tools.Controls.Add(tool);
            MethodInfo update = invoker.ActionType.GetMethod(invoker.Update);
            updateTools += () =>
            {
                bool active = invoker.ActionType.IsInstanceOfType(ActiveDocument);
                if (active)
                    update.Invoke(ActiveDocument, new object[] { button });
                tool.Enabled = active && button.Enabled;
                tool.Image = active && button.ImageIndex >= 0 ? Global.ImageList.Images[button.ImageIndex] : null;
            };
        }

        /// <summary>Shows the item's value; only a change by the user is written back, as a decimal.</summary>
        Control SpinBox(BarEditItem item)
        {
            RepositoryItemSpinEdit spin = (RepositoryItemSpinEdit)item.Edit;
            NumericUpDown box = new NumericUpDown { Minimum = spin.MinValue, Maximum = spin.MaxValue, DecimalPlaces = spin.IsFloatValue ? 2 : 0, Width = item.Width };
            bool showing = false;
            item.EditValueChanged += (s, e) =>
            {
                showing = true;
                box.Value = Convert.ToDecimal(item.EditValue);
                showing = false;
            };
            box.ValueChanged += (s, e) =>
            {
                if (!showing)
                    item.EditValue = box.Value;
            };
            return box;
        }
    }
}
