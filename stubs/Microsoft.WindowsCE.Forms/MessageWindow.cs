// Stand-in for the .NET Compact Framework assembly Microsoft.WindowsCE.Forms (see stubs/README in the root README).
using System;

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
		public IntPtr Hwnd { get { return IntPtr.Zero; } }
		protected virtual void WndProc(ref Message m) { }
		public void Dispose() { }
	}
}
