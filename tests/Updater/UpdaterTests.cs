/*
 * Checks the updater's reply parsing and an activation run against a local licence server process.
 * Reply builds the server's XML with a chosen service state and an optional database element.
 * Parse must fill every field, or fail with code 23 when the database element is missing. The
 * activation test clears stored registry values, starts the server and runs the state step and
 * then the licence step on an update window. It then checks what the registry holds.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Resources;
using System.Threading;
using Device;
using JalviBex.Mobile.AntiVirus;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using JalviBex.Mobile.AntiVirus.Updater;
using Xunit;

public class UpdaterTests
{
	static string Reply( string serviceState, string database )
	{
		return "<avupdate><product><license_information><devicechanged>1</devicechanged><ticketnumber>T-7</ticketnumber>"
			+ "<servicestate>" + serviceState + "</servicestate><key>K</key><servicewarningnotification>sw</servicewarningnotification>"
			+ "<servicecriticalwarningnotification>sc</servicecriticalwarningnotification><updatewarningnotification>uw</updatewarningnotification>"
			+ "<updatecriticalwarningnotification>uc</updatecriticalwarningnotification></license_information>"
			+ "<software><version>9.1</version><size>2097152</size><filename>client.zip</filename></software>"
			+ database + "<subscriptionexpires>2030-01-31</subscriptionexpires></product></avupdate>";
	}

	/// <summary>
	/// This constant is the database element. Passing an empty string instead gives a reply without
	/// one.
	/// </summary>
	const string Database = "<database><lastsignatureid>42</lastsignatureid><softwareversionrequired>2.0</softwareversionrequired>"
		+ "<size>1000</size><filename>fsavppc.dat</filename></database>";

	[Fact]
	public void ParseReadsEveryField()
	{
		UpdateInfo info = new UpdateInfo();
		info.Parse( Reply( "1", Database ) );
		Assert.Equal( 1, info.DeviceChanged );
		Assert.Equal( "T-7", info.TicketNumber );
		Assert.Equal( 1, info.ServiceState );
		// The sizes stay strings, while device changed and service state come back as integers.
		Assert.Equal( "2097152", info.SoftwareSize );
		Assert.Equal( "42", info.LastSignatureId );
		Assert.Equal( "2.0", info.SoftwareVersionRequired );
		Assert.Equal( "fsavppc.dat", info.DatabaseFileName );
		Assert.Equal( "uc", info.UpdateCriticalWarningNotification );
		Assert.Equal( "2030-01-31", info.SubscriptionExpires );
	}

	[Fact]
	public void ParseOfReplyWithoutDatabaseFailsWithCode23()
	{
		// The error text comes from the common string table, so the table is loaded first. The
		// test only requires "23" to appear in the message.
		Device.Resources.ResourceManager = new ResourceManager( "JalviBex.Mobile.AntiVirus.Resource.Common.strings", typeof( Device.MessagePump ).Assembly );
		Exception e = Assert.Throws<Exception>( () => new UpdateInfo().Parse( Reply( "1", "" ) ) );
		Assert.Contains( "23", e.Message );
	}

	// An activation run as the main program starts it, without the update screen.
	class Activation : IUpdateHost
	{
		public bool IsInteractive() { return false; }
		public bool IsActivation() { return true; }
		public void OnShowRequested() { }
	}

	// The licence server stand-in on the updater's UpdateServerUrl (the tests carry the updater's settings); one that
	// already listens there serves as well.
	static Process StartServer()
	{
		// The test assembly's config file is passed so that the server listens where
		// UpdateStep.ServerUrl points.
		string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
		Process server = Process.Start( new ProcessStartInfo( "python3", "updateserver.py --config \"" + config + "\"" ) { UseShellExecute = false, RedirectStandardOutput = true } );
		Uri url = new Uri( UpdateStep.ServerUrl );
		// Returns as soon as a connection opens. After 50 failed tries, 100 ms apart, it returns
		// the process anyway, and the steps then fail on their own.
		for ( int i = 0; i < 50; i++ )
		{
			try { using ( new TcpClient( url.Host, url.Port ) ) return server; }
			catch ( SocketException ) { Thread.Sleep( 100 ); }
		}
		return server;
	}

	[Fact]
	public void ActivationStepsAgainstTheRefusingServerStoreTheRefusalAndNoActivation()
	{
		Device.Resources.ResourceManager = new ResourceManager( "JalviBex.Mobile.AntiVirus.Resource.Common.strings", typeof( Device.MessagePump ).Assembly );
		// A fixed serial is set in the environment for the steps to read.
		Environment.SetEnvironmentVariable( "DEVICE_SERIAL", "35-209900-176148-1" );
		string path = HostContext.GetRegistryPath();
		// These three values are cleared first, so anything found afterwards was written by this
		// run.
		foreach ( string name in new[] { "ServiceState", "ActivationDone", "ExpiryDate" } ) RegistryStore.DeleteValue( RegistryStore.RootKey, path, name );
		Process server = StartServer();
		try
		{
			using ( UpdateWindow window = new UpdateWindow( new Activation(), null, null, "UpdaterTests" ) )
			{
				// The state step runs first. It already marks the window expired and leaves the
				// client and signature flags false.
				new VerifyStateStep( window ).Run();
				Assert.Equal( new[] { true, false, false, false }, new[] { window.Expired, window.NewClientAvailable, window.InstallClient, window.DownloadSignatures } );
				new LicenseCheckStep( window ).Run();
				// The licence check against the refusing server keeps Expired set.
				Assert.True( window.Expired );
			}
		}
		finally { if ( !server.HasExited ) server.Kill(); }
		// The value 9 is put in state first, so a read that leaves it untouched cannot pass as
		// Expired.
		uint state = 9, activated = 0;
		bool stored = RegistryStore.GetValue( RegistryStore.RootKey, path, "ServiceState", ref state );
		SubscriptionPluginV1.SubscriptionStatus licence = new License( path, null ).GetLicenseState();
		// ServiceState is deleted before the asserts, so a failing assert still leaves the
		// registry clean.
		RegistryStore.DeleteValue( RegistryStore.RootKey, path, "ServiceState" );
		Assert.True( stored );
		Assert.Equal( (uint) SubscriptionPluginV1.SubscriptionStatus.Expired, state );
		// Neither ActivationDone nor ExpiryDate was stored, so License reports NotActivated even
		// though the service state is Expired.
		Assert.False( RegistryStore.GetValue( RegistryStore.RootKey, path, "ActivationDone", ref activated ) );
		Assert.Null( RegistryStore.GetString( RegistryStore.RootKey, path, "ExpiryDate" ) );
		Assert.Equal( SubscriptionPluginV1.SubscriptionStatus.NotActivated, licence );
	}
}
