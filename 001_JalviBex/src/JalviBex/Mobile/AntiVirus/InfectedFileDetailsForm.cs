/*
 * Shows one infection entry, chosen by index, with its file name, folder, status, icon and the
 * list of other infections in it, and lets the user release, quarantine or delete it. get_data
 * reads the entry from the infections store and fills every control; it runs once in the
 * constructor and again on every items-changed or status-changed event, and the form closes as
 * soon as the entry can no longer be read. The constructor subscribes one shared handler to both
 * events, and Dispose removes it again, so a closed form is not called back.
 */
namespace JalviBex.Mobile.AntiVirus
{
  using System;
  using System.Collections;
  using System.Drawing;
  using System.Windows.Forms;
	using Device;

	public class InfectedFileDetailsForm : JalviBex.Mobile.AntiVirus.BaseForm
	{
    private FileAction m_infectionStatus;
    private uint m_index;
    private HostContext mobileContext;

		private FileListView m_infectedFilesListScrollView;
		private string m_filePath;

    private IconHandleCache m_iconCache;

    private System.EventHandler m_listener;

    private System.Windows.Forms.MainMenu m_mainMenu;
    private System.Windows.Forms.MenuItem m_delete_item; 
    private System.Windows.Forms.MenuItem m_back_item;

    private System.Windows.Forms.Label m_info_label;
    private System.Windows.Forms.TextBox m_path;
    private System.Windows.Forms.Label m_folder_label;
    private System.Windows.Forms.Label m_file_status;
    private System.Windows.Forms.Label m_status_label;
    private System.Windows.Forms.MenuItem m_release_item;
    private System.Windows.Forms.TextBox m_name;
    private System.Windows.Forms.MenuItem m_menu_item;

		public override FeatureId Kind
		{
			get
			{
				return FeatureId.InfectedFileDetails;
			}
		}

    /// <summary>
    /// update_titles has to run after InitializeComponent because it sets captions on the menu
    /// items created there.
    /// </summary>
    public InfectedFileDetailsForm(HostContext mobileContext, uint index)
    {
      this.mobileContext = mobileContext;
      m_index = index;
      InitializeComponent();
      PlaceControls();
      update_titles();

      // Runs before the list view is created, so the list view is not among the child controls
      // present at this call.
      Resources.Translate(null, this);

			m_infectedFilesListScrollView = new FileListView();
			m_infectedFilesListScrollView.Parent = this;
			m_infectedFilesListScrollView.Border = System.Windows.Forms.BorderStyle.FixedSingle;
			// The list starts at scaled 140, under the info label, and takes the rest of the
			// client height.
			m_infectedFilesListScrollView.Bounds = new Rectangle(0, LabelPainter.ScaleY(140), base.ClientSize.Width, base.ClientSize.Height - LabelPainter.ScaleY(140));
			m_infectedFilesListScrollView.DisplayMode = FileListView.ListViewMode.Numbered;
			m_infectedFilesListScrollView.ItemHeight = LabelPainter.ScaleY(20);
			m_infectedFilesListScrollView.TopReached += new EventHandler(OnBackEvent);
			m_infectedFilesListScrollView.GotFocus += new EventHandler(OnListGotFocus);

			// get_data runs before the listener is attached, so the first fill raises no close;
			// the icon cache is created after it because only Paint uses the cache.
			get_data();

      // The entry is marked as viewed as soon as the details open, with the same -1 second
      // argument that get_data passes to GetEntryById.
      mobileContext.GetInfections().MarkViewed(m_index, -1);
      m_listener = new EventHandler(OnActionRegisterDataChanged);
      mobileContext.GetInfections().AddItemsChanged(m_listener);
      mobileContext.GetInfections().AddStatusChanged(m_listener);

      m_iconCache = new IconHandleCache();
    }

		protected override void Dispose(bool disposing)
		{
			// The same handler instance stored in m_listener is removed from both events, so it
			// must not be replaced after construction.
			if (disposing)
			{
				mobileContext.GetInfections().RemoveItemsChanged(m_listener);
				mobileContext.GetInfections().RemoveStatusChanged(m_listener);
				m_iconCache.Dispose();
			}
			base.Dispose(disposing);
		}

		private void SimpleDetails_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{            
			DisplayHelper.DrawTitle(e.Graphics, Resources.GetString("F.InfectedFileDetails.InfectedFileDetails"));
			
			// The window handle needed for drawing the icon is read by briefly taking capture and
			// asking for the captured window.
			this.Capture = true;
			IntPtr windowHandle = JalviBex.Common.PInvokeLibrary.Winuser.GetCapture();
			this.Capture = false;
			
			// The file's icon is drawn at scaled (4, 40), left of the name box at x 40.
			IntPtr fileIcon = m_iconCache.GetIconHandle(m_filePath, true);
			IconFactory.DrawPicture(fileIcon, windowHandle, LabelPainter.ScaleX(4), LabelPainter.ScaleY(40));
    }

