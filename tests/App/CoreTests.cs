/*
 * xUnit tests for the program core: the start in Program.Initialize, the main screen's menu and
 * rows, licence and definitions state, the settings view, the message filter, the updater's
 * messages and exit. Every case is set up by writing values under HostContext's registry path and
 * by creating or removing the updater file. The constructor calls Dispose first, so each test
 * begins with none of the listed values and no updater file. The constructor also installs
 * Fixture.KeyTable as the string table, so texts are compared with their keys until Initialize
 * loads the real strings.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Device;
using JalviBex.Common.PInvokeLibrary;
using JalviBex.Mobile.AntiVirus;
using Xunit;
using Status = JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPluginV1.SubscriptionStatus;

// The program core (jobs M1, M2, M9, M10, M14 and the main program's side of M12): Program's start, the main screen's
// rules, the settings view, exit, hot key and the updater's messages, through HostContext and the registry it keeps.
public class CoreTests : IDisposable
{
	/// <summary>
	/// Every registry value a test may store. Dispose deletes exactly these, so a new value used by
	/// a test must be added here or it carries over into later tests.
	/// </summary>
	static readonly string[] Values = { "Reboot", "TermsAccepted", "LicenseState", "ActivationDone", "ServiceState", "ExpiryDate", "LastUpdateDate", "RealTimeScanning" };

	public CoreTests()
	{
		Resources.ResourceManager = new Fixture.KeyTable();
		Directory.CreateDirectory( AppPaths.GetInstallFolder() );
		// Clears anything left by an earlier run before this test starts.
		Dispose();
	}

	public void Dispose()
	{
		foreach ( string name in Values ) RegistryStore.DeleteValue( RegistryStore.RootKey, HostContext.GetRegistryPath(), name );
		File.Delete( AppPaths.GetUpdaterFileName() );
	}

	/// <summary>
	/// Flags and states are stored as uint, and dates as invariant-culture strings.
	/// </summary>
	static void Store( string name, object value ) { RegistryStore.SetValue( RegistryStore.RootKey, HostContext.GetRegistryPath(), name, value ); }

	static HostContext Engine() { return Fixture.Engine(); }

	/// <summary>
	/// Runs the message loop until done returns true or 2000 ms pass; a timeout then shows up as
	/// the failing assert that follows.
	/// </summary>
	static void Pump( Func<bool> done ) { Fixture.Pump( done, 2000 ); }

	static bool Initialize()
	{
		// Initialize is private and static, so it is reached by reflection with an empty argument
		// array; its bool is whether the start succeeded.
		return (bool) typeof( HostMessageFilter ).Assembly.GetType( "JalviBex.Mobile.AntiVirus.Program" )
			.GetMethod( "Initialize", BindingFlags.NonPublic | BindingFlags.Static ).Invoke( null, new object[] { new string[0] } );
	}

	[Fact]
	public void StartLoadsTheStringsClearsAPastRebootAndMakesTheContext()
	{
		// Reboot is stored first so the test can see the start delete it; TermsAccepted is set so
		// the licence step does not stop the start.
		Store( "Reboot", 1u );
		Store( "TermsAccepted", 1u );
		Assert.True( Initialize() );
		Assert.Equal( "Scan all", Resources.GetString( "F.Main.MI.ScanAll" ) );
		uint reboot = 0;
		// GetValue returns false when the value is absent.
		Assert.False( RegistryStore.GetValue( RegistryStore.RootKey, HostContext.GetRegistryPath(), "Reboot", ref reboot ) );
		Assert.NotNull( HostContext.GetCurrent() );
	}

	[Fact]
	public void DeclinedLicenceTermsStopTheStart()
	{
		// A terms file must exist for the terms dialog to offer No.
		File.WriteAllText( AppPaths.GetInstallFolder() + "\\" + AppPaths.GetLicenseTermsFileName(), "Terms" );
		Timer answer = new Timer { Interval = 200 };
		// The timer ticks inside the dialog's modal loop and answers No. ToArray takes a copy
		// because setting DialogResult closes forms while OpenForms is being read.
		answer.Tick += delegate { foreach ( AboutForm terms in Application.OpenForms.OfType<AboutForm>().ToArray() ) terms.DialogResult = DialogResult.No; };
		answer.Start();
		try { Assert.False( HostContext.AcceptLicenseTerms() ); }
		finally { answer.Dispose(); File.Delete( AppPaths.GetInstallFolder() + "\\" + AppPaths.GetLicenseTermsFileName() ); }
		uint accepted = 0;
		// Declining leaves TermsAccepted unset.
		Assert.False( RegistryStore.GetValue( RegistryStore.RootKey, HostContext.GetRegistryPath(), "TermsAccepted", ref accepted ) );
	}

	// Soft key and Update item: activation before the licence (enabled only with the updater installed), scan and
	// update after it. Before activation the updates row shows no date, whatever the definitions say.
	[Theory]
	[InlineData( false, false, "F.Main.B.Activate", false, "F.Main.MI.ScanAll", "F.Main.NotUpdated" )]
	[InlineData( false, true, "F.Main.B.Activate", true, "F.Main.MI.ScanAll", "F.Main.NotUpdated" )]
	[InlineData( true, true, "F.Main.MI.ScanAll", true, "F.Main.MI.Update", "F.Main.LastUpdateDateTime" )]
	public void MenuAndUpdatesRowFollowLicenceAndUpdater( bool activated, bool updaterInstalled, string mainKey, bool mainEnabled, string scanKey, string updatesKey )
	{
		// ActivationDone together with a Valid server state is what counts as activated.
		if ( activated ) { Store( "ActivationDone", 1u ); Store( "ServiceState", (uint) Status.Valid ); }
		if ( updaterInstalled ) File.WriteAllText( AppPaths.GetUpdaterFileName(), "" );
		// A fresh date is stored in every case, so NotUpdated in the first two cases comes from
		// the missing activation and not from a missing date.
		Store( "LastUpdateDate", DateTime.UtcNow.ToString( CultureInfo.InvariantCulture ) );
		HostContext engine = Engine();
		using ( MainForm form = new MainForm( engine ) )
		{
			form.Show();
			Application.DoEvents();
			MenuItem main = form.Menu.MenuItems[0], scan = form.Menu.MenuItems[1].MenuItems[0];
			Assert.Equal( new object[] { mainKey, scanKey }, new object[] { main.Text, scan.Text } );
			// Before activation this checks the Activate key; after it, the Update item in the
			// second menu.
			Assert.Equal( mainEnabled, activated ? scan.Enabled : main.Enabled );
			Assert.True( form.Menu.MenuItems[1].Enabled );
			// Row 1 is the updates row; with the key table its subtitle is the key itself.
			Assert.Equal( updatesKey, ( (FileListItem) form.Controls.OfType<FileListView>().Single().Items[1] ).Subtitle );
		}
	}

	[Theory]
	[InlineData( null, DefinitionStatus.NotUpdated )]
	[InlineData( -1, DefinitionStatus.UpToDate )]
	[InlineData( -10, DefinitionStatus.PossiblyObsolete )]
	public void DefinitionsStatusFollowsTheLastUpdateWhileTheEngineRuns( int? days, DefinitionStatus expected )
	{
		// With no stored date the status is NotUpdated; one day old is UpToDate and ten days is
		// PossiblyObsolete.
		if ( days.HasValue ) Store( "LastUpdateDate", DateTime.UtcNow.AddDays( days.Value ).ToString( CultureInfo.InvariantCulture ) );
		int total;
		Assert.Equal( expected, Engine().GetDefinitions().GetVirusDefinitionsStatus( out total ) );
	}

	// The program's cancellation, the updater's granted activation and the server's last state, and the expiry date.
	[Theory]
	[InlineData( false, false, Status.Subscribed, 100, Status.NotActivated, SubscriptionState.Valid )]
	[InlineData( false, true, Status.Undefined, 100, Status.NotActivated, SubscriptionState.Valid )]
	[InlineData( false, true, Status.Expired, 100, Status.Expired, SubscriptionState.Expired )]
	[InlineData( true, true, Status.Subscribed, null, Status.Resigned, SubscriptionState.Expired )]
	public void LicenceComesFromWhatIsStored( bool cancelled, bool activated, Status server, int? days, Status expected, SubscriptionState expectedSubscription )
	{
		// A stored cancellation wins as Resigned. Without ActivationDone, or with an Undefined
		// server state, the licence is NotActivated. An Expired server state passes through, and a
		// missing expiry date means the subscription is Expired.
		if ( cancelled ) Store( "LicenseState", (uint) Status.Resigned );
		if ( activated ) Store( "ActivationDone", 1u );
		Store( "ServiceState", (uint) server );
		if ( days.HasValue ) Store( "ExpiryDate", DateTime.UtcNow.AddDays( days.Value ).ToString( CultureInfo.InvariantCulture ) );
		License license = Engine().GetLicense();
		DateTime expires;
		Assert.Equal( expected, license.GetLicenseState() );
		Assert.Equal( expectedSubscription, license.GetSubscriptionState( out expires ) );
	}

	[Fact]
	public void SettingsViewAppliesTheRealTimeSetting()
	{
		HostContext engine = Engine();
		// Starting from enabled makes unchecking the box a real change, so ApplySettings runs.
		engine.GetSettings().SetRealTimeEnabled( true );
		engine.GetSettings().ApplySettings();
		using ( MainForm main = new MainForm( engine ) )
		{
			main.Show();
			Application.DoEvents();
			engine.ShowSettings();
			SettingsForm form = Application.OpenForms.OfType<SettingsForm>().Single();
			form.Controls.OfType<CheckBox>().Single().Checked = false;
			form.Menu.MenuItems[0].PerformClick();
			// Afterwards the stored setting is off, the scanner's real-time scanning is off and
			// the form has closed.
			Assert.Equal( new[] { false, false, false }, new[] { engine.GetSettings().IsRealTimeEnabled(), engine.GetScanner().RealTimeScanningEnabled, form.Visible } );
			// The main screen's first row follows at once.
			Assert.StartsWith( "F.Main.RealTimeScanningIsDisabled", ( (FileListItem) main.Controls.OfType<FileListView>().Single().Items[0] ).Tag );
		}
	}

	[Fact]
	public void HotKeyAndBringToFrontShowTheMainWindow()
	{
		HostMessageFilter filter = new HostMessageFilter( Engine() );
		// A message the filter does not take: it returns false and opens no main window.
		Microsoft.WindowsCE.Forms.Message other = Microsoft.WindowsCE.Forms.Message.Create( IntPtr.Zero, 0x3FF, IntPtr.Zero, IntPtr.Zero );
		Assert.False( filter.ProcessMessage( ref other ) );
		Assert.Empty( Application.OpenForms.OfType<MainForm>() );
		// Both messages are handled. Single after the second one shows that it reuses the window
		// from the first rather than opening another.
		foreach ( int msg in new[] { 786, 0x8001 } )
		{
			Microsoft.WindowsCE.Forms.Message m = Microsoft.WindowsCE.Forms.Message.Create( IntPtr.Zero, msg, IntPtr.Zero, IntPtr.Zero );
			Assert.True( filter.ProcessMessage( ref m ) );
			Assert.Single( Application.OpenForms.OfType<MainForm>() );
		}
		// Closes the window so later tests do not find it.
		Application.OpenForms.OfType<MainForm>().Single().Close();
	}

	[Fact]
	public void UpdaterResultRefreshesDefinitionsAndLicence()
	{
		HostContext engine = Engine();
		int definitions = 0, licence = 0, menus = 0;
		EventHandler d = delegate { definitions++; }, l = delegate { licence++; }, s = delegate { menus++; };
		engine.GetDefinitions().VirusDefinitionsStatusChanged += d;
		engine.GetLicense().AddChanged( l );
		engine.AddStateChanged( s );
		IntPtr main = Winuser.FindWindow( null, HostContext.MainWindowName );
		Assert.NotEqual( IntPtr.Zero, main );
		// Posts to the main window, found by its name, the message the updater sends with a
		// result.
		Winuser.PostMessage( main, 0x401, 1, 0 );
		Pump( () => menus > 0 );
		// The handlers are removed before the asserts so they do not outlive the test.
		engine.GetDefinitions().VirusDefinitionsStatusChanged -= d;
		engine.GetLicense().RemoveChanged( l );
		engine.RemoveStateChanged( s );
		// Definitions and licence each change exactly once, while the state may change more often.
		Assert.Equal( new[] { 1, 1 }, new[] { definitions, licence } );
		Assert.True( menus >= 1 );
	}

	// The updater's window as the main program finds it by name; keeps the answer it gets and whether it was shown.
	class UpdaterWindow : Microsoft.WindowsCE.Forms.MessageWindow
	{
		/// <summary>
		/// Stays -1 until the message carrying the answer in WParam arrives.
		/// </summary>
		public int Reply = -1;
		public bool Shown;
		/// <summary>
		/// Takes the updater's window name, so the main program's FindWindow locates this window.
		/// </summary>
		public UpdaterWindow() { Winuser.SetWindowText( Hwnd, HostContext.UpdaterWindowName ); }
		protected override void WndProc( ref Microsoft.WindowsCE.Forms.Message m ) { if ( m.Msg == 0x408 ) Reply = (int) m.WParam; Shown |= m.Msg == 0x409; }
	}

	[Fact]
	public void ActivateWhileTheUpdaterRunsShowsItInsteadOfStartingAnother()
	{
		// The updater file must exist for Activate to go ahead.
		File.WriteAllText( AppPaths.GetUpdaterFileName(), "" );
		using ( UpdaterWindow updater = new UpdaterWindow() )
		{
			// With an updater window already present, Activate asks that window to show itself
			// rather than starting another updater.
			Engine().Activate( true );
			Pump( () => updater.Shown );
			Assert.True( updater.Shown );
		}
	}

	[Fact]
	public void DownloadedDatabaseIsInstalledAndAnswered()
	{
		HostContext engine = Engine();
		string installed = AppPaths.GetInstallFolder() + "\\fsavppc.dat", update = AppPaths.GetInstallFolder() + "\\fsavppc.upd";
		// The .upd copy of the installed .dat plays the downloaded database. The posted message
		// makes the program install it and answer the updater window, where 1 is the reply and the
		// scanner is initialized afterwards.
		File.Copy( installed, update, true );
		using ( UpdaterWindow updater = new UpdaterWindow() )
		{
			Winuser.PostMessage( Winuser.FindWindow( null, HostContext.MainWindowName ), 0x404, 0, 0 );
			Pump( () => updater.Reply >= 0 );
			Assert.Equal( 1, updater.Reply );
		}
		Assert.True( engine.GetScanner().IsInitialized() );
	}

	[Fact]
	public void ExitEndsTheLoopAndClosesTheContext()
	{
		HostContext engine = Engine();
		Timer exit = new Timer { Interval = 300 };
		// RunWithForm blocks until the loop ends, so Exit has to come from a timer; Stop runs
		// first so it fires only once.
		exit.Tick += delegate { exit.Stop(); engine.Exit(); };
		exit.Start();
		MessagePump.RunWithForm( new MainWindow() );
		exit.Dispose();
		// After the loop the context is no longer ready and is no longer current.
		Assert.False( engine.IsReady() );
		Assert.Null( HostContext.GetCurrent() );
	}
}
