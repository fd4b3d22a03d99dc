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
	readonly string folder = Path.Combine( Path.GetTempPath(), "device" + Guid.NewGuid().ToString( "N" ) );

	public DeviceTests() { Directory.CreateDirectory( folder ); }

	public void Dispose() { Directory.Delete( folder, true ); }

	[Fact]
	public void MonitorReportsTheConnectionOnTheThreadThatCreatedIt()
	{
		ServiceMonitor monitor = ServiceMonitor.Instance();
		int thread = -1;
		monitor.StatusChanged += delegate { thread = Thread.CurrentThread.ManagedThreadId; };
		monitor.StartPolling( 100 );
		DateTime end = DateTime.Now.AddSeconds( 10 );
		while ( thread == -1 && DateTime.Now < end )
		{
			Application.DoEvents();
			Thread.Sleep( 10 );
		}
		Assert.True( monitor.StopWatching() );
		monitor.Dispose();
		Assert.Equal( Thread.CurrentThread.ManagedThreadId, thread );
	}

	[Fact]
	public void DeviceInfoReadsVersionAndIdentity()
	{
		Environment.SetEnvironmentVariable( "DEVICE_OS_VERSION", "5.2.1235" );
		Environment.SetEnvironmentVariable( "DEVICE_SERIAL", "35-209900-176148-1" );
		DeviceInfo info = new DeviceInfo();
		Assert.True( info.ReadDeviceInfo() );
		Assert.Equal( new[] { "5.2.1235", "352099001761481" }, new[] { info.OsVersion, info.DeviceId } );
	}

	[Fact]
	public void FileEncryptedWithAPhraseDecryptsOnlyWithTheSamePhrase()
	{
		// 2995 bytes: two full chunks and a final one.
		byte[] data = new byte[2995];
		new Random( 7 ).NextBytes( data );
		string plain = Path.Combine( folder, "plain" ), sealed_ = Path.Combine( folder, "sealed" ), back = Path.Combine( folder, "back" ), other = Path.Combine( folder, "other" );
		File.WriteAllBytes( plain, data );
		Assert.True( StreamEncryptor.EncryptFile( plain, sealed_, "pass phr\u00e4se" ) );
		Assert.NotEqual( data, File.ReadAllBytes( sealed_ ) );
		Assert.True( FileEncryptor.EncryptFile( sealed_, back, "pass phr\u00e4se" ) );
		Assert.Equal( data, File.ReadAllBytes( back ) );
		Assert.False( FileEncryptor.EncryptFile( sealed_, other, "pass phr\u00e4sf" ) );
		Assert.NotEqual( data, File.ReadAllBytes( other ) );
	}

	class KeyList : FileListView
	{
		public void Press( Keys key ) { OnKeyDown( new KeyEventArgs( key ) ); }
	}

	[Fact]
	public void UpRaisesTopReachedOnlyWhenTheFirstRowWasAlreadySelected()
	{
		using ( KeyList list = new KeyList() )
		{
			int reached = 0;
			list.TopReached += delegate { reached++; };
			list.Bounds = new System.Drawing.Rectangle( 0, 0, 176, 100 );
			ArrayList items = new ArrayList();
			for ( int i = 0; i < 3; i++ )
			{
				FileListItem item = new FileListItem();
				item.Name = "file" + i;
				items.Add( item );
			}
			list.Items = items;
			list.SetSelectedIndex( 1 );
			list.Press( Keys.Up );
			Assert.Equal( new[] { 0, 0 }, new[] { list.SelectedIndex, reached } );
			list.Press( Keys.Up );
			Assert.Equal( new[] { 0, 1 }, new[] { list.SelectedIndex, reached } );
		}
	}
}
