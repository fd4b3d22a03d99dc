/*
 * Shows the recorded infections as a list that is filled only when rows are needed, and lets the
 * user view details for an entry and release, quarantine or delete either the highlighted entry or
 * every entry. ReloadItems sizes the list to the infection count using empty slots, and GetItem
 * fills each slot on demand from the shared infection store while holding the store's sync root.
 * Changes in the store reach the form through two stored handlers that rerun the reload on the
 * form's thread. Bulk actions detach one of these handlers around the batch and then reload once.
 * When the form closes, the handlers are detached and the count last shown is recorded as the
 * viewed count.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.IO;
	using System.Windows.Forms;
	using Device;
	
	// ListScreen for infected files.
	public class InfectedFilesForm : BaseForm
	{
		/// <summary>
		/// Tells the view manager which feature this form represents.
		/// </summary>
		public override FeatureId Kind
		{
			get { return FeatureId.InfectedFiles; }
		}

		#region Menu items

		private MainMenu menu;
		private MenuItem mi_Done;
		private MenuItem mi_Menu;
		private MenuItem mi_Details;
		private MenuItem mi_Release;
		private MenuItem mi_Quarantine;
		private MenuItem mi_Delete;
		private MenuItem mi_dash;
		private MenuItem mi_SelectAll;
		private MenuItem mi_SelectNone;
		private Label NoInfectedFiles;
		
		/// <summary>
		/// Replaces the placeholder texts set in InitializeComponent with localized strings, so it
		/// must run after InitializeComponent has created the menu items.
		/// </summary>
		private void SetMenuNames()
		{
			this.mi_Details.Text = Resources.GetString("F.InfectedFiles.MI.Details");
			this.mi_SelectAll.Text = Resources.GetString("F.InfectedFiles.SelectAll");
			this.mi_SelectNone.Text = Resources.GetString("SP.InfectedFiles.SelectNone");
			
			//MI.Menu
			this.mi_Menu.Text = Resources.GetString("SP.Menu.Menu");
			//MI.Release
			this.mi_Release.Text = Resources.GetString("F.InfectedFiles.MI.Release");
			//MI.Quarantine
			this.mi_Quarantine.Text = Resources.GetString("F.InfectedFiles.MI.Quarantine");
			//MI.Delete
			this.mi_Delete.Text = Resources.GetString("F.InfectedFiles.MI.Delete");
			//MI.Done
			this.mi_Done.Text = Resources.GetString("SP.Menu.Done");
		}
		#endregion

		private HostContext mainUI;
		
		/// <summary>
		/// The two handlers are kept in fields so that the same delegate instances can be passed to
		/// the Remove calls later; a newly created delegate would not match the one that was added.
		/// </summary>
		private System.EventHandler selectedItemChangedHandler;
		private System.EventHandler mainStatusChangedHandler;
		
		private FileListView listScreen;
		
		/// <summary>
		/// Count taken at the last reload. It sizes the list and is stored as the viewed count when
		/// the form closes.
		/// </summary>
		private int totalInfectedFiles;
		
		private IconHandleCache iconCache;
		
		#region Constructor & Dispose

		/// <summary>
		/// The order matters here. Menu items must exist before SetMenuNames runs, and the handler
		/// fields must be set before AttachEvents registers them.
		/// </summary>
		public InfectedFilesForm(HostContext mainUI) : base()
		{
			this.InitializeComponent();
			this.SetMenuNames();
			
			this.mainUI = mainUI;
			
			this.selectedItemChangedHandler = new System.EventHandler(this.OnSelectedItemChanged);
			this.mainStatusChangedHandler = new System.EventHandler(this.OnMainStatusChanged);
			this.AttachEvents();

			this.listScreen = new FileListView();
			this.listScreen.Parent = this;
			this.listScreen.Border = BorderStyle.None;
			// Places the list just below the title bar drawn in MainScreen_Paint and lets it fill
			// the rest of the client area.
			this.listScreen.Bounds = new Rectangle(0, DisplayHelper.Height + 1, this.ClientSize.Width, this.ClientSize.Height - DisplayHelper.Height);
			this.listScreen.SetSelectedIndex(0);
			this.listScreen.DisplayMode = FileListView.ListViewMode.Detailed;
			this.listScreen.ItemHeight = LabelPainter.ScaleY(40);
			this.listScreen.Click += new System.EventHandler(this.listScreen_Click);
			
			// Rows are not built up front. The list raises ItemRequested for a slot it needs to
			// draw, and GetItem answers it.
			this.listScreen.ItemRequested += new FileListItems.ItemFillHandler(this.GetItem);
			
			this.iconCache = new IconHandleCache();
		}
		
		/// <summary>
		/// Handlers are detached only on an explicit dispose, so the infection store stops calling
		/// back into this form once it is gone.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing)
			{
				this.DetachEvents();
				this.iconCache.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		private void MainScreen_Load(object sender, System.EventArgs e)
		{
			this.ReloadView(null, System.EventArgs.Empty);
		}

		private void MainScreen_Paint(object sender, PaintEventArgs e)
		{
			DisplayHelper.DrawTitle(e.Graphics, Resources.GetString("F.InfectedFiles.InfectedFiles"));
		}

		private void MainScreen_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.DetachEvents();
			// Records how many entries the user has seen. This is totalInfectedFiles from the last
			// reload, not a fresh count.
			this.mainUI.GetInfections().SetViewedCount(this.totalInfectedFiles);
		}

		private void listScreen_Click(object sender, System.EventArgs e)
		{
			// Tapping a row behaves the same as choosing Details for the highlighted row.
			this.OnMiDetails_Click(sender, System.EventArgs.Empty);
		}

		private void OnMiDone(object sender, System.EventArgs e)
		{
			this.Menu = null;
			this.Close();
		}

		#region GetItem

		/// <summary>
		/// Builds the list row for a slot. The row order is reversed relative to the store, so the
		/// last stored entry comes first. For example, with 5 entries, slot 0 reads entry 4 and
		/// slot 4 reads entry 0. The store is locked so that the count and the entry read stay
		/// consistent. If the entry has no path, item stays null.
		/// </summary>
		private void GetItem(int index, out FileListItem item)
		{
			item = null;
			int _currentTotal;
		    string fileNamePath;
		    uint id;
		    FileAction action;
		    bool isRecently;
		    string[] Descriptions;
		    bool CurrentlyInfected;

			
			lock(this.mainUI.GetInfections().GetSyncRoot())
			{
                // items have been loaded already
                if (this.listScreen.Items[index] != null)
                {
                    item = (FileListItem)this.listScreen.Items[index];
                    return;
                }
                    
                _currentTotal = this.mainUI.GetInfections().GetCount();
				this.mainUI.GetInfections().GetEntry(_currentTotal - 1 - index,
                    out id,
                    out fileNamePath,
                    out action,
                    out isRecently,
                    false,
                    out Descriptions,
                    out CurrentlyInfected);
				if (fileNamePath == null) return;
				
				string actionIs = (action == FileAction.Quarantined)?Resources.GetString("F.InfectedFiles.Quarantined"):Resources.GetString("F.InfectedFiles.Released");
				item = new FileListItem();
				item.Name = Path.GetFileName(fileNamePath);
				item.Subtitle = actionIs;
				// The row keeps the infection id in Rank, and TryGetSelectedId reads it back from
				// there for the menu actions.
				item.Rank = (int) id;
                // Rows whose file is no longer infected are shown as selected.
                item.Selected = !CurrentlyInfected;
                item.Handle = this.iconCache.GetIconHandle(fileNamePath, false);
			}
		}
		#endregion
		
		/// <summary>
		/// Acts on the ids from GetSelectedIds: nothing happens for none, a single-file delete for
		/// one, and a batch delete for several. Exceptions from the delete are swallowed, so a
		/// failed delete leaves the list as it was.
		/// </summary>
		private void OnMiDelete_Click(object sender, System.EventArgs e)
		{
			System.Collections.ArrayList virusIDs = this.GetSelectedIds();
			switch (virusIDs.Count)
			{
			    case 1:
				    try
				    {
       					InfectionActions.DeleteFile(this.mainUI, (uint)virusIDs[0]);							    
				    }
				    catch {}
				    break;
			    case 0:
				    break;
       			// The status handler is removed around the batch delete so the view is not
       			// reloaded once per file. A single reload follows instead. The handler is added
       			// back even if the delete throws.
       			default:
				    try
				    {
				        this.mainUI.GetInfections().RemoveStatusChanged(this.mainStatusChangedHandler);
				        InfectionActions.DeleteFiles(this.mainUI, virusIDs);
				    }
				    catch {}
				    this.mainUI.GetInfections().AddStatusChanged(this.mainStatusChangedHandler);
				    
				    this.ReloadView(sender, e);
				    break;
			}
		}
		
		private void OnMiSelectAll_Click(object sender, EventArgs e)
		{
			// Select All does not mark rows individually. It switches the list to highlight
			// everything, and GetSelectedIds reads that flag to return every id.
			this.listScreen.AlwaysHighlight = true;
		}

		/// <summary>
		/// The items-changed handler is removed while the loop runs, so each Quarantine call does
		/// not trigger its own reload. A single ReloadItems runs after the handler is added back.
		/// </summary>
		private void OnMiQuarantine_Click(object sender, System.EventArgs e)
		{
			System.Collections.ArrayList virusIDs = this.GetSelectedIds();
			this.mainUI.GetInfections().RemoveItemsChanged(this.selectedItemChangedHandler);
			foreach (uint virusID in virusIDs)
			{
				this.mainUI.GetInfections().Quarantine(virusID);
			}
			this.mainUI.GetInfections().AddItemsChanged(this.selectedItemChangedHandler);
			
			this.ReloadItems();

		}
		
		/// <summary>
		/// Follows the same pattern as delete. A single id is released directly, while several ids
		/// are released as a batch with the items-changed handler detached, followed by one reload.
		/// </summary>
		private void OnMiRelease_Click(object sender, EventArgs e)
		{
			System.Collections.ArrayList virusIDs = this.GetSelectedIds();
			switch (virusIDs.Count)
			{
			    case 1:
				    InfectionActions.ReleaseFile(this.mainUI, (uint)virusIDs[0]);
				    break;
			    case 0:
				    break;
			    default:
				    this.mainUI.GetInfections().RemoveItemsChanged(this.selectedItemChangedHandler);
				    InfectionActions.ReleaseFiles(this.mainUI, virusIDs);
				    this.mainUI.GetInfections().AddItemsChanged(this.selectedItemChangedHandler);
				    this.ReloadView(sender, e);
				    break;
			}

		}
		
		private void OnMiSelectNone_Click(object sender, System.EventArgs e)
		{
			this.listScreen.AlwaysHighlight = false;
		}
		
		private void OnMiDetails_Click(object sender, System.EventArgs e)
		{
			uint recItem;
			if (this.TryGetSelectedId(out recItem))
			{
				this.mainUI.ShowDetails(recItem);
			}
		}		 

		#region Event handlers

		private void OnSelectedItemChanged(object sender, System.EventArgs e)
		{
			// Invoke runs the reload on the thread that owns the form, whichever thread raised the
			// store event.
			this.Invoke(new System.EventHandler(this.ReloadView));
		}

		private void OnMainStatusChanged(object sender, System.EventArgs e)
		{
			this.Invoke(new System.EventHandler(this.ReloadView));
		}
		
		#endregion

		#region GetSelectedIds & TryGetSelectedId()

		/// <summary>
		/// Collects the ids to act on: every infection id when all are
		/// selected, else the highlighted row's id, else an empty list.
		/// </summary>
		private System.Collections.ArrayList GetSelectedIds()
		{
			System.Collections.ArrayList newIDs = new System.Collections.ArrayList();
			if (this.listScreen.AlwaysHighlight)
			{
				// The list created above is replaced by the store's own id list in this branch.
				newIDs = this.mainUI.GetInfections().GetAllIds();
			} 
			else 
			{
				newIDs.Clear();
				uint stillSelectedID;
				if (TryGetSelectedId(out stillSelectedID))
				{
					newIDs.Add(stillSelectedID);
				}
			}
			return newIDs;
		}
		
		/// <summary>
		/// Returns false only when the list has no slots. Otherwise it returns the Rank of the row
		/// at the selected index, cast to uint.
		/// </summary>
		private bool TryGetSelectedId(out uint recItem)
		{
			recItem = 0;
			if (this.listScreen.Items.Count == 0) 
				return false;
			
			int itemIndex = this.listScreen.SelectedIndex;
            FileListItem tmpItem = (FileListItem)this.listScreen.Items[itemIndex];
			    
			recItem = (uint)tmpItem.Rank;
			return true;
		}

		#endregion

		#region ReloadView()
		
		private void ReloadView(object sender, System.EventArgs e)
		{
			this.ReloadItems();
		}

		/// <summary>
		/// Rebuilds the list as a new ArrayList containing count null slots, so every row is
		/// requested again through GetItem. With no entries, the list is hidden, Menu is disabled
		/// and a centred notice is shown with a scaled margin of 8 on each side. Otherwise the
		/// selection is clamped into range; for example, an index of 7 with 5 rows becomes 4, and
		/// -1 becomes 0.
		/// </summary>
		private void ReloadItems()
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			this.totalInfectedFiles = this.mainUI.GetInfections().GetCount();

			this.listScreen.Items = new System.Collections.ArrayList(new FileListItem[totalInfectedFiles]);
			if (this.listScreen.Items.Count == 0)
			{
				this.listScreen.Visible = false;
				this.mi_Menu.Enabled = false;
				this.NoInfectedFiles.Visible = true;
				this.NoInfectedFiles.Width = this.Width - 2*LabelPainter.ScaleX(8);
				this.NoInfectedFiles.Location = new Point(LabelPainter.ScaleX(8),LabelPainter.ScaleY(96));
			    this.NoInfectedFiles.Text = "(" + Resources.GetString("F.Main.NoInfections") + ")";
			} 
			else 
			{
				this.mi_Menu.Enabled = true;
				this.NoInfectedFiles.Visible = false;
				this.listScreen.Visible = true;
				this.listScreen.Refresh();
				if (this.listScreen.SelectedIndex > this.listScreen.Items.Count - 1)
					this.listScreen.SetSelectedIndex(this.listScreen.Items.Count - 1);
				else if (this.listScreen.SelectedIndex < 0)
					this.listScreen.SetSelectedIndex(0);
				this.listScreen.SelectItem(this.listScreen.SelectedIndex);
			}
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}
		#endregion
		
		#region Event attaching

		/// <summary>
		/// AttachEvents and DetachEvents must use the same delegate fields so that each Remove
		/// matches its Add.
		/// </summary>
		private void AttachEvents()
		{
			this.mainUI.GetInfections().AddItemsChanged(this.selectedItemChangedHandler);
			this.mainUI.GetInfections().AddStatusChanged(this.mainStatusChangedHandler);
		}

		private void DetachEvents()
		{
			this.mainUI.GetInfections().RemoveItemsChanged(this.selectedItemChangedHandler);
			this.mainUI.GetInfections().RemoveStatusChanged(this.mainStatusChangedHandler);
		}
		
		#endregion

		#region PocketPC specific

		/// <summary>
		/// Builds the menu tree with Done on the left soft key and Menu on the right. The English
		/// texts set here are overwritten by SetMenuNames.
		/// </summary>
		private void InitializeComponent()
		{
			this.menu = new MainMenu();
			this.mi_Done = new MenuItem();
			this.mi_Menu = new MenuItem();
			this.mi_Details = new MenuItem();
			this.mi_Release = new MenuItem();
			this.mi_Quarantine = new MenuItem();
			this.mi_Delete = new MenuItem();
			this.mi_dash = new MenuItem();
			this.mi_SelectAll = new MenuItem();
			this.mi_SelectNone = new MenuItem();
			this.NoInfectedFiles = new System.Windows.Forms.Label();
			this.NoInfectedFiles.Parent = this; // Contain NoInfectedFiles label.
			
			this.menu.MenuItems.Add(this.mi_Done);
			this.menu.MenuItems.Add(this.mi_Menu);
			// 
			// mi_Done
			// 
			this.mi_Done.Text = "Done";
			this.mi_Done.Click += new System.EventHandler(this.OnMiDone);
			// 
			// mi_Menu
			// 
			this.mi_Menu.MenuItems.Add(this.mi_Details);
			this.mi_Menu.MenuItems.Add(this.mi_Release);
			this.mi_Menu.MenuItems.Add(this.mi_Quarantine);
			this.mi_Menu.MenuItems.Add(this.mi_Delete);
			this.mi_Menu.MenuItems.Add(this.mi_dash);
			this.mi_Menu.MenuItems.Add(this.mi_SelectAll);
			this.mi_Menu.MenuItems.Add(this.mi_SelectNone);
			this.mi_Menu.Text = "Menu";
			// 
			// mi_Details
			//
			this.mi_Details.Text = "Details";
			this.mi_Details.Click += new System.EventHandler(this.OnMiDetails_Click);
			// 
			// mi_Release
			// 
			this.mi_Release.Text = "Release";
			this.mi_Release.Click += new System.EventHandler(this.OnMiRelease_Click);
			// 
			// mi_Quarantine
			// 
			this.mi_Quarantine.Text = "Quarantine";
			this.mi_Quarantine.Click += new System.EventHandler(this.OnMiQuarantine_Click);
			// 
			// mi_Delete
			// 
			this.mi_Delete.Text = "Delete";
			this.mi_Delete.Click += new System.EventHandler(this.OnMiDelete_Click);   
			// 
			// mi_dash
			// 
			this.mi_dash.Text = "-";
			//
			// mi_SelectAll
			//
			this.mi_SelectAll.Text = "Select All";
			this.mi_SelectAll.Click += new System.EventHandler(this.OnMiSelectAll_Click);	
			//
			// mi_SelectNone
			//
			this.mi_SelectNone.Text = "Select None";
			this.mi_SelectNone.Click += new System.EventHandler(this.OnMiSelectNone_Click); 
			// 
			// NoInfectedFiles
			//
			this.NoInfectedFiles.Font = new System.Drawing.Font("Nina", 11F, System.Drawing.FontStyle.Regular);
			this.NoInfectedFiles.ForeColor = System.Drawing.SystemColors.WindowText;
			this.NoInfectedFiles.Size = new System.Drawing.Size(160, 24);
			this.NoInfectedFiles.TextAlign = ContentAlignment.TopCenter;
			//
			// InfectedFilesForm
			//
			this.Menu = this.menu;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainScreen_Closing);
			this.Load += new System.EventHandler(this.MainScreen_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.MainScreen_Paint);
		}

		#endregion
    }
}
