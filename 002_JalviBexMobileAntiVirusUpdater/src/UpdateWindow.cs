/*
 * A hidden message window that runs one update pass and reports to another application's window,
 * which it finds by title. RunUpdate resets the per-run flags and then runs step objects in order,
 * each constructed with this window. It decides which later steps run from the installClient,
 * downloadSignatures and Expired flags, which are exposed as settable properties, and from the
 * parsed UpdateInfo. Between steps it reads CancelRequested, which may stop to ask the user to
 * confirm, and it drives the ProgressReporter's state and restart notifications. The outcome
 * reaches the target through posted messages, replies come back through WndProc, and the finally
 * block releases any open cell connection.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using Device;
using StreamEncryption;
using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	public class UpdateWindow : MessageWindow
	{
		// Fields
		private bool shuttingDown;
		/// <summary>
		/// Set from outside through SettingsChanged. At the end of a run it decides whether 0x407
		/// is posted or, after a client install, whether the activation flag is written.
		/// </summary>
		private bool settingsChanged;
		private IUpdateView statusView;
		private IUpdateHost host;
		private ProgressReporter progress;
		private UpdateInfo info;
		private DeviceInfo deviceInfo;
		private string windowName;
		/// <summary>
		/// Connect fills this handle and Disconnect releases it. RunUpdate resets it to zero at the
		/// start of each run.
		/// </summary>
		private IntPtr connection;
		private bool connected;
		private bool newClientAvailable;
		private bool expired;
		/// <summary>
		/// Set by WndProc when message 0x408 arrives, with WParam stored as the value. RunUpdate
		/// clears both fields at the start of a run.
		/// </summary>
		private bool replyReceived;
		private int replyValue;
		private bool installClient;
		private bool downloadSignatures;
		/// <summary>
		/// cancelRequested holds a raw request that is not yet confirmed. cancelled and failed
		/// record how the current run ended and choose the branch the finally block takes.
		/// </summary>
		private bool cancelRequested;
		private bool cancelled;
		private bool failed;
		private IntPtr targetWindow;
		private IntPtr processHandle;
		private string targetWindowName;

		// Nested Types
		public class UpdateCancelledException : Exception
		{
			// Methods
			public UpdateCancelledException()
			{
			}
		}

		// Methods
		public UpdateWindow(IUpdateHost host, IUpdateView statusView, string targetWindowName, string windowName)
		{			
			this.targetWindowName = null;			
			this.progress = null;
			this.settingsChanged = false;			
			this.host = null;
			this.statusView = null;

			this.WindowName = windowName;			
			this.host = host;			
			this.statusView = statusView;
			this.progress = new ProgressReporter(this);
			// Setting TargetWindowName looks the window up immediately. If no window has that
			// title yet, TargetWindow stays zero and Dispatch drops every message.
			this.TargetWindowName = targetWindowName;			
			this.info = new UpdateInfo();
		}

		/// <summary>
		/// Post queues the message with PostMessage and returns at once, while Send uses
		/// SendMessage and waits until the target has handled it.
		/// </summary>
		public void Post(int message)
		{
			this.Dispatch(message, false, 0, 0);
		}

		public void Post(int message, uint wParam, uint lParam)
		{
			this.Dispatch(message, false, wParam, lParam);
		}

		public void Send(int message)
		{
			this.Dispatch(message, true, 0, 0);
		}

		public void Connect()
		{
			Guid destination = CellConnection.ConnectionId;			
			CellConnection.ConnectionInfo options = new CellConnection.ConnectionInfo();
			// The structure size is taken from Marshal.SizeOf so that it matches the marshalled
			// layout passed to the native call.
			options.Size = (uint) Marshal.SizeOf(options);
			options.Params = 1;
			options.Flags = 1;
			options.Priority = CellConnection.PriorityUserInteractive;
			options.Exclusive = 0;
			options.Disabled = 0;
			options.DestinationNetwork = destination;
			options.WindowHandle = IntPtr.Zero;
			options.Message = 0;
			options.LParam = IntPtr.Zero;
			options.MaxCost = 0;
			options.MinReceiveBandwidth = 0;
			options.MaxConnectionLatency = 0;

			uint status = 0;
			uint timeoutSeconds = 90;

			// The timeout is passed in milliseconds: 0x3e8 (1000) times 90 gives 90000.
			int result = CellConnection.ConnMgrEstablishConnectionSync(ref options, ref this.connection, 0x3e8 * timeoutSeconds, ref status);
			if (result != 0)
			{
				throw new Exception(Resources.GetString("M.Error.ConnectionError"));
			}
			// A zero result with any status other than connected still throws below. After a
			// normal return, connected is therefore always true.
			if (status == CellConnection.StatusConnected)
			{
				this.connected = true;
			}
			
			if (!this.connected)
			{				
				throw new Exception(Resources.GetString("M.Error.ConnectionError"));			
			}
		}


		private void Disconnect()
		{
			// Called only from RunUpdate's finally block, and only when Connect succeeded.
			CellConnection.ConnMgrReleaseConnection(this.connection, 0);
			return;
		}

		public void RunUpdate()
		{
			// Each per-run flag is reset so that a reused window starts clean. cancelRequested is
			// not reset, so a request made before this call is seen at the first check.
			this.connection = IntPtr.Zero;			
			this.connected = false;
			this.replyReceived = false;			
			this.expired = false;
			this.replyValue = 0;
			this.installClient = false;
			this.downloadSignatures = false;
			this.failed = false;
			this.cancelled = false;

			this.NewClientAvailable = false;

			// A confirmed cancel in an earlier run leaves the reporter paused, so it is unpaused
			// here.
			this.Progress.SetPaused(false);
			this.settingsChanged = false;				
			this.shuttingDown = false;					
			
			try
			{

			// Start activation
			if(this.host.IsInteractive())
			{
				this.Progress.NotifyRestart(RestartChoice.None);
			}

			// Check if cancelled
			if(this.CancelRequested)
			{
				throw new UpdateCancelledException();
			}
			
			// Connect
			this.Progress.SetState(UpdateState.Check);
			
			// Every decision flag was reset to false above. Only this step can change them before
			// the checks that follow.
			new VerifyStateStep(this).Run();

		
			// Is a new client available to offer
			bool offerNewClient = false;
			// offerNewClient means a newer client exists, installing is not yet decided, and the host is not
			// interactive. The user is asked after the licence check.
			if(!this.installClient && this.newClientAvailable && !this.Host.IsInteractive())
			{
				offerNewClient = true;
			}

			// Check if expired or exists
			if((!this.installClient && !this.downloadSignatures && !this.host.IsActivation()) && !offerNewClient)
			{
				/* Check if expired */
				if(this.Expired)
				{
					throw new Exception(Resources.GetString("M.Error.SubscriptionExpired"));
				}

				/* Stop activation */
				if(this.host.IsInteractive())
				{
					this.Progress.NotifyRestart(RestartChoice.None,true);
				}
				// With nothing to install or download, no activation and no client to offer, the
				// run ends here after the expiry check. The finally block still runs and posts
				// 0x401 with updated set to 0.
				return;
			}

			/* Check if cancelled */
			if(this.CancelRequested)
			{
				throw new UpdateCancelledException();
			}
		
			// Are updates available
			new LicenseCheckStep(this).Run();		
		
			// Check if expired			
			if(this.Expired)
			{
				throw new Exception(Resources.GetString("M.Error.SubscriptionExpired"));
			}

			/* Cancel? */
			if(this.CancelRequested)
			{
				throw new UpdateCancelledException(); 
			}

			// Ask for confirmation for downloading new client
			if(offerNewClient)
			{			
				// A SoftwareSize of "2097152" is shown as 2048 KB. Non-numeric text makes
				// Convert.ToInt32 throw, and the run then fails.
				string question = String.Format( Resources.GetString("F.Update.NewSoftwareAvailable.Message"), (Convert.ToInt32(this.Info.SoftwareSize)/1024) ) + Resources.GetString("F.Update.NewSoftwareAvailable.Question");
				
				if(this.Progress.Confirm(question, Resources.GetString("M.ConfirmDownload"), false))
				{					
					this.installClient = true;
				}
			}

			// Installing a client always implies a signature download. DownloadStep therefore runs
			// before InstallStep, and FinishStep runs at the end.
			if(this.installClient)
			{
				this.downloadSignatures = true;								
			}

			// Download new signatures			
			this.Progress.SetStatusText("");
			if(this.downloadSignatures)
			{
				/* Start download */
				if(this.host.IsInteractive())
				{
					this.Progress.NotifyRestart(RestartChoice.None,true);
					this.Progress.NotifyRestart(RestartChoice.Cancel);
				}
				this.Progress.SetState(UpdateState.Download);			
				new DownloadStep(this).Run();
			}

			/* Check if cancelled */
			if(this.CancelRequested)
			{
				throw new UpdateCancelledException();
			}

			if(this.installClient)
			{
				/* Start download */
				if(this.host.IsInteractive() && !this.downloadSignatures)
				{
					this.Progress.NotifyRestart(RestartChoice.None,true);
					this.Progress.NotifyRestart(RestartChoice.Cancel);
				}
				this.Progress.SetState(UpdateState.Verify);				
				new InstallStep(this).Run();
			}


			/* Stop download */
			if(this.host.IsInteractive())
			{
				if(this.downloadSignatures || this.installClient)
				{
					this.Progress.NotifyRestart(RestartChoice.Cancel,true);
				}
			}
			
			/* Check if cancelled */
			if(this.CancelRequested)
			{
				throw new UpdateCancelledException();
			}

			// Install client silently			
			if(this.installClient)
			{		
				this.Progress.SetState(UpdateState.Reboot);
				new ApplyUpdateStep(this).Run();							
			}

			//  Save version number if signatures were downloaded
			if(this.downloadSignatures)
			{
				this.Progress.SetState(UpdateState.Install);
				new FinishStep(this).Run();
			}
			
			this.Progress.SetStatusText("");

			/* Stop updating */
			if(this.host.IsInteractive() && !this.downloadSignatures && !this.installClient)
			{				
				this.Progress.NotifyRestart(RestartChoice.None,true);
			}

			} catch(UpdateCancelledException) { 								
				// A confirmed cancel posts 0x402 and marks the run as cancelled, which the finally
				// block then reports.
				this.Post(0x402);
				this.Progress.SetStatusText(Resources.GetString("F.Update.OperationCancelled"));
				this.cancelled = true;
			} catch(Exception excp) { 
				
				int showErrors = 0;
				if(this.host.IsInteractive()) showErrors = 1; // if called from icon, show errors!
				
				// wParam is 1 when the host is interactive and 0 otherwise. The exception text
				// becomes the status line.
				this.Post(0x403, (uint)showErrors, 0);			
				this.Progress.SetStatusText(excp.Message);
				this.failed = true;
			} finally {
				// This block also runs after the early return above. The connection is released
				// whenever Connect succeeded, whatever the outcome.
				if(this.connected)
				{
					this.Disconnect();
				}

				/* Stop */
				if(this.cancelled || this.failed)
				{
					if(this.host.IsInteractive())
					{
						if(this.downloadSignatures || this.installClient)
						{
							this.Progress.NotifyRestart(RestartChoice.Cancel,true);
						} else
						{
							this.Progress.NotifyRestart(RestartChoice.None,true);
						}
					}

					// save updated time, force ui refresh
					if(this.settingsChanged)
					{
						this.Post(0x407);
					}


					if(this.cancelled)
					{
						// Each of the two outcome flags selects its own phase. Only one of them
						// can be set, because a run ends through at most one catch.
						this.Progress.ApplyPhase(UpdatePhase.Failed);
					} else if(this.failed)
					{
						this.Progress.ApplyPhase(UpdatePhase.Aborted);
					}
				}
				
				if(!this.failed && !this.cancelled)
				{
					// done
					if(this.installClient)
					{					
						// Save activation flag
						if(this.settingsChanged)
						{
							// The activation flag is written only when settings changed during the
							// run. The update time is written after every successful client
							// install, as universal time in invariant-culture text.
							RegistryStore.SetValue(RegistryStore.RootKey, "Software\\F-Secure\\Anti-Virus", "ActivationDone", 1);							
							RegistryStore.Flush(RegistryStore.RootKey);
						}

						// Save update time
						RegistryStore.SetValue(RegistryStore.RootKey, "Software\\F-Secure\\Anti-Virus", "LastUpdateDate", ( System.DateTime.Now.ToUniversalTime() ).ToString(System.Globalization.CultureInfo.InvariantCulture));
						RegistryStore.Flush(RegistryStore.RootKey);
					} else
					{
						if(this.settingsChanged)
						{
							// Without a client install, changed settings are reported by posting
							// 0x407, just as on failure.
							this.Post(0x407);
						}
					}

					uint updated;
					// updated tells the target whether anything was downloaded or installed. wParam
					// tells it whether this run was an activation.
					if(this.downloadSignatures || this.installClient)
					{
						updated = 1;
					} else
					{
						updated = 0;
					}										

					// Save updated time, force ui refresh
					if(this.host.IsActivation())
					{
						// An activation that only downloaded signatures, for example, posts 0x401
						// with wParam 1 and lParam 1.
						this.Post(0x401,1,updated);						
					} else
					{
						this.Post(0x401,0,updated);
					}
					
					/* Done */
					this.Progress.SetState(UpdateState.None);
					this.Progress.ApplyPhase(UpdatePhase.Completed);
				}				
			} 
		}

		// Handle messages from main or update thread
		protected override void WndProc(ref Message msgin)
		{
			// 0x409 asks the host to show itself, and 0x408 carries a reply in WParam. Every
			// message, handled or not, still reaches the base handler.
			switch(msgin.Msg)
			{
			case 0x409:
				this.host.OnShowRequested();
				break;

			case 0x408:
				this.replyValue = (int) msgin.WParam;
				this.replyReceived = true;
				break;
			}

			base.WndProc(ref msgin);
		}

		private void Dispatch(int message, bool send, uint wParam, uint lParam)
		{
			/* If we are shuttind down, do not send messages or - We have not been initialized yet */
			if(this.shuttingDown || this.TargetWindow == IntPtr.Zero)
			{
				return;
			}
			if(!send)
			{
				Winuser.PostMessage(this.TargetWindow, (uint)message, wParam, lParam);
			}
			else
			{																	
				Winuser.SendMessage(this.TargetWindow, (uint)message, wParam, lParam);
			}
		}
		

		public string WindowName
		{
			get
			{			
				return(this.windowName);
			}
			set
			{
				// Changing the name also retitles the native window through base.Hwnd, so the
				// stored name and the title stay equal.
				Winuser.SetWindowText(base.Hwnd, value);
				this.windowName = value;
			}
		}				

		public bool ShuttingDown
		{
			set
			{
				this.shuttingDown = value;
			}
		}		

		public bool SettingsChanged
		{
			set
			{
				this.settingsChanged = value;
			}
		}		

		public bool NewClientAvailable
		{
			get
			{
				return(this.newClientAvailable);
			}
			set
			{
				this.newClientAvailable = value;
			}
		}
		
		public UpdateInfo Info
		{
			get
			{
				return(this.info);
			}
		}		
		
		public bool Expired
		{
			get
			{
				return(this.expired);
			}
			set
			{
				this.expired = value;
			}
		}
				
		public string TargetWindowName
		{
			set
			{			
				this.targetWindowName = value;				

				// Each assignment searches again by title only. The process handle from the
				// previous assignment is closed before the new one is opened.
				this.targetWindow = Winuser.FindWindow(null, value);
				uint processId = 0;
				Winuser.GetWindowThreadProcessId(this.targetWindow, ref processId);			
				if (this.processHandle != IntPtr.Zero) Winbase.CloseHandle(this.processHandle);
				this.processHandle = Winbase.OpenProcess(0, false, processId);			
			}
			get
			{			
				return this.targetWindowName;
			}
		}

		public DeviceInfo DeviceInfo
		{
			get
			{
				// The device information is read on first use and cached. On a failed read or an
				// empty DeviceId the cache is cleared before throwing, so the next access reads
				// again.
				if (this.deviceInfo == null)
				{
					this.deviceInfo = new DeviceInfo();
					if (!this.deviceInfo.ReadDeviceInfo() || this.deviceInfo.DeviceId == "")
					{
						this.deviceInfo = null; 				
						throw new Exception(Resources.GetString("M.Error.UnableToGetDeviceInformation"));		
					}
				}
				return(this.deviceInfo);
			}
		}		

		public IntPtr ProcessHandle
		{
			get
			{
				return(this.processHandle);
			}
		}

		public IntPtr TargetWindow
		{
			get
			{
				return(this.targetWindow);
			}
		}

		public bool CancelRequested
		{
			get
			{
				// Reading this property consumes a pending request, pauses progress and asks the
				// user to confirm, with wording chosen by IsActivation. If the user declines,
				// progress resumes, the Cancelled phase is applied and false is returned. If the
				// user confirms, progress stays paused and RunUpdate throws. Later reads return
				// false until the setter is called again.
				bool cancelConfirmed = false;
				if(this.cancelRequested)
				{
					cancelConfirmed = true;
					this.cancelRequested = false;
					this.Progress.SetPaused(true);
					if(this.host.IsActivation())
					{
						if(!this.Progress.Confirm(Resources.GetString("M.CancelProductActivation"), Resources.GetString("M.ConfirmCancel.Caption"), true))
						{
							cancelConfirmed = false;
						}
					} else
					{
						if(!this.Progress.Confirm(Resources.GetString("M.CancelUpdate"), Resources.GetString("M.ConfirmCancel.Caption"), true))
						{
							cancelConfirmed = false;
						}
					}
					if(!cancelConfirmed)
					{
						this.Progress.SetPaused(false);
						this.Progress.ApplyPhase(UpdatePhase.Cancelled);
					}
				}
				return(cancelConfirmed);
			}
			set
			{
				this.cancelRequested = value;
			}
		}
		
		public bool DownloadSignatures
		{
			get
			{
				return(this.downloadSignatures);
			}
			set
			{
				this.downloadSignatures = value;
			}
		}

		public bool InstallClient
		{
			get
			{
				return(this.installClient);
			}
			set
			{
				this.installClient = value;
			}
		}

		public ProgressReporter Progress
		{
			get
			{
				return(this.progress);
			}
		}		

		public IUpdateView StatusView
		{
			get
			{
				return(this.statusView);
			}
		}

		public IUpdateHost Host
		{
			get
			{
				return(this.host);
			}
		}
				
		public bool ReplyReceived
		{
			get
			{
				// Set only by WndProc on message 0x408 and cleared at the start of each run.
				return(this.replyReceived);
			}
		}

		public int ReplyValue
		{
			get
			{
				return(this.replyValue);
			}
		}
	}
}
