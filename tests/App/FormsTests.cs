/*
 * xUnit tests for the individual forms: the main screen's rows, the infected-file list and
 * details, About and licence terms, and scan progress with its not-scanned lists. They run on the
 * current HostContext, or a new one built with DefaultSettings, and load the real string table, so
 * texts are compared through Text. Infections come from a register written by
 * Fixture.WriteRegister into the install folder, with the files themselves in the work folder.
 * Dispose removes the stored values, the register and the quarantine folder, reloads the
 * infections and disposes every open BaseForm, so nothing carries over to the next test.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Device;
using JalviBex.Mobile.AntiVirus;
using Xunit;

// The forms' own jobs (M2 rows 0, 1, 3; M4/M5 scan progress and not-scanned lists; M6/M7 infected files; M8 about and
// licence terms), through the forms on the program's context and its string table.
public class FormsTests : IDisposable
{
	readonly string work = Path.Combine( Path.GetTempPath(), "forms" + Guid.NewGuid().ToString( "N" ) );
	readonly HostContext engine;

	public FormsTests()
	{
		// Real strings here, unlike the key table used by the core tests.
		Resources.ResourceManager = new ResourceManager( "JalviBex.Mobile.AntiVirus.Resource.Common.strings", typeof( MainForm ).Assembly );
		Directory.CreateDirectory( work );
		Directory.CreateDirectory( AppPaths.GetInstallFolder() );
		engine = HostContext.GetCurrent() ?? new HostContext( new string[0], new DefaultSettings() );
	}

	public void Dispose()
	{
		foreach ( string name in new[] { "ActivationDone", "ServiceState", "SubscriptionNumber" } )
			RegistryStore.DeleteValue( RegistryStore.RootKey, HostContext.GetRegistryPath(), name );
		File.Delete( AppPaths.GetInstallFolder() + "\\infected.dat" );
		if ( Directory.Exists( AppPaths.GetInstallFolder() + "\\Quarantine" ) ) Directory.Delete( AppPaths.GetInstallFolder() + "\\Quarantine", true );
		// Reloads after deleting infected.dat, so the context forgets this test's register.
		engine.GetInfections().Reload();
		// ToArray takes a copy because disposing a form removes it from OpenForms.
		foreach ( Form form in Application.OpenForms.OfType<BaseForm>().ToArray() ) form.Dispose();
		Directory.Delete( work, true );
	}

	static string Text( string key ) { return Resources.GetString( key ); }

	static T Find<T>( Control parent, Func<T, bool> match ) where T : Control
	{
		foreach ( Control c in parent.Controls )
		{
			// Searches depth-first: a control that matches both the type and the predicate wins,
			// otherwise its children are searched; the first match in Controls order is returned,
			// or null when there is none.
			T found = c is T t && match( t ) ? t : Find( c, match );
			if ( found != null ) return found;
		}
		return null;
	}

	// The program's register with entries "name:action:infected" (action Q or R), oldest first.
	uint[] Infections( params string[] entries )
	{
		// Writes the register and makes the context read it again.
		Fixture.WriteRegister( AppPaths.GetInstallFolder(), work, entries );
		engine.GetInfections().Reload();
		engine.GetSettings().SetNewInfections( false );
		// The returned ids assume the register numbers its entries from 1 in written order; two
		// entries give {1, 2}.
		return Enumerable.Range( 1, entries.Length ).Select( i => (uint) i ).ToArray();
	}

	static FileListItem[] Rows<F>( F form ) where F : Form
	{
		// Showing the form and pumping messages lets it fill its list before the rows are read.
		form.Show();
		Application.DoEvents();
		return Find<FileListView>( form, v => true ).Items.Cast<FileListItem>().ToArray();
	}

	[Theory]
	[InlineData( new string[0], "F.Main.NoInfections", 0 )]
	[InlineData( new[] { "a.doc:Q:0" }, "F.Main.OneInfection", 1 )]
	[InlineData( new[] { "a.doc:Q:0", "b.exe:R:1" }, "F.Main.NInfections", 2 )]
	public void InfectionsRowFollowsTheRegister( string[] entries, string infectionsKey, int image )
	{
		Infections( entries );
		using ( MainForm form = new MainForm( engine ) )
		{
			FileListItem[] rows = Rows( form );
			// Row 3 is the infections row; its key is formatted with the number of entries.
			Assert.Equal( string.Format( Text( infectionsKey ), entries.Length ), rows[3].Subtitle );
			Assert.Same( new[] { Icons.GetOkImage(), Icons.GetWarningImage(), Icons.GetErrorImage() }[image], Fixture.Image( rows[3] ) );
		}
	}

	[Fact]
	public void TapOnTheInfectionsRowOpensTheInfectedFilesList()
	{
		engine.ShowMainWindow();
		MainForm main = Application.OpenForms.OfType<MainForm>().Single();
		FileListView rows = Find<FileListView>( main, v => true );
		// A tap is a press on the row, then the Click it raises.
		MethodInfo press = typeof( Control ).GetMethod( "OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance );
		// Presses the middle of the fourth row: 3 * ItemHeight + ItemHeight / 2, which is 70 when
		// ItemHeight is 20, selects index 3.
		press.Invoke( rows, new object[] { new MouseEventArgs( MouseButtons.Left, 1, 10, 3 * rows.ItemHeight + rows.ItemHeight / 2, 0 ) } );
		Assert.Equal( 3, rows.SelectedIndex );
		// The press alone only selects; the Click raised afterwards opens the list.
		typeof( Control ).GetMethod( "OnClick", BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( rows, new object[] { EventArgs.Empty } );
		Assert.Single( Application.OpenForms.OfType<InfectedFilesForm>() );
	}

	[Fact]
	public void InfectedFilesListNewestFirstAndSelectAllDeleteLeavesTheEmptyLabel()
	{
		Infections( "a.doc:Q:0", "b.exe:R:1" );
		using ( InfectedFilesForm form = new InfectedFilesForm( engine ) )
		{
			FileListItem[] rows = Rows( form );
			// Newest first: b.exe, with Rank 2, is on top. The quarantined a.doc comes preselected
			// and the released b.exe does not.
			Assert.Equal( new object[] { "b.exe", Text( "F.InfectedFiles.Released" ), 2, false }, new object[] { rows[0].Name, rows[0].Subtitle, rows[0].Rank, rows[0].Selected } );
			Assert.Equal( new object[] { "a.doc", Text( "F.InfectedFiles.Quarantined" ), 1, true }, new object[] { rows[1].Name, rows[1].Subtitle, rows[1].Rank, rows[1].Selected } );
			MenuItem menu = form.Menu.MenuItems[1];
			menu.MenuItems[5].PerformClick();   // Select all
			menu.MenuItems[3].PerformClick();   // Delete
			Application.DoEvents();
			Assert.Equal( 0, engine.GetInfections().GetCount() );
			// Deleting the released entry also removes its file from the work folder.
			Assert.False( File.Exists( Path.Combine( work, "b.exe" ) ) );
			// With the list empty the menu is disabled and the bracketed empty label shows.
			Assert.False( menu.Enabled );
			Assert.True( Find<Label>( form, l => l.Text == "(" + Text( "F.Main.NoInfections" ) + ")" ).Visible );
		}
	}

	[Fact]
	public void InfectedFileDetailsShowStatusAndOtherInfectionsAndCloseWhenTheEntryGoes()
	{
		uint[] ids = Infections( "a.doc:Q:0", "b.exe:R:1" );
		// ids[0] is a.doc, the quarantined entry.
		InfectedFileDetailsForm form = new InfectedFileDetailsForm( engine, ids[0] );
		FileListItem[] others = Rows( form );
		Assert.Equal( new[] { "Test.Signature.A", "Test.Signature.B" }, others.Select( o => o.Name ) );
		Assert.Equal( new[] { 0, 1 }, others.Select( o => o.Rank ) );
		Assert.NotNull( Find<Label>( form, l => l.Text == Text( "F.InfectedFiles.Quarantined" ) ) );
		Assert.Equal( Text( "F.InfectedFiles.MI.Release" ), form.Menu.MenuItems[1].MenuItems[0].Text );
		FileListView list = Find<FileListView>( form, v => true );
		// Deleting the entry shown makes the details form dispose itself.
		form.Menu.MenuItems[1].MenuItems[1].PerformClick();   // Delete
		Application.DoEvents();
		Assert.True( form.IsDisposed );
		// The emptied list keeps its row count in step.
		Assert.Equal( new[] { 0, 0 }, new[] { list.Items.Count, list.ItemCount } );
	}

	[Fact]
	public void AboutShowsTheVersionTheLinkAndTheSubscriptionNumberInGroupsOfFourOrADash()
	{
		using ( AboutForm form = new AboutForm( engine ) )
		{
			Assert.Equal( Text( "F.About.Hyperlink" ), Rows( form )[0].Name );
			// The painted version line is the program's own version (1.0.0 in its project file) as major.minor and build.
			Assert.Equal( string.Format( Text( "F.About.Version" ), "1.0", 0 ), typeof( AboutForm ).GetField( "m_titleText", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( form ) );
		}
		// Each case is the activation flag, the stored number and the expected text. Without
		// activation the number shows as "-"; twelve characters are grouped by four with dashes,
		// and eight are shown unchanged.
		foreach ( string[] c in new[] { new[] { "", "ABCDEFGHIJKL", "-" }, new[] { "1", "ABCDEFGHIJKL", "ABCD-EFGH-IJKL" }, new[] { "1", "ABCDEFGH", "ABCDEFGH" } } )
		{
			// An activated device as the updater leaves it (ActivationDone and the server's state Valid).
			if ( c[0] != "" ) foreach ( string name in new[] { "ActivationDone", "ServiceState" } ) RegistryStore.SetValue( RegistryStore.RootKey, HostContext.GetRegistryPath(), name, 1u );
			engine.GetSettings().SetSubscriptionNumber( c[1] );
			using ( AboutForm form = new AboutForm( engine ) )
				Assert.NotNull( Find<Label>( form, l => l.Text == Text( "F.About.SubscriptionNumber" ) + "\n" + c[2] ) );
		}
	}

	/// <summary>
	/// Switches the UI culture to fi-FI and writes the terms into the language folder, the install
	/// folder, or both. AboutForm(null) opens in terms mode. The finally block deletes the files
	/// and restores the culture after the constructor has read them.
	/// </summary>
	AboutForm TermsForm( string languageText, string installText )
	{
		CultureInfo before = Thread.CurrentThread.CurrentUICulture;
		Thread.CurrentThread.CurrentUICulture = new CultureInfo( "fi-FI" );
		string[] files = { AppPaths.GetLanguageFolder() + "\\" + AppPaths.GetLicenseTermsFileName(), AppPaths.GetInstallFolder() + "\\" + AppPaths.GetLicenseTermsFileName() };
		try
		{
			Directory.CreateDirectory( AppPaths.GetLanguageFolder() );
			if ( languageText != null ) File.WriteAllText( files[0], languageText );
			if ( installText != null ) File.WriteAllText( files[1], installText );
			return new AboutForm( null );
		}
		finally
		{
			Directory.Delete( AppPaths.GetLanguageFolder(), true );
			File.Delete( files[1] );
			Thread.CurrentThread.CurrentUICulture = before;
		}
	}

	[Fact]
	public void LicenceTermsAreReadFromTheLanguageFolderFirstThenTheInstallFolderAndYesNoClose()
	{
		using ( AboutForm form = TermsForm( "language terms", "install terms" ) )
		{
			Assert.Equal( "language terms", Find<TextBox>( form, t => true ).Text );
			Assert.Equal( new[] { Text( "B.Yes" ), Text( "B.No" ) }, new[] { form.Menu.MenuItems[0].Text, form.Menu.MenuItems[1].Text } );
			// No and then Yes on the same form shows that each press sets DialogResult afresh.
			form.Menu.MenuItems[1].PerformClick();
			Assert.Equal( DialogResult.No, form.DialogResult );
			form.Menu.MenuItems[0].PerformClick();
			Assert.Equal( DialogResult.Yes, form.DialogResult );
		}
		using ( AboutForm form = TermsForm( null, "install terms" ) )
			Assert.Equal( "install terms", Find<TextBox>( form, t => true ).Text );
		// No terms file: the No item stays disabled.
		using ( AboutForm form = TermsForm( null, null ) )
			Assert.False( form.Menu.MenuItems[1].Enabled );
	}

	[Fact]
	public void ScanProgressCountsThenListsTheNotScannedFilesAndTheirDetails()
	{
		string locked = Path.Combine( work, "locked.bin" );
		// 1536 bytes is 1.5 KB, shown as "1.50" by the N2 format in the details.
		File.WriteAllBytes( locked, new byte[1536] );
		ScanProgressForm form = new ScanProgressForm( engine );
		MethodInfo report = typeof( ScanProgressForm ).GetMethod( "OnScanEvent", BindingFlags.NonPublic | BindingFlags.Instance );
		// OnScanEvent is private, so it is invoked by reflection. Two F_File events count two
		// scanned files, F_UnableToScan adds to the not-scanned list, and a null path with
		// EventArgs.Empty ends the scan.
		report.Invoke( form, new object[] { "\\a", new ScanEventArgs( ScanStatus.F_File ) } );
		report.Invoke( form, new object[] { "\\b", new ScanEventArgs( ScanStatus.F_File ) } );
		report.Invoke( form, new object[] { locked, new ScanEventArgs( ScanStatus.F_UnableToScan ) } );
		report.Invoke( form, new object[] { null, EventArgs.Empty } );
		Assert.NotNull( Find<Label>( form, l => l.Text == "2" ) );
		Assert.NotNull( Find<Label>( form, l => l.Text == Text( "SP.Scan.NoInfectionsWereDetected" ) ) );
		MenuItem menu = form.Menu.MenuItems[1];
		// After the end the menu is enabled, item 0 is disabled and the not-scanned item 1 is
		// enabled.
		Assert.Equal( new[] { true, false, true }, new[] { menu.Enabled, menu.MenuItems[0].Enabled, menu.MenuItems[1].Enabled } );
		menu.MenuItems[1].PerformClick();   // Not scanned files
		NotScannedFilesForm list = Application.OpenForms.OfType<NotScannedFilesForm>().Single();
		Assert.Equal( "locked.bin", Rows( list ).Single().Name );
		list.Menu.MenuItems[1].PerformClick();   // Details
		NotScannedFileDetailsForm details = Application.OpenForms.OfType<NotScannedFileDetailsForm>().Single();
		Assert.NotNull( Find<TextBox>( details, t => t.Text == work ) );
		Assert.NotNull( Find<Label>( details, l => l.Text == string.Format( Text( "F.NotScannedFileDetails.Xkb" ), 1.5f.ToString( "N2" ) ) ) );
		form.Dispose();
	}

	[Fact]
	public void AScanThatDoesNotRunClosesItsFormOnTheUiThread()
	{
		FieldInfo started = engine.GetScanner().GetType().GetField( "engineStarted", BindingFlags.NonPublic | BindingFlags.Instance );
		object wasStarted = started.GetValue( engine.GetScanner() );
		// Setting engineStarted to false keeps the scan from running; finally restores it so later
		// tests see the scanner as before.
		started.SetValue( engine.GetScanner(), false );
		try
		{
			ScanProgressForm form = new ScanProgressForm( engine );
			int thread = -1;
			form.Disposed += delegate { thread = Thread.CurrentThread.ManagedThreadId; };
			form.Show();
			// Pumps for up to 10 seconds until the form is disposed, then checks that this
			// happened on the test's own thread.
			Fixture.Pump( () => thread != -1, 10000 );
			Assert.Equal( Thread.CurrentThread.ManagedThreadId, thread );
		}
		finally { started.SetValue( engine.GetScanner(), wasStarted ); }
	}
}
