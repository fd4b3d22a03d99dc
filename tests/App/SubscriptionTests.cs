using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Device;
using JalviBex.Mobile.AntiVirus;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using Xunit;
using Status = JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionPluginV1.SubscriptionStatus;

// Subscription (job M13, row 2 of M2): the program loads the operator's plug-in from its folder and buys through it;
// the subscription row and menu follow the stored licence state.
public class SubscriptionTests : IDisposable
{
	readonly HostContext engine;

	public SubscriptionTests()
	{
		Resources.ResourceManager = new Fixture.KeyTable();
		// The operator installs its plug-in in the program's plug-in folder, as on the device.
		Directory.CreateDirectory( FileNameProvider.PluginFolderPath );
		File.Copy( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, FileNameProvider.PluginFileName ),
			FileNameProvider.PluginFolderPath + "\\" + FileNameProvider.PluginFileName, true );
		engine = HostContext.GetCurrent() ?? new HostContext( new string[0], new DefaultSettings() );
	}

	public void Dispose() { Store( null, null ); }

	// The licence and expiry date as the program and the updater keep them: a granted activation run's ActivationDone
	// and the server's ServiceState, a cancellation's LicenseState (null removes the values).
	static void Store( Status? state, DateTime? expires )
	{
		using ( Microsoft.Win32.RegistryKey key = RegistryStore.RootKey.CreateSubKey( HostContext.GetRegistryPath() ) )
		{
			foreach ( string name in new[] { "ActivationDone", "ServiceState", "LicenseState", "ExpiryDate" } ) key.DeleteValue( name, false );
			if ( state == Status.Resigned ) key.SetValue( "LicenseState", (int) state.Value );
			else if ( state.HasValue && state != Status.NotActivated ) { key.SetValue( "ActivationDone", 1 ); key.SetValue( "ServiceState", (int) state.Value ); }
			if ( expires.HasValue ) key.SetValue( "ExpiryDate", expires.Value.ToUniversalTime().ToString( CultureInfo.InvariantCulture ) );
		}
	}

	// The billing stand-in's switch; only this test's own call sets it.
	static void SetPaid( bool paid )
	{
		AppDomain.CurrentDomain.GetAssemblies().Single( a => a.GetName().Name == "ixsavex" )
			.GetTypes().Single( t => t.IsSubclassOf( typeof( SubscriptionPluginV1 ) ) ).GetMethod( "SetPaid" ).Invoke( null, new object[] { paid } );
	}

	[Fact]
	public void PurchaseThroughTheInstalledPlugInEndsUnpaidAndLeavesTheLicence()
	{
		Store( Status.Valid, DateTime.Now.AddDays( -3 ) );
		int changes = 0;
		EventHandler counted = delegate { changes++; };
		engine.GetLicense().AddChanged( counted );
		try
		{
			engine.ShowSubscription();
			Fixture.Pump( () => false, 1500 );
			Assert.Equal( 0, changes );
			Assert.Equal( Status.Valid, engine.GetLicense().GetLicenseState() );
			// The unpaid purchase has ended: a paid answer to the next one reaches the licence, which stays as it is
			// until an activation run.
			SetPaid( true );
			engine.ShowSubscription();
			Fixture.Pump( () => changes > 0, 5000 );
			Assert.Equal( 1, changes );
			Assert.Equal( Status.Valid, engine.GetLicense().GetLicenseState() );
		}
		finally
		{
			SetPaid( false );
			engine.GetLicense().RemoveChanged( counted );
		}
	}

	[Theory]
	[InlineData( Status.NotActivated, null, "F.Main.NotActivated", 3, "F.Main.MI.Subscribe", false )]
	[InlineData( Status.Valid, 100, "F.Main.ValidUntilDate", 0, "F.Main.MI.Subscribe", true )]
	[InlineData( Status.Valid, 5, "F.Main.ValidUntilDate", 1, "F.Main.MI.Subscribe", true )]
	[InlineData( Status.Valid, -1, "F.Main.ValidUntilDate", 2, "F.Main.MI.Subscribe", true )]
	[InlineData( Status.Expired, 100, "F.Main.Expired", 3, "F.Main.MI.Subscribe", true )]
	public void SubscriptionRowAndMenuFollowTheLicenceState( Status state, int? days, string subtitle, int image, string menuText, bool menuEnabled )
	{
		Store( state, days.HasValue ? DateTime.Now.AddDays( days.Value ) : (DateTime?) null );
		using ( MainForm form = new MainForm( engine ) )
		{
			MenuItem subscribe = SubscriptionRow( form, subtitle, image );
			Assert.Equal( menuText, subscribe.Text );
			Assert.Equal( menuEnabled, subscribe.Enabled );
		}
	}

	// Checks the main screen's subscription row and returns its menu item.
	static MenuItem SubscriptionRow( MainForm form, string subtitle, int image )
	{
		form.Show();
		Application.DoEvents();
		FileListView rows = form.Controls.OfType<FileListView>().Single();
		Assert.Equal( "F.Main.Subscription", ( (FileListItem) rows.Items[2] ).Name );
		Assert.Equal( subtitle, ( (FileListItem) rows.Items[2] ).Subtitle );
		Assert.Same( new[] { Icons.GetOkImage(), Icons.GetWarningImage(), Icons.GetErrorImage(), Icons.GetDisabledImage() }[image], Fixture.Image( (FileListItem) rows.Items[2] ) );
		return form.Menu.MenuItems[1].MenuItems.Cast<MenuItem>().Single( m => m.Text.StartsWith( "F.Main.MI." ) && m.Text.Contains( "Subscri" ) );
	}

	[Fact]
	public void ASubscribedLicenceOffersCancellationAndAPaidCancellationEndsResigned()
	{
		Store( Status.Subscribed, null );
		using ( MainForm form = new MainForm( engine ) )
		{
			MenuItem cancel = SubscriptionRow( form, "F.Main.Valid", 0 );
			Assert.Equal( "F.Main.MI.CancelSubscription", cancel.Text );
			SetPaid( true );
			try
			{
				cancel.PerformClick();
				Fixture.Pump( () => engine.GetLicense().GetLicenseState() == Status.Resigned, 5000 );
			}
			finally { SetPaid( false ); }
			Assert.Equal( Status.Resigned, engine.GetLicense().GetLicenseState() );
		}
	}
}
