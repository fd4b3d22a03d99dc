using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.IO;
using Device;
using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus {
	/// <summary>
	/// Details screen for one file that could not be scanned: name, folder, size, timestamps and
	/// its shell icon.
	/// </summary>
	public class NotScannedFileDetailsForm : BaseForm {
		private HostContext engine;
		private IconHandleCache iconCache;
		private string filePath;
		private MainMenu mainMenu;
		private MenuItem doneMenuItem;
		private Label folderLabel;
		private TextBox folderTextBox;
		private Label sizeLabel;
		private Label sizeValueLabel;
		private Label createdLabel;
		private Label createdValueLabel;
		private Label modifiedLabel;
		private Label modifiedValueLabel;
		private Label accessedLabel;
		private TextBox fileNameTextBox;
		private Label accessedValueLabel;
		public override FeatureId Kind { get { return FeatureId.NotScannedFileDetails; } }
		public NotScannedFileDetailsForm( HostContext engine, string filePath ) {
			this.engine = engine;
			this.filePath = filePath;
			this.InitializeComponent();
			this.LayoutControls();
			// Runs after InitializeComponent, so every label already exists and carries its key
			// text, like "F.NotScannedFileDetails.Folder", ready to be replaced.
			Resources.Translate( null, this );
			this.doneMenuItem.Text = Resources.GetString( "SP.Menu.Done" );
			// Runs before iconCache is created, so ShowFileInfo must not touch the cache; painting
			// only starts later, when the form is shown.
			this.ShowFileInfo( filePath );
			this.iconCache = new IconHandleCache();
		}
		protected override void Dispose( bool isDisposing ) {
			if( isDisposing ) {
				// The cache holds icon handles, so it is released with the form and not left to
				// the finalizer.
				this.iconCache.Dispose();
			}
			base.Dispose( isDisposing );
		}
		private void OnFormPaint( object sender, PaintEventArgs e ) {
			DisplayHelper.DrawTitle( e.Graphics, Resources.GetString( "SP.NotScannedFileDetails.NotScannedFileDetails" ) );
			// Capturing the mouse for a moment lets GetCapture read this form's native window
			// handle, which the icon call draws into; the capture is released at once.
			base.Capture = true;
			IntPtr windowHandle = Winuser.GetCapture();
			base.Capture = false;
			// Asked for again on each paint, so an icon that cannot be found just leaves the slot
			// empty.
			IntPtr iconHandle = this.iconCache.GetIconHandle( this.filePath, true );
			IconFactory.DrawPicture( iconHandle, windowHandle, LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 40 ) );
		}
		private void OnDoneClick( object sender, EventArgs e ) {
			base.Close();
		}
		private void ShowFileInfo( string path ) {
			// Name and folder come from the path string alone, so they show even when the file is
			// gone or locked.
			this.fileNameTextBox.Text = Path.GetFileName( path );
			this.folderTextBox.Text = Path.GetDirectoryName( path );
			try {
				FileInfo info = new FileInfo( path );
				long length = info.Length;
				// Shown in kilobytes to two places: 1536 bytes gives 1.50, and an empty file gives
				// 0.00.
				float kilobytes = length / 1024f;
				this.sizeValueLabel.Text = string.Format( Resources.GetString( "F.NotScannedFileDetails.Xkb" ), kilobytes.ToString( "N2" ) );
				this.createdValueLabel.Text = info.CreationTime.ToShortDateString() + " " + info.CreationTime.ToShortTimeString();
				this.modifiedValueLabel.Text = info.LastWriteTime.ToShortDateString() + " " + info.LastWriteTime.ToShortTimeString();
				this.accessedValueLabel.Text = info.LastAccessTime.ToShortDateString() + " " + info.LastAccessTime.ToShortTimeString();
			} catch {
				this.sizeValueLabel.Text = "";
				this.createdValueLabel.Text = "";
				this.modifiedValueLabel.Text = "";
				this.accessedValueLabel.Text = "";
			}
		}
		private void LayoutControls() {
			// Coordinates are in base units and go through ScaleX/ScaleY, so the layout keeps its
			// shape on higher-DPI screens.
			this.folderLabel.Location = new Point( LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 80 ) );
			this.folderLabel.Size = new Size( LabelPainter.ScaleX( 64 ), LabelPainter.ScaleY( 16 ) );
			this.sizeLabel.Location = new Point( LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 100 ) );
			this.sizeLabel.Size = new Size( LabelPainter.ScaleX( 64 ), LabelPainter.ScaleY( 16 ) );
			this.folderTextBox.Location = new Point( LabelPainter.ScaleX( 68 ), LabelPainter.ScaleY( 78 ) );
			this.folderTextBox.Size = new Size( LabelPainter.ScaleX( 102 ), LabelPainter.ScaleY( 22 ) );
			this.sizeValueLabel.Location = new Point( LabelPainter.ScaleX( 68 ), LabelPainter.ScaleY( 100 ) );
			this.sizeValueLabel.Size = new Size( LabelPainter.ScaleX( 100 ), LabelPainter.ScaleY( 16 ) );
			this.createdLabel.Location = new Point( LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 120 ) );
			this.createdLabel.Size = new Size( LabelPainter.ScaleX( 64 ), LabelPainter.ScaleY( 16 ) );
			this.modifiedLabel.Location = new Point( LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 140 ) );
			this.modifiedLabel.Size = new Size( LabelPainter.ScaleX( 64 ), LabelPainter.ScaleY( 16 ) );
			this.accessedLabel.Location = new Point( LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 160 ) );
			this.accessedLabel.Size = new Size( LabelPainter.ScaleX( 64 ), LabelPainter.ScaleY( 16 ) );
			this.createdValueLabel.Location = new Point( LabelPainter.ScaleX( 68 ), LabelPainter.ScaleY( 120 ) );
			this.createdValueLabel.Size = new Size( LabelPainter.ScaleX( 108 ), LabelPainter.ScaleY( 16 ) );
			this.modifiedValueLabel.Location = new Point( LabelPainter.ScaleX( 68 ), LabelPainter.ScaleY( 140 ) );
			this.modifiedValueLabel.Size = new Size( LabelPainter.ScaleX( 108 ), LabelPainter.ScaleY( 16 ) );
			this.accessedValueLabel.Location = new Point( LabelPainter.ScaleX( 68 ), LabelPainter.ScaleY( 160 ) );
			this.accessedValueLabel.Size = new Size( LabelPainter.ScaleX( 108 ), LabelPainter.ScaleY( 16 ) );
			this.fileNameTextBox.Location = new Point( LabelPainter.ScaleX( 40 ), LabelPainter.ScaleY( 44 ) );
			this.fileNameTextBox.Size = new Size( LabelPainter.ScaleX( 130 ), LabelPainter.ScaleY( 25 ) );
		}
		private void InitializeComponent() {
			this.fileNameTextBox = new TextBox();
			this.fileNameTextBox.Parent = this;
			this.folderLabel = new Label();
			this.folderLabel.Parent = this;
			this.folderTextBox = new TextBox();
			this.folderTextBox.Parent = this;
			this.sizeLabel = new Label();
			this.sizeLabel.Parent = this;
			this.sizeValueLabel = new Label();
			this.sizeValueLabel.Parent = this;
			this.createdLabel = new Label();
			this.createdLabel.Parent = this;
			this.createdValueLabel = new Label();
			this.createdValueLabel.Parent = this;
			this.modifiedLabel = new Label();
			this.modifiedLabel.Parent = this;
			this.modifiedValueLabel = new Label();
			this.modifiedValueLabel.Parent = this;
			this.accessedLabel = new Label();
			this.accessedLabel.Parent = this;
			this.accessedValueLabel = new Label();
			this.accessedValueLabel.Parent = this;
			this.mainMenu = new MainMenu();
			this.doneMenuItem = new MenuItem();
			this.mainMenu.MenuItems.Add( this.doneMenuItem );
			this.doneMenuItem.Text = "";
			this.doneMenuItem.Click += new System.EventHandler( this.OnDoneClick );
			this.folderLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.folderLabel.ForeColor = SystemColors.WindowText;
			this.folderLabel.Text = "F.NotScannedFileDetails.Folder";
			this.folderLabel.TextAlign = ContentAlignment.TopRight;
			this.sizeLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.sizeLabel.ForeColor = SystemColors.WindowText;
			this.sizeLabel.Text = "F.NotScannedFileDetails.Size";
			this.sizeLabel.TextAlign = ContentAlignment.TopRight;
			this.folderTextBox.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.folderTextBox.ReadOnly = true;
			this.folderTextBox.Text = "";
			this.sizeValueLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.sizeValueLabel.ForeColor = SystemColors.WindowText;
			this.createdLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.createdLabel.ForeColor = SystemColors.WindowText;
			this.createdLabel.Text = "F.NotScannedFileDetails.Created";
			this.createdLabel.TextAlign = ContentAlignment.TopRight;
			this.modifiedLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.modifiedLabel.ForeColor = SystemColors.WindowText;
			this.modifiedLabel.Text = "F.NotScannedFileDetails.Modified";
			this.modifiedLabel.TextAlign = ContentAlignment.TopRight;
			this.accessedLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.accessedLabel.ForeColor = SystemColors.WindowText;
			this.accessedLabel.Text = "F.NotScannedFileDetails.Accessed";
			this.accessedLabel.TextAlign = ContentAlignment.TopRight;
			this.createdValueLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.createdValueLabel.ForeColor = SystemColors.WindowText;
			this.modifiedValueLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.modifiedValueLabel.ForeColor = SystemColors.WindowText;
			this.accessedValueLabel.Font = new Font( "Nina", 9f, FontStyle.Regular );
			this.accessedValueLabel.ForeColor = SystemColors.WindowText;
			this.fileNameTextBox.ReadOnly = true;
			this.fileNameTextBox.Text = "";
			this.Menu = this.mainMenu;
			this.Text = "";
			this.Paint += new System.Windows.Forms.PaintEventHandler( this.OnFormPaint );
		}
	}
}
