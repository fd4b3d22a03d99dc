/*
 * Shows an update run as a window with three step labels inside a framed header, a progress bar, a
 * status line and Done/Cancel menu items, all driven through IUpdateView by the UpdaterUI passed
 * in. The current step lives in banner_progress. SetState closes the old step's label and
 * highlights the new one, UpdateProgress scales the bar by that step's total, and ApplyPhase marks
 * the outcome on the current step's label. Reset blanks everything again, once from a timer
 * shortly after construction and again on Retry. The form refuses to close until Done is pressed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using JalviBex.Common;
using JalviBex.Mobile.AntiVirus.Global.PlatformCommon;
using JalviBex.Mobile.AntiVirus.Global.PlatformDependent;
using Device;
using FileEncryption;

namespace JalviBex.Mobile.AntiVirus.Updater {
    public class UpdateForm : Form, IUpdateView {

        /// <summary>
        /// Used as the title of PromptRestart and ConfirmMessage dialogs, and set as the window
        /// text by InitializeTexts.
        /// </summary>
        private readonly string caption;
        /// <summary>
        /// Bold marks the step in progress; normal marks a step that is finished, cancelled or
        /// failed.
        /// </summary>
        private readonly Font boldFont;
        private readonly Font normalFont;
        /// <summary>
        /// Title drawn by UpdateForm_Paint; the constructor swaps in the activation title when the
        /// listener reports an activation.
        /// </summary>
        private readonly string updateString;
        /// <summary>
        /// Null while the controls are built in the constructor and assigned right after, so the
        /// Initialize methods must not use it.
        /// </summary>
        private UpdaterUI eventListener;
        /// <summary>
        /// Current step; it is None before the first SetState and after Reset, which makes SetState
        /// skip closing a previous step.
        /// </summary>
        private UpdateState banner_progress;
        /// <summary>
        /// File count set by SetCheckTotal, used as the divisor for progress in the Verify state.
        /// </summary>
        private int totalnumberoffilestodownload;
        /// <summary>
        /// Total set by SetDownloadTotal, used as the divisor for progress in the Download state.
        /// </summary>
        private int totalsizeoffilestodownload;
        private IntPtr windowHandle;
        /// <summary>
        /// Set only by DoneButtonClick; UpdateForm_Closing cancels every close while it is false.
        /// </summary>
        private bool closeAllowed;
        private System.Windows.Forms.MainMenu mMenu;
        private System.Windows.Forms.Panel _updateHeader;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.MenuItem mDoneButton;
        private System.Windows.Forms.MenuItem mCancelButton;
        /// <summary>
        /// Enabled at start with a 500 ms interval; its first tick turns it off and runs Reset.
        /// </summary>
        private System.Windows.Forms.Timer resetTimer;
        private System.Windows.Forms.ProgressBar mProgressBar;
        /// <summary>
        /// notransferLabel shows the Check step, transferLabel shows Download and Verify, and
        /// finalActionLabel shows Install and Reboot.
        /// </summary>
        private Lib.JalviBexStatusLabel notransferLabel;
        private Lib.JalviBexStatusLabel transferLabel;
        private Lib.JalviBexStatusLabel finalActionLabel;

        public void SetStatusText(string status) {
            statusLabel.Text = status;
        }

        /// <summary>
        /// Sets the divisor that UpdateProgress uses in the Verify state.
        /// </summary>
        public void SetCheckTotal(int total) {
            totalnumberoffilestodownload = total;
        }

        /// <summary>
        /// Turns curvalue into a percentage of the total that matches the current step. Download
        /// divides by the size total and Verify by the file count, so 512 of 2048 gives 25 and 3 of
        /// 4 gives 75. Other states leave the bar alone. The matching Set...Total call must come
        /// first with a non-zero value, since it is the divisor.
        /// </summary>
        public void UpdateProgress(int curvalue) {
            switch (banner_progress) {
                case UpdateState.Download:
                    // Multiplying before dividing keeps integer precision: 512 * 100 / 2048 is 25,
                    // where 512 / 2048 * 100 would be 0.
                    mProgressBar.Value = curvalue * 100 / totalsizeoffilestodownload;
                    break;
                case UpdateState.Verify:
                    mProgressBar.Value = curvalue * 100 / totalnumberoffilestodownload;
                    break;
                default:
                    break;
            }
        }

        public IntPtr GetWindowHandle() {
            // Capture is set around the call so GetCapture returns this form's handle.
            Capture = true;
            windowHandle = JalviBex.Common.PInvokeLibrary.Winuser.GetCapture();
            Capture = false;
            return windowHandle;
        }

        /// <summary>
        /// Sets the divisor that UpdateProgress uses in the Download state.
        /// </summary>
        public void SetDownloadTotal(int total) {
            totalsizeoffilestodownload = total;
        }

        /// <summary>
        /// Ends a run by marking the outcome on the label of the step in banner_progress, so
        /// SetState must already have set the step the run stopped in. Cancelled only re-enables
        /// Cancel and resets the cursor. Every other phase hides the bar, enables Done and grows
        /// the status label.
        /// </summary>
        public void ApplyPhase(UpdatePhase phase) {
            if (phase == UpdatePhase.Cancelled) {
                mCancelButton.Enabled = true;
                Cursor.Current = Cursors.Default;
                return;
            }

            if (Cursor.Current == Cursors.WaitCursor) {
                Cursor.Current = Cursors.Default;
            }

            mProgressBar.Value = 0;
            mProgressBar.Visible = false;
            mDoneButton.Enabled = true;
            // Height grows from 40 to 50 units, so with the bar hidden the label's bottom moves
            // from 160 to 170, into the space where the bar began.
            statusLabel.Height = GraphicalUtilities.ScaleY(50);

            // A completed run with no reboot and no next step also marks the transfer and final
            // labels done, so all three steps show a cross even if the run never entered those
            // steps.
            if (!eventListener.Session().RebootNeeded() && !eventListener.Session().NextStep() && phase == UpdatePhase.Completed)
            {
                transferLabel.BackgroundImage = CustomButton.Cross();
                finalActionLabel.BackgroundImage = CustomButton.Cross();
            }

            // For any other outcome, steps after the current one are greyed. Stopping in Check
            // greys the transfer and final labels, stopping in Download or Verify greys only the
            // final label, and Install or Reboot greys nothing.
            if (phase != UpdatePhase.Completed)
            {
                switch (banner_progress) {
                case UpdateState.Check:
                    transferLabel.ForeColor = Color.Gray;
                    finalActionLabel.ForeColor = Color.Gray;
                    break;

                case UpdateState.Download:
                case UpdateState.Verify:
                    finalActionLabel.ForeColor = Color.Gray;
                    break;
                default:
                    break;
                }
            }

            switch (phase) {
                case UpdatePhase.Completed:
                    if (eventListener.IsAborted() && !eventListener.Session().RebootNeeded()) {
                        JalviBexImports.PowerOffSystem();
                    }

                    Cursor.Current = Cursors.Default;

                    // The message is built in parts; for example, an activation that needs a
                    // reboot gives activation text, up-to-date text and restart text, joined by
                    // spaces.
                    string message = String.Empty;

                    if (eventListener.IsActivation()) {
                        message = Resources.GetString("F.Update.ProductActivationComplete") + " ";
                    }

                    message += Resources.GetString("F.Update.VirusProtectionUpToDate");

                    if (eventListener.Session().RebootNeeded()) {
                        message = message + " " + Resources.GetString("M.ConfirmDeviceRestart.Msg");
                    }

                    statusLabel.Text = message;
                    // After completion only Done stays usable to leave the form.
                    mCancelButton.Enabled = false;

                    // PromptRestart shows a modal dialog, so ApplyPhase returns only after the
                    // user answers it.
                    if (eventListener.Session().RebootNeeded()) {
                        PromptRestart(RestartChoice.RestartRequired);
                    }

                    break;
                case UpdatePhase.Aborted:
                    if (eventListener.IsAborted()) {
                        JalviBexImports.PowerOffSystem();
                    }

                    Cursor.Current = Cursors.Default;
                    // Switching the text to Retry also switches what mMenuItemCancel_Click does on
                    // the next press.
                    mCancelButton.Text = Resources.GetString("B.Retry");
                    // Retry is enabled only when the session reports that the product update is
                    // not cancellable.
                    if (eventListener.Session().ProductUpdateCancellable()) {
                        mCancelButton.Enabled = false;
                    } else {
                        mCancelButton.Enabled = true;
                    }

                    // The Cancel image goes on the label of the step that was running; with
                    // banner_progress at None, no label changes.
                    switch (banner_progress) {
                        case UpdateState.Check:
                            notransferLabel.BackgroundImage = CustomButton.Cancel();
                            notransferLabel.Font = normalFont;
                            break;

                        case UpdateState.Download:
                        case UpdateState.Verify:
                            transferLabel.BackgroundImage = CustomButton.Cancel();
                            transferLabel.Font = normalFont;
                            break;

                        case UpdateState.Install:
                        case UpdateState.Reboot:
                            finalActionLabel.BackgroundImage = CustomButton.Cancel();
                            finalActionLabel.Font = normalFont;
                            break;
                    }

                    break;
                case UpdatePhase.Failed:
                    if (eventListener.IsAborted()) {
                        JalviBexImports.PowerOffSystem();
                    }

                    Cursor.Current = Cursors.Default;
                    // Unlike Aborted, Retry is always available after a failure.
                    mCancelButton.Text = Resources.GetString("B.Retry");
                    mCancelButton.Enabled = true;

                    // Same step-to-label mapping as Aborted, with the Error image instead.
                    switch (banner_progress) {
                        case UpdateState.Check:
                            notransferLabel.BackgroundImage = CustomButton.Error();
                            notransferLabel.Font = normalFont;
                            break;

                        case UpdateState.Download:
                        case UpdateState.Verify:
                            transferLabel.BackgroundImage = CustomButton.Error();
                            transferLabel.Font = normalFont;
                            break;

                        case UpdateState.Install:
                        case UpdateState.Reboot:
                            finalActionLabel.BackgroundImage = CustomButton.Error();
                            finalActionLabel.Font = normalFont;
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        public UpdateState GetState() {
            return banner_progress;
        }

        /// <summary>
        /// Moves the highlight by first closing the previous step's label (normal font, cross
        /// image), then storing the new step and marking its label as current (bold, delta). For
        /// example, Check then Download crosses notransferLabel and bolds transferLabel. Download
        /// then Verify closes and reopens the same transferLabel, so it stays current while the bar
        /// goes back to 0.
        /// </summary>
        public void SetState(UpdateState state) {
            // Skipped on the first call and after Reset, when there is no previous step to close.
            if (banner_progress != UpdateState.None) {
                switch (banner_progress) {
                    case UpdateState.Check:
                        notransferLabel.Font = normalFont;
                        notransferLabel.BackgroundImage = CustomButton.Cross();
                        break;

                    case UpdateState.Download:
                        if (mProgressBar.Value != 0) {
                            mProgressBar.Value = 0;
                        }
                        // When a reboot is needed, the transfer label keeps its current look and
                        // the bar stays visible.
                        if (!eventListener.Session().RebootNeeded()) {
                            transferLabel.Font = normalFont;
                            transferLabel.BackgroundImage = CustomButton.Cross();
                            mProgressBar.Visible = false;
                        }
                        break;

                    case UpdateState.Verify:
                        transferLabel.Font = normalFont;
                        transferLabel.BackgroundImage = CustomButton.Cross();
                        mProgressBar.Visible = false;
                        if (mProgressBar.Value != 0) {
                            mProgressBar.Value = 0;
                        }
                        break;

                    case UpdateState.Reboot:
                        // Reboot is marked done only when the session has no next step.
                        if (!eventListener.Session().NextStep()) {
                            finalActionLabel.Font = normalFont;
                            finalActionLabel.BackgroundImage = CustomButton.Cross();
                        }
                        break;

                    case UpdateState.Install:
                        finalActionLabel.Font = normalFont;
                        finalActionLabel.BackgroundImage = CustomButton.Cross();
                        break;

                    default:
                        break;
                }
            }
            banner_progress = state;

            switch (banner_progress) {
                case UpdateState.Check:
                    notransferLabel.Font = boldFont;
                    notransferLabel.BackgroundImage = CustomButton.Delta();
                    break;

                case UpdateState.Download:
                case UpdateState.Verify:
                    mProgressBar.Visible = true;
                    transferLabel.Font = boldFont;
                    transferLabel.BackgroundImage = CustomButton.Delta();
                    break;

                // Cancel is disabled once Install or Reboot begins; a later ApplyPhase or Reset
                // can enable it again.
                case UpdateState.Install:
                case UpdateState.Reboot:
                    mCancelButton.Enabled = false;
                    finalActionLabel.Font = boldFont;
                    finalActionLabel.BackgroundImage = CustomButton.Delta();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the controls, then localizes and lays them out. InitializeResources and
        /// InitializeTexts overwrite the placeholder texts set in InitializeComponent, so they must
        /// run after it.
        /// </summary>
        public UpdateForm(UpdaterUI eventListener) {
            caption = Resources.GetString("ApplicationTitle");
            boldFont = new Font("Nina", 10f, FontStyle.Bold);
            normalFont = new Font("Nina", 10f, FontStyle.Regular);
            updateString = Resources.GetString("F.Update.Update");
            this.eventListener = null;
            banner_progress = UpdateState.None;
            totalnumberoffilestodownload = 0;
            totalsizeoffilestodownload = 0;
            windowHandle = IntPtr.Zero;
            closeAllowed = false;

            InitializeComponent();
            InitializeResources();
            InitializeTexts();
            InitializeControls();
            CopyLegalnoticeFile();
            this.eventListener = eventListener;
            // updateString is readonly, so swapping in the activation title can only happen here
            // in the constructor.
            if (eventListener.IsActivation()) {
                updateString = Resources.GetString("F.Update.ProductActivation");
            }
            // The header panel draws its own framed caption through UpdateHeader_Paint.
            _updateHeader.Paint += new PaintEventHandler(UpdateHeader_Paint);
        }

        /// <summary>
        /// Runs the whole update on the thread started by Main. Any exception ends it with a
        /// message box showing the full exception text, after which the thread finishes.
        /// </summary>
        static void UpdateThreadFunc(string[] commandlineargs) {
            try {
                UpdaterUI updateUI = new UpdaterUI();
                updateUI.ExecuteUpdate(commandlineargs);
            } catch (Exception e) {
                MessageBox.Show(e.ToString(), "Update");
            }
        }

        /// <summary>
        /// The updater's entry point: the whole update, window and form included, runs on its own
        /// thread, and the process ends when that thread does.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            Thread updateThread = new Thread(delegate() { UpdateThreadFunc(args); });
            // The apartment state has to be set before Start, and a form needs a single-threaded
            // apartment.
            updateThread.SetApartmentState(ApartmentState.STA);
            updateThread.Start();
            updateThread.Join();
        }

        /// <summary>
        /// Shows the dialog for the given choice and returns after it closes; None and Cancel do
        /// nothing.
        /// </summary>
        public void PromptRestart(RestartChoice restartChoice) {
            string message = String.Empty;
            DialogResult dialogResult;

            switch (restartChoice) {
                case RestartChoice.RestartRequired:
                    message = Resources.GetString("M.ConfirmDeviceRestart.Msg") + " " + Resources.GetString("M.ConfirmDeviceRestart.Question");

                    dialogResult = MessageBox.Show(message, caption,  MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    // On Yes, a Reboot value of 1 is written under the host's registry path and
                    // the root key is flushed, before KernelIoControl is issued with
                    // KernelIo.IoControlCode and no buffers. On No, nothing else happens.
                    if (dialogResult == DialogResult.Yes) {
                        RegistryStore.SetValue(
                                RegistryStore.RootKey, HostContext.GetRegistryPath(), "Reboot", 1);

                        RegistryStore.Flush(RegistryStore.RootKey);

                        KernelIo.KernelIoControl(KernelIo.IoControlCode, IntPtr.Zero, 0, IntPtr.Zero, 0, IntPtr.Zero);
                    }
                    break;

                case RestartChoice.SubscriptionTransferred:
                    MessageBox.Show(Resources.GetString("N.SubscriptionTransferred"), caption,  MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    break;

                default:
                    break;
            }
        }

        public void NotifyRestart(RestartChoice restartChoice) {
        }

        public void OnClosing() {
        }
 
        /// <summary>
        /// Drops the wait cursor while the modal Yes/No box is shown and puts it back afterwards.
        /// The box title is this form's caption field, not the parameter of the same name, and the
        /// foreground flag is not read. Returns true only on Yes.
        /// </summary>
        public bool ConfirmMessage(String message, String caption, bool currentlyInForeground) {
            bool activeCursor = false;
            if (Cursor.Current == Cursors.WaitCursor) {
                activeCursor = true;
                Cursor.Current = Cursors.Default;
            }

            DialogResult dialogResult = MessageBox.Show(message, this.caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);

            if (activeCursor) {
                Cursor.Current = Cursors.WaitCursor;
            }

            if (dialogResult == DialogResult.Yes) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Turns the timer off first so that Reset runs only once per enable.
        /// </summary>
        private void ResetTimerTick(object sender, EventArgs e) {
            resetTimer.Enabled = false;
            Reset();
        }

        /// <summary>
        /// Returns the form to its idle look: blank step images, default colors, an enabled Cancel
        /// with its Cancel text, an empty 40-unit status label and no current step. It then calls
        /// the listener's ResetScan.
        /// </summary>
        private void Reset() {
            banner_progress = UpdateState.None;
            transferLabel.ForeColor = SystemColors.WindowText;
            finalActionLabel.ForeColor = SystemColors.WindowText;
            notransferLabel.BackgroundImage = CustomButton.Blank();
            transferLabel.BackgroundImage = CustomButton.Blank();
            finalActionLabel.BackgroundImage = CustomButton.Blank();
            mCancelButton.Text = Resources.GetString("B.Cancel");
            mCancelButton.Enabled = true;
            statusLabel.Text = "";
            statusLabel.Height = GraphicalUtilities.ScaleY(40);

            eventListener.ResetScan();
        }

        /// <summary>
        /// Acts on the button's current text, compared with the localized strings. Cancel disables
        /// the button and calls the session's DoCancel(true). Retry, set by ApplyPhase after an
        /// abort or failure, disables Done and calls Reset. Any other text does nothing.
        /// </summary>
        private void mMenuItemCancel_Click(object sender, EventArgs e) {
            if (mCancelButton.Text == Resources.GetString("B.Cancel")) {
                Cursor.Current = Cursors.WaitCursor;
                mCancelButton.Enabled = false;
                eventListener.Session().DoCancel(true);
            } else if (mCancelButton.Text == Resources.GetString("B.Retry")) {
                mDoneButton.Enabled = false;
                Reset();
            }
        }

        /// <summary>
        /// Draws the Status frame and its caption around the three step labels.
        /// </summary>
        private void UpdateHeader_Paint(object sender, PaintEventArgs e) {
            Panel _updateHeader = (Panel) sender;
            
            Rectangle rectangle = _updateHeader.ClientRectangle;
            // Shrinking by one pixel keeps the frame's right and bottom edges inside the panel,
            // whose last visible pixel is at Width - 1.
            rectangle.Width -= 1;
            rectangle.Height -= 1;

            GraphicalUtilities.DrawFrameWithCaption(e.Graphics, rectangle, Resources.GetString("F.Update.Status"), Color.Black, boldFont);
            return;
        }

        /// <summary>
        /// closeAllowed must be set before Close, since UpdateForm_Closing cancels any close
        /// without it.
        /// </summary>
        private void DoneButtonClick(object sender, EventArgs e) {
            closeAllowed = true;
            Close();
        }

        private void UpdateForm_Paint(object sender, PaintEventArgs e) {
            DisplayHelper.DrawTitle(e.Graphics, updateString);
        }

        /// <summary>
        /// Only a close started by Done goes through. It calls RemoveUpdateUI(null) on the
        /// listener, runs OnClosing, then calls JalviBexImports.PowerOffSystem. Every other close
        /// request is cancelled.
        /// </summary>
        private void UpdateForm_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            if (closeAllowed) {
                eventListener.RemoveUpdateUI(null);
                OnClosing();
                JalviBexImports.PowerOffSystem();
            } else {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Replaces the empty menu texts from InitializeComponent; mMenuItemCancel_Click later
        /// compares against the same B.Cancel string.
        /// </summary>
        private void InitializeResources() {
            mDoneButton.Text = Resources.GetString("SP.Done");
            mCancelButton.Text = Resources.GetString("B.Cancel");
        }

        /// <summary>
        /// Overrides the Anti-Virus window text set in InitializeComponent with the localized
        /// caption.
        /// </summary>
        private void InitializeTexts() {
            this.Text = caption;
            transferLabel.Text = Resources.GetString("F.Update.DownloadUpdates");
            notransferLabel.Text = Resources.GetString("F.Update.CheckForUpdates");
            finalActionLabel.Text = Resources.GetString("F.Update.InstallUpdates");
        }

        /// <summary>
        /// Copies the license terms file from the temp folder into the install folder, overwriting
        /// any existing copy. Every exception is caught and ignored, so construction continues
        /// without the copy.
        /// </summary>
        private void CopyLegalnoticeFile() {
            try {
                File.Copy(Path.GetTempPath() + "\\" + AppPaths.GetLicenseTermsFileName(), AppPaths.GetInstallFolder() + "\\" + AppPaths.GetLicenseTermsFileName(), true);
            } catch (System.Exception) {
            }
        }

        private void InitializeControls() {
            // Sizes and positions go through ScaleX and ScaleY so the layout scales
            // to the device's screen.
            finalActionLabel.Location = new Point(GraphicalUtilities.ScaleX(8), GraphicalUtilities.ScaleY(58));
            finalActionLabel.Size = new Size(GraphicalUtilities.ScaleX(156), GraphicalUtilities.ScaleY(18));
            // The three labels use the header panel's coordinates and are stacked 20 units apart,
            // at Y 18, 38 and 58.
            transferLabel.Location = new Point(GraphicalUtilities.ScaleX(8), GraphicalUtilities.ScaleY(38));
            transferLabel.Size = new Size(GraphicalUtilities.ScaleX(156), GraphicalUtilities.ScaleY(18));
            notransferLabel.Location = new Point(GraphicalUtilities.ScaleX(8), GraphicalUtilities.ScaleY(18));
            notransferLabel.Size = new Size(GraphicalUtilities.ScaleX(156), GraphicalUtilities.ScaleY(18));

            mProgressBar.Location = new Point(GraphicalUtilities.ScaleX(8), GraphicalUtilities.ScaleY(160));
            mProgressBar.Size = new Size(GraphicalUtilities.ScaleX(156), GraphicalUtilities.ScaleY(18));
            // The header spans Y 38 to 118 and the status label 120 to 160, and the bar starts at
            // 160, right below the status label.
            _updateHeader.Location = new Point(GraphicalUtilities.ScaleX(4), GraphicalUtilities.ScaleY(38));
            _updateHeader.Size = new Size(GraphicalUtilities.ScaleX(168), GraphicalUtilities.ScaleY(80));

            statusLabel.Location = new Point(GraphicalUtilities.ScaleX(4), GraphicalUtilities.ScaleY(120));
            statusLabel.Size = new Size(GraphicalUtilities.ScaleX(168), GraphicalUtilities.ScaleY(40));
        }
        
        /// <summary>
        /// Creates the controls, nests the three step labels in the header panel, and wires the
        /// menu, timer, Closing and Paint handlers. Done starts disabled until ApplyPhase enables
        /// it, and the bar starts hidden until SetState shows it.
        /// </summary>
        private void InitializeComponent() {
            this._updateHeader = new System.Windows.Forms.Panel();
            this.finalActionLabel = new Lib.JalviBexStatusLabel();
            this.transferLabel = new Lib.JalviBexStatusLabel();
            this.notransferLabel = new Lib.JalviBexStatusLabel();
            this.mProgressBar = new System.Windows.Forms.ProgressBar();
            this.statusLabel = new System.Windows.Forms.Label();
            this.mMenu = new System.Windows.Forms.MainMenu();
            this.mDoneButton = new System.Windows.Forms.MenuItem();
            this.mCancelButton = new System.Windows.Forms.MenuItem();
            this.resetTimer = new System.Windows.Forms.Timer();
            this._updateHeader.Controls.Add(this.finalActionLabel);
            this._updateHeader.Controls.Add(this.transferLabel);
            this._updateHeader.Controls.Add(this.notransferLabel);
            this.finalActionLabel.Font = new Font("Nina", 10f, FontStyle.Regular);
            this.finalActionLabel.ForeColor = SystemColors.WindowText;
            this.finalActionLabel.BackColor = Color.Empty;
            this.finalActionLabel.Status = Lib.JalviBexStatusLabel.StatusType.NotChecked;
            this.transferLabel.Font = new Font("Nina", 10f, FontStyle.Regular);
            this.transferLabel.ForeColor = SystemColors.WindowText;
            this.transferLabel.BackColor = Color.Empty;
            this.transferLabel.Status = Lib.JalviBexStatusLabel.StatusType.NotChecked;
            this.notransferLabel.Font = new Font("Nina", 10f, FontStyle.Regular);
            this.notransferLabel.ForeColor = SystemColors.WindowText;
            this.notransferLabel.BackColor = Color.Empty;
            this.notransferLabel.Status = Lib.JalviBexStatusLabel.StatusType.NotChecked;
            this.mProgressBar.Visible = false;
            this.statusLabel.Font = new Font("Nina", 10f, FontStyle.Regular);
            this.statusLabel.ForeColor = SystemColors.WindowText;
            this.mMenu.MenuItems.Add(this.mDoneButton);
            this.mMenu.MenuItems.Add(this.mCancelButton);
            this.mDoneButton.Enabled = false;
            this.mDoneButton.Text = "";
            this.mDoneButton.Click += new EventHandler(this.DoneButtonClick);
            this.mCancelButton.Text = "";
            this.mCancelButton.Click += new EventHandler(this.mMenuItemCancel_Click);
            this.resetTimer.Enabled = true;
            this.resetTimer.Interval = 500;
            this.resetTimer.Tick += new EventHandler(this.ResetTimerTick);
            this.Controls.Add(this._updateHeader);
            this.Controls.Add(this.mProgressBar);
            this.Controls.Add(this.statusLabel);
            this.Menu = this.mMenu;
            this.Text = @"Anti-Virus";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UpdateForm_Closing);
            this.Paint += new PaintEventHandler(this.UpdateForm_Paint);
        }
    }
}
