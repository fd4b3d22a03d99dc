using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using JalviBex.Mobile.AntiVirus;
using Xunit;

// The scanning core (jobs M4, M6, M11, M15): infection register, its actions, activity log, alert kinds.
public class ScanTests : IDisposable
{
	readonly string folder = Path.Combine( Path.GetTempPath(), "scan" + Guid.NewGuid().ToString( "N" ) );

	public ScanTests() { Directory.CreateDirectory( folder ); }

	public void Dispose() { Directory.Delete( folder, true ); }

	// A register on the device as an earlier run left it: one infected file per name, ids 1.., oldest first.
	InfectionRegister Register( params string[] names )
	{
		using ( StreamWriter w = new StreamWriter( Path.Combine( folder, "infected.dat" ) ) )
		{
			w.WriteLine( names.Length + 1 );
			for ( int i = 0; i < names.Length; i++ )
			{
				File.WriteAllText( Path.Combine( folder, names[i] ), "x" );
				w.WriteLine( ( i + 1 ) + "\t1\t1\t1\t" + Path.Combine( folder, names[i] ) + "\tTest.Threat\tOther.Threat" );
			}
		}
		return new InfectionRegister( null, folder );
	}

	[Fact]
	public void RegisterReadsOldestFirstAndByIdAndAMissingIdReadsNothing()
	{
		InfectionRegister register = Register( "a.txt", "b.txt" );
		uint id; string path; FileAction action; bool recent, infected, resolved; string[] threats;
		register.GetEntry( 1, out id, out path, out action, out recent, true, out threats, out infected );
		Assert.Equal( new object[] { 2u, "b.txt", FileAction.Released, true, true }, new object[] { id, Path.GetFileName( path ), action, recent, infected } );
		Assert.Equal( new[] { "Test.Threat", "Other.Threat" }, threats );
		register.GetEntry( 2, out id, out path, out action, out recent, false, out threats, out infected );
		Assert.Null( path );
		Assert.False( register.GetEntryById( 9, -1, out path, out action, out resolved, true, out threats ) );
		Assert.Null( path );
		Assert.True( register.GetEntryById( 1, 1, out path, out action, out resolved, true, out threats ) );
		Assert.Equal( new[] { "Other.Threat" }, threats );
		Assert.Equal( 2, register.GetPendingCount() );
	}

	[Fact]
	public void QuarantineMovesTheFileReleasePutsItBackAndBothPersist()
	{
		InfectionRegister register = Register( "a.txt" );
		int items = 0;
		register.AddItemsChanged( delegate { items++; } );
		string file = Path.Combine( folder, "a.txt" ), kept = Path.Combine( folder, "Quarantine", "1" );
		register.Quarantine( 1 );
		Assert.True( !File.Exists( file ) && File.Exists( kept ) );
		string path; FileAction action; bool resolved; string[] threats;
		Assert.True( new InfectionRegister( null, folder ).GetEntryById( 1, -1, out path, out action, out resolved, false, out threats ) );
		Assert.Equal( FileAction.Quarantined, action );
		Assert.True( resolved );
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
		register.AddStatusChanged( delegate { status++; } );
		register.Quarantine( 2 );
		register.Delete( 2 );
		register.Delete( 1 );
		Assert.False( File.Exists( Path.Combine( folder, "a.txt" ) ) || File.Exists( Path.Combine( folder, "Quarantine", "2" ) ) );
		Assert.Equal( new ArrayList { 3u }, register.GetAllIds() );
		File.Delete( Path.Combine( folder, "c.txt" ) );
		register.Reload();
		Assert.Equal( 0, register.GetCount() );
		Assert.Equal( 3, status );
	}

	[Fact]
	public void SetViewedCountClearsRecentOnTheEntriesSeen()
	{
		InfectionRegister register = Register( "a.txt", "b.txt" );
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
		ActivityLog log = new ActivityLog( file );
		log.RegisterPrimaryKinds( new[] { ActivityKind.RealTimeScanned } );
		log.RegisterSecondaryKinds( new[] { ActivityKind.EngineNotStarted } );
		log.Add( DateTime.Now, ActivityKind.RealTimeScanned, null );
		log.Add( DateTime.Now, ActivityKind.EngineNotStarted, null );
		log.Add( DateTime.Now, ActivityKind.RealTimeInvalidated, new[] { "3" } );
		string[] lines = File.ReadAllLines( file );
		Assert.EndsWith( "\tP\tRealTimeScanned", lines[0] );
		Assert.EndsWith( "\tS\tEngineNotStarted", lines[1] );
		Assert.EndsWith( "\t-\tRealTimeInvalidated\t3", lines[2] );
	}

	static object[] Alert( ActivityKind kind, bool confirmed )
	{
		ScheduledScan alert = new ScheduledScan( DateTime.Now, confirmed );
		alert.SetKind( kind );
		BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
		return new object[] { typeof( ScheduledScan ).GetField( "buttons", flags ).GetValue( alert ), typeof( ScheduledScan ).GetField( "icon", flags ).GetValue( alert ) };
	}

	[Fact]
	public void AlertButtonsAndIconFollowTheKind()
	{
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation }, Alert( ActivityKind.Infected, true ) );
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Question }, Alert( ActivityKind.RealTimeScanQuarantined, false ) );
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation }, Alert( ActivityKind.ManualScanDeleted, true ) );
		Assert.Equal( new object[] { MessageBoxButtons.YesNo, MessageBoxIcon.Hand }, Alert( ActivityKind.CleanedOnReboot, false ) );
		Assert.Equal( new object[] { MessageBoxButtons.OK, MessageBoxIcon.Asterisk }, Alert( ActivityKind.None, false ) );
		Assert.Equal( new object[] { MessageBoxButtons.OK, MessageBoxIcon.Exclamation }, Alert( ActivityKind.RealTimeScanned, true ) );
	}
}
