using System;
using System.Resources;
using System.Windows.Forms;
using System.Text;

namespace Device
{
	/// <summary>
	/// Translates control and menu texts with string resources.
	/// </summary>
	public class Resources
	{
		private static ResourceManager m_resourceManager;

		public static ResourceManager ResourceManager
		{
			get
			{
				return m_resourceManager;
			}
			set
			{
				m_resourceManager = value;
			}
		}

		public static string GetString(string key)
		{
			// Throws if ResourceManager was never assigned; returns null for a missing key.
			return m_resourceManager.GetString(key);
		}

		/// <summary>
		/// Recursive method to translate a control and its children.
		/// </summary>
		/// <param name="baseResourceName">'switch' or 'settings'. Neccessary to separate identical resource identifiers.</param>
		/// <param name="parent">The control to be translated.</param>
		public static void Translate(string baseResourceName, Control parent)
		{
			// Each control's current Text is the resource key, so translating the same tree twice
			// looks up the already translated text.
			for(int i = 0; i < parent.Controls.Count; i++)
			{
				Control control = parent.Controls[i];

							
				// Get the resourceString from the resources

				string resourceName;

				if( baseResourceName != null )
				{
					// The prefix keeps identical captions on different screens apart, as in
					// "settings.OK".
					resourceName = baseResourceName + "." + control.Text;
				}
				else
				{
					resourceName = control.Text;
				}

				String resourceString = m_resourceManager.GetString( resourceName );

				// Controls with no matching resource keep their text.
				if( resourceString != null )
				{
					control.Text = resourceString;
				}

				// Children are translated with the same prefix at any depth.
				if( control.Controls.Count > 0 )
				{
					// Recursive call
					Translate( baseResourceName, control );
				}
			}
		}

		public static void Translate(string baseResourceName, Menu menu)
		{
			for(int i = 0; i < menu.MenuItems.Count; i++)
			{
				MenuItem mi = menu.MenuItems[i];

				// Separators ("-") are skipped, along with their submenus.
				if( mi.Text != "-" )
				{
					// Get the resourceString from the resources
					string resourceName;

					if( baseResourceName != null )
					{
						resourceName = baseResourceName + "." + mi.Text;
					}
					else
					{
						resourceName = mi.Text;
					}

					String resourceString = m_resourceManager.GetString( resourceName );

					// Unlike the control version, an empty resource string leaves the item text
					// unchanged.
					if( resourceString != string.Empty && resourceString != null )
					{
						mi.Text = ( resourceString != null ) ? resourceString : "";
					}

					if( mi.MenuItems.Count > 0 )
					{
						// Recursive call
						Resources.Translate( baseResourceName, mi );
					}
				}
			}
		}

    //disallow construction
    private Resources()
    {
    }

	}
}
