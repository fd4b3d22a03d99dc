/*
 * Exercises the scanning core against a temporary folder that each test gets for itself. It covers
 * the infection register as it is read from and written to disk, its quarantine, release and
 * delete actions, the activity log's kind marks, and alert buttons and icons. It also runs whole
 * scans through the HostContext's scanner, with callbacks that collect file names and statuses.
 * Most tests write files that contain signature text, run one operation, and then inspect the
 * files, the register entries and the log lines. Where the classes expose no accessor, private
 * fields and methods are reached through reflection. Dispose removes the folder and resets the
 * install-folder register, so entries from one test do not carry into the next.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Device;
using JalviBex.Common.PInvokeLibrary;
using JalviBex.Mobile.AntiVirus;
using Xunit;

// The scanning core (jobs M4, M6, M11, M15, row 0 of M3): infection register, its actions, activity log, alert kinds, and
// ScannerWindow on the program's context with the fssce and coredll stand-ins.
public class ScanTests : IDisposable
{
	/// <summary>
	/// The folder name includes a new GUID. xUnit creates a new class instance for every test, so
	/// no two tests share files.
	/// </summary>
	readonly string folder = Path.Combine( Path.GetTempPath(), "scan" + Guid.NewGuid().ToString( "N" ) );

	public ScanTests()
	{
		Directory.CreateDirectory( folder );
		// Alert and form texts are looked up in the common string table of the engine's assembly.
		// The main-screen test compares row subtitles against strings from this table.
		Resources.ResourceManager = new System.Resources.ResourceManager( "JalviBex.Mobile.AntiVirus.Resource.Common.strings", typeof( HostContext ).Assembly );
	}

	public void Dispose()
	{
		// The delete is recursive, so it also removes the Quarantine subfolder that the register
		// actions create.
		Directory.Delete( folder, true );
		// With no current context there is no install-folder register to reset, so only the
		// temporary folder is cleaned.
		if ( HostContext.GetCurrent() == null ) return;
		// Deleting infected.dat and then reloading leaves the context's in-memory register as
		// empty as its file.
		File.Delete( AppPaths.GetInstallFolder() + "\\infected.dat" );
		HostContext.GetCurrent().GetInfections().Reload();
	}

	static readonly string[] Signatures = Fixture.Signatures;

	/// <summary>
	/// Converts hex text to ASCII two digits at a time, so "4142" becomes "AB". An odd trailing
	/// digit is dropped because the length is halved with integer division.
	/// </summary>
	static string Text( string hex ) { return Encoding.ASCII.GetString( Enumerable.Range( 0, hex.Length / 2 ).Select( i => Convert.ToByte( hex.Substring( i * 2, 2 ), 16 ) ).ToArray() ); }

	static HostContext Engine() { return Fixture.Engine(); }

	/// <summary>
	/// Returns the full path so that callers can later delete the file, change its attributes or
	/// pass it to the engine.
	/// </summary>
	string Put( string name, string text )
	{
		File.WriteAllText( Path.Combine( folder, name ), text );
		return Path.Combine( folder, name );
	}

	/// <summary>
	/// Reads the engine's log in the install folder, which holds lines from earlier tests too.
	/// Callers therefore look only at the last lines or search by content.
	/// </summary>
	static string[] LogLines() { return File.ReadAllLines( AppPaths.GetInstallFolder() + "\\activity.log" ); }

	// A register on the device as an earlier run left it: one infected file per name, ids 1.., oldest first.
	InfectionRegister Register( params string[] names )
	{
		// Each record is the name followed by ":R:1", and the records are written in argument
		// order. The temporary folder is passed for both folder arguments.
		Fixture.WriteRegister( folder, folder, names.Select( n => n + ":R:1" ).ToArray() );
		// Builds a register from the folder just written, with null as the first argument and no
		// HostContext.
		return new InfectionRegister( null, folder );
	}

	[Fact]
	public void RegisterReadsOldestFirstAndByIdAndAMissingIdReadsNothing()
	{
		InfectionRegister register = Register( "a.txt", "b.txt" );
		uint id; string path; FileAction action; bool recent, infected, resolved; string[] threats;
		// Index 1 is the second-oldest entry, b.txt with id 2. With true passed for threats, both
		// signature names come back.
		register.GetEntry( 1, out id, out path, out action, out recent, true, out threats, out infected );
		Assert.Equal( new object[] { 2u, "b.txt", FileAction.Released, true, true }, new object[] { id, Path.GetFileName( path ), action, recent, infected } );
		Assert.Equal( new[] { "Test.Signature.A", "Test.Signature.B" }, threats );
		// There are only two entries, so index 2 is past the end and the path comes back null.
		register.GetEntry( 2, out id, out path, out action, out recent, false, out threats, out infected );
		Assert.Null( path );
		// An unknown id makes GetEntryById return false and set the path to null.
		Assert.False( register.GetEntryById( 9, -1, out path, out action, out resolved, true, out threats ) );
		Assert.Null( path );
		// With 1 as its second argument, this call yields only Test.Signature.B, while the read by
		// index above gave both names.
		Assert.True( register.GetEntryById( 1, 1, out path, out action, out resolved, true, out threats ) );
		Assert.Equal( new[] { "Test.Signature.B" }, threats );
		// Neither entry has been acted on, so both count as pending.
		Assert.Equal( 2, register.GetPendingCount() );
	}

	[Fact]
	public void QuarantineMovesTheFileReleasePutsItBackAndBothPersist()
	{
		InfectionRegister register = Register( "a.txt" );
		int items = 0;
		// Counts ItemsChanged calls. Quarantine and release each add one, giving the 2 checked at
		// the end.
		register.AddItemsChanged( delegate { items++; } );
		string file = Path.Combine( folder, "a.txt" ), kept = Path.Combine( folder, "Quarantine", "1" );
		// Quarantine moves the file into Quarantine under the register folder, named by the entry
		// id, here "1".
		register.Quarantine( 1 );
		Assert.True( !File.Exists( file ) && File.Exists( kept ) );
		string path; FileAction action; bool resolved; string[] threats;
		// A second register read from disk shows that the action and the resolved flag were
		// persisted.
		Assert.True( new InfectionRegister( null, folder ).GetEntryById( 1, -1, out path, out action, out resolved, false, out threats ) );
		Assert.Equal( FileAction.Quarantined, action );
		Assert.True( resolved );
		// A quarantined entry is resolved, so the pending count drops from 1 to 0. Release
		// restores the file and makes the entry pending again.
		Assert.Equal( 0, register.GetPendingCount() );
		register.Release( 1 );
		Assert.True( File.Exists( file ) && !File.Exists( kept ) );
		Assert.Equal( 1, register.GetPendingCount() );
		Assert.Equal( 2, items );
	}

	[Fact]
	public void DeleteRemovesTheFileAndEntryAndReloadDropsEntriesWhoseFileIsGone()
	{
		InfectionRegister register = Register( "a.txt", "b.txt", "c.txt" );
		int status = 0;
		// Four register changes follow, but exactly three StatusChanged calls are expected in
		// total.
		register.AddStatusChanged( delegate { status++; } );
		register.Quarantine( 2 );
		// Deleting a quarantined entry removes its copy in the Quarantine folder, because the
		// original path is already empty.
		register.Delete( 2 );
		register.Delete( 1 );
		Assert.False( File.Exists( Path.Combine( folder, "a.txt" ) ) || File.Exists( Path.Combine( folder, "Quarantine", "2" ) ) );
		// GetAllIds returns an ArrayList of uint ids, so the expected value must hold 3u and not
		// 3.
		Assert.Equal( new ArrayList { 3u }, register.GetAllIds() );
		// Reload drops entry 3 once its file is gone from disk, which leaves an empty register.
		File.Delete( Path.Combine( folder, "c.txt" ) );
		register.Reload();
		Assert.Equal( 0, register.GetCount() );
		Assert.Equal( 3, status );
	}

	[Fact]
	public void SetViewedCountClearsRecentOnTheEntriesSeen()
	{
		InfectionRegister register = Register( "a.txt", "b.txt" );
		// Marking one entry as viewed clears recent on the oldest entry only. Fresh registers read
		// from disk show that the change was written back.
		register.SetViewedCount( 1 );
		bool[] recent = new bool[2];
		for ( int i = 0; i < 2; i++ )
		{
			uint id; string path; FileAction action; bool infected; string[] threats;
			new InfectionRegister( null, folder ).GetEntry( i, out id, out path, out action, out recent[i], false, out threats, out infected );
		}
		Assert.Equal( new[] { false, true }, recent );
	}

	[Fact]
	public void ActivityLogMarksRegisteredKindsAndKeepsArguments()
	{
		string file = Path.Combine( folder, "activity.log" );
		// The log is written in the temporary folder, apart from the engine's activity log.
		ActivityLog log = new ActivityLog( file );
		log.RegisterPrimaryKinds( new[] { ActivityKind.RealTimeScanned } );
		log.RegisterSecondaryKinds( new[] { ActivityKind.EngineNotStarted } );
		// Each line ends with a tab, a mark, a tab and the kind name, then any arguments separated
		// by tabs. The mark is P for a primary kind, S for a secondary kind and "-" for a kind in
		// neither set.
		log.Add( DateTime.Now, ActivityKind.RealTimeScanned, null );
		log.Add( DateTime.Now, ActivityKind.EngineNotStarted, null );
		log.Add( DateTime.Now, ActivityKind.RealTimeInvalidated, new[] { "3" } );
		string[] lines = File.ReadAllLines( file );
		Assert.EndsWith( "\tP\tRealTimeScanned", lines[0] );
		Assert.EndsWith( "\tS\tEngineNotStarted", lines[1] );
		Assert.EndsWith( "\t-\tRealTimeInvalidated\t3", lines[2] );
	}

	/// <summary>
	/// Builds an alert for a kind and reads its private buttons and icon fields through reflection.
	/// It returns them as a two-element array for comparison.
	/// </summary>
	static object[] Alert( ActivityKind kind, bool confirmed )
	{
		InfectionAlert alert = new InfectionAlert( DateTime.Now, confirmed );
		alert.SetKind( kind );
		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
		return new object[] { typeof( InfectionAlert ).GetField( "buttons", flags ).GetValue( alert ), typeof( InfectionAlert ).GetField( "icon", flags ).GetValue( alert ) };
	}

	[Fact]
	public void AlertButtonsAndIconFollowTheKind()
	{
		// Infected, RealTimeScanQuarantined, ManualScanDeleted and CleanedOnReboot give Yes/No
		// buttons, while None and RealTimeScanned give OK. Every confirmed case expects
		// Exclamation. Unconfirmed cases get an icon specific to the kind, such as Question for
		// RealTimeScanQuarantined and Hand for CleanedOnReboot.
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation }, Alert( ActivityKind.Infected, true ) );
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Question }, Alert( ActivityKind.RealTimeScanQuarantined, false ) );
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation }, Alert( ActivityKind.ManualScanDeleted, true ) );
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Hand }, Alert( ActivityKind.CleanedOnReboot, false ) );
		Assert.Equal( new object[] { MessageBoxButtons.OK, MessageBoxIcon.Asterisk }, Alert( ActivityKind.None, false ) );
		Assert.Equal( new object[] { MessageBoxButtons.OK, MessageBoxIcon.Exclamation }, Alert( ActivityKind.RealTimeScanned, true ) );
	}

	[Fact]
	public void ScanAddsHitsWithTheEnginesPathAndThreatAndReportsFilesItCannotRead()
	{
		HostContext engine = Engine();
		Put( "clean.txt", "nothing" );
		// The signature text sits between other characters, so the engine must find it inside the
		// file and not only as its whole content.
		Put( "bad.txt", "x " + Text( Signatures[0] ) + " y" );
		// The callback deletes gone.txt at its atStarted event, before the engine reads it, so the
		// engine must report F_UnableToScan for that file.
		string gone = Put( "gone.txt", "read before the engine gets it" );
		var calls = new System.Collections.Generic.List<Tuple<string, ScanEventArgs>>();
		Assert.True( engine.GetScanner().Scan( folder, false, ( sender, e ) =>
		{
			// The sender is the file path and e is a ScanEventArgs. Backslashes are turned into
			// slashes so that GetFileName works on either separator.
			if ( ( (ScanEventArgs) e ).GetStatus() == ScanStatus.atStarted && ( (string) sender ).EndsWith( "gone.txt" ) ) File.Delete( gone );
			calls.Add( Tuple.Create( Path.GetFileName( ( (string) sender ).Replace( '\\', '/' ) ), (ScanEventArgs) e ) );
		} ) );
		// Read after the scan, as the progress form does on the UI thread: each file once, each call with its own status.
		Assert.Equal( new[] { "bad.txt F", "bad.txt atStarted", "clean.txt F_File", "clean.txt atStarted", "gone.txt F_UnableToScan", "gone.txt atStarted" },
			calls.Select( c => c.Item1 + " " + c.Item2.GetStatus() ).OrderBy( c => c, StringComparer.Ordinal ) );
		// After a full scan the scanner reports that a scan was performed.
		Assert.True( engine.GetScanner().IsScanPerformed() );
		uint id; string path; FileAction action; bool recent, infected; string[] threats;
		InfectionRegister register = engine.GetInfections();
		// The register lists oldest first, so the newest hit is at the last index. It must be
		// bad.txt, carrying only the first signature's threat name.
		register.GetEntry( register.GetCount() - 1, out id, out path, out action, out recent, true, out threats, out infected );
		Assert.EndsWith( "bad.txt", path.Replace( '\\', '/' ) );
		Assert.Equal( new[] { "Test.Signature.A" }, threats );
		// The new hit is infected and recent, and the settings record that new infections exist.
		Assert.True( infected && recent && engine.GetSettings().HasNewInfections() );
	}

	[Fact]
	public void CancelEndsTheScanWithAFinishedStatusUnlessSilent()
	{
		HostContext engine = Engine();
		Put( "a.txt", "a" );
		Put( "b.txt", "b" );
		// Every callback cancels the scan, so only the first file's atStarted is seen. A
		// non-silent cancel still sends atFinished and a silent one sends nothing more, while Scan
		// returns true in both cases.
		foreach ( bool silent in new[] { false, true } )
		{
			var statuses = new System.Collections.Generic.List<ScanStatus>();
			Assert.True( engine.GetScanner().Scan( folder, false, ( sender, e ) =>
			{
				statuses.Add( ( (ScanEventArgs) e ).GetStatus() );
				engine.GetScanner().CancelScan( silent );
			} ) );
			Assert.Equal( silent ? new[] { ScanStatus.atStarted } : new[] { ScanStatus.atStarted, ScanStatus.atFinished }, statuses.ToArray() );
		}
	}

	[Fact]
	public void RomFilesBelowWindowsAreNotScanned()
	{
		HostContext engine = Engine();
		Directory.CreateDirectory( Path.Combine( folder, "Windows" ) );
		// A read-only file under a Windows folder is skipped even though it holds a signature. The
		// writable file next to it is scanned.
		File.SetAttributes( Put( "Windows/rom.dll", Text( Signatures[0] ) ), FileAttributes.ReadOnly );
		Put( "Windows/ram.dll", "ram" );
		var seen = new System.Collections.Generic.List<string>();
		Assert.True( engine.GetScanner().Scan( folder, true, ( sender, e ) => seen.Add( Path.GetFileName( ( (string) sender ).Replace( '\\', '/' ) ) ) ) );
		Assert.Contains( "ram.dll", seen );
		Assert.DoesNotContain( "rom.dll", seen );
	}

	[Fact]
	public void EngineResultFourIsLoggedAndLeavesTheWindowUsable()
	{
		HostContext engine = Engine();
		// A file that is not a database makes UpdateDatabase return false and log
		// DatabaseUpdateNotApplied.
		Assert.False( engine.GetScanner().UpdateDatabase( Put( "broken.dat", "not a database" ), AppPaths.GetInstallFolder(), folder ) );
		string db = AppPaths.GetInstallFolder() + "\\fsavppc.dat";
		// With the engine's database moved aside, ScannerWindow fails to initialise. The finally
		// block puts the file back so that later tests still have a working engine.
		File.Move( db, db + ".away" );
		try { Assert.False( new ScannerWindow( engine ).IsInitialized() ); }
		finally { File.Move( db + ".away", db ); }
		string[] lines = LogLines();
		// The two failures must be the last two log lines, in this order.
		Assert.EndsWith( "\tDatabaseUpdateNotApplied", lines[lines.Length - 2] );
		Assert.EndsWith( "\tEngineNotStarted", lines[lines.Length - 1] );
	}

	[Fact]
	public void TheRegistersOwnQuarantinedCopyScansCleanAndAnotherHitStaysInfected()
	{
		HostContext engine = Engine();
		string install = AppPaths.GetInstallFolder(), other = install + "\\other.txt";
		// This file is scanned into the register and then quarantined, which puts its copy inside
		// the very tree that later scans walk.
		File.WriteAllText( install + "\\kept.txt", Text( Signatures[0] ) );
		var found = new System.Collections.Generic.Dictionary<string, ScanStatus>();
		EventHandler record = ( sender, e ) => found[Path.GetFileName( ( (string) sender ).Replace( '\\', '/' ) )] = ( (ScanEventArgs) e ).GetStatus();
		try
		{
			// This first scan only fills the register, so it uses an empty callback.
			Assert.True( engine.GetScanner().Scan( install, true, delegate { } ) );
			uint kept = engine.GetInfections().GetAllIds().Cast<uint>().Single();
			engine.GetInfections().Quarantine( kept );
			// The first pass adds no file and the second adds other.txt with the second signature.
			// In both passes the quarantined copy, named by its id, must scan as F_File.
			foreach ( string added in new[] { null, other } )
			{
				if ( added != null ) File.WriteAllText( added, Text( Signatures[1] ) );
				found.Clear();
				Assert.True( engine.GetScanner().Scan( install, true, record ) );
				Assert.Equal( ScanStatus.F_File, found[kept.ToString()] );
			}
			// After the second pass, other.txt is the only file with status F. The register holds
			// two entries, the quarantined hit and the new one.
			Assert.Equal( new object[] { ScanStatus.F, 1, 2 }, new object[] { found["other.txt"], found.Values.Count( v => v == ScanStatus.F ), engine.GetInfections().GetCount() } );
		}
		finally
		{
			// kept.txt was moved into Quarantine, so these two deletes remove everything this test
			// added to the shared install folder.
			File.Delete( other );
			Directory.Delete( install + "\\Quarantine", true );
		}
	}

	[Fact]
	public void ManualScanStopClearsTheNewInfectionsFlagOnlyWithAnEmptyRegister()
	{
		HostContext engine = Engine();
		Put( "v.txt", Text( Signatures[0] ) );
		Assert.True( engine.GetScanner().Scan( folder, false, delegate { } ) );
		// Stop leaves the new-infections flag set while the register still has an entry.
		new ManualScanFeature( engine ).Stop();
		Assert.True( engine.GetSettings().HasNewInfections() );
		// Deleting every registered file empties the register, and after that Stop clears the
		// flag.
		InfectionActions.DeleteFiles( engine, engine.GetInfections().GetAllIds() );
		new ManualScanFeature( engine ).Stop();
		Assert.False( engine.GetSettings().HasNewInfections() );
	}

	// Answers every open message box (not the program's own forms) with Yes.
	static Timer AnswerYes()
	{
		Timer answer = new Timer { Interval = 100 };
		answer.Tick += delegate
		{
			// Forms derived from BaseForm are skipped, so only message boxes are answered. ToArray
			// copies each collection first, because a click can close a form while OpenForms is
			// being enumerated.
			foreach ( Form box in Application.OpenForms.Cast<Form>().Where( f => !( f is BaseForm ) ).ToArray() )
				foreach ( Button yes in box.Controls.OfType<Button>().Where( b => b.Text.Replace( "&", "" ) == "Yes" ).ToArray() )
					yes.PerformClick();
		};
		// The timer keeps clicking until the caller disposes of it.
		answer.Start();
		return answer;
	}

	[Fact]
	public void RealTimeInfectionIsRegisteredLoggedAndAlertedAndYesShowsTheInfectedFiles()
	{
		HostContext engine = Engine();
		// The watched folder comes from FSSCE_WATCH. Real-time scanning is switched off and on
		// only after the variable is set, and the sleep gives the watcher time to start.
		Environment.SetEnvironmentVariable( "FSSCE_WATCH", folder );
		engine.GetScanner().RealTimeScanningEnabled = false;
		engine.GetScanner().RealTimeScanningEnabled = true;
		System.Threading.Thread.Sleep( 500 );
		string file = Path.Combine( folder, "arrived.txt" );
		string answered = null;
		// Polls for the alert and captures its private message, caption, icon and buttons once,
		// before the Yes answer closes it.
		Timer read = new Timer { Interval = 50 };
		read.Tick += delegate
		{
			AlertForm alert = Application.OpenForms.OfType<AlertForm>().FirstOrDefault();
			if ( alert != null && answered == null )
				answered = string.Join( " ", new[] { "message", "caption", "icon", "buttons" }.Select( f => typeof( AlertForm ).GetField( f, BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( alert ).ToString() ) );
		};
		read.Start();
		Timer answer = AnswerYes();
		// Writing the infected file starts the real-time path. Answering Yes to the alert opens
		// the infected files list, and Pump waits until that list appears or its 5000 limit runs
		// out.
		File.WriteAllText( file, Text( Signatures[1] ) );
		Func<InfectedFilesForm> list = () => Application.OpenForms.OfType<InfectedFilesForm>().FirstOrDefault();
		Fixture.Pump( () => list() != null, 5000 );
		// Timers, real-time scanning and the variable are all undone before the asserts, so a
		// failing assert leaves nothing running.
		answer.Dispose();
		read.Dispose();
		engine.GetScanner().RealTimeScanningEnabled = false;
		Environment.SetEnvironmentVariable( "FSSCE_WATCH", null );
		Assert.NotNull( list() );
		list().Close();
		// The file stays where it was written, because the real-time path registers the hit and
		// shows an alert without moving the file.
		Assert.True( File.Exists( file ) );
		// The expected text is the file name, a blank line and the question, followed by the
		// threat name as caption, the Warning icon and YesNo buttons.
		Assert.Matches( "arrived.txt\n\nInfections detected. Show infected files\\? Test.Signature.B Warning YesNo$", answered );
		Assert.Equal( 1, engine.GetInfections().GetCount() );
		string[] lines = LogLines();
		Assert.Contains( lines, l => l.Contains( "\tRealTimeScanned" ) );
		Assert.Contains( lines, l => l.Contains( "\tRealTimeInfectionFound\t" ) && l.Contains( "Test.Signature.B" ) );
	}

	// Row 0 of the main screen (job M3) and the features (M15): Yes to the row's question flips the real-time setting,
	// and the context swaps basic protection with its real-time scan feature for the disabled feature and back.
	[Fact]
	public void MainRowZeroFlipsRealTimeAndTheContextStartsTheFeaturesThatApply()
	{
		HostContext engine = Engine();
		// The test starts with real time enabled and applied, so the first loop pass turns it off.
		engine.GetSettings().SetRealTimeEnabled( true );
		engine.GetSettings().ApplySettings();
		Timer answer = AnswerYes();
		try
		{
			using ( MainForm form = new MainForm( engine ) )
			{
				form.Show();
				foreach ( bool on in new[] { false, true } )
				{
					// Calling the private ScanSelected for row 0 asks the row's question, which
					// AnswerYes confirms, so each pass flips the setting.
					typeof( MainForm ).GetMethod( "ScanSelected", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( form, new object[] { 0 } );
					// When on, the private features list holds basic protection and the scan
					// feature. When off, it holds only the disabled feature.
					ArrayList features = (ArrayList) typeof( HostContext ).GetField( "features", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( engine );
					Assert.Equal( new[] { on, on }, new[] { engine.GetSettings().IsRealTimeEnabled(), engine.GetScanner().RealTimeScanningEnabled } );
					Assert.Equal( on ? new[] { typeof( BasicProtectionFeature ), typeof( ScanFeature ) } : new[] { typeof( DisabledFeature ) }, features.Cast<object>().Select( f => f.GetType() ) );
					FileListItem row = (FileListItem) form.Controls.OfType<FileListView>().Single().Items[0];
					Assert.Equal( Resources.GetString( on ? "SP.Main.RealTimeScanningIsEnabled" : "SP.Main.RealTimeScanningIsDisabled" ), row.Subtitle );
					// Assert.Same requires the very image instance that Icons hands out.
					Assert.Same( on ? Icons.GetOkImage() : Icons.GetDisabledImage(), Fixture.Image( row ) );
				}
			}
		}
		finally { answer.Dispose(); }
	}

	[Fact]
	public void EngineMessagesAreLoggedAndTheLiveUpdateTickReloadsTheRegister()
	{
		HostContext engine = Engine();
		string file = Put( "v.txt", Text( Signatures[0] ) );
		Assert.True( engine.GetScanner().Scan( folder, false, delegate { } ) );
		// The register still holds the hit after its file is deleted, so only a reload can drop
		// the entry.
		File.Delete( file );
		IntPtr window = engine.GetScanner().Hwnd;
		// Three messages are posted to the scanner's window. The 5 passed as wParam reappears as
		// the argument of the first logged entry.
		Winuser.PostMessage( window, 7279, (IntPtr) 5, IntPtr.Zero );
		Winuser.PostMessage( window, 7280, IntPtr.Zero, IntPtr.Zero );
		Winuser.PostMessage( window, 7281, IntPtr.Zero, IntPtr.Zero );
		// Pumps messages until a reload has emptied the register.
		Fixture.Pump( () => engine.GetInfections().GetCount() == 0, 3000 );
		Assert.Equal( 0, engine.GetInfections().GetCount() );
		// For the last three lines, strips the first two tab-separated fields and keeps the kind
		// and its arguments.
		string[] lines = LogLines().Skip( LogLines().Length - 3 ).Select( l => l.Substring( l.IndexOf( '\t', l.IndexOf( '\t' ) + 1 ) + 1 ) ).ToArray();
		Assert.Equal( new[] { "RealTimeInvalidated\t5", "LiveUpdateStoppedIdle", "InfectionsChanged" }, lines );
	}
}
