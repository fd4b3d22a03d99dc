using System;
using System.Runtime.InteropServices;

namespace JalviBex.Mobile.AntiVirus.Global.PlatformDependent {
    /// <summary>
    /// Device calls the update screen makes that no shared declaration covers.
    /// </summary>
    public class JalviBexImports {
        [DllImport("coredll", EntryPoint = "GetForegroundWindow")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Suspends the device.
        /// </summary>
        [DllImport("coredll", EntryPoint = "PowerOffSystem")]
        public static extern void PowerOffSystem();

        private JalviBexImports() {
        }
    }
}
