// Stand-in for the host application's services: globals, the connection tree, actions, plug-in
// loading, notifications, background tasks, help and the title. Only what the add-on calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using Quest.Toad.ConnectionManager;
using Quest.Toad.Db;
using Quest.Toad.Gui;
using Quest.Toad.Loading;
using Quest.Toad.Plugin;

namespace Quest.Toad.Util
{
    public static class Global
    {
        public static MainForm MainForm { get; set; }
        public static Connection CurrentConnection { get; set; }
        public static List<Connection> Connections { get; } = new List<Connection>();

        /// <summary>The host's images; the first is the database image.</summary>
        public static ImageList ImageList { get; } = new ImageList { Images = { new Bitmap(16, 16) } };

        public static string ApplicationDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static string GetString(Type type, string id, params object[] args) => string.Format(id, args);

        public static IAsyncResult BeginInvoke(Delegate handler, params object[] args) => MainForm.BeginInvoke(handler, args);

        public static bool InvokeRequired => MainForm.InvokeRequired;
    }

    /// <summary>Finds a serialized type among the loaded assemblies, whatever their version.</summary>
    public class LazyTypeBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName) =>
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
    }
}

namespace Quest.Toad.Grouping
{
    /// <summary>A group, or a connection when it has connect options.</summary>
    public class Node
    {
        readonly List<Node> children = new List<Node>();

        public Node(string name) { Name = name; }

        public Node(ConnectMediator options) : this(options.Name) { ConnectOptions = options; }

        public string Name { get; private set; }
        public Node Parent { get; private set; }
        public ConnectMediator ConnectOptions { get; private set; }
        public bool IsGroup => ConnectOptions == null;
        public int ChildCount => children.Count;
        public Node Child(int index) => children[index];

        public Node Add(Node child)
        {
            child.Parent = this;
            children.Add(child);
            return child;
        }
    }
}

namespace Quest.Toad.ConnectionManager
{
    using Quest.Toad.Grouping;

    public class ConnectionHierarchy
    {
        public static ConnectionHierarchy Instance { get; } = new ConnectionHierarchy();

        public Node Root { get; } = new Node("Connections");

        public Node Find(ConnectMediator options) => Find(Root, options);

        static Node Find(Node node, ConnectMediator options)
        {
            if (!node.IsGroup && node.ConnectOptions.IsEqual(options, true))
                return node;
            for (int x = 0; x < node.ChildCount; ++x)
            {
                Node found = Find(node.Child(x), options);
                if (found != null)
                    return found;
            }
            return null;
        }
    }

    /// <summary>The connect options of one connection; the identifier is its folder.</summary>
    public class ConnectMediator
    {
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string DescriptionLong { get; set; }
        public string ProviderType { get; set; }
        public bool Visible { get; set; } = true;
        public bool Notification { get; set; } = true;
        public ConnectionCategory Category { get; set; }

        public bool IsEqual(ConnectMediator other, bool ignorePassword) => other != null && other.Identifier == Identifier;
    }

    public class ConnectionCategory
    {
        public Color Color { get; set; }

        public Image CreateImage()
        {
            Bitmap image = new Bitmap(16, 16);
            using (Graphics graphics = Graphics.FromImage(image))
                graphics.Clear(Color);
            return image;
        }
    }
}

namespace Quest.Toad.ActionManagement
{
    public class ActionModule
    {
        public List<PluginAssembly> AssemblyPaths { get; } = new List<PluginAssembly>();
    }

    /// <summary>The method an action runs: static, or on the active document of ActionType; Update sets up its button.</summary>
    public class ActionInvoker
    {
        public ActionInvoker(Type actionType, string method, string update)
        {
            ActionType = actionType;
            Method = method;
            Update = update;
        }

        public Type ActionType { get; private set; }
        public string Method { get; private set; }
        public string Update { get; private set; }
    }

    public class ActionEntry
    {
        public ActionEntry(string name, string caption, ActionModule module, ActionInvoker invoker)
        {
            Name = name;
            Caption = caption;
            Module = module;
            Invoker = invoker;
        }

        public string Name { get; private set; }
        public string Caption { get; private set; }
        public ActionModule Module { get; private set; }
        public ActionInvoker Invoker { get; private set; }

        /// <summary>No licence server stands behind this stand-in: the automation module is never licensed.</summary>
        public bool NotLicensed => Name.StartsWith("Automation.");
    }

    /// <summary>An action shown as a control; its method makes the BarItem from (entry, BarManager).</summary>
    public class UIActionEntry : ActionEntry
    {
        public UIActionEntry(string name, string caption, ActionModule module, ActionInvoker invoker) : base(name, caption, module, invoker) { }
    }

    public interface IActionControl
    {
        UIActionEntry GetUIActionEntry();
    }

    public static class ActionManager
    {
        public static List<ActionEntry> Entries { get; } = new List<ActionEntry>();

        public static void Register(ActionEntry entry) => Entries.Add(entry);

        public static ActionEntry GetActionByName(string name) => Entries.Find(entry => entry.Name == name);
    }
}

