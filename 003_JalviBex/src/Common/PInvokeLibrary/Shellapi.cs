using System;
using System.Runtime.InteropServices;


namespace JalviBex.Common.PInvokeLibrary
{
	#region Win32 shellapi.h correspondence
	/// <summary>
	/// Managed declarations of shell functions and constants from coredll; not instantiable.
	/// </summary>
	public class Shellapi
	{
		private Shellapi()
		{
		}

		// This file contains the function, structure and definitions for the
		// shell.


		// Flags for SHGetFileInfo
		public const uint SHGFI_ICON              = 0x000000100;     // get icon
		public const uint SHGFI_DISPLAYNAME       = 0x000000200;     // get display name
		public const uint SHGFI_TYPENAME          = 0x000000400;     // get type name
		public const uint SHGFI_ATTRIBUTES        = 0x000000800;     // get attributes
		public const uint SHGFI_SYSICONINDEX      = 0x000004000;     // get system icon index
		/// <summary>
		/// Large icon is the zero value, so it is the default when SHGFI_SMALLICON is not set.
		/// </summary>
		public const uint SHGFI_LARGEICON         = 0x000000000;     // get large icon
		public const uint SHGFI_SMALLICON         = 0x000000001;     // get small icon
		public const uint SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute
		public const uint SHGFI_PIDL              = 0x000000008;		// pszPath is a pidl


		// ShellExecuteEx() flags
		public const int SEE_MASK_CLASSNAME			= 0x00000001;
		public const int SEE_MASK_HOTKEY			= 0x00000020;
		public const int SEE_MASK_NOCLOSEPROCESS	= 0x00000040;
		public const int SEE_MASK_FLAG_NO_UI		= 0x00000400;

		// ShellExecuteEx() structure

		[StructLayout(LayoutKind.Sequential)]
		public struct SHELLEXECUTEINFO 
		{ 
			/// <summary>
			/// cbSize must be set to the marshalled size of this struct before calling
			/// ShellExecuteEx.
			/// </summary>
			public uint cbSize; 
			public uint fMask;
			public IntPtr hwnd;
			/// <summary>
			/// The string fields are raw pointers, so callers must allocate and free the native
			/// strings themselves.
			/// </summary>
			public IntPtr lpVerb;
			public IntPtr lpFile;
			public IntPtr lpParameters;
			public IntPtr lpDirectory;
			public Int32 nShow;
			public IntPtr hInstApp;

			public IntPtr lpIDList;
			public IntPtr lpClass;
			public IntPtr hkeyClass;
			public uint dwHotKey;
			public IntPtr hIcon;
			public IntPtr hProcess;
		}; 	

		// Indices for SHGetSpecialFolderPath() method and several file methods (only a few
		// are listed here).
		public const int CSIDL_DESKTOP    = 0x0000;        // <desktop>
		public const int CSIDL_FAVORITES  = 0x0006;        // <user name>\Favorites
		public const int CSIDL_FONTS      = 0x0014;        // windows\fonts
		public const int CSIDL_PERSONAL   = 0x0005;        // My Documents
		public const int CSIDL_PROGRAMS   = 0x0002;        // <user name>\Start Menu\Programs
		public const int CSIDL_STARTUP    = 0x0007;        // <user name>\Start Menu\Programs\Startup
		public const int CSIDL_WINDOWS    = 0x0024;        // GetWindowsDirectory()
		/// <summary>
		/// CSIDL_PROGRAM_FILES is used by FileNameProvider to build the plugin folder.
		/// </summary>
		public const int CSIDL_PROGRAM_FILES  = 0x0026;	// C:\Program Files

		[DllImport("coredll")]
		public static extern uint SHGetFileInfo(
						string pszPath, 
						uint dwFileAttributes,
						byte[] psfi, 
						uint cbFileInfo,  
						uint uFlags 
			);
		

		[DllImport("coredll", EntryPoint="ShellExecuteEx")]
		public static extern int ShellExecuteEx(ref SHELLEXECUTEINFO lpExecInfo);

		/// <summary>
		/// lpszPath must have room for the path; the caller sizes the StringBuilder beforehand.
		/// </summary>
		[DllImport("coredll", EntryPoint="SHGetSpecialFolderPath")]
		public static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, System.Text.StringBuilder lpszPath, int nFolder, bool fCreate);

	}
	#endregion // Win32 shellapi.h correspondence
}
