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
		/// The folder the scan engine writes a new database into before it replaces the old one:
		/// beside the database, so the replacement is one rename on the same file system.
		/// </summary>
		public string GetEngineTempFolder()
		{
			return GetEngineDatabaseFolder();
		}
	}
}
