namespace JalviBex.Mobile.AntiVirus
{
	using System;
	using System.Windows.Forms;
	using Device;
	
	// File Information class. Contains information about single file.
	public class ScheduledScan : IScanJob, System.IComparable
	{
		private ScanCallback ScanProgressChangedHandler;
		private ProgressHandler ScannedHandler;

		/// <summary>
		/// The time is stored in UTC so ordering is not affected by time zone changes. It is
		/// converted back to local time on read.
		/// </summary>
		public ScheduledScan(System.DateTime detectionTime, bool currentlyInfected)
		{
			this.detectionTime = detectionTime.ToUniversalTime();
			this.SetIsConfirmed(currentlyInfected);
		}

		/// <summary>
		/// Synchronized locks on this instance, so adding and removing callbacks from several
		/// threads do not lose delegates.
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
			this.ScannedHandler = (ProgressHandler) System.Delegate.Combine(this.ScannedHandler, handler);
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void RemoveProgressChanged(ProgressHandler handler)
		{
			this.ScannedHandler = (ProgressHandler) System.Delegate.Remove(this.ScannedHandler, handler);
		}
		
		#region Property Go-Set

		public System.DateTime GetScheduledTime()
		{
			return this.detectionTime.ToLocalTime();
		}
		
		public void SetScheduledTime(System.DateTime detectionTime)
		{
			this.detectionTime = detectionTime.ToUniversalTime();
		}

		public ActivityKind GetKind()
		{
			return this.actionState;
		}
		
		/// <summary>
		/// Chooses the message box buttons and icon for the alert. Call it after SetIsConfirmed,
		/// because that call resets the icon.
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
				    // Unconfirmed detections ask a question. Confirmed ones keep the exclamation
				    // icon from SetIsConfirmed.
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
		/// Sets the default icon: exclamation when confirmed, asterisk otherwise. SetKind may then
		/// override it.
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
			return this.md;
		}
		
		public void SetEngine(HostContext md)
		{
			this.md = md;
		}
		
		public uint GetItemId()
		{
			return this.virusId;
		}
		
		public void SetItemId(uint virusId)
		{
			this.virusId = virusId;
		}
		
		public string GetMessage()
		{
			return this.threatName;
		}
		
		public void SetMessage(string threatName)
		{
			this.threatName = threatName;
		}
		
		public bool GetIsRunning()
		{
			return this.isSelected;
		}
		
		public void SetIsRunning(bool isSelected)
		{
			this.isSelected = isSelected;
		}

		public void SetCaption(string fileName)
		{
			this.fileName = fileName;
		}
		
		public string GetCaption()
		{
			return this.fileName;
		}
		#endregion
		private bool isSelected;
		private System.DateTime detectionTime;
		private bool reportable;
		private uint virusId;
		private HostContext md;
		private string fileName;
		private string threatName;
		private ActivityKind actionState = ActivityKind.None;
		private MessageBoxIcon icon;
		private MessageBoxButtons buttons;
		

		/// <summary>
		/// This replaces every registered ScanCallback with this instance's own handler, and passes
		/// it to the notification view. Progress from that view is then forwarded to the
		/// ProgressChanged subscribers.
		/// </summary>
		public void Start()
		{
			this.SetIsRunning(true); // Mark as active

			// Create dynamic delegate for progress during scanning 
			this.ScanProgressChangedHandler = new ScanCallback(this.OnScanProgressChanged);
			object[] args = new object[]{icon, buttons, fileName, threatName, this.ScanProgressChangedHandler};
			md.GetViews().Open(FeatureId.Notification, args);
		}
		
		public void Stop()
		{
			this.SetIsRunning(false); // Mark as inactive
			md.GetViews().Close(FeatureId.Notification);
		}
		
		#region IComparable implementation (for "IComparable.Sort()")

		/// <summary>
		/// Orders by UTC detection time. A non-ScheduledScan compares as equal.
		/// </summary>
		public int CompareTo(System.Object obj)
		{
			ScheduledScan tmpObj;
			if (obj is ScheduledScan)
			{
				tmpObj = (ScheduledScan) obj;
				int Result = this.detectionTime.Ticks.CompareTo(tmpObj.detectionTime.Ticks);
				return Result;
			}
			else
			{
				return 0;
			}
		}
		#endregion
		
		/// <summary>
		/// Progress is truncated to an int before being raised.
		/// </summary>
		private void OnScanProgressChanged(object sender, StatusEventArgs ae)
		{
			if (this.ScannedHandler != null)
				this.ScannedHandler(this, new ProgressEventArgs((int) ae.Result));
		}
	}
}
