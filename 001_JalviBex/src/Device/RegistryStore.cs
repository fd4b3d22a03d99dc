using System;
using Microsoft.Win32;

namespace Device
{
	/// <summary>
	/// Registry access shared by the program and its updater; every value lives under one root
	/// and a subkey path.
	/// </summary>
	public class RegistryStore
	{
		private RegistryStore()
		{
		}

		public static RegistryKey RootKey
		{
			get { return Registry.LocalMachine; }
		}

		/// <summary>
		/// Reads a DWORD value; false when the key or value is missing or not a number.
		/// </summary>
		public static bool GetValue(RegistryKey root, string path, string name, ref uint value)
		{
			using (RegistryKey key = root.OpenSubKey(path))
			{
				object stored = key == null ? null : key.GetValue(name);
				if (stored is int)
				{
					value = unchecked((uint)(int)stored);
					return true;
				}
				if (stored is uint)
				{
					value = (uint)stored;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns the value as text, or null when it is missing.
		/// </summary>
		public static string GetString(RegistryKey root, string path, string name)
		{
			using (RegistryKey key = root.OpenSubKey(path))
			{
				object stored = key == null ? null : key.GetValue(name);
				return stored == null ? null : stored.ToString();
			}
		}

		/// <summary>
		/// Writes the value, creating the key when needed; an int or uint is written as a DWORD.
		/// </summary>
		public static void SetValue(RegistryKey root, string path, string name, object value)
		{
			using (RegistryKey key = root.CreateSubKey(path))
			{
				if (value is uint)
				{
					key.SetValue(name, unchecked((int)(uint)value), RegistryValueKind.DWord);
				}
				else
				{
					key.SetValue(name, value);
				}
			}
		}

		public static void DeleteValue(RegistryKey root, string path, string name)
		{
			using (RegistryKey key = root.OpenSubKey(path, true))
			{
				if (key != null)
				{
					key.DeleteValue(name, false);
				}
			}
		}

		/// <summary>
		/// Writes the root's changes to storage at once.
		/// </summary>
		public static void Flush(RegistryKey root)
		{
			root.Flush();
		}
	}
}
