using System;
using System.Collections;
using System.Windows.Forms;
using Device;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Opens and closes the program's forms by FeatureId (one open form per id) and shows its
	/// message boxes.
	/// </summary>
	public class ViewManager
	{
		private HostContext engine;
		private Hashtable openForms = new Hashtable();

		public ViewManager(HostContext engine)
		{
			this.engine = engine;
		}

		/// <summary>
		/// A null caption shows the application title. The control that had the focus gets it back
		/// when the box closes, as on the device.
		/// </summary>
		public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			if (caption == null)
			{
				caption = Resources.GetString("ApplicationTitle");
			}
			Control focused = null;
			foreach (BaseForm form in openForms.Values)
			{
				if (form.ContainsFocus)
				{
					focused = form.ActiveControl;
				}
			}
			DialogResult result = MessageBox.Show(text, caption, buttons, icon, defaultButton);
			if (focused != null)
			{
				focused.Focus();
			}
			return result;
		}

		public void Open(FeatureId id, object[] args)
		{
			Open(id, args, null);
		}

		/// <summary>
		/// An open form of the id is brought to the front when no arguments are given, else
		/// replaced. closedHandler runs when the form closes. False when the form could not be
		/// made or closed itself while being made.
		/// </summary>
		public bool Open(FeatureId id, object[] args, EventHandler closedHandler)
		{
			BaseForm form = (BaseForm)openForms[id];
			if (form != null && args == null)
			{
				if (closedHandler != null)
				{
					form.Closed += closedHandler;
				}
				BringToFront(form);
				return true;
			}
			if (form != null)
			{
				form.Close();
			}
			try
			{
				form = CreateForm(id, args);
			}
			catch (Exception)
			{
				return false;
			}
			if (form.IsDisposed)
			{
				return false;
			}
			Register(form);
			if (closedHandler != null)
			{
				form.Closed += closedHandler;
			}
			BringToFront(form);
			return true;
		}

		/// <summary>
		/// Takes a form made elsewhere (the main window) under its Kind, until it closes or is disposed.
		/// </summary>
		public void Register(BaseForm form)
		{
			openForms[form.Kind] = form;
			form.Closed += new EventHandler(OnFormClosed);
			form.Disposed += new EventHandler(OnFormClosed);
		}

		public void Close(FeatureId id)
		{
			BaseForm form = (BaseForm)openForms[id];
			if (form != null)
			{
				form.Close();
			}
		}

		/// <summary>
		/// Closes every open form; the program is ending.
		/// </summary>
		public void CloseAll()
		{
			foreach (BaseForm form in new ArrayList(openForms.Values))
			{
				form.Close();
			}
		}

		private BaseForm CreateForm(FeatureId id, object[] args)
		{
			switch (id)
			{
				case FeatureId.Main:
					return new MainForm(engine);
				case FeatureId.ScanProgress:
					return new ScanProgressForm(engine);
				case FeatureId.InfectedFiles:
					return new InfectedFilesForm(engine);
				case FeatureId.InfectedFileDetails:
					return new InfectedFileDetailsForm(engine, (uint)args[0]);
				case FeatureId.NotScannedFiles:
					return new NotScannedFilesForm(engine, (ArrayList)args[0]);
				case FeatureId.NotScannedFileDetails:
					return new NotScannedFileDetailsForm(engine, (string)args[0]);
				case FeatureId.About:
					return new AboutForm(engine);
				case FeatureId.Settings:
					return new SettingsForm(engine);
				case FeatureId.Notification:
					return new AlertForm((MessageBoxIcon)args[0], (MessageBoxButtons)args[1], (string)args[2], (string)args[3], (ScanCallback)args[4]);
				default:
					throw new ArgumentException(id.ToString());
			}
		}

		private static void BringToFront(Form form)
		{
			form.Show();
			form.BringToFront();
			form.Activate();
		}

		private void OnFormClosed(object sender, EventArgs e)
		{
			BaseForm form = (BaseForm)sender;
			if (openForms[form.Kind] == form)
			{
				openForms.Remove(form.Kind);
			}
		}
	}
}
