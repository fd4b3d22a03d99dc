/*
 * Shows the About screen in one of two modes, chosen by whether a HostContext was passed. With a
 * context, SetupUI fills the version, scanner build and subscription text, and the Paint handler
 * draws them centered between the positioned controls, with a one-item list acting as a web link.
 * With a null context, SetupDebugUI instead loads a license-terms file into a read-only text box
 * and turns the menu into Yes/No buttons that set DialogResult. InitializeComponent must run
 * before PlaceControls and either setup method, because those only touch controls it has created.
 */
namespace JalviBex.Mobile.AntiVirus
{
  using System;
  using System.Collections;
  using System.Drawing;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
  using System.Windows.Forms;
	using Device;
	using JalviBex.Common.PInvokeLibrary;

	public class AboutForm : JalviBex.Mobile.AntiVirus.BaseForm
	{
		private System.Windows.Forms.MainMenu m_menu;
    private System.Windows.Forms.TextBox m_termsLicenseView;
    private System.Windows.Forms.Label m_titleLabel;
    private System.Windows.Forms.Label m_subscriptionNumberTextBox;
    private System.Windows.Forms.MenuItem m_menuItemDone;
    private System.Windows.Forms.MenuItem m_menuItemCancel;

		private string m_titleText;
		private string m_buildNumberLabelText;

		private bool m_debugMode;
		private HostContext mobileContext;

		private FileListView m_linkLabel;

		public override FeatureId Kind
		{
			get
			{
				return FeatureId.About;
			}
		}

    /// <summary>
    /// The null check on mobileContext is the only switch between the About view and the
    /// license-terms view, and it is stored for the Paint and Done handlers.
    /// </summary>
    public AboutForm(HostContext mobileContext)
    {
			this.mobileContext = mobileContext;
      InitializeComponent();
      PlaceControls();
      m_debugMode = mobileContext == null;
      if (m_debugMode)
      {
        SetupDebugUI();
      }
      else
      {
        SetupUI();
      }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    private void SetupUI()
    {            
      m_menuItemDone.Text = Resources.GetString("SP.Menu.Done");
      m_termsLicenseView.Visible = false;
      m_titleLabel.Text = Resources.GetString("F.About.Copyright");

			SetupLinkLabel();

			// Version 3.2.105, for example, passes "3.2" and 105 as the two format arguments.
			m_titleText = string.Format(
				Resources.GetString("F.About.Version"),
				Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString(),
				Assembly.GetExecutingAssembly().GetName().Version.Build);

      uint nScannerBoostVersion;
      uint nProductVersion;
      uint nServicePack;
      uint pnDirectoryProtectionBuild;
      ScanEngine.GetVersion(out nScannerBoostVersion, out nProductVersion, out nServicePack, out pnDirectoryProtectionBuild);

			// Outputs 5, 10 and 2 give "5.10.2", and the directory-protection build goes into the
			// format as a separate second argument.
			string sScannerVersion = 
        nScannerBoostVersion + "." +
        nProductVersion + "."  +
        nServicePack;

			m_buildNumberLabelText = string.Format(
          Resources.GetString("F.About.ScannerBuild"),
          sScannerVersion,
          pnDirectoryProtectionBuild);
			
			// The trailing newline puts the number on the line under its caption inside the
			// two-line label.
			m_subscriptionNumberTextBox.Text = Resources.GetString("F.About.SubscriptionNumber") + "\n";

			LicenseState eState = mobileContext.GetLicense().GetLicenseState();
			// When not activated no code is read and a dash is shown in its place.
			if (eState == LicenseState.NotActivated)
			{            
				m_subscriptionNumberTextBox.Text += "-";
			}
			else
			{
				string licenseCode = mobileContext.GetSettings().GetSubscriptionNumber();
				// A 12-character code is split into three groups of four, so "ABCD1234EFGH" shows
				// as "ABCD-1234-EFGH"; a code of any other length is shown unchanged.
				if (12 == licenseCode.Length)
				{
					m_subscriptionNumberTextBox.Text += licenseCode.Substring(0, 4);
					m_subscriptionNumberTextBox.Text += "-";
					m_subscriptionNumberTextBox.Text += licenseCode.Substring(4, 4);
					m_subscriptionNumberTextBox.Text += "-";
					m_subscriptionNumberTextBox.Text += licenseCode.Substring(8, 4);
				}
				else
				{
					m_subscriptionNumberTextBox.Text += licenseCode;
				}
			}
    }

		private void AboutForm_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (!m_debugMode)
			{
				DisplayHelper.DrawTitle(e.Graphics, Resources.GetString("F.Main.MI.About"));

				using (Font font = new Font("Nina", 9f, FontStyle.Regular))
				{
					LabelPainter.DrawAlignedLabel(m_titleText, font, this, LabelPainter.DrawMode.Centered, LabelPainter.ScaleY(54), e.Graphics);
					LabelPainter.DrawAlignedLabel(m_buildNumberLabelText, font, this, LabelPainter.DrawMode.Centered, LabelPainter.ScaleY(70), e.Graphics);
					LabelPainter.DrawAlignedLabel(Resources.GetString("F.About.AllRightsReserver"), font, this, LabelPainter.DrawMode.Centered, LabelPainter.ScaleY(114), e.Graphics);
				}
				using (Font font = new Font("Nina", 10f, FontStyle.Bold))
				{
					LabelPainter.DrawAlignedLabel(Resources.GetString("FullApplicationTitle"), font, this, LabelPainter.DrawMode.Centered, LabelPainter.ScaleY(38), e.Graphics);
				}
			}
		}

