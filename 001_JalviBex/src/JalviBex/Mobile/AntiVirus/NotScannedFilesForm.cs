using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using Device;

namespace JalviBex.Mobile.AntiVirus {
	/// <summary>
	/// Lists the paths the scan could not read; picking one opens its details through the engine.
	/// </summary>
	public class NotScannedFilesForm : BaseForm {
		private HostContext engine;
		private ArrayList files;
		private FileListView listView;
		private IconHandleCache iconCache;
		private MainMenu mainMenu;
		private MenuItem doneMenuItem;
		private MenuItem detailsMenuItem;
		public override FeatureId Kind { get { return FeatureId.NotScannedFiles; } }
		public NotScannedFilesForm( HostContext engine, ArrayList files ) {
			this.engine = engine;
			this.files = files;
			this.InitializeComponent();
			this.ApplyTexts();
			this.listView = new FileListView();
			this.listView.Parent = this;
			this.listView.Border = BorderStyle.None;
			// Placed just below the header band that DisplayHelper draws in OnFormPaint, so the
			// list never covers the title.
			this.listView.Bounds = new Rectangle( 0, DisplayHelper.Height + 1, base.ClientSize.Width, base.ClientSize.Height - DisplayHelper.Height );
			this.listView.DisplayMode = FileListView.ListViewMode.Iconic;
			this.listView.ItemHeight = LabelPainter.ScaleY( 20 );
			this.listView.Click += new System.EventHandler( this.OnListClick );
			// Items are filled on demand: the list asks FillItem for each row as it is needed.
			this.listView.ItemRequested += new FileListItems.ItemFillHandler( this.FillItem );
			this.iconCache = new IconHandleCache();
		}
		protected override void Dispose( bool isDisposing ) {
			if( isDisposing ) {
				this.iconCache.Dispose();
			}
			base.Dispose( isDisposing );
		}
		private void OnFormPaint( object sender, PaintEventArgs e ) {
			DisplayHelper.DrawTitle( e.Graphics, Resources.GetString( "F.NotScannedFiles.NotScannedFiles" ) );
		}
		private void OnFormLoad( object sender, EventArgs e ) {
			// One empty slot per path, so the row count equals files.Count and FillItem fills each
			// row later by index.
			this.listView.Items = new ArrayList( new FileListItem[this.files.Count] );
			this.listView.Refresh();
			this.listView.SetSelectedIndex( 0 );
			// Selecting row 0 and then setting the selection to itself makes the first file the
			// current item as soon as the form opens.
			this.listView.SelectItem( this.listView.SelectedIndex );
		}
		private void OnDoneClick( object sender, EventArgs e ) {
			base.Close();
		}
		private void OnListClick( object sender, EventArgs e ) {
			// A tap on the list does the same as the Details menu item.
			this.OnDetailsClick( sender, EventArgs.Empty );
		}
		private void FillItem( int index, out FileListItem item ) {
			string path = (string)this.files[index];
			item = new FileListItem();
			item.Name = Path.GetFileName( path );
			// false here; the details screen passes true, so list rows and the detail header can
			// get different icon forms.
			item.Handle = this.iconCache.GetIconHandle( path, false );
		}
		private void OnDetailsClick( object sender, EventArgs e ) {
			string path;
			if( this.TryGetSelectedFile( out path ) ) {
				this.engine.ShowNotScannedFileDetails( path );
			}
		}
		private bool TryGetSelectedFile( out string path ) {
			path = string.Empty;
			int index = this.listView.SelectedIndex;
			// No selection, or an index past the list's items, opens nothing.
			if( index >= 0 && index < this.listView.Items.Count ) {
				path = (string)this.files[index];
				return true;
			}
			return false;
		}
		private void ApplyTexts() {
			this.detailsMenuItem.Text = Resources.GetString( "F.InfectedFiles.MI.Details" );
			this.doneMenuItem.Text = Resources.GetString( "SP.Menu.Done" );
		}
		private void InitializeComponent() {
			this.mainMenu = new MainMenu();
			this.doneMenuItem = new MenuItem();
			this.detailsMenuItem = new MenuItem();
			this.mainMenu.MenuItems.Add( this.doneMenuItem );
			this.mainMenu.MenuItems.Add( this.detailsMenuItem );
			this.doneMenuItem.Click += new System.EventHandler( this.OnDoneClick );
			this.detailsMenuItem.Click += new System.EventHandler( this.OnDetailsClick );
			this.Menu = this.mainMenu;
			this.Load += new System.EventHandler( this.OnFormLoad );
			this.Paint += new System.Windows.Forms.PaintEventHandler( this.OnFormPaint );
		}
	}
}
