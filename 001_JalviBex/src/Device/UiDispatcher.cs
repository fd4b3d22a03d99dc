using System;
using System.Windows.Forms;

namespace Device
{
	/// <summary>
	/// Hands event calls from worker threads to the thread that created the dispatcher (the UI
	/// thread), in the order they were posted; sender and arguments pass through unchanged.
	/// </summary>
	public class UiDispatcher
	{
		private Control target = new Control();

		public UiDispatcher()
		{
			// The window is created now, so that it belongs to the creating thread.
			target.CreateControl();
			IntPtr handle = target.Handle;
		}

		public void Post(EventHandler handler)
		{
			Post(handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Returns at once; a null handler is ignored.
		/// </summary>
		public void Post(EventHandler handler, object sender, EventArgs e)
		{
			if (handler != null)
			{
				target.BeginInvoke(handler, new object[] { sender, e });
			}
		}
	}
}
