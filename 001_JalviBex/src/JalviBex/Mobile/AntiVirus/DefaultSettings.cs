namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The values the settings take until the user or the updater stores others.
	/// </summary>
	public class DefaultSettings
	{
		public bool IsRealTimeEnabled()
		{
			return true;
		}

		/// <summary>
		/// The folder the scan engine loads fsavppc.dat from.
		/// </summary>
		public string GetEngineDatabaseFolder()
		{
			return AppPaths.GetInstallFolder();
		}

		/// <summary>
		/// The folder the scan engine may use for its work files.
		/// </summary>
		public string GetEngineTempFolder()
		{
			return "\\Temp";
		}
	}
}
