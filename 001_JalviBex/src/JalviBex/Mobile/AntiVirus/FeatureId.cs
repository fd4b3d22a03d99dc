namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The program's views; the view manager opens and closes forms by these.
	/// </summary>
	public enum FeatureId
	{
		Main,
		ScanProgress,
		InfectedFiles,
		InfectedFileDetails,
		NotScannedFiles,
		NotScannedFileDetails,
		About,
		Notification,
		Settings
	}
}
