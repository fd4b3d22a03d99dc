/*
 * An abstract form base whose subclasses report a FeatureId through Kind. GetCapturedHandle
 * briefly takes mouse capture to read the form's native window handle from GetCapture.
 */
using System;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus
{
	public abstract class BaseForm : Form
	{
		public abstract FeatureId Kind { get; }

		public nint GetCapturedHandle()
		{
			this.Capture = true;
			nint handle = JalviBex.Common.PInvokeLibrary.Winuser.GetCapture();
			this.Capture = false;
			return handle;
		}

		public BaseForm()
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	}
}
