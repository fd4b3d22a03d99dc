// Stand-in for the .NET Compact Framework assembly Microsoft.WindowsCE.Forms (Message, MessageWindow).
// A MessageWindow is a window handle of Mono's WinForms (System.Windows.Forms.NativeWindow); messages
// posted or sent to it through the coredll stand-in reach its WndProc. The coredll stand-in gets two
// callbacks: "pump" (Application.DoEvents, so the program's own GetMessage loop drives Mono's WinForms)
// and "deliver" (DispatchMessage hands a message to the MessageWindow owning the hwnd).
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public struct Message
	{
		public IntPtr HWnd;
		public int Msg;
		public IntPtr WParam;
		public IntPtr LParam;
		public IntPtr Result;

		public static Message Create(IntPtr hWnd, int msg, IntPtr wparam, IntPtr lparam)
		{
			Message m = new Message();
			m.HWnd = hWnd; m.Msg = msg; m.WParam = wparam; m.LParam = lparam;
			return m;
		}
	}

	public class MessageWindow : IDisposable
	{
		private delegate void PumpCallback();
		private delegate IntPtr DeliverCallback(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref int handled);

		[DllImport("coredll", EntryPoint = "StandInSetCallbacks")]
		private static extern void SetCallbacks(PumpCallback pump, DeliverCallback deliver);

		[DllImport("coredll", EntryPoint = "StandInRegisterWindow")]
		private static extern void RegisterWindow(IntPtr hwnd, int add);

		[DllImport("coredll", EntryPoint = "StandInDispatchPending")]
		private static extern int DispatchPending();

		private static readonly Hashtable windows = new Hashtable();
		private static PumpCallback pump;
		private static DeliverCallback deliver;
		private static Timer pendingTimer;

		private class Handle : NativeWindow
		{
			public Handle() { CreateParams cp = new CreateParams(); cp.Caption = ""; CreateHandle(cp); }
		}

		private Handle handle;

		static MessageWindow()
		{
			Connect();
		}

		/// <summary>Registers the pump and deliver callbacks with coredll (once per process).</summary>
		private static void Connect()
		{
			lock (windows)
			{
				if (pump != null)
					return;
				pump = new PumpCallback(Application.DoEvents);
				deliver = new DeliverCallback(Deliver);
				SetCallbacks(pump, deliver);
			}
		}

		public MessageWindow()
		{
			handle = new Handle();
			lock (windows)
				windows[handle.Handle] = this;
			RegisterWindow(handle.Handle, 1);
			// Delivers this process's queued messages while a loop other than the program's own
			// GetMessage loop runs (a modal dialog); coredll does nothing while GetMessage is polled.
			if (pendingTimer == null)
			{
				pendingTimer = new Timer();
				pendingTimer.Interval = 100;
				pendingTimer.Tick += delegate { DispatchPending(); };
				pendingTimer.Enabled = true;
			}
		}

		public IntPtr Hwnd
		{
			get { return handle == null ? IntPtr.Zero : handle.Handle; }
		}

		protected virtual void WndProc(ref Message m)
		{
		}

		private static IntPtr Deliver(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref int handled)
		{
			MessageWindow target;
			lock (windows)
				target = (MessageWindow)windows[hwnd];
			if (target == null)
				return IntPtr.Zero;
			handled = 1;
			Message m = Message.Create(hwnd, msg, wParam, lParam);
			try
			{
				target.WndProc(ref m);
			}
			catch (Exception e)
			{
				// An exception must not unwind through the native dispatcher; it goes where WinForms
				// reports exceptions of its own message handlers.
				Application.OnThreadException(e);
			}
			return m.Result;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (handle == null)
				return;
			IntPtr hwnd = handle.Handle;
			lock (windows)
				windows.Remove(hwnd);
			RegisterWindow(hwnd, 0);
			// Mono's DestroyWindow takes every NativeWindow for a control's and fails on this one; the
			// handle is let go instead (the hidden window goes with the process).
			handle.ReleaseHandle();
			handle = null;
		}
	}
}
