/*
 * xUnit tests for the device layer: ServiceMonitor's thread affinity, DeviceInfo's readings,
 * passphrase encryption between StreamEncryptor and FileEncryptor, and FileListView's painting,
 * filling and keys. Each test gets its own temporary folder, created in the constructor and
 * deleted with its contents in Dispose.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Device;
using FileEncryption;
using StreamEncryption;
using Xunit;

// The device layer (jobs M16, M17 and the list control): connection monitor, device information, file encryption.
public class DeviceTests : IDisposable
{
	/// <summary>
	/// The Guid in "N" form keeps folders from different runs apart.
	/// </summary>
	readonly string folder = Path.Combine( Path.GetTempPath(), "device" + Guid.NewGuid().ToString( "N" ) );

	public DeviceTests() { Directory.CreateDirectory( folder ); }

	public void Dispose() { Directory.Delete( folder, true ); }

	[Fact]
	public void MonitorReportsTheConnectionOnTheThreadThatCreatedIt()
	{
		ServiceMonitor monitor = ServiceMonitor.Instance();
		// Stays -1 until StatusChanged fires, and then holds the thread that ran the handler.
		int thread = -1;
		monitor.StatusChanged += delegate { thread = Thread.CurrentThread.ManagedThreadId; };
		monitor.StartPolling( 100 );
		DateTime end = DateTime.Now.AddSeconds( 10 );
		// The event only arrives while this thread pumps messages, so the loop calls DoEvents for
		// up to 10 seconds.
		while ( thread == -1 && DateTime.Now < end )
		{
			Application.DoEvents();
			Thread.Sleep( 10 );
		}
		// StopWatching returns true because polling was started.
		Assert.True( monitor.StopWatching() );
		monitor.Dispose();
		Assert.Equal( Thread.CurrentThread.ManagedThreadId, thread );
	}

	[Fact]
	public void DeviceInfoReadsVersionAndIdentity()
	{
		Environment.SetEnvironmentVariable( "DEVICE_OS_VERSION", "5.2.1235" );
		// DeviceId keeps only the digits: "35-209900-176148-1" gives "352099001761481".
		Environment.SetEnvironmentVariable( "DEVICE_SERIAL", "35-209900-176148-1" );
		DeviceInfo info = new DeviceInfo();
		Assert.True( info.ReadDeviceInfo() );
		Assert.Equal( new[] { "5.2.1235", "352099001761481" }, new[] { info.OsVersion, info.DeviceId } );
	}

	[Fact]
	public void FileEncryptedWithAPhraseDecryptsOnlyWithTheSamePhrase()
	{
		// 3000 bytes: three full chunks, the last of which ends the stream.
		byte[] data = new byte[3000];
		// The fixed seed gives the same bytes on every run.
		new Random( 7 ).NextBytes( data );
		string plain = Path.Combine( folder, "plain" ), sealed_ = Path.Combine( folder, "sealed" ), back = Path.Combine( folder, "back" ), other = Path.Combine( folder, "other" );
		File.WriteAllBytes( plain, data );
		// Encrypts with StreamEncryptor and decrypts with FileEncryptor, so the two share one
		// format; the non-ASCII letter in the phrase is part of the key.
		Assert.True( StreamEncryptor.EncryptFile( plain, sealed_, "pass phr\u00e4se" ) );
		Assert.NotEqual( data, File.ReadAllBytes( sealed_ ) );
		Assert.True( FileEncryptor.DecryptFile( sealed_, back, "pass phr\u00e4se" ) );
		Assert.Equal( data, File.ReadAllBytes( back ) );
		// The phrase differs only in its last letter. DecryptFile returns false but still writes
		// an output, which must not match the data.
		Assert.False( FileEncryptor.DecryptFile( sealed_, other, "pass phr\u00e4sf" ) );
		Assert.NotEqual( data, File.ReadAllBytes( other ) );
	}

	/// <summary>
	/// Exposes the protected key and paint handlers; PaintNow passes null event args, so painting
	/// must not need them.
	/// </summary>
	class KeyList : FileListView
	{
		public void Press( Keys key ) { OnKeyDown( new KeyEventArgs( key ) ); }
		public void PaintNow() { OnPaint( null ); }
	}

	/// <summary>
	/// Builds one item per name, with every other field left at its default.
	/// </summary>
	static ArrayList Items( params string[] names )
	{
		ArrayList items = new ArrayList();
		foreach ( string name in names )
		{
			FileListItem item = new FileListItem();
			item.Name = name;
			items.Add( item );
		}
		return items;
	}

	[Fact]
	public void ALongNameIsDrawnShortenedEvenNarrowerThanTheEllipsisAndTheItemKeepsIt()
	{
		// 64 characters, wider than 176 pixels. The list is later narrowed to 12 pixels, less than
		// the ellipsis, and the item's Name must still be unchanged, so shortening affects only
		// drawing.
		string name = new string( 'n', 60 ) + ".txt";
		using ( KeyList list = new KeyList() )
		{
			list.Bounds = new System.Drawing.Rectangle( 0, 0, 176, 100 );
			list.Items = Items( name );
			list.PaintNow();
			list.Refresh();
			list.PaintNow();
			list.Bounds = new System.Drawing.Rectangle( 0, 0, 12, 100 );
			list.PaintNow();
			Assert.Equal( name, ( (FileListItem) list.Items[0] ).Name );
		}
	}

	[Fact]
	public void ANewListOfTheSameCountRepaintsEveryRow()
	{
		using ( KeyList list = new KeyList() )
		{
			ArrayList painted = new ArrayList();
			list.ItemPaint += delegate( object sender, IListControl.ItemPaintEventArgs e ) { painted.Add( ( (FileListItem) list.Items[e.Index] ).Name ); };
			list.Bounds = new System.Drawing.Rectangle( 0, 0, 176, 100 );
			list.Items = Items( "a", "b" );
			list.PaintNow();
			painted.Clear();
			// A new list with the same count of two must repaint both rows, not skip them because
			// the count did not change.
			list.Items = Items( "c", "d" );
			list.PaintNow();
			Assert.Equal( new[] { "c", "d" }, painted.ToArray() );
		}
	}

	[Fact]
	public void NumberedRowsFilledOnDemandAreRequestedAndPainted()
	{
		using ( KeyList list = new KeyList() )
		{
			list.DisplayMode = FileListView.ListViewMode.Numbered;
			// ItemRequested fills empty slots; the array of two nulls makes both rows be requested
			// on paint and stored back into Items.
			list.ItemRequested += delegate( int index, out FileListItem item ) { item = new FileListItem(); item.Name = "row" + index; item.Rank = index; };
			list.Bounds = new System.Drawing.Rectangle( 0, 0, 176, 100 );
			list.Items = new ArrayList( new FileListItem[2] );
			list.PaintNow();
			Assert.Equal( new[] { "row0", "row1" }, new[] { ( (FileListItem) list.Items[0] ).Name, ( (FileListItem) list.Items[1] ).Name } );
		}
	}

	[Fact]
	public void UpRaisesTopReachedOnlyWhenTheFirstRowWasAlreadySelected()
	{
		using ( KeyList list = new KeyList() )
		{
			int reached = 0;
			list.TopReached += delegate { reached++; };
			list.Bounds = new System.Drawing.Rectangle( 0, 0, 176, 100 );
			list.Items = Items( "file0", "file1", "file2" );
			// From row 1, the first Up only moves to row 0; the second Up, already on row 0,
			// raises TopReached once and keeps the selection.
			list.SetSelectedIndex( 1 );
			list.Press( Keys.Up );
			Assert.Equal( new[] { 0, 0 }, new[] { list.SelectedIndex, reached } );
			list.Press( Keys.Up );
			Assert.Equal( new[] { 0, 1 }, new[] { list.SelectedIndex, reached } );
		}
	}
}