namespace Quest.Toad.Loading
{
    public enum InitPriority { High, Normal, Low }

    public interface IInitStep
    {
        InitPriority Priority { get; }
        void PerformStep();
        string Description { get; }
    }

    public interface IAssemblyInit
    {
        InitSteps GetInitializationSteps { get; }
    }

    public class InitSteps : List<IInitStep>
    {
        public InitSteps(IInitStep[] steps) : base(steps) { }
    }
}

namespace Quest.Toad.Plugin
{
    public interface IAssemblyExtension
    {
        object GetIconsType();
        ImageList GetImageList();
    }

    /// <summary>A loaded plug-in: its images join Global.ImageList and its init steps run, by priority.</summary>
    public class PluginAssembly
    {
        readonly int imageOffset = Util.Global.ImageList.Images.Count;

        public static List<PluginAssembly> Loaded { get; } = new List<PluginAssembly>();

        public PluginAssembly(Assembly assembly)
        {
            Assembly = assembly;
            Loaded.Add(this);
            Type[] types = assembly.GetTypes();
            foreach (Type type in types.Where(typeof(IAssemblyExtension).IsAssignableFrom))
                foreach (Image image in ((IAssemblyExtension)Activator.CreateInstance(type)).GetImageList().Images)
                    Util.Global.ImageList.Images.Add(image);
            foreach (Type type in types.Where(typeof(IAssemblyInit).IsAssignableFrom))
                foreach (IInitStep step in ((IAssemblyInit)Activator.CreateInstance(type)).GetInitializationSteps.OrderBy(s => s.Priority))
                    step.PerformStep();
        }

        public Assembly Assembly { get; private set; }

        public int GetImageIndex(int index) => imageOffset + index;
    }
}

namespace Quest.Toad.Notification
{
    public class EditControlEventArgs : EventArgs
    {
        public EditControlEventArgs(Control control) { Control = control; }
        public Control Control { get; private set; }
    }

    public interface IFocusEventSink
    {
        void CurrentControlChanged(object sender, EditControlEventArgs args);
        void CurrentDocumentChanged(object sender, EditControlEventArgs args);
        void ApplicationActivated(object sender, EventArgs args);
    }

    public static class NotificationManager
    {
        static readonly List<object> subscribers = new List<object>();

        /// <summary>Every exception the host was given, and those of them shown to the user.</summary>
        public static List<Exception> Logged { get; } = new List<Exception>();
        public static List<Exception> Shown { get; } = new List<Exception>();

        public static void AddSubscriber(object subscriber) => subscribers.Add(subscriber);

        public static void RemoveSubscriber(object subscriber) => subscribers.Remove(subscriber);

        public static void CurrentDocumentChanged(object sender, Control document)
        {
            foreach (IFocusEventSink sink in subscribers.OfType<IFocusEventSink>().ToArray())
                sink.CurrentDocumentChanged(sender, new EditControlEventArgs(document));
        }

        public static void PreProcessException(Exception exc) => Logged.Add(exc);

        /// <summary>Shown in the main form's status line and on the error stream, never in a modal box.</summary>
        public static void Exception(object sender, Exception exc)
        {
            PreProcessException(exc);
            Shown.Add(exc);
            Console.Error.WriteLine(exc);
            Util.Global.MainForm?.ShowStatus(exc.Message);
        }
    }
}

namespace Quest.Toad.Processing
{
    public class SimpleBackgroundTask
    {
        public SimpleBackgroundTask(string description, int totalSteps)
        {
            Description = description;
            TotalSteps = totalSteps;
        }

        public string Description { get; set; }
        public bool CanCancel { get; set; }
        public int TotalSteps { get; set; }
        public bool Processing { get; set; }
        public int FinishedSteps { get; set; }

        public event EventHandler CancelInvoked;

        /// <summary>The host's cancel, for a task that allows it.</summary>
        public void Cancel()
        {
            if (CanCancel && CancelInvoked != null)
                CancelInvoked(this, EventArgs.Empty);
        }
    }

    /// <summary>A task in the host's list of running processes until disposed.</summary>
    public class BackgroundProcess : IDisposable
    {
        public static List<BackgroundProcess> Running { get; } = new List<BackgroundProcess>();

        public BackgroundProcess(SimpleBackgroundTask task)
        {
            Task = task;
            Running.Add(this);
        }

        public SimpleBackgroundTask Task { get; private set; }

        public void Dispose() => Running.Remove(this);
    }
}

namespace Quest.Toad.Help
{
    /// <summary>No help files come with this stand-in: the topic is named in the status line.</summary>
    public static class HelpSystem
    {
        public static string LastTopic { get; private set; }

        public static void ShowTopic(string topic)
        {
            LastTopic = topic;
            Util.Global.MainForm?.ShowStatus("Help: " + topic);
        }
    }
}

namespace Quest.Toad.Map
{
    public static class MapValidation
    {
        public static string GenerateAppTitleFromInstalledPlugins(bool withPlugins) => "Database IDE" +
            (withPlugins ? " - " + string.Join(", ", PluginAssembly.Loaded.Select(p => p.Assembly.GetName().Name)) : "");
    }
}
