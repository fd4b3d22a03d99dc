/*
 * Checks Device.Resources.Translate and GetString against a small in-memory table. Texts of
 * controls and menu items act as resource keys, optionally prefixed, and a text is replaced only
 * when the table has a non-empty value for its key.
 */
using System.Collections.Generic;
using System.Resources;
using System.Windows.Forms;
using Xunit;

public class TranslatorTests
{
	/// <summary>
	/// Unknown keys give null, which is the same result as a missing resource.
	/// </summary>
	class Table : ResourceManager
	{
		readonly Dictionary<string, string> strings = new Dictionary<string, string>
		{
			{ "F.Title", "Title" }, { "settings.OK", "Done" }, { "F.Menu", "Menu" }, { "F.Exit", "Exit" }, { "F.Empty", "" },
		};
		public override string GetString( string name ) { return strings.TryGetValue( name, out string s ) ? s : null; }
	}

	/// <summary>
	/// Every test gets a fresh table as the shared resource manager.
	/// </summary>
	public TranslatorTests() { Device.Resources.ResourceManager = new Table(); }

	[Fact]
	public void ControlsAreTranslatedWithPrefixAtAnyDepthAndUnknownKeysKept()
	{
		Label title = new Label { Text = "F.Title" };
		Button ok = new Button { Text = "OK" };
		Panel panel = new Panel();
		panel.Controls.Add( ok );
		Form form = new Form();
		form.Controls.Add( title );
		form.Controls.Add( panel );

		// With the prefix "settings", the nested button's "OK" resolves through "settings.OK". The
		// table has no "settings.F.Title", so the label keeps its text.
		Device.Resources.Translate( "settings", form );
		Assert.Equal( "Done", ok.Text );
		Assert.Equal( "F.Title", title.Text );

		// With a null prefix the text itself is the key, so "F.Title" becomes "Title".
		Device.Resources.Translate( null, form );
		Assert.Equal( "Title", title.Text );
	}

	[Fact]
	public void MenuItemsAreTranslatedExceptSeparatorsAndEmptyResources()
	{
		MenuItem exit = new MenuItem( "F.Exit" );
		// The separator "-" and a key whose value is empty both keep their text.
		MenuItem menu = new MenuItem( "F.Menu", new[] { exit, new MenuItem( "-" ), new MenuItem( "F.Empty" ) } );
		MainMenu main = new MainMenu( new[] { menu } );

		Device.Resources.Translate( null, main );
		Assert.Equal( "Menu", menu.Text );
		Assert.Equal( "Exit", exit.Text );
		Assert.Equal( "F.Empty", menu.MenuItems[2].Text );
	}

	[Fact]
	public void KeyWithNoResourceGivesNull()
	{
		Assert.Equal( "Title", Device.Resources.GetString( "F.Title" ) );
		Assert.Null( Device.Resources.GetString( "F.NoSuchKey" ) );
	}
}
