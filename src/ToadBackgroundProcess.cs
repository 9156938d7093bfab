/*
 * Exposes a host background task through IBackgroundProcess. The progress properties read and
 * write the wrapped SimpleBackgroundTask, while the BackgroundProcess built around that task is
 * what Dispose releases. The task's CancelInvoked event is re-raised as Cancelled, with this
 * wrapper as sender and null event arguments. Tag is stored here and is not passed to the task.
 */
using System;
using Torritix.Toad.Interface;
using Quest.Toad.Processing;

namespace Torritix.Toad.Implementation
{
	public class ToadBackgroundProcess : IBackgroundProcess
	{
		private BackgroundProcess process;
        private SimpleBackgroundTask backgroundTask;
		private Object tag;

		public ToadBackgroundProcess()
		{
            backgroundTask = new SimpleBackgroundTask("", -1);
			process = new BackgroundProcess(backgroundTask);

            // Monitor the cancel event to invoke our own cancel event.
            backgroundTask.CancelInvoked += delegate(object sender, EventArgs e)
            {
                // Checked on each cancel, so a cancel with no subscribers is ignored.
                if (Cancelled != null)
                {
                    Cancelled(this, null);
                }
            }; 
		}

		public void Dispose()
		{
			process.Dispose();
		}


		public string Description
		{
			get { return backgroundTask.Description; }
			set { backgroundTask.Description = value;}
		}

        public bool CanCancel
        {
            get { return backgroundTask.CanCancel; }
            set { backgroundTask.CanCancel = value; }
        }

		public int TotalSteps
		{
            get { return backgroundTask.TotalSteps; }
            set { backgroundTask.TotalSteps = value; }
		}

		public bool Processing
		{
            get { return backgroundTask.Processing; }
            set { backgroundTask.Processing = value; }
		}

		public int FinishedSteps
		{
            get { return backgroundTask.FinishedSteps; }
            set { backgroundTask.FinishedSteps = value; }
		}

		public event EventHandler Cancelled;

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}
	}
}
