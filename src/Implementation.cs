/*
 * Links a plugin interface to the host application. ToadPluginImplementation answers the plugin's
 * requests for connections, grid and SQL editor controls, background processes, strings, help and
 * exception reporting, mostly by delegating to the host's global services. ImplementationInit
 * hands one instance to startup as an init step. Its PerformStep registers the instance as the
 * plugin interface, then points SmartGrid templates at the application's Templates/SmartGrid
 * folder. ToadSqlEditor adapts the host editor control to the plugin's SQL editor interface and
 * converts between host connections and the ToadConnection wrapper.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Torritix.Toad.Interface;
using Quest.Toad.Util;
using System.Reflection;
using System.Runtime.Serialization;
using Quest.Toad.Db;
using Quest.Toad.Loading;
using Torritix.Toad.Implementation.SmartGrid;
using Quest.Toad.Map;
using Quest.Toad.Grid;
using Quest.Toad.Help;
using Quest.Toad.Editor;
using Quest.Toad.Notification;
using Quest.Toad.Grouping;
using Quest.Toad.ConnectionManager;
using SA = ActiproSoftware.SyntaxEditor;

namespace Torritix.Toad.Implementation
{
    public class ToadPluginImplementation : PluginInterface, IInitStep
    {
        public override IToadConnection[] AvailableConnections
        {
            get
            {
                List<IToadConnection> connections = new List<IToadConnection>();
                // The list is rebuilt from the connection tree on every read, so each call returns
                // new wrapper objects.
                AddAll(connections, ConnectionHierarchy.Instance.Root);
                return connections.ToArray();
            }
        }

        /// <summary>
        /// Walks the tree depth first, in child order. Groups are descended into and never added
        /// themselves, and leaf connections are added only when visible. For example, a root
        /// holding group G {A, hidden B} and then C yields [A, C].
        /// </summary>
        void AddAll(List<IToadConnection> connections, Node parent)
        {
            for (int x = 0; x < parent.ChildCount; ++x)
            {
                Node node = parent.Child(x);
                if (node.IsGroup)
                {
                    AddAll(connections, node);
                }
                else if (node.ConnectOptions.Visible)
                {
                    connections.Add(new ToadConnection(node));
                }
            }
        }

        public override IToadConnection CurrentConnection
        {
            get
            {
                if (Global.CurrentConnection == null)
                    return null;
                // Matches by name against the visible connections only, so a current connection
                // that is hidden or absent from the tree gives null.
                foreach (IToadConnection conn in AvailableConnections)
                {
                    if (conn.Identifier == Global.CurrentConnection.Name)
                        return conn;
                }
                return null;
            }
            set
            {
                if (value == null)
                    Global.CurrentConnection = null;
                else
                    Global.CurrentConnection = (Connection)((ToadConnection)value).Connection;
            }
        }

        public override string[] GetConnectionTypes()
        {
            List<string> list = new List<string>();
            foreach (Facility fac in FacilityFactory.GetFacilities("Database/Security"))
            {
                // "Any" is left out here so it can be placed first after sorting, and only when at
                // least two types exist. For example, ["B", "A"] becomes ["Any", "A", "B"], while
                // a single "A" stays ["A"].
                if (fac.Parent.Name != "Any")
                    list.Add(fac.Parent.Name);
            }
            list.Sort();

            if (list.Count > 1)
                list.Insert(0, "Any");

            return list.ToArray();
        }

        public override IDocumentControl CreateDocumentControl(Type type)
        {
            // Only the SmartGrid control type is supported; any other type gets null.
            if (type == typeof(Torritix.Toad.SmartGrid.SmartGridControl))
                return new SmartGridDocument();
            return null;
        }

        public override IGridControl CreateGridViewControl()
        {
            return new PluginGridControl();
        }

        public override IGridControl CreateBandedViewControl()
        {
            return new PluginBandedGridControl();
        }

        public override ISqlEditorControl CreateSqlEditorControl()
        {
            ToadSqlEditor editor = new ToadSqlEditor();
            // The editor starts on whatever connection is current when it is created, which may be
            // null.
            editor.Connection = Global.CurrentConnection;
            return editor;
        }
        public override IBackgroundProcess CreateBackgroundProcess()
        {
            return new ToadBackgroundProcess();
        }
        public override string GetString(Type type, string id, object[] objs)
        {
            return Global.GetString(type, id, objs);
        }

        public override void HandleException(Exception exc, bool showToUser)
        {
            // The flag picks between a notification shown to the user and preprocessing of the
            // exception alone.
            if (showToUser)
            {
                NotificationManager.Exception(this, exc);
            }
            else
            {
                NotificationManager.PreProcessException(exc);
            }
        }

        public override IAsyncResult BeginInvoke(Delegate handler, params object[] args)
        {
            return Global.BeginInvoke(handler, args);
        }

        public override Boolean InvokeRequired
        {
            get
            {
                return Global.InvokeRequired;
            }
        }

        public InitPriority Priority
        {
            get { return InitPriority.Normal; }
        }

        public void PerformStep()
        {
            PluginInterface.RegisterPluginInterface(this);
            string resourcesDir = Path.Combine(Global.ApplicationDirectory, "Templates");
            string templatesDir = Path.Combine(resourcesDir, "SmartGrid");
            Torritix.Toad.SmartGrid.Global.TemplateDirectory = templatesDir;
        }

        public override void PrepareFormatter(IFormatter formatter)
        {
            // Types met while deserializing through this formatter are resolved by LazyTypeBinder.
            formatter.Binder = new LazyTypeBinder();
        }

        public string Description
        {
            get { return Global.GetString(typeof(ToadPluginImplementation), "Plugin implementation"); }
        }

        public override void ShowHelpTopic(string topic)
        {
            HelpSystem.ShowTopic(topic);
        }

        public override String GetApplicationName()
        {
            return MapValidation.GenerateAppTitleFromInstalledPlugins(true);
        }
    }

    public class ImplementationInit : IAssemblyInit
    {
        public InitSteps GetInitializationSteps
        {
            get
            {
                // One init step, one new plugin implementation per read of this property.
                IInitStep[] steps ={ new ToadPluginImplementation() };
                return new InitSteps(steps);
            }
        }
    }

    public class ToadSqlEditor : EditorControl, ISqlEditorControl
    {
        IToadConnection ISqlEditorControl.Connection
        {
            get
            {
                if (Connection == null)
                    return null;

                // The node is found from the connection's options, and a new wrapper is built on
                // each read. Options of a type other than ConnectMediator make the cast throw.
                Node node = ConnectionHierarchy.Instance.Find((ConnectMediator)Connection.ConnectOptions);
                return new ToadConnection(node, (Connection)Connection);
            }
            set
            {
                if (value != null)
                {
                    // As with the plugin's CurrentConnection, non-null values must be
                    // ToadConnection instances.
                    Connection = ((ToadConnection)value).Connection;
                }
                else
                {
                    Connection = null;
                }
            }
        }

        string ISqlEditorControl.SelectedSchema
        {
            get
            {
                return base.SelectedDatabase;
            }
            set
            {
                base.SelectedDatabase = value;
            }

        }

        string ISqlEditorControl.Text
        {
            get
            {
                return this.Editor.Document.Text;
            }
            set
            {
                // Text is written through LoadString, while the getter reads the editor document's
                // text directly.
                this.LoadString(value);
            }
        }

        System.Windows.Forms.Control ISqlEditorControl.Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Write-only through this interface; the plugin can mark the editor modified or unmodified
        /// but cannot read the flag here.
        /// </summary>
        Boolean ISqlEditorControl.IsModified
        {
            set
            {
                this.IsModified = value;
            }
        }
    }
}
