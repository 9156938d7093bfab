/*
 * Gives the add-on one static entry point to the host's services: connections, new controls,
 * strings, error display and serialization setup. The host registers its implementation, and every
 * add-on call then goes through Instance.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.Toad.Interface
{
    /// <summary>
    /// The host services the add-on may use; the host's implementation registers itself at start.
    /// </summary>
    public abstract class PluginInterface
    {
        public static PluginInterface Instance { get; private set; }

        /// <summary>
        /// Each call replaces the earlier registration. The add-on's code reads Instance without a
        /// null check, so registration must come before any grid or wizard is created.
        /// </summary>
        public static void RegisterPluginInterface(PluginInterface pluginInterface)
        {
            Instance = pluginInterface;
        }

        public abstract IToadConnection[] AvailableConnections { get; }
        public abstract IToadConnection CurrentConnection { get; set; }
        public abstract string[] GetConnectionTypes();
        public abstract IDocumentControl CreateDocumentControl(Type type);
        public abstract IGridControl CreateGridViewControl();
        public abstract IGridControl CreateBandedViewControl();
        public abstract ISqlEditorControl CreateSqlEditorControl();
        public abstract IBackgroundProcess CreateBackgroundProcess();
        public abstract string GetString(Type type, string id, params object[] objs);
        public abstract void HandleException(Exception exc, bool showToUser);
        public abstract IAsyncResult BeginInvoke(Delegate handler, params object[] args);
        public abstract bool InvokeRequired { get; }
        /// <summary>
        /// The add-on passes its BinaryFormatter here before every save and every load of a grid
        /// model.
        /// </summary>
        public abstract void PrepareFormatter(IFormatter formatter);
        public abstract void ShowHelpTopic(string topic);
        public abstract string GetApplicationName();
    }
}
