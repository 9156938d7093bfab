/*
 * Hosts a SmartGridControl as a Toad document and routes its commands (editing the model, toggling
 * auto-refresh, updating the toggle button, and handing the file to automation) to that control or
 * to the automation action. The constructor wires the control to the document before making it the
 * client control, then starts with no connection and an auto-refresh interval of 15.
 */
using System;
using System.Windows.Forms;
using Torritix.Toad.SmartGrid;
using DevExpress.XtraBars;
using Quest.Toad.ActionManagement;

namespace Torritix.Toad.Implementation.SmartGrid
{
    public class SmartGridDocument : ToadDocument
    {
		public SmartGridDocument()
        {
            Guid = new Guid("7F07A36C-5549-470A-84C0-7349775C7810");
 
            SmartGridControl control = new SmartGridControl();
	        control.InitializeDocument(this);
			ClientControl = control;

			ImageIndex =  AssemblyExtension.ImageIndex(AssemblyExtension.Icons.SmartGrid);

			// external queries so must not open any connection
			// automatically
			Connection = null;

			// initial data
			AutoRefreshInterval = 15;
        }

        public int AutoRefreshInterval { get; set; }

        public void EditModel()
        {
            ((SmartGridControl)ClientControl).EditModel();
        }

        public void ToggleAutoRefresh()
        {
            ((SmartGridControl)ClientControl).RunAutorefresh(AutoRefreshInterval);
        }

        /// <summary>
        /// The button shows the TimerOFF icon while the control's autoRefreshEnable is true and the
        /// TimerOn icon while it is false; items that are not a BarButtonItem are left unchanged.
        /// </summary>
        public void ToggleAutoRefreshUpdate(BarItem item)
        {
            BarButtonItem button = item as BarButtonItem;

            if (button != null)
            {
                button.ButtonStyle = BarButtonStyle.Check;
                button.Enabled = true;
                if (((SmartGridControl)ClientControl).autoRefreshEnable)
                {
                    button.ImageIndex = AssemblyExtension.ImageIndex(AssemblyExtension.Icons.TimerOFF);
                }
                else
                {
                    button.ImageIndex = AssemblyExtension.ImageIndex(AssemblyExtension.Icons.TimerOn);
                }
            }
        }

        public void SendToAutomation()
        {
            // Runs only for a document that can close and has a file name, and only when the
            // automation action exists and is licensed.
            if (CanClose && !string.IsNullOrEmpty(FileName))
            {
                ActionEntry actionEntry = ActionManager.GetActionByName("Automation.ToadAutomation");
                if (actionEntry != null && !actionEntry.NotLicensed)
                {
                    Type actionType = actionEntry.Invoker.ActionType;
                    var setupSmartGridScript = actionType.GetMethod("SetupSmartGridScript");
                    // The method is found by name through reflection on the action's type and
                    // invoked with a null target, so it must be static and take the file name as
                    // its only argument.
                    setupSmartGridScript.Invoke(null, new object[] {FileName});
                }
            }
        }
    }
}
