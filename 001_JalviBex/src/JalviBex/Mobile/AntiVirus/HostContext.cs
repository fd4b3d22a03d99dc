using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using JalviBex.Common.PInvokeLibrary;
using Device;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The program's context: creates and holds its parts (settings, licence, definitions,
	/// infections, activity log, views, the engine's windows and the features), connects them
	/// and runs the actions the forms ask for. One per process.
	/// </summary>
	public class HostContext
	{
		/// <summary>
		/// Title of the window the updater finds and reports to.
		/// </summary>
		public const string MainWindowName = "JalviBexAntiVirus";

		/// <summary>
		/// Title of the updater's window.
		/// </summary>
		public const string UpdaterWindowName = "JalviBexAntiVirusUpdater";

		private const int WM_UPDATE_DONE = 0x401;
		private const int WM_UPDATE_CANCELLED = 0x402;
		private const int WM_UPDATE_FAILED = 0x403;
		private const int WM_DATABASE_READY = 0x404;
		private const int WM_SETTINGS_CHANGED = 0x407;
		private const int WM_UPDATER_REPLY = 0x408;
		private const int WM_UPDATER_SHOW = 0x409;

		private static HostContext current;

		private Settings settings;
		private License license;
		private Definitions definitions;
		private InfectionRegister infections;
		private ActivityLog activityLog;
		private ViewManager views;
		private ScannerWindow scanner;
		private NativeInfoWindow nativeInfo;
		private UpdaterLink updaterLink;
		private ArrayList features = new ArrayList();
		private bool protectionStarted;
		private bool exiting;
		private EventHandler stateChanged;

		public HostContext(string[] args, DefaultSettings defaults)
		{
			string path = GetRegistryPath();
			this.settings = new Settings(path, defaults);
			this.license = new License(path, this.settings);
			this.activityLog = new ActivityLog(AppPaths.GetInstallFolder() + "\\activity.log");
			this.infections = new InfectionRegister(this, AppPaths.GetInstallFolder());
			this.views = new ViewManager(this);
			this.scanner = new ScannerWindow(this);
			this.nativeInfo = new NativeInfoWindow(this);
			this.definitions = new Definitions(path, this);
			this.updaterLink = new UpdaterLink(this);
			this.settings.AddChanged(new EventHandler(this.OnSettingsChanged));
			this.license.AddChanged(new EventHandler(this.OnLicenseChanged));
			this.StartFeatures();
			MessagePump.AddExitHandler(new EventHandler(this.OnShutdown));
			current = this;
		}

		/// <summary>
		/// The context of this process once it is made, until it shuts down (the main window is made
		/// from it).
		/// </summary>
		public static HostContext GetCurrent()
		{
			return current;
		}

		/// <summary>
		/// The program's registry key (HKLM), shared with the updater. It mirrors the install
		/// folder's last two parts: Software\vendor\product.
		/// </summary>
		public static string GetRegistryPath()
		{
			string[] parts = AppPaths.GetInstallFolder().Split('\\');
			return "Software\\" + parts[parts.Length - 2] + "\\" + parts[parts.Length - 1];
		}

		/// <summary>
		/// The start gate: the licence terms are shown until they are accepted once. No shipped
		/// terms file means nothing to accept.
		/// </summary>
		public static bool AcceptLicenseTerms()
		{
			uint accepted = 0;
			if (RegistryStore.GetValue(RegistryStore.RootKey, GetRegistryPath(), "TermsAccepted", ref accepted) && accepted == 1)
			{
				return true;
			}
			using (AboutForm terms = new AboutForm(null))
			{
				if (terms.IsDisposed)
				{
					return true;
				}
				if (terms.ShowDialog() != DialogResult.Yes)
				{
					return false;
				}
			}
			RegistryStore.SetValue(RegistryStore.RootKey, GetRegistryPath(), "TermsAccepted", (uint)1);
			RegistryStore.Flush(RegistryStore.RootKey);
			return true;
		}

		public InfectionRegister GetInfections() { return this.infections; }
		public Settings GetSettings() { return this.settings; }
		public License GetLicense() { return this.license; }
		public ViewManager GetViews() { return this.views; }
		public ScannerWindow GetScanner() { return this.scanner; }
		public ActivityLog GetActivityLog() { return this.activityLog; }
		public Definitions GetDefinitions() { return this.definitions; }

		/// <summary>
		/// Ready once the engine's info window is registered, until exit begins.
		/// </summary>
		public bool IsReady()
		{
			return !this.exiting && this.nativeInfo.IsReady();
		}

		public bool CanActivate()
		{
			return File.Exists(AppPaths.GetUpdaterFileName());
		}

		public bool CanUpdate()
		{
			return this.license.GetLicenseState() != LicenseState.NotActivated && File.Exists(AppPaths.GetUpdaterFileName());
		}

		public void AddStateChanged(EventHandler handler) { this.stateChanged += handler; }
		public void RemoveStateChanged(EventHandler handler) { this.stateChanged -= handler; }

		public void ShowMainWindow() { this.views.Open(FeatureId.Main, null); }
		public void ShowInfectedFiles() { this.views.Open(FeatureId.InfectedFiles, null); }
		public void ShowDetails(uint id) { this.views.Open(FeatureId.InfectedFileDetails, new object[] { id }); }
		public void ShowNotScannedFiles(ArrayList files) { this.views.Open(FeatureId.NotScannedFiles, new object[] { files }); }
		public void ShowNotScannedFileDetails(string path) { this.views.Open(FeatureId.NotScannedFileDetails, new object[] { path }); }
		public void ShowAbout() { this.views.Open(FeatureId.About, null); }
		public void ShowSettings() { this.views.Open(FeatureId.Settings, null); }
		public void ShowSubscription() { SubscriptionInfo.StartPurchase(this); }
		public void CancelSubscription() { SubscriptionInfo.StartCancel(this); }

		/// <summary>
		/// A full scan runs as a manual scan feature; it stops itself when its view closes.
		/// </summary>
		public void ScanAll()
		{
			FeatureBase scan = new ManualScanFeature(this);
			if (!scan.Start())
			{
				scan.Stop();
			}
		}

		/// <summary>
		/// Starts the updater for an activation run (true) or an update run (false).
		/// </summary>
		public void Activate(bool activation)
		{
			this.StartUpdater(activation);
		}

		public void Update(bool activation)
		{
			this.StartUpdater(activation);
		}

		/// <summary>
		/// A hot key brings the main window forward.
		/// </summary>
		public bool HandleHotKey(ref Microsoft.WindowsCE.Forms.Message m)
		{
			this.ShowMainWindow();
			return true;
		}

		public bool ConfirmExit()
		{
			return this.views.ShowMessageBox(Resources.GetString("M.ConfirmExit"), null, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
		}

		/// <summary>
		/// Ends the message loop; the engine is closed by the pump's exit handler.
		/// </summary>
		public void Exit()
		{
			this.exiting = true;
			this.RaiseStateChanged();
			MessagePump.Exit();
		}

		private void OnShutdown(object sender, EventArgs e)
		{
			this.exiting = true;
			if (current == this)
			{
				current = null;
			}
			this.views.CloseAll();
			this.StopFeatures();
			this.updaterLink.Dispose();
			this.nativeInfo.Close();
			this.scanner.Close();
		}

		/// <summary>
		/// Real-time protection on starts the basic protection (with its real-time scan feature),
		/// off starts the disabled feature.
		/// </summary>
		private void StartFeatures()
		{
			this.protectionStarted = this.settings.IsRealTimeEnabled();
			FeatureBase feature = this.protectionStarted ? new BasicProtectionFeature(this) : new DisabledFeature(this);
			feature.AddStartupFeature();
			this.features.Add(feature);
			this.features.AddRange(feature.GetFeatures());
			foreach (FeatureBase started in this.features)
			{
				started.Start();
			}
		}

		private void StopFeatures()
		{
			foreach (FeatureBase started in this.features)
			{
				started.Stop();
			}
			this.features.Clear();
		}

		private void OnSettingsChanged(object sender, EventArgs e)
		{
			if (this.exiting)
			{
				return;
			}
			if (this.settings.IsRealTimeEnabled() != this.protectionStarted)
			{
				this.StopFeatures();
				this.StartFeatures();
			}
			this.scanner.RealTimeScanningEnabled = this.settings.IsRealTimeEnabled();
		}

		private void OnLicenseChanged(object sender, EventArgs e)
		{
			this.RaiseStateChanged();
		}

		private void RaiseStateChanged()
		{
			EventHandler handler = this.stateChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// A running updater is brought to the front instead of starting a second one.
		/// </summary>
		private void StartUpdater(bool activation)
		{
			IntPtr running = Winuser.FindWindow(null, UpdaterWindowName);
			if (running != IntPtr.Zero)
			{
				Winuser.PostMessage(running, WM_UPDATER_SHOW, 0, 0);
				return;
			}
			string commandLine = (activation ? "activate " : "") + "interactive target=" + MainWindowName;
			Winbase.ProcessInfo process = new Winbase.ProcessInfo();
			if (Winbase.CreateProcess(AppPaths.GetUpdaterFileName(), commandLine, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, process) == 0)
			{
				this.views.ShowMessageBox(Resources.GetString("M.Error.StartingUpdaterFailed"), null, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
				return;
			}
			Winbase.CloseHandle(process.hThread);
			Winbase.CloseHandle(process.hProcess);
		}

		/// <summary>
		/// The updater's reports: results re-read what it stored (last update, licence,
		/// definitions) and refresh the menus; a downloaded database is installed and answered.
		/// </summary>
		private bool HandleUpdaterMessage(int msg)
		{
			switch (msg)
			{
				case WM_UPDATE_DONE:
				case WM_UPDATE_CANCELLED:
				case WM_UPDATE_FAILED:
				case WM_SETTINGS_CHANGED:
					this.settings.Reload();
					this.license.Reload();
					this.definitions.Reload();
					this.RaiseStateChanged();
					return true;
				case WM_DATABASE_READY:
					bool installed = this.scanner.UpdateDatabase(AppPaths.GetInstallFolder() + "\\fsavppc.upd", this.settings.GetEngineDatabaseFolder(), this.settings.GetEngineTempFolder());
					Winuser.PostMessage(Winuser.FindWindow(null, UpdaterWindowName), WM_UPDATER_REPLY, installed ? 1u : 0u, 0);
					this.definitions.Reload();
					return true;
			}
			return false;
		}

		/// <summary>
		/// The window the updater finds by its title and reports to.
		/// </summary>
		private class UpdaterLink : MessageWindow
		{
			private HostContext engine;

			public UpdaterLink(HostContext engine)
			{
				this.engine = engine;
				Winuser.SetWindowText(this.Hwnd, MainWindowName);
			}

			protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
			{
				if (!this.engine.HandleUpdaterMessage(m.Msg))
				{
					base.WndProc(ref m);
				}
			}
		}
	}
}
