#region Using directives

using System;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    /// <summary>
    /// Status of one file during a manual scan (ScanEventArgs): atStarted before the engine call,
    /// then F (infected), F_File (clean) or F_UnableToScan; atFinished after a visible cancel.
    /// </summary>
    public enum ScanStatus
    {
        atStarted,
        F,
        F_File,
        F_UnableToScan,
        atFinished
    }

    /// <summary>
    /// The engine service: manual scans and the real-time notifications (ScannerWindow).
    /// </summary>
    public interface IScanService
    {
        event EventHandler ManualScanFinished;
        bool RealTimeScanningEnabled { get; set; }
        void Close();
        bool UpdateDatabase(string updateFile, string databaseFolder, string tempFolder);
        bool Scan(string path, bool recursive, EventHandler handler);
        void CancelScan(bool silent);
        bool IsInitialized();
        bool IsScanPerformed();
    }

    /// <summary>
    /// Window registered with the engine's info entry points (NativeInfoWindow).
    /// </summary>
    public interface INativeInfo
    {
        void Close();
        bool IsReady();
    }

    /// <summary>
    /// A job shown to the user, such as the InfectionAlert.
    /// </summary>
    public interface IScanJob
    {
        void Start();
        void Stop();
    }

    /// <summary>
    /// Raised by InfectionAlert with the alert's chosen button.
    /// </summary>
    public delegate void ProgressHandler(object sender, ProgressEventArgs e);

    /// <summary>
    /// Carries the chosen button of the alert as the int value of its DialogResult.
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        private int progress;

        public ProgressEventArgs(int progress)
        {
            this.progress = progress;
        }

        public int GetProgress()
        {
            return progress;
        }
    }
}

namespace Device
{
    /// <summary>
    /// Receives AlertForm's chosen button.
    /// </summary>
    public delegate void ScanCallback(object sender, StatusEventArgs e);
}