    /// <summary>
    /// Handles the Done/Yes menu item: in terms view it sets DialogResult to Yes, which ends a
    /// modal form, and in About view it closes the form directly.
    /// </summary>
    private void AboutForm_Closing(object sender, System.EventArgs e)
    {
      if (m_debugMode)
      {
        this.DialogResult = System.Windows.Forms.DialogResult.Yes;
      }
      else
      {
        this.Close();
      }
    }

    /// <summary>
    /// Handles the No item, which is enabled only in terms view, and reports No through
    /// DialogResult.
    /// </summary>
    private void anyLink_menu_item_LinkClick(object source, System.EventArgs e)
    {
        this.DialogResult = System.Windows.Forms.DialogResult.No;
    }

    /// <summary>
    /// Opens the hyperlink resource through ShellExecuteEx using a hand-built SHELLEXECUTEINFO;
    /// cbSize is taken from the marshaled size of the struct.
    /// </summary>
    private void anyLink_LinkClick(object source, System.EventArgs e)
    {
			Shellapi.SHELLEXECUTEINFO lpLaunchInfo = new Shellapi.SHELLEXECUTEINFO();                
			lpLaunchInfo.cbSize = (uint)Marshal.SizeOf(lpLaunchInfo);
			lpLaunchInfo.fMask = 64u;
			lpLaunchInfo.hwnd = base.GetCapturedHandle();
			lpLaunchInfo.lpVerb = IntPtr.Zero;
			// The string goes through a raw char pointer with no marshaling, so the appended '\0'
			// is what ends it for the native call.
			string linkUrlString = Resources.GetString("F.About.Hyperlink") + '\0';
			unsafe
			{
				// The array stays pinned only inside this block, so the pointer is stored and
				// ShellExecuteEx is called before the block ends.
				fixed (char* linkUrl = linkUrlString.ToCharArray())
				{
					lpLaunchInfo.lpFile = new IntPtr(linkUrl);
					lpLaunchInfo.lpParameters = IntPtr.Zero;
					lpLaunchInfo.lpDirectory = IntPtr.Zero;
					lpLaunchInfo.nShow = 0;
					lpLaunchInfo.hInstApp = IntPtr.Zero;
					lpLaunchInfo.lpIDList = IntPtr.Zero;
					Shellapi.ShellExecuteEx(ref lpLaunchInfo);
				}
			}
    }

		/// <summary>
		/// When the user moves up past the top of the link list, its selection is cleared so the
		/// link no longer looks active.
		/// </summary>
		private void OnBackEvent(object sender, System.EventArgs e)
		{
			m_linkLabel.ClearSelection();
		}

		/// <summary>
		/// Focusing the link list selects its first and only item, so one click or key press opens
		/// the link.
		/// </summary>
		private void anyLink_GotFocus(object sender, System.EventArgs e)
		{
			m_linkLabel.SetSelectedIndex(0);
			m_linkLabel.SelectItem(0);
		}

		private void SetupDebugUI()
		{
			// The language folder is tried first and then the install folder; if neither has the
			// terms file, the form closes and the text box and menu are left as
			// InitializeComponent set them.
			string fullPath = AppPaths.GetLanguageFolder() + "\\" + AppPaths.GetLicenseTermsFileName();
			if (!System.IO.File.Exists(fullPath))
			{
				fullPath = AppPaths.GetInstallFolder() + "\\" + AppPaths.GetLicenseTermsFileName();
				if (!System.IO.File.Exists(fullPath))
				{
					Close();
					return;
				}
			}
			this.Text = Resources.GetString("ApplicationTitle");

			m_titleLabel.Visible = false;
			m_subscriptionNumberTextBox.Visible = false;

			m_termsLicenseView.Visible = true;
			m_menuItemDone.Text = Resources.GetString("B.Yes");
			m_menuItemCancel.Enabled = true;
			m_menuItemCancel.Text = Resources.GetString("B.No");
			using (StreamReader streamReader = new System.IO.StreamReader(fullPath))
			{
				m_termsLicenseView.Text = streamReader.ReadToEnd();
			}
		}

