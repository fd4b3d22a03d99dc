/*
 * Checks how ResourceHelper picks the plugin's resource manager under the fi-FI UI culture. A
 * matching parent-culture folder's assembly is used, the plugin's own resources serve when no
 * folder matches, and a file that cannot be loaded makes the call fail. Lookup creates the culture
 * folder, optionally writes a resource file into it, switches the culture and calls
 * GetResourceManager. It then restores the culture and deletes the folder.
 */
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;
using Xunit;

// tests/run.sh points the coredll stand-in's Program Files (DEVICE_PROGRAM_FILES) at a folder of the test output.
public class ResourceHelperTests
{
	const string BaseName = "JalviBex.Mobile.AntiVirus.SubscriptionPlugin.Common.Client.Resource.strings";

	static bool Lookup( string cultureFolder, byte[] resourceFile, out ResourceManager manager )
	{
		string folder = FileNameProvider.PluginFolderPath + @"\" + cultureFolder;
		// The caller's culture is restored in finally so that later tests on this thread keep it.
		CultureInfo before = Thread.CurrentThread.CurrentUICulture;
		Directory.CreateDirectory( folder );
		if ( resourceFile != null ) File.WriteAllBytes( folder + @"\" + FileNameProvider.PluginResourceFileName, resourceFile );
		try
		{
			Thread.CurrentThread.CurrentUICulture = new CultureInfo( "fi-FI" );
			return ResourceHelper.GetResourceManager( out manager, "Client" );
		}
		finally
		{
			Thread.CurrentThread.CurrentUICulture = before;
			Directory.Delete( folder, true );
		}
	}

	[Fact]
	public void ParentCultureFolderIsFoundAndItsAssemblyUsed()
	{
		// The plugin's own assembly bytes serve as a loadable resource file for the fi folder.
		byte[] assembly = File.ReadAllBytes( typeof( ResourceHelper ).Assembly.Location );
		Assert.True( Lookup( "fi", assembly, out ResourceManager manager ) );
		Assert.Equal( BaseName + ".fi", manager.BaseName );
	}

	[Fact]
	public void NoCultureFolderFallsBackToOwnResources()
	{
		// Only an sv folder exists, which matches neither fi-FI nor fi, so the base name has no
		// culture suffix.
		Assert.True( Lookup( "sv", null, out ResourceManager manager ) );
		Assert.Equal( BaseName, manager.BaseName );
	}

	[Fact]
	public void UnloadableResourceFileReturnsFalse()
	{
		// Three bytes cannot be loaded. The call returns false but still sets a manager whose name
		// ends in the fi-FI suffix.
		Assert.False( Lookup( "fi-FI", new byte[] { 1, 2, 3 }, out ResourceManager manager ) );
		Assert.Equal( BaseName + ".fi-FI", manager.BaseName );
	}
}
