using System;
using System.Resources;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace JalviBex.Mobile.AntiVirus.SubscriptionPlugin
{
  /// <summary>
  /// Summary description for ResourceHelper.
  /// </summary>
  public class ResourceHelper
  {
    //disallow construction
    private ResourceHelper()
    {
    }

    #region Static Methods
    /// <summary>
    /// Locates localized resources assembly from the plugin folder. The resource assembly is searched
    /// from '%PROGRAMFILES%\F-Secure\Anti-Virus\[culture-name]\', stepping back to the parent
    /// culture until a neutral culture is reached.
    /// If no localized resources are found, the resources of the executing assembly are used.
    /// </summary>
    /// <param name="resourceManager">the resource manager that was located, or the default</param>
    /// <param name="clientName">name of the client whose resources are used</param>
    /// <returns>false if the found resource assembly could not be loaded, else true</returns>
    public static bool GetResourceManager(out ResourceManager resourceManager, string clientName)
    {
      // Stays false unless a culture-specific resource file was found.
      bool localResourcesFound = false;
      string assemblyPath = "";

      //get active culture
      CultureInfo culture = CultureInfo.CurrentUICulture;

      //start searching for resources
      while ( !culture.Name.Equals( "" ) )
      {
        assemblyPath = FileNameProvider.PluginFolderPath + @"\" + culture.Name + @"\" + FileNameProvider.PluginResourceFileName;
        localResourcesFound = System.IO.File.Exists(assemblyPath);

        // The search stops at the first neutral culture, so "fi-FI" tries fi-FI, then fi, and
        // never the invariant culture.
        if ( localResourcesFound || culture.IsNeutralCulture ) break;

        //step back to 'parent' culture
        culture = culture.Parent;
      }

      bool fallbackDefault = false;

      Assembly resourceAssembly = null;

      // The base name gets a culture suffix only when a satellite file is used; it must match the
      // manifest resource names.
      string baseName = "JalviBex.Mobile.AntiVirus.SubscriptionPlugin.Common."+clientName+".Resource.strings";

      if ( localResourcesFound )
      {
        //use resource assembly from the language folder
        baseName += "." + culture.Name;

        try
        {
          // LoadFrom may throw on a corrupt or unreadable file; the executing assembly is then
          // used instead.
          resourceAssembly = Assembly.LoadFrom( assemblyPath );
        }
        catch (Exception)
        {
          //resource dlls could not be loaded, use the resources from the executing assembly
          resourceAssembly = Assembly.GetExecutingAssembly();
          fallbackDefault = true;
        }
      }
      else
      {
        //use resources from the executing assembly
        resourceAssembly = Assembly.GetExecutingAssembly();
      }

      // The manager is built even on fallback, so the out parameter is always set.
      resourceManager = new ResourceManager( baseName, resourceAssembly );
      // False only when a file was found but could not be loaded; "not found" still returns true.
      return (!fallbackDefault);
    }
    #endregion
  }
}