		/// <summary>
		/// Moving up past the top of the infections list clears its selection and moves focus to
		/// the folder box.
		/// </summary>
		private void OnBackEvent(object sender, System.EventArgs e)
		{
			m_infectedFilesListScrollView.ClearSelection();
			m_path.Focus();
		}
    
		private void OnListGotFocus(object sender, System.EventArgs e)
		{
			m_infectedFilesListScrollView.SetSelectedIndex(0);
			m_infectedFilesListScrollView.SelectItem(0);
		}

    private void OnFileDetailsDoneClick(object source, EventArgs eventArgs)
    {   
      Close();
    } 

    /// <summary>
    /// Any failure in the delete is swallowed and the form stays open; when it succeeds, closing
    /// depends on the change event reaching OnActionRegisterDataChanged.
    /// </summary>
    private void OnFileDetailsDelete(object source, EventArgs eventArgs)
    {
      try
      {
				InfectionActions.DeleteFile(mobileContext, m_index);
      }
      catch
      {
      }
    }

    /// <summary>
    /// The one menu item toggles: a quarantined entry is released and any other status is
    /// quarantined; get_data then relabels the item after the change event.
    /// </summary>
    private void OnFileReleaseClick(object source, EventArgs eventArgs)
    {
      if (m_infectionStatus == FileAction.Quarantined)
      {
				InfectionActions.ReleaseFile(mobileContext, m_index);
      }
      else
      {
        mobileContext.GetInfections().Quarantine(m_index);
      }
    }
        
    /// <summary>
    /// The form closes when the sender is null or the entry at m_index can no longer be read, for
    /// example after a change removed it.
    /// </summary>
    private void OnActionRegisterDataChanged(object source, EventArgs eventArgs)
    {
      if (source == null || !get_data())
      {
        Close();
      }
    }

    /// <summary>
    /// Only the Quarantined and Released statuses have text; any other status shows as empty.
    /// </summary>
    private string status_string{
      get
      {
        switch (this.m_infectionStatus)
        {
          case FileAction.Quarantined:
            return Resources.GetString("F.InfectedFiles.Quarantined");
          case FileAction.Released:
            return Resources.GetString("F.InfectedFiles.Released");
        }
        return string.Empty;
      }
    } 

    /// <summary>
    /// On failure the name, path and list are emptied and both actions are disabled before
    /// returning false; on success the path is split, so "\My Documents\a.exe" shows "a.exe" and
    /// "\My Documents".
    /// </summary>
    private bool get_data()
    {
      string[] otherInfections;
      bool fResolved;
      if (!mobileContext.GetInfections().GetEntryById(m_index, -1, out m_filePath, out m_infectionStatus, out fResolved, true, out otherInfections))
      {
        m_name.Text = "";
        m_path.Text = "";

        m_infectedFilesListScrollView.Items = new ArrayList();

        m_delete_item.Enabled = false;
        m_release_item.Enabled = false;

        return false;
      }

      m_name.Text = System.IO.Path.GetFileName(m_filePath);
      m_path.Text = System.IO.Path.GetDirectoryName(m_filePath);
      m_file_status.Text = this.status_string;

      // The list is presized to the number of other infections and filled by position, and each
      // item's Rank is its zero-based position.
      m_infectedFilesListScrollView.Items = new ArrayList(new FileListItem[otherInfections.Length]);
      int index = 0;
      foreach (string infection in otherInfections)
      {
				FileListItem tmpItem = new FileListItem();
				tmpItem.Name = infection;
        tmpItem.Rank = index;
        m_infectedFilesListScrollView.Items[index] = tmpItem;
        index++;
      }

      if (m_infectionStatus == FileAction.Quarantined)
      {
        m_release_item.Text = Resources.GetString("F.InfectedFiles.MI.Release");
      }
      else
      {
        m_release_item.Text = Resources.GetString("F.InfectedFiles.MI.Quarantine");
      }

      m_delete_item.Enabled = true;
      m_release_item.Enabled = true;
      return true;
    }
		
