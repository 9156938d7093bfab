/*
 * Turns Toad document commands into named operations raised through two events: QueryAction lets a
 * handler decide whether an operation such as Copy, Print or HandleConnection is available, and
 * InvokeAction carries it out. Without a QueryAction subscriber, CheckAction returns true only for
 * Close; without an InvokeAction subscriber, Invoke does nothing. Connections cross the
 * IDocumentControl boundary as ToadConnection wrappers built from the host connection and its node
 * in the connection hierarchy. The file commands record the file name after the handler runs.
 */
using System;
using Torritix.Toad.Interface;
using Quest.Toad.Db;
using Quest.Toad.Gui;

namespace Torritix.Toad.Implementation
{
    public class ToadDocument : ActionDocument, IDocumentControl
    {
        IToadConnection IDocumentControl.Connection
        {
            get 
            {
                // Each read builds a new wrapper, so two reads return different objects for the
                // same connection.
                if (this.Connection == null)
                {
                    return null;
                }
                // The node is looked up by the connection's options cast to ConnectMediator, and
                // the wrapper starts out holding this document's connection.
                return new ToadConnection(
                    Quest.Toad.ConnectionManager.ConnectionHierarchy.Instance.Find((Quest.Toad.ConnectionManager.ConnectMediator)this.Connection.ConnectOptions),
                    this.Connection as Connection); 
            }
            set
            {
                if (value != null)
                {
                    // The value must be a ToadConnection; reading its Connection property opens a
                    // connection if the wrapper holds none.
                    Connection = ((ToadConnection)value).Connection;
                }
                else
                {
                    Connection = null;
                }
            }
        }

        public void ShowDocument()
        {
            Quest.Toad.Util.Global.MainForm.AddDocument(this);
        }

        System.Windows.Forms.Control IDocumentControl.Control
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Set to the hosted control; SmartGridDocument casts it back to SmartGridControl.
        /// </summary>
        public System.Windows.Forms.Control ClientControl { get; set; }

        /// <summary>
        /// Action performed on the document
        /// </summary>
        public event EventHandler<DocumentActionArgs> InvokeAction;

        /// <summary>
        /// Query actions that can be performed on the document
        /// </summary>
        public event EventHandler<DocumentActionQueryArgs> QueryAction;

        /// <summary>
        /// Invokes a query to see if an action can be performed 
        /// </summary>
        /// <param name="operation">Operation being checked</param>
        /// <param name="arg">Potential parameter for the operation</param>
        /// <returns>true if the action is possible</returns>
        private bool CheckAction(string operation, object arg)
        {
            // Close is the only operation available by default. Handlers see that default in
            // args.Available and may change it. Several subscribers share one args object, so the
            // last one to write wins. For example, with no handler CheckAction("Copy") is false
            // and CheckAction("Close") is true.
            bool available = operation == "Close";
            if (QueryAction != null)
            {
                DocumentActionQueryArgs args = new DocumentActionQueryArgs(operation, arg);
                args.Available = available;
                QueryAction(this, args);
                return args.Available;
            }
            else
            {
                return available;
            }
        }

        public override System.Drawing.Printing.PrintDocument GetPrintDocument()
        {
            // No print document is provided; printing goes through the Print and PrintPreview
            // operations instead.
            return null;
        }

        private bool CheckAction(string operation)
        {
            return CheckAction(operation, null);
        }

        private void Invoke(string operation)
        {
            // With no subscriber the operation is silently dropped.
            if (InvokeAction != null)
            {
                InvokeAction(this, new DocumentActionArgs(operation));
            }
        }

        private void Invoke(string operation, object arg)
        {
            if (InvokeAction != null)
            {
                InvokeAction(this, new DocumentActionArgs(operation, arg));
            }
        }

        public override bool CanClose
        {
            get 
            {
                // Closing needs both the handlers' answer and the base class's own check.
                return CheckAction("Close") && base.CanClose;
            }
        }
        public override bool CanCopy
        {
            get { return CheckAction("Copy"); }
        }

        public override void DoCopy()
        {
            Invoke("Copy");
        }

        public override bool CanDelete
        {
            get { return CheckAction("Delete"); }
        }

        public override void DoDelete()
        {
            Invoke("Delete");
        }

        public override bool CanCut
        {
            get { return CheckAction("Cut"); }
        }

        public override void DoCut()
        {
            Invoke("Cut");
        }

        public override bool CanPrint
        {
            get { return CheckAction("Print"); }
        }

        public override void DoPrint(bool prompt)
        {
            // The prompt flag is passed to handlers as the operation argument.
            Invoke("Print", prompt);
        }

        public override void DoPrintPreview()
        {
            Invoke("PrintPreview");
        }

        public override bool CanPaste
        {
            get { return CheckAction("Paste"); }
        }

        public override void DoPaste()
        {
            Invoke("Paste");
        }

        public override bool CanRefresh
        {
            get { return CheckAction("Refresh"); }
        }

        public override void DoRefresh()
        {
            Invoke("Refresh");
        }

        public override bool CanUndo
        {
            // Undo and redo map to the operation names SelectUndo and SelectRedo, not Undo and
            // Redo.
            get { return CheckAction("SelectUndo"); }
        }

        public override void DoUndo()
        {
            Invoke("SelectUndo");
        }

        public override bool CanRedo
        {
            get { return CheckAction("SelectRedo"); }
        }

        public override void DoRedo()
        {
            Invoke("SelectRedo");
        }

        public override bool CanRename
        {
            get { return CheckAction("Rename"); }
        }

        public override void DoRename()
        {
            Invoke("Rename");
        }

        public override bool CanSelectAll
        {
            get { return CheckAction("SelectAll"); }
        }

        public override void DoSelectAll()
        {
            Invoke("SelectAll");
        }

        public override bool CanSaveFile
        {
            get { return CheckAction("Save"); }
        }

        public override void DoFileSave(string file)
        {
            // FileName is set only after the handler returns, so a handler that throws leaves the
            // old name in place; handlers read the new path from the argument.
            Invoke("Save", file);
            this.FileName = file;
        }

        public override bool CanSaveFileAs
        {
            get { return CheckAction("SaveAs"); }
        }

        public override void DoFileSaveAs(string file)
        {
            Invoke("SaveAs", file);
            this.FileName = file;
        }

        public override void DoFileOpen(string file)
        {
            Invoke("Open", file);
            this.FileName = file;
        }

        bool IDocumentControl.SupportsFiles
        {
            // Exposes the base class's setting through the interface for both reading and writing.
            get { return base.SupportsFiles; }
            set { base.SupportsFiles = value; }
        }

        public override bool CanHandle(IConnection connection)
        {
            // A null connection is accepted without asking handlers.
            if (connection == null)
                return true;

            // The wrapper pairs the node for the given connection with that connection object.
            return 
                CheckAction(
                    "HandleConnection", 
                    new ToadConnection(
                        Quest.Toad.ConnectionManager.ConnectionHierarchy.Instance.Find((Quest.Toad.ConnectionManager.ConnectMediator)connection.ConnectOptions),
                        connection as Connection));
        }

        public override bool CanHandleUI(IConnection connection)
        {
            if (connection == null)
                return true;
            // Same check as CanHandle, but handlers receive it under the HandleConnectionUI
            // operation.
            return 
                CheckAction(
                    "HandleConnectionUI", 
                    new ToadConnection(
                        Quest.Toad.ConnectionManager.ConnectionHierarchy.Instance.Find((Quest.Toad.ConnectionManager.ConnectMediator)connection.ConnectOptions),
                        connection as Connection));
        }
    }
}
