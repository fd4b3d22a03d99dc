using System;
using System.Resources;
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
		Device.Resources.ResourceManager = new ResourceManager( "JalviBex.Mobile.AntiVirus.Resource.Common.strings", typeof( Device.MessagePump ).Assembly );
		Exception e = Assert.Throws<Exception>( () => new UpdateInfo().Parse( Reply( "1", "" ) ) );
		Assert.Contains( "23", e.Message );
	}

	[Fact]
	public void StepsDecideFromTheServiceStateAndTheOfferedVersionAndDatabase()
	{
		Assert.False( UpdateStep.IsServiceValid( (int) SubscriptionPluginV1.SubscriptionStatus.Expired ) );
		Assert.True( UpdateStep.IsServiceValid( (int) SubscriptionPluginV1.SubscriptionStatus.Subscribed ) );
		Assert.False( UpdateStep.IsNewer( "", new Version( 1, 0 ) ) );
		Assert.True( UpdateStep.IsNewer( "2.0.1", new Version( 2, 0 ) ) );
		Assert.False( VerifyStateStep.NeedsSignatures( "", "" ) );
		Assert.True( VerifyStateStep.NeedsSignatures( "42", "41" ) );
		Assert.False( VerifyStateStep.NeedsSignatures( "42", "42" ) );
	}
}