    /// <summary>
    /// Builds the link as a borderless single-item FileListView with underlined text, so it can
    /// take focus and clicks; it is created here, in About view only.
    /// </summary>
    private void SetupLinkLabel()
    {
      // Link label
      Color linkColor = System.Drawing.Color.FromArgb(102, 125, 209);
      System.Drawing.Font linkFont = new Font("Nina", 10f, FontStyle.Underline);
      m_linkLabel = new FileListView();
      m_linkLabel.Alignment = FileListView.TextAlignment.Center;
			m_linkLabel.Border = System.Windows.Forms.BorderStyle.None;
			// Sizes are given at design scale and converted with LabelPainter; the row at 130 lies
			// between the rights line and the subscription label.
			m_linkLabel.Bounds = new Rectangle(0, LabelPainter.ScaleY(130), LabelPainter.ScaleX(182), LabelPainter.ScaleY(20));
			m_linkLabel.ForeColor = linkColor;
			m_linkLabel.Font = linkFont;
			m_linkLabel.ItemHeight = LabelPainter.ScaleY(20);
      m_linkLabel.Parent = this;
      m_linkLabel.DisplayMode = FileListView.ListViewMode.Plain;
      m_linkLabel.Click += new System.EventHandler(this.anyLink_LinkClick);
      m_linkLabel.TopReached += new System.EventHandler(this.OnBackEvent);
			m_linkLabel.GotFocus += new System.EventHandler(this.anyLink_GotFocus);
			FileListItem linkItem = new FileListItem();
			linkItem.Name = Resources.GetString("F.About.Hyperlink");
			m_linkLabel.Items = new ArrayList(new FileListItem[] { linkItem });
    }

    /// <summary>
    /// The terms text box covers nearly the whole client area and overlaps both labels, which is
    /// why the two setup methods show one or the other.
    /// </summary>
    private void PlaceControls()
    {
      m_titleLabel.Location = new System.Drawing.Point(LabelPainter.ScaleX(4), LabelPainter.ScaleY(86));
      m_titleLabel.Size = new System.Drawing.Size(LabelPainter.ScaleX(168), LabelPainter.ScaleY(28));

      m_subscriptionNumberTextBox.Location = new System.Drawing.Point(LabelPainter.ScaleX(4), LabelPainter.ScaleY(150));
      m_subscriptionNumberTextBox.Size = new System.Drawing.Size(LabelPainter.ScaleX(168), LabelPainter.ScaleY(28));

      m_termsLicenseView.Location = new System.Drawing.Point(LabelPainter.ScaleX(4), LabelPainter.ScaleY(4));
			m_termsLicenseView.Size = new System.Drawing.Size(LabelPainter.ScaleX(168), LabelPainter.ScaleY(172));
    }

    /// <summary>
    /// Both menu items start with empty text; SetupUI or SetupDebugUI sets their captions, and the
    /// Cancel item stays disabled unless terms view enables it.
    /// </summary>
    private void InitializeComponent()
    {
      m_termsLicenseView = new System.Windows.Forms.TextBox();
			m_termsLicenseView.Parent = this;
      m_titleLabel = new System.Windows.Forms.Label();
			m_titleLabel.Parent = this;
      m_subscriptionNumberTextBox = new System.Windows.Forms.Label();
			m_subscriptionNumberTextBox.Parent = this;
      m_menu = new System.Windows.Forms.MainMenu();
      m_menuItemDone = new System.Windows.Forms.MenuItem();
      m_menuItemCancel = new System.Windows.Forms.MenuItem();            

      // m_titleLabel
      m_titleLabel.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);
      m_titleLabel.ForeColor = System.Drawing.SystemColors.WindowText;
      m_titleLabel.TextAlign = ContentAlignment.TopCenter;

      // m_menu
      m_menu.MenuItems.Add(m_menuItemDone);
      m_menu.MenuItems.Add(m_menuItemCancel);

      // m_menuItemDone
      m_menuItemDone.Text = "";
      m_menuItemDone.Click += new System.EventHandler(this.AboutForm_Closing);

      // m_menuItemCancel
      m_menuItemCancel.Enabled = false;
      m_menuItemCancel.Text = "";
      m_menuItemCancel.Click += new System.EventHandler(this.anyLink_menu_item_LinkClick);

      // m_subscriptionNumberTextBox
      m_subscriptionNumberTextBox.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);
      m_subscriptionNumberTextBox.ForeColor = System.Drawing.SystemColors.WindowText;
      m_subscriptionNumberTextBox.TextAlign = ContentAlignment.TopCenter;

      // m_termsLicenseView
      m_termsLicenseView.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);
      m_termsLicenseView.Multiline = true;
      m_termsLicenseView.ReadOnly = true;
      m_termsLicenseView.ScrollBars = ScrollBars.Vertical;
      m_termsLicenseView.Text = "";
      m_termsLicenseView.Visible = false;

      // window
      this.Menu = m_menu;
      this.Paint += new System.Windows.Forms.PaintEventHandler(this.AboutForm_Paint);
    }
	}
}
