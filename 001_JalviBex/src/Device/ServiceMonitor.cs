/*
 * Polls on a background thread until a cellular data connection can be made, then posts
 * StatusChanged once through UiDispatcher and ends. The shared instance comes from Instance().
 * StartPolling first stops any running poll and gives up if that doesn't finish within three
 * seconds; otherwise it resets both native events and starts PollLoop. stopEvent wakes the loop
 * early from its wait between attempts, and doneEvent is set when the loop exits, which is what
 * StopWatching waits for. Release closes both handles and clears the shared instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using StreamEncryption;
using JalviBex.Common.PInvokeLibrary;

namespace Device
{
	public class ServiceMonitor : IDisposable
	{
		public event EventHandler StatusChanged;

		private static ServiceMonitor instance;

		private Thread pollThread = null;

		private bool stopRequested;

		private nint stopEvent = IntPtr.Zero;

		private nint doneEvent = IntPtr.Zero;

		private UiDispatcher dispatcher = new UiDispatcher();

		private uint pollInterval;

		public static ServiceMonitor Instance()
		{
			if (instance == null)
			{
				instance = new ServiceMonitor();
			}
			return instance;
		}

		private ServiceMonitor()
		{
			// stopEvent is auto-reset and starts unsignalled, while doneEvent is manual-reset and
			// starts signalled, so a StopWatching call with no thread running returns true at
			// once.
			stopEvent = Winbase.CreateEvent(IntPtr.Zero, false, false, null);
			doneEvent = Winbase.CreateEvent(IntPtr.Zero, true, true, null);
		}

		public void Dispose()
		{
			this.Release(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Release(bool disposing)
		{
			if (instance != null)
			{
				// The finalizer path skips stopping the thread and only closes the handles.
				if (disposing)
				{
					StopWatching();
				}
				Winbase.CloseHandle(stopEvent);
				stopEvent = IntPtr.Zero;
				Winbase.CloseHandle(doneEvent);
				doneEvent = IntPtr.Zero;
				instance = null;
			}
		}

		~ServiceMonitor()
		{
			this.Release(false);
		}

		public void StartPolling(uint interval)
		{
			if (!StopWatching())
			{
				return;
			}
			pollInterval = interval;
			pollThread = new Thread(new ThreadStart(this.PollLoop));
			stopRequested = false;
			// doneEvent is reset so that StopWatching waits for this new thread.
			Winbase.EventModify(doneEvent, Winbase.EVENT_RESET);
			// stopEvent is reset too: StopWatching above signalled it even when no thread waited.
			Winbase.EventModify(stopEvent, Winbase.EVENT_RESET);
			pollThread.Start();
		}

		public bool StopWatching()
		{
			stopRequested = true;
			if (stopEvent != IntPtr.Zero)
			{
				Winbase.EventModify(stopEvent, Winbase.EVENT_SET);
			}
			// This returns true once the loop has ended or when none was running, and false after
			// 3000 ms while an attempt is still busy, for instance inside WaitForConnection's
			// status checks.
			return !(Winbase.WaitForSingleObject(doneEvent, 3000) == Winbase.WAIT_TIMEOUT);
		}

		private void PollLoop()
		{
			while (!stopRequested)
			{
				// A failed attempt can take about five seconds of status checks, and the loop then
				// waits pollInterval milliseconds or until stopEvent is set.
				if (WaitForConnection())
				{
					// StatusChanged is raised through the dispatcher and only once, because the
					// loop ends after the first success.
					dispatcher.Post(this.StatusChanged);
					break;
				}
				Winbase.WaitForSingleObject(stopEvent, pollInterval);
			}
			Winbase.EventModify(doneEvent, Winbase.EVENT_SET);
		}

		public static bool WaitForConnection()
		{
			Guid destination = CellConnection.ConnectionId;
			CellConnection.ConnectionInfo info;
			info = default(CellConnection.ConnectionInfo);
			// Size holds the marshalled size of the structure, as the native call expects.
			info.Size = (uint)Marshal.SizeOf(info);
			info.Params = 1u;
			info.Flags = 1u;
			info.Priority = CellConnection.PriorityLowBackground;
			info.Exclusive = 0;
			info.Disabled = 0;
			info.DestinationNetwork = destination;
			info.WindowHandle = IntPtr.Zero;
			info.Message = 0x00;
			info.LParam = IntPtr.Zero;
			info.MaxCost = 0x00;
			info.MinReceiveBandwidth = 0x00;
			info.MaxConnectionLatency = 0x00;
			nint connection = IntPtr.Zero;
			int result = CellConnection.ConnMgrEstablishConnection(ref info, ref connection);
			// A non-zero result means no connection handle came back, so there is nothing to
			// release.
			if (result != 0)
			{
				return false;
			}
			bool connected = false;
			int attempt = 0;
			uint status = 0x00;
			// The status is checked up to five times, one second apart, including a sleep after
			// the last failed check. The handle is released whether or not the connection came up.
			for (; attempt < 5; attempt++)
			{
				result = CellConnection.ConnMgrConnectionStatus(connection, ref status);
				if (result == 0 && status == CellConnection.StatusConnected)
				{
					connected = true;
					break;
				}
				Thread.Sleep(1000);
			}
			result = CellConnection.ConnMgrReleaseConnection(connection, 0x00);
			if (!connected)
			{
				return false;
			}
			return true;
		}
	}
}
