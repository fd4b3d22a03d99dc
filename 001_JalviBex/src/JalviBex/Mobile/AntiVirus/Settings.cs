using System;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The program's settings. Changes are stored at once and announced by ApplySettings.
	/// </summary>
	public class Settings : StoredState
	{
		private const string RealTimeValue = "RealTimeScanning";
		private const string NewInfectionsValue = "NewInfections";
		private const string LastUpdateValue = "LastUpdateDate";
		private const string SubscriptionNumberValue = "SubscriptionNumber";

		private DefaultSettings defaults;

		public Settings(string path, DefaultSettings defaults) : base(path)
		{
			this.defaults = defaults;
		}

		public bool IsRealTimeEnabled()
		{
			uint value = 0;
			if (!GetStoredValue(RealTimeValue, ref value))
			{
				return defaults.IsRealTimeEnabled();
			}
			return value != 0;
		}

		public void SetRealTimeEnabled(bool enabled)
		{
			SetStoredValue(RealTimeValue, enabled ? 1 : 0);
		}

		/// <summary>
		/// Set when an infection was found and not yet followed by a clean full scan.
		/// </summary>
		public bool HasNewInfections()
		{
			uint value = 0;
			return GetStoredValue(NewInfectionsValue, ref value) && value != 0;
		}

		public void SetNewInfections(bool found)
		{
			SetStoredValue(NewInfectionsValue, found ? 1 : 0);
		}

		/// <summary>
		/// Tells the listeners, who put the stored changes into effect.
		/// </summary>
		public void ApplySettings()
		{
			Reload();
		}

		/// <summary>
		/// The time of the last definitions update as the updater stored it; DateTime.MinValue
		/// when there was none.
		/// </summary>
		public DateTime GetLastUpdateTime()
		{
			DateTime time;
			GetStoredTime(LastUpdateValue, out time);
			return time;
		}

		/// <summary>
		/// The stored subscription number, or an empty string when there is none.
		/// </summary>
		public string GetSubscriptionNumber()
		{
			string number = GetStoredString(SubscriptionNumberValue);
			return number == null ? "" : number;
		}

		public void SetSubscriptionNumber(string number)
		{
			SetStoredValue(SubscriptionNumberValue, number);
		}

		public string GetEngineDatabaseFolder()
		{
			return defaults.GetEngineDatabaseFolder();
		}

		public string GetEngineTempFolder()
		{
			return defaults.GetEngineTempFolder();
		}
	}
}
