/*
 * Declares the host controls the add-on works through: a document shell, a grid, a SQL editor and
 * a background task. The add-on gets each one from PluginInterface.Instance and uses it only
 * through these members. For example, the grid dashboard adds itself to a document's Control and
 * fills a grid by setting DataSource.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;

namespace Torritix.Toad.Interface
{
    /// <summary>
    /// A host document that hosts an add-on control and forwards its commands as named operations.
    /// </summary>
    public interface IDocumentControl
    {
        IToadConnection Connection { get; set; }
        Control Control { get; }
        bool SupportsFiles { get; set; }
        void ShowDocument();
        Control ClientControl { get; set; }
        /// <summary>
        /// The grid dashboard's QueryAction handler ORs its answer into Available. It can therefore
        /// turn an operation on but never clears what another handler set.
        /// </summary>
        event EventHandler<DocumentActionArgs> InvokeAction;
        event EventHandler<DocumentActionQueryArgs> QueryAction;
    }

    public interface IGridControl
    {
        GridView GridView { get; }
        bool ShowNavigator { get; set; }
        Control Control { get; }
        DevExpress.XtraBars.PopupMenu CustomPopupMenu { get; }
        /// <summary>
        /// This is write-only. The dashboard sets it to the last connection a query ran on, which
        /// is null when none of the model's connections is available.
        /// </summary>
        IToadConnection ExportConnection { set; }
        object DataSource { set; }
        bool ShowContextMenu { get; set; }
    }

    public interface ISqlEditorControl
    {
        IToadConnection Connection { get; set; }
        string SelectedSchema { get; set; }
        string Text { get; set; }
        Control Control { get; }
        bool IsModified { set; }
    }

    public interface IBackgroundProcess : IDisposable
    {
        string Description { get; set; }
        bool CanCancel { get; set; }
        int TotalSteps { get; set; }
        bool Processing { get; set; }
        int FinishedSteps { get; set; }
        event EventHandler Cancelled;
        object Tag { get; set; }
    }
}
