/*
 * Shows a message box for the caller and reports which button the user pressed through the Result
 * event. The constructor stores the text, caption, icon and buttons, and it wires up a
 * one-millisecond timer that starts out disabled. OnLoad enables the timer, so MessageBox.Show
 * runs from the timer tick after loading has finished, not inside the load handler. The tick stops
 * the timer, shows the box, and then Finish passes the DialogResult to the handlers in a
 * StatusEventArgs and closes the form.
 */
using System;
using System.Windows.Forms;
using StreamEncryption;

namespace Device
{
	public class AlertForm : JalviBex.Mobile.AntiVirus.BaseForm
	{
		private ScanCallback resultHandler;

		private string message;

		private MessageBoxIcon icon;

		private MessageBoxButtons buttons;

		private string caption;

		private Timer showTimer;

		public event ScanCallback Result
		{
			add
			{
				resultHandler += value;
			}
			remove
			{
				resultHandler -= value;
			}
		}

		public override JalviBex.Mobile.AntiVirus.FeatureId Kind
		{
			get { return JalviBex.Mobile.AntiVirus.FeatureId.Notification; }
		}

		public AlertForm(MessageBoxIcon icon, MessageBoxButtons buttons, string message, string caption, ScanCallback callback)
		{
			this.icon = icon;
			this.buttons = buttons;
			this.message = message;
			// The constructor's callback becomes the first handler, and Result can add or remove
			// others later.
			resultHandler = callback;
			Text = Resources.GetString("ApplicationTitle");
			this.caption = caption;
			showTimer = new Timer();
			showTimer.Interval = 1;
			showTimer.Enabled = false;
			showTimer.Tick += new EventHandler(this.OnShowTimerTick);
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				showTimer.Dispose();
			}
			base.Dispose(disposing);
		}
		protected override void OnLoad(EventArgs e)
		{
			showTimer.Enabled = true;
			base.OnLoad(e);
		}

		private void OnShowTimerTick(object sender, EventArgs e)
		{
			// MessageBox.Show runs a modal message loop, so a timer that was still enabled could
			// tick again and open a second box.
			showTimer.Enabled = false;
			System.Windows.Forms.DialogResult result = MessageBox.Show(message, caption, buttons, icon, MessageBoxDefaultButton.Button1);
			this.Finish(result);
		}
		private void Finish(System.Windows.Forms.DialogResult result)
		{
			if (resultHandler != null)
			{
				resultHandler(this, new StatusEventArgs(result));
			}
			this.Close();
		}
	}
}
