/*
 * Declares the TAPI entry points for one pass over a phone line: lineInitializeEx returns an app
 * handle and device count, lineNegotiateAPIVersion agrees a version for a device, lineOpen opens
 * that line with it, lineGetGeneralInfo reads from the open line, then lineClose releases the line
 * before lineShutdown releases the app handle.
 */
using System;
using System.Runtime.InteropServices;

namespace Device
{
	/// <summary>
	/// TAPI calls DeviceInfo uses to read the phone's identity: the line calls are in coredll,
	/// lineGetGeneralInfo (extended TAPI) in cellcore.
	/// </summary>
	public class Tapi
	{
		private Tapi() {}

		[DllImport("coredll", EntryPoint = "lineInitializeEx")]
		public static extern int lineInitializeEx(ref IntPtr lineApp, IntPtr instance, IntPtr callback, IntPtr appName,
			ref uint numDevs, ref uint apiVersion, ref LINEINITIALIZEEXPARAMS parameters);

		[DllImport("coredll", EntryPoint = "lineNegotiateAPIVersion")]
		public static extern int lineNegotiateAPIVersion(IntPtr lineApp, uint deviceId, uint apiLowVersion,
			uint apiHighVersion, ref uint apiVersion, ref LINEEXTENSIONID extensionId);

		[DllImport("coredll", EntryPoint = "lineOpen")]
		public static extern int lineOpen(IntPtr lineApp, uint deviceId, ref IntPtr line, uint apiVersion,
			uint extVersion, uint callbackInstance, uint privileges, uint mediaModes, ref LINECALLPARAMS callParams);

		/// <summary>
		/// The byte array is a caller-sized buffer that the native call fills; like the other
		/// calls, it returns zero on success and a negative TAPI error code otherwise.
		/// </summary>
		[DllImport("cellcore.dll", EntryPoint = "lineGetGeneralInfo")]
		public static extern int lineGetGeneralInfo(IntPtr line, byte[] generalInfo);

		[DllImport("coredll", EntryPoint = "lineClose")]
		public static extern int lineClose(IntPtr line);

		[DllImport("coredll", EntryPoint = "lineShutdown")]
		public static extern int lineShutdown(IntPtr lineApp);

		public struct LINEINITIALIZEEXPARAMS
		{
			public uint dwTotalSize;
			public uint dwNeededSize;
			public uint dwUsedSize;
			public uint dwOptions;
			public IntPtr hEvent;
			public uint dwCompletionKey;
		}

		public struct LINEEXTENSIONID
		{
			public uint dwExtensionID0;
			public uint dwExtensionID1;
			public uint dwExtensionID2;
			public uint dwExtensionID3;
		}

		/// <summary>
		/// The TAPI 2.0 LINECALLPARAMS (176 bytes); only dwTotalSize is set, the rest stays zero.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 176)]
		public struct LINECALLPARAMS
		{
			/// <summary>
			/// The Size attribute makes the marshaler pass a full 176-byte block, zero past this
			/// field, even though only one field is declared.
			/// </summary>
			public uint dwTotalSize;
		}
	}
}
