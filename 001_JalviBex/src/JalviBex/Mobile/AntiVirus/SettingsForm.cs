/*
 * Shows one check box for real-time scanning, filled from the host's Settings when the form is
 * built, with Done and Cancel on the soft-key menu. Done compares the box with the stored setting.
 * Only when they differ does it write the new value and call ApplySettings, then it closes. Cancel
 * closes without touching Settings.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Device;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The settings view: the real-time scanning setting, applied when Done is chosen.
	/// </summary>
	public class SettingsForm : BaseForm
	{
		/// <summary>
		/// Supplies the Settings that are read here and written again on Done.
		/// </summary>
		private HostContext engine;
		private MainMenu mainMenu;
		private MenuItem doneMenuItem;
		private MenuItem cancelMenuItem;
		private CheckBox realTimeCheckBox;

		public override FeatureId Kind
		{
			get { return FeatureId.Settings; }
		}

		public SettingsForm(HostContext engine)
		{
			this.engine = engine;
			this.realTimeCheckBox = new CheckBox();
			this.realTimeCheckBox.Parent = this;
			// Sits below the title band drawn by DisplayHelper, at its height plus 8 scaled
			// pixels, and is inset 4 scaled pixels on each side.
			this.realTimeCheckBox.Bounds = new Rectangle(LabelPainter.ScaleX(4), DisplayHelper.Height + LabelPainter.ScaleY(8), this.ClientSize.Width - LabelPainter.ScaleX(8), LabelPainter.ScaleY(24));
			this.realTimeCheckBox.Text = Resources.GetString("F.Settings.RealTimeScanning");
			// The setting is read only once, so the box does not follow later changes.
			this.realTimeCheckBox.Checked = engine.GetSettings().IsRealTimeEnabled();
			this.doneMenuItem = new MenuItem();
			this.doneMenuItem.Text = Resources.GetString("SP.Menu.Done");
			this.doneMenuItem.Click += new EventHandler(this.OnDoneClick);
			this.cancelMenuItem = new MenuItem();
			this.cancelMenuItem.Text = Resources.GetString("B.Cancel");
			this.cancelMenuItem.Click += new EventHandler(this.OnCancelClick);
			this.mainMenu = new MainMenu();
			this.mainMenu.MenuItems.Add(this.doneMenuItem);
			this.mainMenu.MenuItems.Add(this.cancelMenuItem);
			// Done must stay as item 0 and Cancel as item 1, because callers press the items by
			// position.
			this.Menu = this.mainMenu;
			this.Text = Resources.GetString("ApplicationTitle");
			this.Paint += new PaintEventHandler(this.OnFormPaint);
		}

		private void OnFormPaint(object sender, PaintEventArgs e)
		{
			DisplayHelper.DrawTitle(e.Graphics, Resources.GetString("F.Main.MI.Settings"));
		}

		/// <summary>
		/// A changed setting is stored and applied; an unchanged one is left alone.
		/// </summary>
		private void OnDoneClick(object sender, EventArgs e)
		{
			Settings settings = this.engine.GetSettings();
			// Pressing Done with the box unchanged neither stores the value nor reapplies it; the
			// form only closes.
			if (settings.IsRealTimeEnabled() != this.realTimeCheckBox.Checked)
			{
				settings.SetRealTimeEnabled(this.realTimeCheckBox.Checked);
				settings.ApplySettings();
			}
			this.Close();
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			this.Close();
		}
	}
}
