/*
 * Holds the data for one detected infection and turns it into a notification view. The kind and
 * confirmed state together choose the message box buttons and icon. Start marks the alert as
 * running and opens the notification view with the icon, buttons, file name, threat name and a
 * scan callback; Stop clears the running flag and closes that view. Progress reported through the
 * callback is passed on to the registered ProgressHandler delegates. The detection time is kept in
 * UTC, and alerts sort by that time.
 */
namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using System.Windows.Forms;
	using Device;
	
	// Infection alert. Contains information about single file.
	public class InfectionAlert : IScanJob, System.IComparable
	{
		/// <summary>
		/// Multicast delegates changed only through the synchronized add and remove methods below.
		/// </summary>
		private ScanCallback ScanProgressChangedHandler;
		private ProgressHandler ProgressChangedHandler;

		/// <summary>
		/// SetIsConfirmed runs here to give the icon its starting value. SetKind, called later, may
		/// then overwrite it.
		/// </summary>
		public InfectionAlert(System.DateTime detectionTime, bool currentlyInfected)
		{
			this.detectionTime = detectionTime.ToUniversalTime();
			this.SetIsConfirmed(currentlyInfected);
		}

		/// <summary>
		/// MethodImplOptions.Synchronized locks the instance for the whole call, so concurrent adds
		/// and removes do not lose one another's combine or remove.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void AddCallback(ScanCallback handler)
		{
			this.ScanProgressChangedHandler = (ScanCallback) System.Delegate.Combine(this.ScanProgressChangedHandler, handler);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void RemoveCallback(ScanCallback handler)
		{
			this.ScanProgressChangedHandler = (ScanCallback) System.Delegate.Remove(this.ScanProgressChangedHandler, handler);
		}
		
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void AddProgressChanged(ProgressHandler handler)
		{
			this.ProgressChangedHandler = (ProgressHandler) System.Delegate.Combine(this.ProgressChangedHandler, handler);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void RemoveProgressChanged(ProgressHandler handler)
		{
			this.ProgressChangedHandler = (ProgressHandler) System.Delegate.Remove(this.ProgressChangedHandler, handler);
		}
		
		#region Property Go-Set

		public System.DateTime GetDetectionTime()
		{
			// The stored UTC value is converted back to local time on every read.
			return this.detectionTime.ToLocalTime();
		}
		
		public void SetDetectionTime(System.DateTime detectionTime)
		{
			this.detectionTime = detectionTime.ToUniversalTime();
		}

		public ActivityKind GetKind()
		{
			return this.actionState;
		}
		
		/// <summary>
		/// Chooses the buttons and, in some cases, overrides the icon. For the cleaned, deleted and
		/// quarantined kinds, an unconfirmed alert shows a question icon, while a confirmed one
		/// keeps the exclamation icon set by SetIsConfirmed. Calling SetIsConfirmed after this
		/// method resets the icon to exclamation or asterisk.
		/// </summary>
		public void SetKind(ActivityKind actionState)
		{
			this.actionState = actionState;
			switch (actionState)
			{
			    case ActivityKind.Infected:
				    this.buttons = MessageBoxButtons.YesNo;
				    break;
			    case ActivityKind.RealTimeScanCleaned:
			    case ActivityKind.ManualScanCleaned:
			    case ActivityKind.FileSafeCleaned:
			    case ActivityKind.RealTimeScanDeleted:
			    case ActivityKind.ManualScanDeleted:
			    case ActivityKind.FileSafeDeleted:
			    case ActivityKind.RealTimeScanQuarantined:
   			    case ActivityKind.ManualScanQuarantined:
			    case ActivityKind.FileSafeQuarantined:
				    this.buttons = MessageBoxButtons.YesNo;
				    if (!this.GetIsConfirmed())
				    {
					    this.icon = MessageBoxIcon.Question;
				    }
				    break;
			    case ActivityKind.CleanedOnReboot:
				    this.buttons = MessageBoxButtons.YesNo;
				    this.icon = MessageBoxIcon.Hand;
				    break;
			    case ActivityKind.None:
			    default:
				    this.buttons = MessageBoxButtons.OK;
				    if (!this.GetIsConfirmed())
				    {
					    this.icon = MessageBoxIcon.Asterisk;
				    }
				    break;
			}
		}

		
		public bool GetIsConfirmed()
		{
			return this.reportable;
		}
		
		/// <summary>
		/// A confirmed alert gets the exclamation icon and an unconfirmed one gets the asterisk
		/// icon, replacing whatever icon was set before.
		/// </summary>
		public void SetIsConfirmed(bool reportable)
		{
			this.reportable = reportable;
			if (reportable)
				this.icon = MessageBoxIcon.Exclamation;
			else
				this.icon = MessageBoxIcon.Asterisk;
		}
		
		public HostContext GetEngine()
		{
			return this.engine;
		}
		
		public void SetEngine(HostContext engine)
		{
			this.engine = engine;
		}
		
		public uint GetItemId()
		{
			return this.virusId;
		}
		
		public void SetItemId(uint virusId)
		{
			this.virusId = virusId;
		}
		
		public string GetCaption()
		{
			return this.threatName;
		}
		
		public void SetCaption(string threatName)
		{
			this.threatName = threatName;
		}
		
		public bool GetIsRunning()
		{
			return this.isRunning;
		}
		
		public void SetIsRunning(bool isRunning)
		{
			this.isRunning = isRunning;
		}

		public void SetMessage(string fileName)
		{
			this.fileName = fileName;
		}
		
		public string GetMessage()
		{
			return this.fileName;
		}
		#endregion
		/// <summary>
		/// These fields are set through the get and set pairs above. Start packs several of them
		/// into the arguments for the notification view.
		/// </summary>
		private bool isRunning;
		private System.DateTime detectionTime;
		private bool reportable;
		private uint virusId;
		private HostContext engine;
		private string fileName;
		private string threatName;
		private ActivityKind actionState = ActivityKind.None;
		private MessageBoxIcon icon;
		private MessageBoxButtons buttons;
		

		/// <summary>
		/// Assigns the handler field a fresh delegate bound to OnScanProgressChanged, replacing any
		/// callbacks combined earlier through AddCallback. Only that delegate is passed to the
		/// view. The argument order is icon, buttons, file name, threat name, callback. The engine
		/// must be set before this call.
		/// </summary>
		public void Start()
		{
			this.SetIsRunning(true); // Mark as active

			// Create dynamic delegate for progress during scanning 
			this.ScanProgressChangedHandler = new ScanCallback(this.OnScanProgressChanged);
			object[] args = new object[]{icon, buttons, fileName, threatName, this.ScanProgressChangedHandler};
			engine.GetViews().Open(FeatureId.Notification, args);
		}
		
		public void Stop()
		{
			this.SetIsRunning(false); // Mark as inactive
			engine.GetViews().Close(FeatureId.Notification);
		}
		
		#region IComparable implementation (for "IComparable.Sort()")

		/// <summary>
		/// Orders by UTC detection time. A non-InfectionAlert compares as equal.
		/// </summary>
		public int CompareTo(System.Object obj)
		{
			// Both times are UTC, so comparing ticks orders alerts by when they were detected
			// regardless of the local time zone. For example, ticks of 100 against 200 return a
			// negative value, so the first alert sorts earlier.
			if (obj is InfectionAlert)
			{
				return this.detectionTime.Ticks.CompareTo(((InfectionAlert) obj).detectionTime.Ticks);
			}
			else
			{
				return 0;
			}
		}
		#endregion
		
		/// <summary>
		/// Passes the scan result on as a progress value, cast to int, with this alert as the
		/// sender. It does nothing when no progress handlers are registered.
		/// </summary>
		private void OnScanProgressChanged(object sender, StatusEventArgs e)
		{
			if (this.ProgressChangedHandler != null)
				this.ProgressChangedHandler(this, new ProgressEventArgs((int) e.Result));
		}
	}
}
