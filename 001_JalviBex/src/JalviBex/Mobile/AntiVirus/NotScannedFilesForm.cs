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
		private ScanEngine2 engine;
		private ArrayList files;
		private FileListView listView;
		private IconHandleCache iconCache;
		private MainMenu mainMenu;
		private MenuItem doneMenuItem;
		private MenuItem detailsMenuItem;
		public override FeatureId Screen { get { return FeatureId.C; } }
		public NotScannedFilesForm( ScanEngine2 engine, ArrayList files ) {
			this.engine = engine;
			this.files = files;
			this.InitializeComponent();
			this.ApplyTexts();
			this.listView = new FileListView();
			this.listView.Parent = this;
			this.listView.c( BorderStyle.None );
			// Placed just below the header band that DisplayHelper draws in OnFormPaint, so the
			// list never covers the title.
			this.listView.Bounds = new Rectangle( 0, DisplayHelper.A() + 1, base.ClientSize.Width, base.ClientSize.Height - DisplayHelper.A() );
			this.listView.A( FileListView.ListViewMode.B );
			( (IListControl)this.listView ).a( LabelPainter.ScaleY( 20 ) );
			this.listView.Click += new System.EventHandler( this.OnListClick );
			// Items are filled on demand: the list asks FillItem for each row as it is needed.
			this.listView.A( new FileListItems.ItemFillHandler( this.FillItem ) );
			this.iconCache = new IconHandleCache();
		}
		protected override void Dispose( bool isDisposing ) {
			if( isDisposing ) {
				this.iconCache.Dispose();
			}
			base.Dispose( isDisposing );
		}
		private void OnFormPaint( object sender, PaintEventArgs e ) {
			DisplayHelper.A( e.Graphics, Resources.A( "F.NotScannedFiles.NotScannedFiles" ) );
		}
		private void OnFormLoad( object sender, EventArgs e ) {
			// One empty slot per path, so the row count equals files.Count and FillItem fills each
			// row later by index.
			this.listView.A( new ArrayList( new FileListItem[this.files.Count] ) );
			this.listView.Refresh();
			this.listView.d( 0 );
			// Selecting row 0 and then setting the selection to itself makes the first file the
			// current item as soon as the form opens.
			this.listView.E( this.listView.E() );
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
			item.A( Path.GetFileName( path ) );
			// false here; the details screen passes true, so list rows and the detail header can
			// get different icon forms.
			item.A( this.iconCache.GetIconHandle( path, false ) );
		}
		private void OnDetailsClick( object sender, EventArgs e ) {
			string path;
			if( this.TryGetSelectedFile( out path ) ) {
				this.engine.J( path );
			}
		}
		private bool TryGetSelectedFile( out string path ) {
			path = string.Empty;
			int index = this.listView.E();
			// No selection, or an index past the list's items, opens nothing.
			if( index >= 0 && index < ( (FileListItems)this.listView ).A().Count ) {
				path = (string)this.files[index];
				return true;
			}
			return false;
		}
		private void ApplyTexts() {
			this.detailsMenuItem.Text = Resources.A( "F.InfectedFiles.MI.Details" );
			this.doneMenuItem.Text = Resources.A( "SP.Menu.Done" );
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
