/*
 * Draws the main status screen, a four-row summary covering real-time scanning, updates,
 * subscription and infections, along with soft-key menus whose labels and actions depend on the
 * license state. Each row is rebuilt as a new FileListItem by its own Set method and written into
 * a fixed slot (0 to 3) of the summary list. Handlers on settings, host state, infections, license
 * and definition status rebuild the affected rows and refresh the list, or update the menus.
 * Tapping a row or choosing a menu item routes through ScanSelected by row index, or through a
 * check on the current menu text.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using Device;
	
	public class MainForm : BaseForm
	{
		/// <summary>
		/// Tells the view manager which feature this form represents.
		/// </summary>
		public override FeatureId Kind
		{
			get { return FeatureId.Main; }
		}
		
		#region Menu items

		private MainMenu menu;

		private MenuItem mi_main;
		private MenuItem mi_Menu;
		private MenuItem mi_scan;
		private MenuItem mi_InfectedFiles;
		private MenuItem mi_dash;
		private MenuItem mi_Subscribed;
		private MenuItem mi_Settings;
		private MenuItem mi_About;
		private MenuItem mi_dash2;
		private MenuItem mi_Exit;

		/// <summary>
		/// Sets the starting texts after InitializeComponent has left them empty. UpdateMenus
		/// changes the texts of mi_main, mi_scan and mi_Subscribed again later to match the license
		/// state.
		/// </summary>
		private void SetMenuNames()
		{
			this.mi_main.Text = Resources.GetString("F.Main.B.Activate");
			this.mi_Menu.Text = Resources.GetString("SP.Menu.Menu");
			this.mi_scan.Text = Resources.GetString("F.Main.B.Scan");

			//MI.InfectedFiles 
			this.mi_InfectedFiles.Text = Resources.GetString("F.Main.MI.InfectedFiles");
			//MI.Settings
			this.mi_Settings.Text = Resources.GetString("F.Main.MI.Settings");

			//MI.About
			this.mi_About.Text = Resources.GetString("F.Main.MI.About");
			//MI.Exit
			this.mi_Exit.Text = Resources.GetString("F.Main.MI.Exit");

			this.mi_Subscribed.Text = Resources.GetString("F.Main.MI.Subscribe");

		}
		#endregion
		private HostContext mainUI;
		
		private FileListView infectedFilesSummary;
		
		private System.EventHandler selectedItemChangedHandler;
		private System.EventHandler mainStatusChangedHandler;
		private System.EventHandler menuStateChangedHandler;
		private System.EventHandler licenseInformationChangedHandler;
		private System.EventHandler definitionsUpToDateHandler;
		
		/// <summary>
		/// Maps the names of the StatusLevel values, such as "Ok", to their images.
		/// </summary>
		private System.Collections.Hashtable SummaryIcons = new System.Collections.Hashtable();
			
		#region Constructor & Dispose

		/// <summary>
		/// Handlers are created after the summary list exists and are attached last, so a callback
		/// never finds the list or the slots missing.
		/// </summary>
		public MainForm(HostContext mainUI) : base()
		{
			this.InitializeComponent();
			this.SetMenuNames();
			this.AddIconsToSummaryHashtable();
			
			this.mainUI = mainUI;

			this.infectedFilesSummary = new FileListView();
			this.infectedFilesSummary.Parent = this;
			this.infectedFilesSummary.Border = BorderStyle.None;
			this.infectedFilesSummary.Bounds = new Rectangle(0, DisplayHelper.Height + 1, this.ClientSize.Width, this.ClientSize.Height - DisplayHelper.Height);
			this.infectedFilesSummary.SetSelectedIndex(0);
			this.infectedFilesSummary.DisplayMode = FileListView.ListViewMode.Detailed;
			// Splits the space below the title into four equal rows. For example, 240 pixels give
			// rows 60 pixels high.
			this.infectedFilesSummary.ItemHeight = (this.ClientSize.Height - DisplayHelper.Height) / 4;
			// Creates four null slots; the Set methods fill slots 0 to 3.
			this.infectedFilesSummary.Items = new System.Collections.ArrayList(new FileListItem[4]);
			this.infectedFilesSummary.Click += new System.EventHandler(this.OnListClicked);
			
			// Event handler delegates
			this.mainStatusChangedHandler = new System.EventHandler(this.OnMainStatusChanged);
			this.menuStateChangedHandler = new System.EventHandler(this.OnMenuStateChanged);
			this.selectedItemChangedHandler = new System.EventHandler(this.OnInfectedFilesChanged);
			this.licenseInformationChangedHandler = new System.EventHandler(this.OnLicenseInformationChanged);
			this.definitionsUpToDateHandler = new System.EventHandler(this.OnDefinitionsStatusChanged);
			
			this.AttachEvents();
			
		}
		
		/// <summary>
		/// Detaches the handlers whether or not disposing is true. Closing detaches them as well.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			this.DetachEvents();

			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Fills all four rows before the first paint, then sets the menu labels and enabled
		/// states.
		/// </summary>
		private void OnMainScreenLoaded(object sender, System.EventArgs e)
		{
			this.SetRealTimeVariables();
			this.SetUpdatesVariables();
			this.SetSubscriptionVariables();
			this.SetInfectionsVariables();
			this.infectedFilesSummary.SetSelectedIndex(0);
			this.UpdateMenus();
		}
		
		private void OnScreenPaint(object sender, PaintEventArgs args)
		{
			DisplayHelper.DrawTitle(args.Graphics, "F-Secure Anti-Virus");

		}

		private void OnMainScreenClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.DetachEvents();
		}
		
		private void OnScanClick(object sender, System.EventArgs e)
		{
            // The action depends on the label that UpdateMenus gave the item. When it reads as
            // scan-all (not activated), a scan runs; otherwise the label is Update, and row 1's
            // update action runs.
            if (this.mi_scan.Text == Resources.GetString("F.Main.MI.ScanAll"))
            {
			    this.mainUI.ScanAll();
            }
            else
            {
                this.ScanSelected(1);
            }
		}
		
		private void OnMainClicked(object sender, System.EventArgs e)
		{
			// Activates while the label still reads Activate; once activated, UpdateMenus relabels
			// this key as scan-all.
			if (this.mi_main.Text == Resources.GetString("F.Main.B.Activate"))
			{
				this.mainUI.Activate(true);
			} 
			else 
			{
			    this.mainUI.ScanAll();
			}
		}
		
		private void OnMiAbout(object sender, System.EventArgs e)
		{
			this.mainUI.ShowAbout();
		}
		
		private void OnMiExit(object sender, EventArgs e)
		{
			if (this.mainUI.ConfirmExit())
			{
				this.mainUI.Exit();
			}
		}
		
		private void OnSettingsClick(object sender, System.EventArgs e)
		{
			this.mainUI.ShowSettings();
		}
		
		private void OnMiInfectedFiles(object sender, EventArgs e)
		{
			this.mainUI.ShowInfectedFiles();
		}

		private void OnSubscribeSelected(object sender, EventArgs e)
		{
			// Any license state other than Subscribed opens the subscription view; Subscribed
			// cancels the subscription.
			LicenseState lId = this.mainUI.GetLicense().GetLicenseState();
			if (lId != LicenseState.Subscribed) 
				this.mainUI.ShowSubscription();
			else 
				this.mainUI.CancelSubscription();
		}

		#region Event handlers
		/// <summary>
		/// Registered for both the items-changed and the status-changed events of the infection
		/// store, so either one rebuilds only row 3.
		/// </summary>
		private void OnInfectedFilesChanged(object sender, System.EventArgs e)
		{
			this.SetInfectionsVariables();
			this.infectedFilesSummary.Refresh();
		}
		
		/// <summary>
		/// Settings changes can affect every row, so all four rows are rebuilt before a single
		/// refresh.
		/// </summary>
		private void OnMainStatusChanged(object sender, System.EventArgs e)
		{
			this.SetRealTimeVariables();
			this.SetUpdatesVariables();
			this.SetSubscriptionVariables();
			this.SetInfectionsVariables();
			this.infectedFilesSummary.Refresh();
		}

		private void OnMenuStateChanged(object sender, System.EventArgs e)
		{
			this.UpdateMenus();
		}
		
		private void OnLicenseInformationChanged(object sender, System.EventArgs e)
		{
			this.SetSubscriptionVariables();
			this.infectedFilesSummary.Refresh();
		}
		
		private void OnListClicked(object sender, System.EventArgs e)
		{
			// Taps are ignored until the host reports that it is ready. The selected index is then
			// used as the row number in ScanSelected.
			if (!this.mainUI.IsReady()) return;
			this.ScanSelected(this.infectedFilesSummary.SelectedIndex);
		}

		private void OnDefinitionsStatusChanged(object sender, System.EventArgs e)
		{ 
			this.SetUpdatesVariables();
			this.infectedFilesSummary.Refresh();
		}

		#endregion
	
		#region Summary modifiers
		/// <summary>
		/// Runs the action for a summary row: 0 real-time, 1 updates, 2 subscription, 3 infections;
		/// any other value does nothing. Rows 1 and 2 ask for activation first when the license is
		/// not activated.
		/// </summary>
		private void ScanSelected(int selectedItem)
		{
			DialogResult dlgResult;
			LicenseState lState = mainUI.GetLicense().GetLicenseState();
			switch (selectedItem)
			{
                case 0: // realtime
                    // The prompt text is the Tag built by SetRealTimeVariables, so its wording
                    // matches the case handled below.
                    dlgResult = mainUI.GetViews().ShowMessageBox(((FileListItem) this.infectedFilesSummary.Items[selectedItem]).Tag, null, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    if (dlgResult == DialogResult.Yes)
                    {
                        // This is the case where scanning is off although the settings ask for it
                        // on, in which the Tag shows the database message. Answering Yes activates
                        // or updates instead of toggling the setting.
                        if (!mainUI.GetScanner().RealTimeScanningEnabled && mainUI.GetSettings().IsRealTimeEnabled())
                        {
                            if (lState == LicenseState.NotActivated)
                                mainUI.Activate(true);  // asking for activation
                            else
                                mainUI.Update(false); // not asking for activation
                        }
                        else
                        {
                            // In all other cases, Yes flips the stored setting and applies it.
                            mainUI.GetSettings().SetRealTimeEnabled(!mainUI.GetSettings().IsRealTimeEnabled());
							mainUI.GetSettings().ApplySettings();
                        }
                    }
                    break;
                case 1: // updates
                    if (lState == LicenseState.NotActivated)
                        mainUI.Activate(true);   // asking for activation		
                    else
                        mainUI.Update(false); // not asking for activation
                    break;
                case 2: // subscription
                    if (lState == LicenseState.NotActivated)
                        mainUI.Activate(true);   // asking for activation		
                    else
                        mainUI.ShowSubscription();      // Renew subscription
                    break;
                case 3: // infections
                    mainUI.ShowInfectedFiles();
                    break;
            }
		}
		
		/// <summary>
		/// Menu is enabled only when the host is ready, and each key also needs that. When not
		/// activated, the left key is Activate (enabled if activation is possible), the scan item
		/// scans everything and subscribing is disabled. Once activated, the left key scans
		/// everything, the scan item becomes Update, and the subscribe item offers cancellation
		/// only when subscribed and cancellable.
		/// </summary>
		private void UpdateMenus()
		{
			bool nonEmpty = mainUI.IsReady();
			this.mi_Menu.Enabled = nonEmpty;
		
			LicenseState lobtained = this.mainUI.GetLicense().GetLicenseState();
			if (lobtained == LicenseState.NotActivated)
			{
				this.mi_main.Text = Resources.GetString("F.Main.B.Activate");
				this.mi_Subscribed.Enabled = false;
				this.mi_main.Enabled = (nonEmpty && mainUI.CanActivate());
				this.mi_scan.Text = Resources.GetString("F.Main.MI.ScanAll");
				this.mi_scan.Enabled = (nonEmpty && mainUI.GetScanner().IsInitialized());
			}
			else
			{
				this.mi_main.Text = Resources.GetString("F.Main.MI.ScanAll");
				this.mi_scan.Text = Resources.GetString("F.Main.MI.Update");
				this.mi_main.Enabled = (nonEmpty && mainUI.GetScanner().IsInitialized());
				this.mi_scan.Enabled = (nonEmpty && (this.mainUI.CanUpdate())); 
				this.mi_Subscribed.Enabled = true;
					
				if (lobtained == LicenseState.Subscribed && SubscriptionInfo.IsCancellable())
				{
					this.mi_Subscribed.Text = Resources.GetString("F.Main.MI.CancelSubscription");
				}
				else
				{
					this.mi_Subscribed.Text = Resources.GetString("F.Main.MI.Subscribe");
				}
			}
		}

		/// <summary>
		/// Row 0. Three cases choose the Tag prompt: enabled (offer to disable), disabled by the
		/// setting (offer to enable), or disabled although the setting is on (database message and
		/// question).
		/// </summary>
		private void SetRealTimeVariables()
		{
			FileListItem summaryItem = new FileListItem();
			summaryItem.Name = Resources.GetString("F.Main.RealTimeScanning");
			summaryItem.Selected = true;

			if (this.mainUI.GetScanner().RealTimeScanningEnabled)
			{
				summaryItem.SetImage(Icons.GetOkImage());
				summaryItem.Subtitle = Resources.GetString("SP.Main.RealTimeScanningIsEnabled");
				summaryItem.Tag = Resources.GetString("F.Main.RealTimeScanningIsEnabled") + ".\n\n" + Resources.GetString("SP.Main.RealTimeScanningConfirmDisable");
			}
			else
			{
				summaryItem.SetImage(Icons.GetDisabledImage());
				summaryItem.Subtitle = Resources.GetString("SP.Main.RealTimeScanningIsDisabled");
				if (this.mainUI.GetSettings().IsRealTimeEnabled())
				{
					summaryItem.Tag = Resources.GetString("N.DatabaseCorrupted.Msg") + "\n\n" + Resources.GetString("N.DatabaseCorrupted.Question");
				}
				else
				{
					summaryItem.Tag = Resources.GetString("F.Main.RealTimeScanningIsDisabled") + ".\n\n" + Resources.GetString("SP.Main.RealTimeScanningConfirmEnable");
				}
			}
			this.infectedFilesSummary.Items[0] = summaryItem;
		}
			
		/// <summary>
		/// Row 1 is shown as disabled when the license is not activated or the definitions were
		/// never updated. Otherwise it shows the last update date, with an OK, warning or error
		/// icon depending on the definition status; any status not handled in the switch shows the
		/// error icon.
		/// </summary>
		private void SetUpdatesVariables()
		{
			FileListItem summaryItem = new FileListItem();
			summaryItem.Name = Resources.GetString("F.Main.Updates");
			summaryItem.Selected = true;
			
			LicenseState lobtained = this.mainUI.GetLicense().GetLicenseState();
			int totalDefs;
			
			DefinitionStatus sobtained = this.mainUI.GetDefinitions().GetVirusDefinitionsStatus(out totalDefs);

			if (lobtained == LicenseState.NotActivated || sobtained == DefinitionStatus.NotUpdated)
			{
				
				summaryItem.SetImage(Icons.GetDisabledImage());
				summaryItem.Subtitle = Resources.GetString("F.Main.NotUpdated");
			} 
			else 
			{
				string agoText = string.Format(Resources.GetString("F.Main.LastUpdateDateTime"), this.mainUI.GetSettings().GetLastUpdateTime().ToShortDateString());
				summaryItem.Subtitle = agoText;
				switch (sobtained)
				{
                    case DefinitionStatus.PossiblyObsolete:
				        summaryItem.SetImage(Icons.GetWarningImage());
                        break;
                    case DefinitionStatus.UpToDate:
				        summaryItem.SetImage(Icons.GetOkImage());
                        break;
                    default:
				        summaryItem.SetImage(Icons.GetErrorImage());
                        break;
				}
			}
			this.infectedFilesSummary.Items[1] = summaryItem;
		}
		
		/// <summary>
		/// Row 2. Not activated, Expired and Subscribed each have a fixed subtitle. Any other
		/// license state shows the expiry date, with an error, warning or OK icon depending on the
		/// subscription state.
		/// </summary>
		private void SetSubscriptionVariables()
		{
			FileListItem summaryItem = new FileListItem();
			summaryItem.Name = Resources.GetString("F.Main.Subscription");
			summaryItem.Selected = true;
			
			LicenseState lobtained = this.mainUI.GetLicense().GetLicenseState();
			if (lobtained == LicenseState.NotActivated)
			{
				summaryItem.SetImage(Icons.GetDisabledImage());
				summaryItem.Subtitle = Resources.GetString("F.Main.NotActivated");
			}
			else if (lobtained == LicenseState.Expired)
			{
				summaryItem.SetImage(Icons.GetDisabledImage());
				summaryItem.Subtitle = Resources.GetString("F.Main.Expired");
			}
			else if (lobtained == LicenseState.Subscribed)
			{
				summaryItem.SetImage(Icons.GetOkImage());
				summaryItem.Subtitle = Resources.GetString("F.Main.Valid");
			}
			else
			{
				System.DateTime _Time_Expires;
				SubscriptionState _expireState = mainUI.GetLicense().GetSubscriptionState(out _Time_Expires);
				summaryItem.Subtitle = String.Format(Resources.GetString("F.Main.ValidUntilDate"), _Time_Expires.ToShortDateString());
					
				if (_expireState == SubscriptionState.Expired)
				{
					summaryItem.SetImage(Icons.GetErrorImage());
				} 
				else if (_expireState == SubscriptionState.ExpiringSoon)
				{
					summaryItem.SetImage(Icons.GetWarningImage());
				}
				else
				{
					summaryItem.SetImage(Icons.GetOkImage());
				}
			}
			infectedFilesSummary.Items[2] = summaryItem;
		}
		
		/// <summary>
		/// Row 3. The icon follows a priority: pending entries give the error icon; otherwise any
		/// entries or the new-infections flag give the warning icon; otherwise the OK icon. The
		/// subtitle covers none, one, or N, where a count of 3 formats the N-infections string with
		/// 3. A negative count leaves the subtitle unset.
		/// </summary>
		private void SetInfectionsVariables()
		{
			FileListItem summaryItem = new FileListItem();
			summaryItem.Name = Resources.GetString("F.Main.Infections");
			summaryItem.Selected = true;
			
			int _totalInfectedFiles = this.mainUI.GetInfections().GetCount();
			if (this.mainUI.GetInfections().GetPendingCount() > 0)
			{
				summaryItem.SetImage(Icons.GetErrorImage());
			}
			else if (this.mainUI.GetInfections().GetCount() > 0 || this.mainUI.GetSettings().HasNewInfections() == true)
			{
				summaryItem.SetImage(Icons.GetWarningImage());
			}
			else
			{
				summaryItem.SetImage(Icons.GetOkImage());
			}
			
			if (_totalInfectedFiles == 0)
			{
				summaryItem.Subtitle = Resources.GetString("F.Main.NoInfections");
			}
			else if (_totalInfectedFiles > 0)
			{
				if (_totalInfectedFiles == 1)
				{
					summaryItem.Subtitle = Resources.GetString("F.Main.OneInfection");
				}
				else
				{
					summaryItem.Subtitle = String.Format(Resources.GetString("F.Main.NInfections"), _totalInfectedFiles);
				}
			}
			infectedFilesSummary.Items[3] = summaryItem;
		}
		#endregion

		#region Event attaching

		/// <summary>
		/// Each handler added here has a matching remove in DetachEvents, using the same delegate
		/// field.
		/// </summary>
		private void AttachEvents()
		{
			this.mainUI.GetSettings().AddChanged(this.mainStatusChangedHandler);
			this.mainUI.AddStateChanged(this.menuStateChangedHandler);
			this.mainUI.GetInfections().AddItemsChanged(this.selectedItemChangedHandler);
			this.mainUI.GetInfections().AddStatusChanged(this.selectedItemChangedHandler);
			this.mainUI.GetLicense().AddChanged(this.licenseInformationChangedHandler);
			this.mainUI.GetDefinitions().VirusDefinitionsStatusChanged += this.definitionsUpToDateHandler;
		}
		
		private void DetachEvents()
		{
			this.mainUI.GetSettings().RemoveChanged(this.mainStatusChangedHandler);
			this.mainUI.RemoveStateChanged(this.menuStateChangedHandler);
			this.mainUI.GetInfections().RemoveItemsChanged(this.selectedItemChangedHandler);
			this.mainUI.GetInfections().RemoveStatusChanged(this.selectedItemChangedHandler);
			this.mainUI.GetLicense().RemoveChanged(this.licenseInformationChangedHandler);
			this.mainUI.GetDefinitions().VirusDefinitionsStatusChanged -= this.definitionsUpToDateHandler;
		}

		#endregion

		#region PocketPC specific
		private enum StatusLevel
		{
			Ok,
			Warning,
			Error,
			Disabled
		}
		
		public enum PanelState { Ok, Warning, Error, Disabled };
		
		private void AddIconsToSummaryHashtable()
		{
			SummaryIcons.Add(StatusLevel.Ok.ToString(), Icons.GetOkImage());
			SummaryIcons.Add(StatusLevel.Warning.ToString(), Icons.GetWarningImage());
			SummaryIcons.Add(StatusLevel.Error.ToString(), Icons.GetErrorImage());
			SummaryIcons.Add(StatusLevel.Disabled.ToString(), Icons.GetDisabledImage());
		}

		/// <summary>
		/// Builds the menu tree with mi_main on the left soft key and Menu on the right. All texts
		/// start empty and are filled by SetMenuNames and UpdateMenus.
		/// </summary>
		private void InitializeComponent()
		{
			this.menu = new MainMenu();
			this.mi_main = new MenuItem();
			this.mi_Menu = new MenuItem();
			this.mi_scan = new MenuItem();
			this.mi_InfectedFiles = new MenuItem();
			this.mi_dash = new MenuItem();
			this.mi_Subscribed = new MenuItem();
			this.mi_Settings = new MenuItem();
			this.mi_About = new MenuItem();
			this.mi_dash2 = new MenuItem();
			this.mi_Exit = new MenuItem();
			
			this.menu.MenuItems.Add(this.mi_main);
			this.menu.MenuItems.Add(this.mi_Menu);
			// 
			// mi_main
			//
			this.mi_main.Text = "";
			this.mi_main.Click += new System.EventHandler(this.OnMainClicked);
			// 
			// mi_Menu
			//
			this.mi_Menu.MenuItems.Add(this.mi_scan);
			this.mi_Menu.MenuItems.Add(this.mi_InfectedFiles);
			this.mi_Menu.MenuItems.Add(this.mi_dash);
			this.mi_Menu.MenuItems.Add(this.mi_Subscribed);
			this.mi_Menu.MenuItems.Add(this.mi_Settings);
			this.mi_Menu.MenuItems.Add(this.mi_About);
			this.mi_Menu.MenuItems.Add(this.mi_dash2);
			this.mi_Menu.MenuItems.Add(this.mi_Exit);
			this.mi_Menu.Text = "";
			// 
			// mi_scan
			//
			this.mi_scan.Text = "";
			this.mi_scan.Click += new System.EventHandler(this.OnScanClick);
			// 
			// mi_InfectedFiles
			//
			this.mi_InfectedFiles.Text = "";
			this.mi_InfectedFiles.Click += new System.EventHandler(this.OnMiInfectedFiles);
			// 
			// mi_dash
			//
			this.mi_dash.Text = "-";
			// 
			// mi_Subscribed
			//
			this.mi_Subscribed.Text = "";
			this.mi_Subscribed.Click += new System.EventHandler(this.OnSubscribeSelected);
			this.mi_Subscribed.Enabled = true;
			// 
			// mi_Settings
			//
			this.mi_Settings.Text = "";
			this.mi_Settings.Click += new System.EventHandler(this.OnSettingsClick);
			// 
			// mi_About
			//
			this.mi_About.Text = "";
			this.mi_About.Click += new System.EventHandler(this.OnMiAbout);   
			// 
			// mi_dash2
			//
			this.mi_dash2.Text = "-";
			// 
			// mi_Exit
			// 
			this.mi_Exit.Text = "";
			this.mi_Exit.Click += new System.EventHandler(this.OnMiExit);    
			
			this.Menu = this.menu;
			this.Text = "";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnMainScreenClosing);
			this.Load += new System.EventHandler(this.OnMainScreenLoaded);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnScreenPaint);
		}

#endregion 
   }
}
