/*
 * Runs an action on a new background thread. With allowMultipleCalls false, a Run made while an
 * earlier action is still running returns without doing anything. The running flag is set under
 * lockObject before the thread starts, and RunContext clears it when the action ends.
 * preThreadStartAction runs on the caller's thread, inside the lock, before the thread starts.
 */
using System;
using System.Threading;

namespace Utils
{
	public partial class LongTaskRunner
	{
		private bool allowMultipleCalls;
		private bool running = false;
		private object lockObject = new Object();

		public LongTaskRunner(bool allowMultipleCalls)
		{
			this.allowMultipleCalls = allowMultipleCalls;
		}

		public void Run(Action preThreadStartAction, Action threadAction)
		{
			var context = new RunContext();
			context.threadAction = threadAction;
			context.owner = this;
			lock (lockObject)
			{
				if (!allowMultipleCalls && running)
					return;

				var thread = new Thread(context.Execute);
				// A background thread does not keep the process alive once the foreground threads
				// have ended.
				thread.IsBackground = true;
				running = true;
				if (preThreadStartAction != null)
					preThreadStartAction();
				thread.Start();
			}
		}

		private sealed partial class RunContext
		{
			public LongTaskRunner owner;
			public Action threadAction;

			/// <summary>
			/// The thread's body; the owner takes a new call once the action has ended, also when it
			/// threw.
			/// </summary>
			public void Execute()
			{
				try
				{
					threadAction();
				}
				finally
				{
					lock (owner.lockObject)
						owner.running = false;
				}
			}
		}
	}
}
