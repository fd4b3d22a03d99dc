using System;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The licence as the program stores it and the updater's runs report it: the service state of
	/// the licence server's last reply, once an activation run of the updater (its ActivationDone
	/// value) was granted; nothing else grants one.
	/// </summary>
	public class License : StoredState
	{
		private const string StateValue = "LicenseState";
		private const string ActivationDoneValue = "ActivationDone";
		private const string ExpiryValue = "ExpiryDate";
		private const string ServiceStateValue = "ServiceState";

		/// <summary>
		/// A subscription ending within this many days is shown as expiring soon.
		/// </summary>
		private const int ExpiringSoonDays = 14;

		private Settings settings;

		public License(string path, Settings settings) : base(path)
		{
			this.settings = settings;
		}

		/// <summary>
		/// A cancellation the program stored itself comes first; else, on an activated device, the
		/// state the server last gave (Expired, Valid, Trial or Subscribed); else the product is not
		/// activated.
		/// </summary>
		public LicenseState GetLicenseState()
		{
			uint value = 0;
			if (GetStoredValue(StateValue, ref value) && value == (uint)LicenseState.Resigned)
			{
				return LicenseState.Resigned;
			}
			if (GetStoredValue(ActivationDoneValue, ref value) && value == 1 && GetStoredValue(ServiceStateValue, ref value))
			{
				switch ((LicenseState)value)
				{
					case LicenseState.Expired:
					case LicenseState.Valid:
					case LicenseState.Trial:
					case LicenseState.Subscribed:
						return (LicenseState)value;
				}
			}
			return LicenseState.NotActivated;
		}

		/// <summary>
		/// From the stored expiry date; without one the subscription counts as expired.
		/// </summary>
		public SubscriptionState GetSubscriptionState(out DateTime expires)
		{
			if (!GetStoredTime(ExpiryValue, out expires) || GetLicenseState() == LicenseState.Expired || expires <= DateTime.Now)
			{
				return SubscriptionState.Expired;
			}
			if (expires <= DateTime.Now.AddDays(ExpiringSoonDays))
			{
				return SubscriptionState.ExpiringSoon;
			}
			return SubscriptionState.Valid;
		}

		/// <summary>
		/// A paid purchase in the plug-in: its subscription number is stored. The licence itself
		/// still comes only from the next activation or update run.
		/// </summary>
		public void ApplyPurchase(string subscriptionNumber)
		{
			settings.SetSubscriptionNumber(subscriptionNumber);
			Reload();
		}

		/// <summary>
		/// A completed cancellation in the plug-in: the subscription is resigned.
		/// </summary>
		public void ApplyCancellation()
		{
			SetStoredValue(StateValue, (uint)LicenseState.Resigned);
			Reload();
		}
	}
}