		private void PlaceControls()
		{
			m_folder_label.Location = new System.Drawing.Point(LabelPainter.ScaleX(4), LabelPainter.ScaleY(80));
			m_folder_label.Size = new System.Drawing.Size(LabelPainter.ScaleX(64), LabelPainter.ScaleY(16));

			m_info_label.Location = new System.Drawing.Point(LabelPainter.ScaleX(8), LabelPainter.ScaleY(120));
			m_info_label.Size = new System.Drawing.Size(LabelPainter.ScaleX(110), LabelPainter.ScaleY(16));

			m_path.Location = new System.Drawing.Point(LabelPainter.ScaleX(76), LabelPainter.ScaleY(78));
      m_path.Size = new System.Drawing.Size(LabelPainter.ScaleX(92), LabelPainter.ScaleY(22));            

			m_status_label.Size = new System.Drawing.Size(LabelPainter.ScaleX(64), LabelPainter.ScaleY(16));
			m_status_label.Location = new System.Drawing.Point(LabelPainter.ScaleX(4), LabelPainter.ScaleY(100));

			m_file_status.Size = new System.Drawing.Size(LabelPainter.ScaleX(92), LabelPainter.ScaleY(16));
			m_file_status.Location = new System.Drawing.Point(LabelPainter.ScaleX(76), LabelPainter.ScaleY(100));
						
			m_name.Location = new System.Drawing.Point(LabelPainter.ScaleX(40), LabelPainter.ScaleY(44));
      m_name.Size = new System.Drawing.Size(LabelPainter.ScaleX(130), LabelPainter.ScaleY(25));            
		}

    /// <summary>
    /// The release caption set here is provisional; get_data replaces it with Release or Quarantine
    /// according to the entry's status.
    /// </summary>
    private void update_titles()
    {
      m_menu_item.Text = Resources.GetString("SP.Menu.Menu");
      m_back_item.Text = Resources.GetString("SP.Menu.Done");
      m_release_item.Text = Resources.GetString("F.InfectedFiles.MI.Release");
      m_delete_item.Text = Resources.GetString("F.InfectedFiles.MI.Delete");
    }
    
    /// <summary>
    /// The left soft key is Done, and the right key opens a submenu holding Release/Quarantine and
    /// Delete.
    /// </summary>
    private void InitializeComponent()
    {
			m_name = new System.Windows.Forms.TextBox();
			m_name.Parent = this;
      m_folder_label = new System.Windows.Forms.Label();
			m_folder_label.Parent = this;
      m_path = new System.Windows.Forms.TextBox();
			m_path.Parent = this;
      m_status_label = new System.Windows.Forms.Label();
			m_status_label.Parent = this;
      m_file_status = new System.Windows.Forms.Label();
			m_file_status.Parent = this;
      m_info_label = new System.Windows.Forms.Label();
			m_info_label.Parent = this;

      this.m_mainMenu = new System.Windows.Forms.MainMenu();
      this.m_back_item = new System.Windows.Forms.MenuItem();
      this.m_delete_item = new System.Windows.Forms.MenuItem();
      this.m_menu_item = new System.Windows.Forms.MenuItem();
      this.m_release_item = new System.Windows.Forms.MenuItem();

			this.m_name.ReadOnly = true;
			this.m_name.Text = "";

      this.m_folder_label.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);
      this.m_folder_label.ForeColor = System.Drawing.SystemColors.WindowText;
      this.m_folder_label.Text = "F.NotScannedFileDetails.Folder";
      this.m_folder_label.TextAlign = ContentAlignment.TopRight;

      this.m_path.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);
      this.m_path.ReadOnly = true;
      this.m_path.Text = "";
      
      this.m_status_label.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);
      this.m_status_label.ForeColor = System.Drawing.SystemColors.WindowText;
      this.m_status_label.Text = "F.NotScannedFileDetails.Status";
      this.m_status_label.TextAlign = ContentAlignment.TopRight;			
			
			this.m_file_status.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Regular);

      this.m_info_label.Font = new System.Drawing.Font("Nina", 9f, System.Drawing.FontStyle.Bold);
      this.m_info_label.ForeColor = System.Drawing.SystemColors.WindowText;
      this.m_info_label.Text = "F.Main.Infections";

			this.m_mainMenu.MenuItems.Add(this.m_back_item);
			this.m_mainMenu.MenuItems.Add(this.m_menu_item);

      this.m_back_item.Text = "";
      this.m_back_item.Click += new System.EventHandler(this.OnFileDetailsDoneClick);

			this.m_menu_item.MenuItems.Add(m_release_item);
			this.m_menu_item.MenuItems.Add(m_delete_item);
			this.m_menu_item.Text = "";
			
			this.m_release_item.Text = "";
			this.m_release_item.Click += new System.EventHandler(this.OnFileReleaseClick);

			this.m_delete_item.Text = "";
      this.m_delete_item.Click += new System.EventHandler(this.OnFileDetailsDelete);			

			this.Menu = this.m_mainMenu;

      this.Paint += new System.Windows.Forms.PaintEventHandler(this.SimpleDetails_Paint);
		}
	}
}
