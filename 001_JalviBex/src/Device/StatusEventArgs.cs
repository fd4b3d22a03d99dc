/*
 * Carries to Result handlers the DialogResult from the message box that AlertForm showed.
 */
using System;
using System.Windows.Forms;

namespace Device
{
	public class StatusEventArgs : EventArgs
	{
		private System.Windows.Forms.DialogResult result;
		public System.Windows.Forms.DialogResult Result
		{
			get
			{
				return result;
			}
		}

		public StatusEventArgs(System.Windows.Forms.DialogResult result)
		{
			this.result = result;
		}
	}
}
