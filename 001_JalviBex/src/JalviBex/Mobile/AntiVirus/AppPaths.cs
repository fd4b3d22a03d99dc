using System.Globalization;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;

namespace JalviBex.Mobile.AntiVirus
{
	/// <summary>
	/// The program's folders and file names on the device.
	/// </summary>
	public class AppPaths
	{
		private AppPaths()
		{
		}

		/// <summary>
		/// The install folder; it holds the program, the updater, the plug-in and fsavppc.dat.
		/// </summary>
		public static string GetInstallFolder()
		{
			return FileNameProvider.PluginFolderPath;
		}

		/// <summary>
		/// The install folder's subfolder of the current UI culture, for localized files.
		/// </summary>
		public static string GetLanguageFolder()
		{
			return GetInstallFolder() + "\\" + CultureInfo.CurrentUICulture.Name;
		}

		public static string GetLicenseTermsFileName()
		{
			return "LicenseTerms.txt";
		}

		public static string GetUpdaterFileName()
		{
			return GetInstallFolder() + "\\JalviBexUpdater.exe";
		}
	}
}
