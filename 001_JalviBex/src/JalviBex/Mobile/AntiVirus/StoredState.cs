using System;
using System.Globalization;
using Device;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// Values kept under the program's registry key (which the updater writes too), read when
	/// asked for, with a changed event raised by Reload.
	/// </summary>
	public abstract class StoredState
	{
		private string path;
		private EventHandler changed;

		protected StoredState(string path)
		{
			this.path = path;
		}

		protected bool GetStoredValue(string name, ref uint value)
		{
			return RegistryStore.GetValue(RegistryStore.RootKey, path, name, ref value);
		}

		protected string GetStoredString(string name)
		{
			return RegistryStore.GetString(RegistryStore.RootKey, path, name);
		}

		protected void SetStoredValue(string name, object value)
		{
			RegistryStore.SetValue(RegistryStore.RootKey, path, name, value);
			RegistryStore.Flush(RegistryStore.RootKey);
		}

		/// <summary>
		/// A stored UTC time (InvariantCulture text) in local time; false when there is none.
		/// </summary>
		protected bool GetStoredTime(string name, out DateTime time)
		{
			string text = GetStoredString(name);
			if (text == null || !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
			{
				time = DateTime.MinValue;
				return false;
			}
			time = time.ToLocalTime();
			return true;
		}

		/// <summary>
		/// Tells the listeners that the stored values may have changed.
		/// </summary>
		public void Reload()
		{
			EventHandler handler = changed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void AddChanged(EventHandler handler)
		{
			changed += handler;
		}

		public void RemoveChanged(EventHandler handler)
		{
			changed -= handler;
		}
	}
}
