/*
 * Declarations for three native entry points imported by ordinal, with the message ids and result
 * codes that NativeInfoWindow compares against; the private constructor keeps the class from being
 * instantiated.
 */
using System;
using System.Runtime.InteropServices;

namespace JalviBex.Mobile.AntiVirus
{
    public class NativeScanApi
    {
        [DllImport("fssce.dll", EntryPoint = "#24")]
        public static extern int GetInfo(byte[] buffer, ref UInt32 length);
        [DllImport("fssce.dll", EntryPoint = "#25")]
        public static extern int Unregister();
        [DllImport("fssce.dll", EntryPoint = "#23")]
        public static extern int Register(IntPtr hwnd);

        private NativeScanApi()
        {
        }

        public enum InfoMessage : int
        {
            Info = 2524,
            InfoDone = 2525,
        }

        /// <summary>
        /// Values returned by Register; only Success counts as registered.
        /// </summary>
        public enum ResultCode : int
        {
            Success = 0,
            Warning = 1,
            Failure = 2,
            Timeout = 3
        }
    }
}
