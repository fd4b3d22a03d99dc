using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Device;

namespace JalviBex.Mobile.AntiVirus {
	/// <summary>
	/// Runs a full scan from the root on a worker thread and shows live counts, then a summary with
	/// links to the infected and not-scanned lists.
	/// </summary>
	public class ScanProgressForm : BaseForm {
		internal class ScanCounters {
			internal uint Scanned = 0u;
			internal uint Infected = 0u;
			internal uint NotScanned = 0u;
		}
		private enum ScanState {
			Scanning = 0,
			Completed = 1,
			Aborted = 2
		}
		private HostContext engine;
		private EventHandler scanEventHandler;
		private ScanState state;
		private MainMenu mainMenu;
		private MenuItem menuMenuItem;
		private MenuItem notScannedMenuItem;
		private MenuItem stopMenuItem;
		private Label statusLabel;
		private Panel statisticsPanel;
		private Label infectedLabel;
		private Label notScannedLabel;
		private Label scannedLabel;
		private Label scannedCountLabel;
		private Label notScannedCountLabel;
		private Label infectedCountLabel;
		private MenuItem infectedFilesMenuItem;
		public override FeatureId Kind { get { return FeatureId.ScanProgress; } }
		private ScanCounters counters = new ScanCounters();
		private UiDispatcher dispatcher = new UiDispatcher();
		private string title = Resources.GetString( "F.Scan.ScanForViruses" );
		private Bitmap statusImage = null;
		private ArrayList notScannedFiles = new ArrayList();
		private bool disposed = false;
		public ScanProgressForm( HostContext engine ) {
			this.engine = engine;
			this.InitializeComponent();
			this.ApplyTexts();
			this.LayoutControls();
			Resources.Translate( null, this );
			this.statisticsPanel.Paint += new PaintEventHandler( this.OnStatisticsPaint );
			this.scanEventHandler = new EventHandler( this.OnScanEvent );
		}
		protected override void Dispose( bool isDisposing ) {
			// The guard makes a second Dispose harmless; RunScan may dispose the form from the
			// worker thread as well as from the UI.
			if( !this.disposed ) {
				try {
					if( isDisposing && this.State == ScanState.Scanning ) {
						// Closing the form in the middle of a scan cancels it with true; the Stop
						// button passes false.
						this.engine.GetScanner().CancelScan( true );
					}
					this.disposed = true;
				} finally {
					base.Dispose( isDisposing );
				}
			}
		}
		private void OnFormLoad( object sender, EventArgs e ) {
			this.StartScan();
		}
		private void OnStatisticsPaint( object sender, PaintEventArgs e ) {
			Panel panel = (Panel)sender;
			Rectangle clientRect = panel.ClientRectangle;
			// Shrunk by one pixel so the right and bottom edges of the border fall inside the
			// panel.
			clientRect.Width -= 1;
			clientRect.Height -= 1;
			using( Font font = new Font( "Nina", 10f, FontStyle.Bold ) ) {
				LabelPainter.DrawLabelWithFont( e.Graphics, clientRect, Resources.GetString( "F.Scan.Statistics" ), Color.Black, font );
			}
		}
		private void OnFormPaint( object sender, PaintEventArgs e ) {
			DisplayHelper.DrawTitle( e.Graphics, this.title );
			if( this.statusImage != null ) {
				ImageAttributes imageAttributes = new ImageAttributes();
				// The top-left pixel is taken as the transparent color, so the image's background
				// does not show.
				Color pixel = this.statusImage.GetPixel( 0, 0 );
				imageAttributes.SetColorKey( pixel, pixel );
				// Height is scaled with ScaleX, not ScaleY, which keeps the image square when both
				// sides are the same.
				Rectangle destRect = new Rectangle( LabelPainter.ScaleX( 8 ), LabelPainter.ScaleY( 44 ), LabelPainter.ScaleX( this.statusImage.Width ), LabelPainter.ScaleX( this.statusImage.Height ) );
				e.Graphics.DrawImage( this.statusImage, destRect, 0, 0, this.statusImage.Width, this.statusImage.Height, GraphicsUnit.Pixel, imageAttributes );
			}
		}
		private void OnNotScannedFilesClick( object sender, EventArgs e ) {
			this.engine.ShowNotScannedFiles( this.notScannedFiles );
		}
		private void OnStopClick( object sender, EventArgs e ) {
			if( this.State == ScanState.Scanning ) {
				this.engine.GetScanner().CancelScan( false );
				// Only the text changes here; the state stays Scanning until the engine reports
				// status atFinished or completion, so a second tap cancels again and does not close.
				this.stopMenuItem.Text = Resources.GetString( "SP.Menu.Done" );
			} else {
				base.Close();
			}
		}
		private void OnInfectedFilesClick( object sender, EventArgs e ) {
			this.engine.ShowInfectedFiles();
		}
		private ScanState State {
			get {
				return this.state;
			}
			set {
				this.state = value;
				// Each assignment refreshes menus, the status line and the image, even if the
				// value is the same.
				this.OnStateChanged();
			}
		}
		private void StartScan() {
			this.State = ScanState.Scanning;
			ThreadStart start = new ThreadStart( this.RunScan );
			Thread thread = new Thread( start );
			thread.Start();
		}
		private void RunScan() {
			// A false result means the scan did not run, and the form is disposed on the UI thread.
			if( !this.engine.GetScanner().Scan( "\\", true, new EventHandler( this.OnScanProgress ) ) ) {
				this.dispatcher.Post( delegate { base.Dispose(); } );
				return;
			}
			if( !this.disposed ) {
				// A null sender is the end-of-scan signal that OnScanEvent treats as completion.
				this.dispatcher.Post( this.scanEventHandler, null, EventArgs.Empty );
			}
		}
		private void OnScanProgress( object sender, EventArgs e ) {
			if( !this.disposed ) {
				// Engine callbacks come on the worker thread, so they are handed to the dispatcher
				// and the labels are only touched from the UI thread.
				this.dispatcher.Post( this.scanEventHandler, sender, e );
			}
		}
		private void OnScanEvent( object sender, EventArgs e ) {
			// Queued events can still arrive after the form is disposed; they are dropped.
			if( this.disposed ) {
				return;
			}
			if( sender == null ) {
				// Completion does not replace Aborted when a cancel was already reported.
				if( this.State == ScanState.Scanning ) {
					this.State = ScanState.Completed;
				}
				return;
			}
			ScanEventArgs args = (ScanEventArgs)e;
			switch( args.GetStatus() ) {
			case ScanStatus.F_File:
				this.counters.Scanned += 1;
				this.scannedCountLabel.Text = this.counters.Scanned.ToString();
				return;
			case ScanStatus.F:
				// An infected file counts as scanned too, so Infected is never more than Scanned.
				this.counters.Scanned += 1;
				this.scannedCountLabel.Text = this.counters.Scanned.ToString();
				this.counters.Infected += 1;
				this.infectedCountLabel.Text = this.counters.Infected.ToString();
				return;
			case ScanStatus.F_UnableToScan:
				// Not-scanned files are left out of Scanned; their paths are kept for the
				// not-scanned list.
				this.counters.NotScanned += 1;
				this.notScannedCountLabel.Text = this.counters.NotScanned.ToString();
				this.notScannedFiles.Add( (string)sender );
				return;
			case ScanStatus.atFinished:
				this.State = ScanState.Aborted;
				return;
			}
		}
		private void OnStateChanged() {
			switch( this.State ) {
			case ScanState.Scanning:
				this.stopMenuItem.Enabled = true;
				this.menuMenuItem.Enabled = false;
				break;
			case ScanState.Completed:
			case ScanState.Aborted:
				// Moved right to make room for the status image drawn at x 8.
				this.statusLabel.Location = new Point( LabelPainter.ScaleX( 38 ), LabelPainter.ScaleY( 44 ) );
				this.stopMenuItem.Text = Resources.GetString( "SP.Menu.Done" );
				this.menuMenuItem.Enabled = true;
				// Lists with nothing in them stay disabled; they are only turned off after the
				// scan, never turned back on.
				if( this.counters.NotScanned == 0) {
					this.notScannedMenuItem.Enabled = false;
				}
				if( this.counters.Infected == 0) {
					this.infectedFilesMenuItem.Enabled = false;
				}
				break;
			}
			switch( this.State ) {
			case ScanState.Scanning:
				this.statusImage = null;
				this.statusLabel.Text = Resources.GetString( "SP.Scan.ScanProgress" );
				break;
			case ScanState.Completed:
			case ScanState.Aborted:
				this.title = Resources.GetString( "SP.Scan.ScanningResults.AllCaps" );
				// An abort is shown first, even when infections were found before it.
				if( this.State == ScanState.Aborted ) {
					this.statusImage = Icons.GetWarningImage();
					this.statusLabel.Text = Resources.GetString( "SP.Scan.ScanningWasAbortedByUser" );
				} else if( this.counters.Infected > 0) {
					this.statusImage = Icons.GetErrorImage();
					this.statusLabel.Text = Resources.GetString( "SP.Scan.InfectionsWereDetected" );
				} else {
					this.statusImage = Icons.GetOkImage();
					this.statusLabel.Text = Resources.GetString( "SP.Scan.NoInfectionsWereDetected" );
				}
				// Asked on both completion and abort; Yes opens the infected-files list directly.
				if( this.counters.Infected > 0) {
					string message = Resources.GetString( "M.InfectionsDetected" );
					DialogResult dialogResult = this.engine.GetViews().ShowMessageBox( message, Resources.GetString( "ApplicationTitle" ), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1 );
					if( dialogResult == DialogResult.Yes ) {
						this.engine.ShowInfectedFiles();
					}
				}
				break;
			}
			// Repaints the title and status image, which are drawn in OnFormPaint and not held by
			// controls.
			this.Refresh();
		}
		private void ApplyTexts() {
			this.stopMenuItem.Text = Resources.GetString( "SP.Menu.Stop" );
			this.menuMenuItem.Text = Resources.GetString( "SP.Menu.Menu" );
			this.infectedFilesMenuItem.Text = Resources.GetString( "F.Main.MI.InfectedFiles" );
			this.notScannedMenuItem.Text = Resources.GetString( "F.NotScannedFiles.NotScannedFiles" );
		}
		private void LayoutControls() {
			this.notScannedLabel.Location = new Point( LabelPainter.ScaleX( 8 ), LabelPainter.ScaleY( 80 ) );
			this.notScannedLabel.Size = new Size( LabelPainter.ScaleX( 96 ), LabelPainter.ScaleY( 22 ) );
			this.infectedCountLabel.Location = new Point( LabelPainter.ScaleX( 112 ), LabelPainter.ScaleY( 54 ) );
			this.infectedCountLabel.Size = new Size( LabelPainter.ScaleX( 50 ), LabelPainter.ScaleY( 22 ) );
			this.notScannedCountLabel.Location = new Point( LabelPainter.ScaleX( 112 ), LabelPainter.ScaleY( 80 ) );
			this.notScannedCountLabel.Size = new Size( LabelPainter.ScaleX( 50 ), LabelPainter.ScaleY( 22 ) );
			this.statisticsPanel.Location = new Point( LabelPainter.ScaleX( 4 ), LabelPainter.ScaleY( 68 ) );
			this.statisticsPanel.Size = new Size( LabelPainter.ScaleX( 168 ), LabelPainter.ScaleY( 106 ) );
			this.scannedCountLabel.Location = new Point( LabelPainter.ScaleX( 112 ), LabelPainter.ScaleY( 28 ) );
			this.scannedCountLabel.Size = new Size( LabelPainter.ScaleX( 50 ), LabelPainter.ScaleY( 22 ) );
			this.scannedLabel.Location = new Point( LabelPainter.ScaleX( 8 ), LabelPainter.ScaleY( 28 ) );
			this.scannedLabel.Size = new Size( LabelPainter.ScaleX( 96 ), LabelPainter.ScaleY( 22 ) );
			this.infectedLabel.Location = new Point( LabelPainter.ScaleX( 8 ), LabelPainter.ScaleY( 54 ) );
			this.infectedLabel.Size = new Size( LabelPainter.ScaleX( 96 ), LabelPainter.ScaleY( 22 ) );
			this.statusLabel.Location = new Point( LabelPainter.ScaleX( 8 ), LabelPainter.ScaleY( 44 ) );
			this.statusLabel.Size = new Size( LabelPainter.ScaleX( 134 ), LabelPainter.ScaleY( 18 ) );
		}
		private void InitializeComponent() {
			this.statusLabel = new Label();
			this.statusLabel.Parent = this;
			this.statisticsPanel = new Panel();
			this.statisticsPanel.Parent = this;
			this.notScannedLabel = new Label();
			this.notScannedLabel.Parent = this.statisticsPanel;
			this.notScannedCountLabel = new Label();
			this.notScannedCountLabel.Parent = this.statisticsPanel;
			this.infectedLabel = new Label();
			this.infectedLabel.Parent = this.statisticsPanel;
			this.infectedCountLabel = new Label();
			this.infectedCountLabel.Parent = this.statisticsPanel;
			this.scannedLabel = new Label();
			this.scannedLabel.Parent = this.statisticsPanel;
			this.scannedCountLabel = new Label();
			this.scannedCountLabel.Parent = this.statisticsPanel;
			this.mainMenu = new MainMenu();
			this.stopMenuItem = new MenuItem();
			this.menuMenuItem = new MenuItem();
			this.infectedFilesMenuItem = new MenuItem();
			this.notScannedMenuItem = new MenuItem();
			this.notScannedLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.notScannedLabel.ForeColor = SystemColors.WindowText;
			this.notScannedLabel.Text = "F.Scan.NotScanned";
			this.infectedCountLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.infectedCountLabel.ForeColor = SystemColors.WindowText;
			this.notScannedCountLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.notScannedCountLabel.ForeColor = SystemColors.WindowText;
			this.mainMenu.MenuItems.Add( this.stopMenuItem );
			this.mainMenu.MenuItems.Add( this.menuMenuItem );
			this.stopMenuItem.Text = "";
			this.stopMenuItem.Click += new System.EventHandler( this.OnStopClick );
			this.menuMenuItem.MenuItems.Add( this.infectedFilesMenuItem );
			this.menuMenuItem.MenuItems.Add( this.notScannedMenuItem );
			this.menuMenuItem.Text = "";
			this.infectedFilesMenuItem.Text = "";
			this.infectedFilesMenuItem.Click += new System.EventHandler( this.OnInfectedFilesClick );
			this.notScannedMenuItem.Text = "";
			this.notScannedMenuItem.Click += new System.EventHandler( this.OnNotScannedFilesClick );
			this.scannedCountLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.scannedCountLabel.ForeColor = SystemColors.WindowText;
			this.scannedLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.scannedLabel.ForeColor = SystemColors.WindowText;
			this.scannedLabel.Text = "F.Scan.Scanned";
			this.infectedLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.infectedLabel.ForeColor = SystemColors.WindowText;
			this.infectedLabel.Text = "F.Scan.Infected";
			this.statusLabel.Font = new Font( "Nina", 10f, FontStyle.Regular );
			this.statusLabel.ForeColor = SystemColors.WindowText;
			this.Menu = this.mainMenu;
			this.Load += new System.EventHandler( this.OnFormLoad );
			this.Paint += new System.Windows.Forms.PaintEventHandler( this.OnFormPaint );
		}
	}
}
