/*
 * Builds the plugin's install folder path and supplies the fixed file names looked up in it. The
 * static constructor asks the shell once for the Program Files folder and caches it.
 * PluginFolderPath then appends a fixed subfolder to that cached value on every read.
 */
using System;
using System.Text;

using JalviBex.Common.PInvokeLibrary;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
  public class FileNameProvider
  {
    private static readonly string registryBaseFolderPath;

    static FileNameProvider()
    {
      //get program files folder
      StringBuilder builder = new StringBuilder( 260 ); // see MAX_PATH
      Shellapi.SHGetSpecialFolderPath( IntPtr.Zero, builder, Shellapi.CSIDL_PROGRAM_FILES, false );

      registryBaseFolderPath = builder.ToString();    
    }

    public static string PluginFolderPath
    {
      get
      {
        // ResourceHelper appends a culture name and PluginResourceFileName below this folder to
        // locate localized resource assemblies.
        return registryBaseFolderPath + @"\F-Secure\Anti-Virus";
      }
    }

    public static string PluginFileName
    {
      get
      {
        return "ixsavex.dll";
      }
    }

    public static string PluginSettingsFileName
    {
      get
      {
        return "ixsavex.ini";
      }
    }

    public static string PluginResourceFileName
    {
      get
      {
        return "ixsavex.resources.dll";
      }
    }

		public static string AntiVirusResourcesDllName
		{
			get
			{
				return "AntiVirusResources.dll";
			}
		}
  }
}
