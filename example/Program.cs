using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Quest.Toad.ActionManagement;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Grouping;
using Quest.Toad.Gui;
using Quest.Toad.Plugin;

namespace Example
{
    /// <summary>
    /// The host's part only: the connection tree from a folder, the plug-in loaded, its actions
    /// registered as the host reads them from the plug-in's action list, and the main form.
    /// </summary>
    public static class Program
    {
        const string Actions = "Torritix.Toad.Implementation.SmartGrid.Actions", Document = "Torritix.Toad.Implementation.SmartGrid.SmartGridDocument";

        // Name, caption, type, method and, for a tool button, its update method.
        static readonly string[][] ActionList =
        {
            new[] { "SmartGrid.CreateDocument", "New grid...", Actions, "Wizard" },
            new[] { "SmartGrid.SampleWizard", "New grid from a template...", Actions, "SampleWizard" },
            new[] { "SmartGrid.FromEditor", "New grid from the editor's statement", Actions, "FromEditor" },
            new[] { "SmartGrid.FromQueryBuilder", "New grid from the query builder", Actions, "FromQueryBuilder" },
            new[] { "SmartGrid.EditModel", "Edit grid...", Document, "EditModel" },
            new[] { "SmartGrid.AutoRefresh", "Auto refresh", Document, "ToggleAutoRefresh", "ToggleAutoRefreshUpdate" },
            new[] { "SmartGrid.SendToAutomation", "Send to automation", Document, "SendToAutomation" },
            new[] { "SmartGrid.Interval", "Auto refresh interval", "Torritix.Toad.Implementation.ActionBarLevel", "CreateControl" },
        };

        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(Start(args[0]));
        }

        public static MainForm Start(string folder)
        {
            AddConnections(ConnectionHierarchy.Instance.Root, folder);
            Assembly plugin = Assembly.Load("Torritix.Toad.Implementation");
            ActionModule module = new ActionModule();
            module.AssemblyPaths.Add(new PluginAssembly(plugin));
            foreach (string[] action in ActionList)
            {
                ActionInvoker invoker = new ActionInvoker(plugin.GetType(action[2], true), action[3], action.Length > 4 ? action[4] : null);
                ActionManager.Register(action[3] == "CreateControl"
                    ? new UIActionEntry(action[0], action[1], module, invoker)
                    : new ActionEntry(action[0], action[1], module, invoker));
            }
            return new MainForm();
        }

        /// <summary>
        /// Each sub-folder holding *.db files is a connection whose files are its schemas; other
        /// sub-folders are groups.
        /// </summary>
        static void AddConnections(Node parent, string folder)
        {
            foreach (string sub in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(sub);
                if (Directory.GetFiles(sub, "*.db").Length > 0)
                    parent.Add(new Node(new ConnectMediator { Name = name, Identifier = Path.GetFullPath(sub), ProviderType = "SQLite", DescriptionLong = "SQLite files in " + sub }));
                else
                    AddConnections(parent.Add(new Node(name)), sub);
            }
        }
    }
}
