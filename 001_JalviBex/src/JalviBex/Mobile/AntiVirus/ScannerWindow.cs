/*
 * A message-only window that owns the native scan engine. The constructor starts the engine with
 * the window handle, and WndProc turns the engine's real-time and live-update messages into
 * infection-register and activity-log updates. Scan walks a directory tree file by file and
 * reports each file's status to a handler supplied by the caller. Close sets context to null to
 * mark the object closed, and every entry point checks it. Scan holds the object's lock while
 * CancelScan takes none, so cancel flags can be set mid-walk, and the walk polls them between
 * steps.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;
using JalviBex.Common.PInvokeLibrary;

#endregion

namespace JalviBex.Mobile.AntiVirus
{
    public class ScannerWindow : Microsoft.WindowsCE.Forms.MessageWindow, IScanService
    {
        /// <summary>
        /// Files with any of these attribute bits set are skipped by ScanDirectoryFiles, as
        /// directories are.
        /// </summary>
        private const uint RomFileAttributes = 0x2040;

        /// <summary>
        /// Message ids the engine posts to this window's handle, dispatched in WndProc.
        /// </summary>
        private const int WM_FLSHIELD_SCAN = 7277;
        private const int WM_FLSHIELD_LIVE_UPDATE = 7278;
        private const int WM_FLSHIELD_INVALIDATE = 7279;
        private const int WM_FLSHIELD_STOP_LIVE_UPDATE = 7280;
        private const int WM_FLSHIELD_START_LIVE_UPDATE = 7281;
        private const int WM_FLSHIELD_INFECT = 7282;

        /// <summary>
        /// A one-shot timer armed by the start-live-update message; its tick reloads the infection
        /// register once and then disables itself.
        /// </summary>
        private System.Windows.Forms.Timer liveUpdateTimer;
        private HostContext context;
        private bool engineStarted;
        /// <summary>
        /// Holds the status of the file being scanned; handlers receive new copies of it, never
        /// this instance.
        /// </summary>
        private ScanEventArgs scanEventArgs;
        private bool scanInProgress;
        /// <summary>
        /// Set by CancelScan and polled before and after each step of the walk; cancelSilently
        /// suppresses the final atFinished report.
        /// </summary>
        private bool cancelRequested;
        private bool cancelSilently;
        /// <summary>
        /// Becomes true once a walk finishes without a cancel, and is never reset afterwards.
        /// </summary>
        private bool scanPerformed;
        private Device.UiDispatcher notifier;

        public event EventHandler ManualScanFinished;

        /// <summary>
        /// The getter reports the stored setting, not the engine state; the setter writes to the
        /// engine only when initialized and does not change the settings.
        /// </summary>
        public bool RealTimeScanningEnabled
        {
            get { return IsInitialized() && context.GetSettings().IsRealTimeEnabled(); }
            set
            {
                if (IsInitialized())
                    ScanEngine.SetRealTimeEnabled(value);
            }
        }

        public ScannerWindow(HostContext host)
        {
            liveUpdateTimer = new System.Windows.Forms.Timer();
            engineStarted = false;
            scanEventArgs = new ScanEventArgs();
            scanInProgress = false;

            cancelRequested = false;
            cancelSilently = false;
            scanPerformed = false;
            notifier = new Device.UiDispatcher();

            context = host;
            liveUpdateTimer.Tick += new EventHandler(OnLiveUpdateTimerTick);
            // The engine gets this window's handle, which is how its messages reach WndProc.
            int result = ScanEngine.Start(Hwnd, host.GetSettings().GetEngineDatabaseFolder(), host.GetSettings().GetEngineTempFolder());
            switch (result)
            {
                case 0:
                    ScanEngine.SetRealTimeEnabled(host.GetSettings().IsRealTimeEnabled());
                    engineStarted = true;
                    break;
                // Code 4 is logged and leaves the object alive but uninitialized, so Scan and
                // RealTimeScanningEnabled do nothing; any other nonzero code aborts construction.
                case 4:
                    engineStarted = false;
                    host.GetActivityLog().Add(DateTime.Now, ActivityKind.EngineNotStarted, null);
                    break;
                default:
                    engineStarted = false;
                    throw new Exception(string.Format(Device.Resources.GetString("M.Error.StartingAvFailed"), result));
            }
        }

        public void Close()
        {
            // Cancel silently before taking the lock: Scan holds the lock for its whole walk, so
            // the walk must be told to stop before Close can get in.
            if (scanInProgress)
                CancelScan(true);
            lock (this)
            {
                // Nulling context makes WndProc, the timer tick and every public call treat the
                // window as closed.
                context = null;
                if (engineStarted)
                {
                    // Some errors like e.g. failure to stop RtS may occur in a case system has been hunged.
                    // Catch any exceptions so that the call exits gracefully.
                    try { ScanEngine.Stop(); }
                    catch { }
                }
            }
        }

        public bool UpdateDatabase(string updateFile, string databaseFolder, string tempFolder)
        {
            if (context == null) return false;

            int err = -1;
            try
            {
                // With no running engine, the update file replaces the database in the install
                // folder, and the engine is then started on it.
                if (!engineStarted)
                {
                    //init, don't use UpdateDatabase()
                    string databaseFile = AppPaths.GetInstallFolder() + "\\fsavppc.dat";
                    uint attributes = Winbase.GetFileAttributes(databaseFile);
                    // The low (read-only) bit is cleared first so that the overwriting copy below
                    // is not refused.
                    if ((attributes & 1) != 0)
                    {
                        attributes &= 0xFFFFFFFE;  //0xFFFFFFFF - FileAttributes.ReadOnly
                        Winbase.SetFileAttributes(databaseFile, attributes);
                    }
                    System.IO.File.Copy(updateFile, databaseFile, true);

                    err = ScanEngine.Start(Hwnd, databaseFolder, tempFolder);
                    switch (err)
                    {
                        case 0:
                            ScanEngine.SetRealTimeEnabled(context.GetSettings().IsRealTimeEnabled());
                            engineStarted = true;
                            return true;
                        case 4:
                            context.GetActivityLog().Add(DateTime.Now, ActivityKind.EngineNotStarted, null);
                            return false;
                        // Thrown into the catch below, which logs err; a Start code of 7, for
                        // example, is logged as "7".
                        default: throw new Exception();
                    }
                }
                // The engine is already running, so it applies the update itself; code 4 means not
                // applied, and any other nonzero code is logged as an error.
                err = ScanEngine.UpdateDatabase(updateFile, databaseFolder, tempFolder);
                switch (err)
                {
                    case 0: return true;
                    case 4:
                        context.GetActivityLog().Add(DateTime.Now, ActivityKind.DatabaseUpdateNotApplied, null);
                        return false;
                    default: context.GetActivityLog().Add(DateTime.Now, ActivityKind.ERROR, new string[] { err.ToString() }); return false;
                }
            }
            catch (Exception) { context.GetActivityLog().Add(DateTime.Now, ActivityKind.ERROR, new string[] { err.ToString() }); };
            return false;
        }

        public bool Scan(string path, bool recursive, EventHandler handler)
        {
            // The lock is held for the whole walk, so a second Scan or the engine stop in Close
            // waits until it ends.
            lock (this)
            {
                if (context == null)
                    return false;
                try
                {
                    // Set inside the try so that the finally below always clears it, even on the
                    // uninitialized return; Close reads it to decide whether to cancel.
                    scanInProgress = true;
                    if (!IsInitialized())
                        return false;
                    cancelRequested = false;
                    cancelSilently = false;
                    // Clears any cancel left in the engine by an earlier scan.
                    ScanEngine.SetCancel(false);
                    ScanDirectoryTree(path, recursive, handler);
                    // A cancelled walk sends one last atFinished report with an empty path unless
                    // the cancel was silent; only an uncancelled walk marks a scan as performed.
                    // Scan returns true in both cases.
                    if (cancelRequested)
                    {
                        if (!cancelSilently)
                        {
                            scanEventArgs.SetStatus(ScanStatus.atFinished);
                            handler("", new ScanEventArgs(scanEventArgs.GetStatus()));
                        }
                    }
                    else
                        scanPerformed = true;
                    return true;
                }
                finally
                {
                    // Posted through the dispatcher rather than raised inline, on every exit after
                    // the context check, including the uninitialized return.
                    if (ManualScanFinished != null)
                        notifier.Post(ManualScanFinished);
                    scanInProgress = false;
                }
            }
        }

        /// <summary>
        /// Takes no lock, so it can run while Scan holds one, including from the handler during
        /// ScanFile; the engine's own cancel flag is set as well.
        /// </summary>
        public void CancelScan(bool silent)
        {
            if (context != null)
            {
                cancelRequested = true;
                cancelSilently = silent;
                ScanEngine.SetCancel(true);
            }
        }

        public bool IsInitialized()
        {
            return context != null && engineStarted;
        }

        public bool IsScanPerformed()
        {
            return scanPerformed;
        }

        protected override void WndProc(ref Microsoft.WindowsCE.Forms.Message m)
        {
            if (context == null)
            {
                base.WndProc(ref m);
                return;
            }

            uint infectionId;
            uint threatCount;
            switch (m.Msg)
            {
                case WM_FLSHIELD_SCAN:
                    // The engine's infection id and its threat count. Through ToInt32 the conversion
                    // to uint keeps the bit pattern.
                    infectionId = (uint)m.WParam.ToInt32();
                    threatCount = (uint)m.LParam.ToInt32();
                    context.GetInfections().AddInfection(infectionId, threatCount);
                    context.GetActivityLog().Add(DateTime.Now, ActivityKind.RealTimeScanned, null);
                    break;
                // Live-update hits are added to the register without a log entry.
                case WM_FLSHIELD_LIVE_UPDATE:
                    infectionId = (uint)m.WParam.ToInt32();
                    threatCount = (uint)m.LParam.ToInt32();
                    context.GetInfections().AddInfection(infectionId, threatCount);
                    break;
                // Only the id is used here, and it is logged as text.
                case WM_FLSHIELD_INVALIDATE:
                    infectionId = (uint)m.WParam.ToInt32();
                    context.GetActivityLog().Add(DateTime.Now, ActivityKind.RealTimeInvalidated, new string[] { infectionId.ToString() });
                    break;
                case WM_FLSHIELD_INFECT:
                    infectionId = (uint)m.WParam.ToInt32();
                    context.GetInfections().ShowInfectionAlert(infectionId);
                    break;
                // With no reload pending, the idle stop is logged; otherwise the pending reload is
                // dropped without logging.
                case WM_FLSHIELD_STOP_LIVE_UPDATE:
                    if (!liveUpdateTimer.Enabled)
                        context.GetActivityLog().Add(DateTime.Now, ActivityKind.LiveUpdateStoppedIdle, null);
                    else
                        liveUpdateTimer.Enabled = false;
                    break;
                // Arms the reload timer with a one-second interval.
                case WM_FLSHIELD_START_LIVE_UPDATE:
                    liveUpdateTimer.Interval = 1000;
                    liveUpdateTimer.Enabled = true;
                    break;
            }
            base.WndProc(ref m);
        }

        private void OnLiveUpdateTimerTick(object sender, EventArgs e)
        {
            // A tick after Close stops the timer without touching the register.
            if (context == null)
            {
                liveUpdateTimer.Enabled = false;
                return;
            }
            // For example, 3 entries before Reload and 5 after logs InfectionsChanged, while 3 and
            // 3 logs nothing.
            int countBefore = context.GetInfections().GetCount();
            context.GetInfections().Reload();
            // Logged only when the value read from context.GetInfections() changes across Reload().
            if (context.GetInfections().GetCount() != countBefore)
                context.GetActivityLog().Add(DateTime.Now, ActivityKind.InfectionsChanged, null);
            // Disabling here means each start message yields at most one reload.
            liveUpdateTimer.Enabled = false;
        }

        /// <summary>
        /// Walks depth-first, scanning this directory's files first and then each subdirectory; a
        /// false result from any level stops the whole walk.
        /// </summary>
        private bool ScanDirectoryTree(string directory, bool recursive, EventHandler handler)
        {
            if (cancelRequested)
                return false;
            // Normalized so that names can be appended directly.
            if (!directory.EndsWith("\\"))
                directory += "\\";
            if (!ScanDirectoryFiles(directory, handler))
                return false;
            // An exception while listing or walking subdirectories silently ends this level's
            // subdirectory loop, and the result then comes from cancelRequested.
            if (recursive)
                try
                {
                    foreach (string subdirectory in System.IO.Directory.GetDirectories(directory))
                        if (!ScanDirectoryTree(subdirectory, recursive, handler))
                            return false;
                }
                catch { }
            return !cancelRequested;
        }

        private bool ScanDirectoryFiles(string directory, EventHandler handler)
        {
            if (!directory.EndsWith("\\"))
                directory += "\\";

            // A raw buffer for the find data, sized as the struct plus 522 extra bytes.
            byte[] findData = new byte[Marshal.SizeOf(typeof(Winbase.WIN32_FIND_DATA)) + 520 + 2];
            IntPtr findHandle = Winbase.FindFirstFile(directory + "*.*", findData);
            if (findHandle != Winbase.INVALID_HANDLE_VALUE)
            {
                // The find handle is closed on every exit, including an early return after a
                // failed ScanFile.
                try
                {
                    do
                    {
                        // The attributes are the first four bytes; the name is decoded from 520
                        // bytes at offset 40 (up to 260 UTF-16 characters) and cut at its first
                        // null.
                        uint attributes = BitConverter.ToUInt32(findData, 0);
                        string name = System.Text.Encoding.Unicode.GetString(findData, 40, 520);
                        name = directory + name.Substring(0, name.IndexOf('\0'));
                        if ((attributes & (uint)System.IO.FileAttributes.Directory) == 0 && (attributes & RomFileAttributes) == 0)
                            if (!ScanFile(name, handler))
                                return false;
                    }
                    while (Winbase.FindNextFile(findHandle, findData));
                }
                finally { Winbase.FindClose(findHandle); }
            }
            return !cancelRequested;
        }

        /// <summary>
        /// Each file gets up to two handler calls, atStarted before the engine call and the result
        /// after it; cancel is checked after the first call and after the engine call.
        /// </summary>
        private bool ScanFile(string path, EventHandler handler)
        {
            if (cancelRequested)
                return false;
            scanEventArgs.SetStatus(ScanStatus.atStarted);
            // Each handler call gets its own args, since the handler may read them later on another thread.
            // The handler is told about each file before it is scanned, and it may cancel from
            // inside this call.
            handler(path, new ScanEventArgs(scanEventArgs.GetStatus()));
            if (cancelRequested)
                return false;

            uint infectionId;
            uint threatCount;
            // infectionId and threatCount are used only for the Scanned outcome.
            ScanEngine.ScanOutcome outcome = (ScanEngine.ScanOutcome)ScanEngine.ScanFile(path, out infectionId, out threatCount);
            if (cancelRequested)
                return false;

            switch (outcome)
            {
                case ScanEngine.ScanOutcome.Scanned:
                    // Outcome Scanned with an infection id of zero, or a hit that context.GetInfections()
                    // does not take (its own quarantined copy), is a clean file.
                    if (infectionId == 0 || !context.GetInfections().AddInfection(infectionId, threatCount))
                        scanEventArgs.SetStatus(ScanStatus.F_File);
                    else
                        scanEventArgs.SetStatus(ScanStatus.F);
                    break;
                case ScanEngine.ScanOutcome.UnableToScan:
                    scanEventArgs.SetStatus(ScanStatus.F_UnableToScan);
                    break;
                // Aborted returns without a second report; an outcome not listed here keeps
                // atStarted, so the handler sees atStarted twice.
                case ScanEngine.ScanOutcome.Aborted:
                    return false;
            }

            if (!cancelRequested)
                handler(path, new ScanEventArgs(scanEventArgs.GetStatus()));

            return !cancelRequested;
        }
    }

    /// <summary>
    /// A mutable status holder; an instance made without a status starts at atStarted.
    /// </summary>
    public class ScanEventArgs : EventArgs
    {
        private ScanStatus status;

        public ScanStatus GetStatus()
        {
            return status;
        }
        public void SetStatus(ScanStatus status)
        {
            this.status = status;
        }

        public ScanEventArgs()
        {
            status = ScanStatus.atStarted;
        }
        public ScanEventArgs(ScanStatus status)
        {
            this.status = status;
        }
    }
}
