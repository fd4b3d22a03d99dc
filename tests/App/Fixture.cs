using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Device;
using JalviBex.Mobile.AntiVirus;
using Xunit;

// What the test classes share: a string table of keys, the message pump, a row's image, the program's context with its
// engine running, and a register file as an earlier run left it.
static class Fixture
{
	// Answers every key with the key itself.
	public class KeyTable : ResourceManager
	{
		public override string GetString( string name ) { return name; }
	}

	public static void Pump( Func<bool> done, int milliseconds )
	{
		Stopwatch watch = Stopwatch.StartNew();
		while ( !done() && watch.ElapsedMilliseconds < milliseconds ) { MessagePump.PumpMessages(); Application.DoEvents(); System.Threading.Thread.Sleep( 20 ); }
	}

	public static Bitmap Image( FileListItem item )
	{
		return (Bitmap) typeof( FileListItem ).GetField( "bitmap", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( item );
	}

	// The engine's test signatures A and B (hex as in the stand-in's database).
	public static readonly string[] Signatures = { "4a414c56494245582d454e47494e452d544553542d5349474e41545552452d41", "4a414c56494245582d454e47494e452d544553542d5349474e41545552452d42" };

	// The program's context with the engine running on a database that holds the test signatures.
	public static HostContext Engine()
	{
		Directory.CreateDirectory( AppPaths.GetInstallFolder() );
		HostContext engine = HostContext.GetCurrent() ?? new HostContext( new string[0], new DefaultSettings() );
		string temp = Path.Combine( Path.GetTempPath(), "engine" ), db = Path.Combine( temp, "update.dat" );
		Directory.CreateDirectory( temp );
		File.WriteAllText( db, "version 7\nsignature Test.Signature.A " + Signatures[0] + "\nsignature Test.Signature.B " + Signatures[1] + "\n" );
		Assert.True( engine.GetScanner().UpdateDatabase( db, AppPaths.GetInstallFolder(), temp ) );
		return engine;
	}

	// Writes dataFolder's infected.dat with entries "name:action:infected" (action Q or R), ids 1.. oldest first, recent,
	// threats Test.Signature.A and B; each file is put in fileFolder, or in the quarantine when action is Q.
	public static void WriteRegister( string dataFolder, string fileFolder, params string[] entries )
	{
		string[] lines = new string[entries.Length + 1];
		lines[0] = ( entries.Length + 1 ).ToString();
		for ( int i = 0; i < entries.Length; i++ )
		{
			string[] e = entries[i].Split( ':' );
			string path = Path.Combine( fileFolder, e[0] );
			File.WriteAllText( path, "x" );
			if ( e[1] == "Q" ) { Directory.CreateDirectory( Path.Combine( dataFolder, "Quarantine" ) ); File.Move( path, Path.Combine( dataFolder, "Quarantine", ( i + 1 ).ToString() ) ); }
			lines[i + 1] = ( i + 1 ) + "\t" + ( e[1] == "Q" ? 0 : 1 ) + "\t" + e[2] + "\t1\t" + path + "\tTest.Signature.A\tTest.Signature.B";
		}
		File.WriteAllLines( Path.Combine( dataFolder, "infected.dat" ), lines );
	}
}
