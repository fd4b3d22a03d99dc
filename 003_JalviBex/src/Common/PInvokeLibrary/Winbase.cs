/*
 * Declares winbase.h constants, structures and functions of the Windows CE core library (coredll)
 * for use from managed code through P/Invoke. The class has a private constructor and only static
 * members, so callers use it like a namespace. They pass its flag constants to the imported
 * functions and check results against the wait codes and INVALID_HANDLE_VALUE. The static
 * constructor sets INVALID_HANDLE_VALUE because an IntPtr cannot be a compile-time constant. The
 * structures use sequential layout so their fields marshal in declaration order, matching the
 * native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Common.PInvokeLibrary
{
	#region Win32 winbase.h correspondence
	public class Winbase
	{
		private Winbase()
		{
		}

		#region Library loading flags

		/// <summary>
		/// LoadLibraryEx flag that maps the module only for data or resource access and does not
		/// run its entry point.
		/// </summary>
		public const uint LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

		public const uint DONT_RESOLVE_DLL_REFERENCES = 0x00000001;
		
		public const uint LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008;
		
		public const uint LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010;
		
		#endregion // Library loading flags
		
		#region Events
		
		/// <summary>
		/// Values for the func argument of EventModify, which on Windows CE is the call behind
		/// pulsing, resetting and setting an event.
		/// </summary>
		public const uint EVENT_PULSE = 0x00000001;
		public const uint EVENT_RESET = 0x00000002;
		public const uint EVENT_SET = 0x00000003;
		
		#endregion Events
		
		#region Wait functions
		
		/// <summary>
		/// Results of the wait functions. For WaitForMultipleObjects the signaled handle's array
		/// index is added to WAIT_OBJECT_0, so the third handle gives 2.
		/// </summary>
		public const uint WAIT_OBJECT_0 = 0x00000000;       
		public const uint WAIT_ABANDONED = 0x00000080;
		/// <summary>
		/// Has the same value as WAIT_ABANDONED, so callers may compare against either name.
		/// </summary>
		public const uint WAIT_ABANDONED_0 = 0x00000080;    
		public const uint WAIT_FAILED = 0xFFFFFFFF;       
		public const uint WAIT_TIMEOUT = 0x00000102;      
		
		/// <summary>
		/// Timeout argument meaning wait with no limit. It shares its bit pattern with WAIT_FAILED,
		/// but one is passed in and the other is returned.
		/// </summary>
		public const uint INFINITE = 0xFFFFFFFF;

		#endregion // Wait functions

		static Winbase()
		{
			// The unchecked cast turns 0xFFFFFFFF into the int -1. The resulting handle then
			// compares equal to the failure value that functions such as FindFirstFile return.
			INVALID_HANDLE_VALUE = new IntPtr(unchecked((int)0xFFFFFFFF));
		}

		[DllImport("coredll")]
		public static extern IntPtr LoadLibraryEx (string lpFileName, 
			IntPtr hFile,
			uint dwFlags
			);

		[DllImport("coredll")]
		public static extern IntPtr LoadLibrary(string libraryName);
		
		[DllImport("coredll")]
		public static extern IntPtr FreeLibrary(IntPtr hLibModule);

		//		HANDLE OpenProcess(
		//			DWORD fdwAccess,
		//			BOOL fInherit,
		//			DWORD IDProcess
		//			);
		[DllImport("coredll")]
		public static extern IntPtr OpenProcess(uint fdwAccess,
			bool fInherit,
			uint IDProcess
			);

		/// <summary>
		/// Returns the native BOOL as an int, nonzero on success.
		/// </summary>
		[DllImport("coredll")] // returns int
		public static extern int CreateProcess(string lpszImageName,
			string lpszCmdLine,
			IntPtr lpsaProcess,
			IntPtr lpsaThread,
			int fInheritHandles,
			uint fdwCreate,
			IntPtr lpvEnvironment,
			IntPtr lpszCurDir,
			IntPtr lpsiStartInfo,
			Winbase.ProcessInfo lppiProcInfo
			);

		// Simplifies access to FILETIME structure
		[StructLayout(LayoutKind.Sequential)] 
		public struct FILETIME 
		{ 
			/// <summary>
			/// The two halves of one 64-bit count of 100-nanosecond intervals. Combine them as
			/// ((ulong)dwHighDateTime &lt;&lt; 32) | dwLowDateTime.
			/// </summary>
			public uint dwLowDateTime; 
			public uint dwHighDateTime; 
		}

		// Simplifies access to SYSTEMTIME structure. 
		[StructLayout(LayoutKind.Sequential)] 
		public struct SYSTEMTIME 
		{ 
			public ushort wYear; 
			public ushort wMonth; 
			public ushort wDayOfWeek; 
			public ushort wDay; 
			public ushort wHour; 
			public ushort wMinute; 
			public ushort wSecond; 
			public ushort wMilliSecond; 
		} 
		
		[StructLayout(LayoutKind.Sequential)]
		public struct WIN32_FIND_DATA
		{
			public uint dwFileAttributes;
			public Winbase.FILETIME  ftCreationTime;          
			public Winbase.FILETIME  ftLastAccessTime;         
			public Winbase.FILETIME  ftLastWriteTime;          
			/// <summary>
			/// The file size is split the same way, as ((ulong)nFileSizeHigh &lt;&lt; 32) |
			/// nFileSizeLow. For example, a 5 GB file has nFileSizeHigh = 1.
			/// </summary>
			public uint    nFileSizeHigh;               
			public uint    nFileSizeLow;               
			public uint dwOID;                       
		}; 
		[DllImport("coredll")]
		public static extern uint WaitForSingleObject(IntPtr handle, uint timeOut);
		
		[DllImport("coredll")]
		public static extern uint WaitForMultipleObjects(
			uint cObjects, 
			IntPtr[] lphObjects, 
			bool fWaitAll, 
			uint dwTimeout);
		
		[DllImport("coredll", EntryPoint = "MsgWaitForMultipleObjectsEx")]
		public static extern uint MsgWaitForMultipleObjectsEx(
			uint nCount, 
			IntPtr[] pHandles, 
			uint dwMilliseconds, 
			uint dwWakeMask, 
			uint dwFlags);
		
		//
		// FindFile API
		//
		[DllImport("coredll", EntryPoint = "FindFirstFile")]
		public static extern IntPtr FindFirstFile(
			string lpFileName,            
			byte[] lpFindFileData);
		
		/// <summary>
		/// Takes the handle returned by FindFirstFile and returns false when no more entries
		/// remain. After that, the handle goes to FindClose. The byte array must be sized and
		/// decoded by the caller.
		/// </summary>
		[DllImport("coredll", EntryPoint = "FindNextFile")]
		public static extern bool FindNextFile(
			IntPtr hFindFile,           
			byte[] lpFindFileData);
		
		[DllImport("coredll", EntryPoint = "FindClose")]
		public static extern bool FindClose(IntPtr hFindFile);
		
		/// <summary>
		/// ccBuffer is the StringBuilder's capacity in characters; the return value is the length
		/// written.
		/// </summary>
		[DllImport("coredll", SetLastError = false)]
		public static extern uint GetTempPath(uint ccBuffer, System.Text.StringBuilder lpszBuffer);
		
		[DllImport("coredll")]
		public static extern uint GetFileAttributes(string lpFileName);
		
		
		[DllImport("coredll")]
		public static extern bool SetFileAttributes(string lpFileName, uint dwFileAttributes);
		
		[DllImport("coredll")]
		public static extern bool CloseHandle(IntPtr hObject);


		//		typedef struct _OSVERSIONINFO { 
		//			DWORD dwOSVersionInfoSize; 
		//			DWORD dwMajorVersion; 
		//			DWORD dwMinorVersion; 
		//			DWORD dwBuildNumber; 
		//			DWORD dwPlatformId; 
		//			TCHAR szCSDVersion[ 128 ]; } OSVERSIONINFO;
		[DllImport("coredll")] extern  
			public static bool GetVersionEx(byte[] lpVersionInformation);


		[DllImport("coredll")]
		public static extern int MessageBeep(uint uType);

		[DllImport("coredll")]
		public static extern void SignalStarted(uint dwSequenceID);

		/// <summary>
		/// SetLastError is on, so when the returned handle is zero, Marshal.GetLastWin32Error gives
		/// the cause.
		/// </summary>
		[DllImport("coredll", SetLastError = true)]
		public static extern IntPtr CreateEvent(IntPtr lpEventAttributes,
			bool bManualReset,
			bool bInitialState,
			string lpName
			);

	    [DllImport("coredll")]
		public static extern bool EventModify (IntPtr hEvent, uint func);

		/// <summary>
		/// Receives the process and thread handles and IDs from CreateProcess. Both handles must be
		/// closed with CloseHandle once no longer needed.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class ProcessInfo
		{
			public IntPtr hProcess;
			public IntPtr hThread;
			public uint ProcessID;
			public uint ThreadID;
		}

		/// <summary>
		/// Assigned in the static constructor; compare handles from FindFirstFile against it.
		/// </summary>
		public static readonly IntPtr INVALID_HANDLE_VALUE;

	}
	#endregion // winbase.h correspondences
}
