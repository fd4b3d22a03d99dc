/*
 * Native declarations for coredll calls. UserNotificationNative declares CeSetUserNotificationEx
 * and CeClearUserNotification, with request and info structures whose text fields are raw
 * character pointers, so callers build them in unsafe code and must keep the strings fixed for the
 * call. KernelIo declares KernelIoControl and composes a control code from static fields.
 */
using System;
using System.Runtime.InteropServices;

namespace FileEncryption
{
    public class UserNotificationNative
    {
        public const uint Option1 = 1;
        public const uint Option2 = 2;
        public const uint Option3 = 3;
        public const uint Option4 = 4;
        public const uint Code0 = 0;
        public const uint Code1 = 1;
        public const uint Code2 = 2;
        public const uint Code3 = 3;
        public const uint Code4 = 4;
        public const uint Code5 = 5;
        public const uint Code6 = 6;
        public const uint Code7 = 7;
        public const uint Code8 = 8;
        public const uint Code9 = 9;
        public const uint Code10 = 10;
        public const uint Code11 = 11;
        public const uint Code12 = 12;

        /// <summary>
        /// Because SetLastError is set, Marshal.GetLastWin32Error can read this call's error code
        /// right after it returns.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CeSetUserNotificationEx", SetLastError = true)]
        public static extern nint CeSetUserNotificationEx(nint notification, ref NotificationRequest request, nint info);

        [DllImport("coredll.dll", EntryPoint = "CeClearUserNotification")]
        public static extern bool CeClearUserNotification(nint notification);

        private UserNotificationNative()
        {
        }

        /// <summary>
        /// The field order and types give the layout that is marshalled to the native call.
        /// </summary>
        public struct NotificationRequest
        {
            public uint Size;
            public uint Flags;
            public uint Duration;
            public unsafe char* Title;
            public unsafe char* Message;
            public global::JalviBex.Common.PInvokeLibrary.Winbase.SYSTEMTIME StartTime;
            public global::JalviBex.Common.PInvokeLibrary.Winbase.SYSTEMTIME EndTime;
        }

        public struct NotificationInfo
        {
            public uint Size;
            public unsafe char* Title;
            public unsafe char* Url;
            public unsafe char* Body;
            public uint Priority;
            public uint Reserved;
        }
    }

    public class KernelIo
    {
        [DllImport("coredll", EntryPoint = "KernelIoControl")]
        public static extern bool KernelIoControl(int ioControlCode, nint inBuffer, int inSize, nint outBuffer, int outSize, nint bytesReturned);

        private KernelIo()
        {
        }

		public static int DeviceType = 257;
		public static int FunctionBase = 0;
		public static int Method = 0;
		/// <summary>
		/// Shifts bind tighter than |, so 257 &lt;&lt; 16 gives 16842752, the two zero fields add
		/// nothing, and ORing in 60 gives 16842812. Static initializers run in textual order, so
		/// the fields above are already set; later changes to them do not update this value.
		/// </summary>
		public static int IoControlCode = DeviceType << 16 | FunctionBase << 16 | 60 | Method;
    }
}
