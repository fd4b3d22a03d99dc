#region Using directives

using System;
using System.Runtime.InteropServices;
using System.Text;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// The scan engine of fssce.dll. Started with a window handle, it posts the WM_FLSHIELD_*
    /// messages of ScannerWindow to that window. Strings reach the library as UTF-8.
    /// </summary>
    public static class ScanEngine
    {
        /// <summary>
        /// Result of ScanFile: Scanned (infection id 0 = clean),
        /// Aborted (stops the whole scan), UnableToScan.
        /// </summary>
        public enum ScanOutcome
        {
            Scanned,
            Aborted,
            UnableToScan
        }

        /// <summary>0 started, 4 database missing or broken (not started), other = error code.</summary>
        [DllImport("fssce.dll", EntryPoint = "ScanEngineStart")]
        public static extern int Start(IntPtr hwnd, string databaseFolder, string tempFolder);

        [DllImport("fssce.dll", EntryPoint = "ScanEngineStop")]
        public static extern int Stop();

        [DllImport("fssce.dll", EntryPoint = "ScanEngineSetRealTime")]
        public static extern int SetRealTimeEnabled(bool enabled);

        /// <summary>0 installed, 4 not applied, other = error code.</summary>
        [DllImport("fssce.dll", EntryPoint = "ScanEngineUpdate")]
        public static extern int UpdateDatabase(string updateFile, string databaseFolder, string tempFolder);

        [DllImport("fssce.dll", EntryPoint = "ScanEngineSetCancel")]
        public static extern void SetCancel(bool cancel);

        /// <summary>Returns a ScanOutcome as int.</summary>
        [DllImport("fssce.dll", EntryPoint = "ScanEngineScanFile")]
        public static extern int ScanFile(string path, out uint infectionId, out uint threatCount);

        [DllImport("fssce.dll", EntryPoint = "ScanEngineGetVersion")]
        public static extern int GetVersion(out uint major, out uint minor, out uint servicePack, out uint build);

        [DllImport("fssce.dll", EntryPoint = "ScanEngineGetInfection")]
        private static extern int ScanEngineGetInfection(uint id, StringBuilder path, int pathChars, StringBuilder threat, int threatChars);

        /// <summary>
        /// The infected file's path and the threat name for an infection id the engine reported;
        /// false when the engine does not know the id.
        /// </summary>
        public static bool GetInfection(uint id, out string path, out string threatName)
        {
            StringBuilder pathText = new StringBuilder(1024);
            StringBuilder threatText = new StringBuilder(256);
            bool known = ScanEngineGetInfection(id, pathText, pathText.Capacity, threatText, threatText.Capacity) == 0;
            path = known ? pathText.ToString() : null;
            threatName = known ? threatText.ToString() : null;
            return known;
        }
    }
}
