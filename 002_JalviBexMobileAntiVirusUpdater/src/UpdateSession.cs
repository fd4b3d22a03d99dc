namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// What the update screen asks about the current run.
    /// </summary>
    public class UpdateSession {
        private readonly UpdateWindow window;

        public UpdateSession(UpdateWindow window) {
            this.window = window;
        }

        /// <summary>
        /// A run that installs a new client needs a restart before the new client runs.
        /// </summary>
        public bool RebootNeeded() {
            return window.InstallClient;
        }

        /// <summary>
        /// The Reboot step (ApplyUpdateStep) is followed by the Install step (FinishStep) when
        /// signatures are downloaded.
        /// </summary>
        public bool NextStep() {
            return window.DownloadSignatures;
        }

        /// <summary>
        /// True once a new client is being put in place (Reboot, or the Install step after it): the
        /// old program files are gone, so the run cannot be retried before a restart.
        /// </summary>
        public bool ProductUpdateCancellable() {
            UpdateState state = window.StatusView.GetState();
            return window.InstallClient && (state == UpdateState.Reboot || state == UpdateState.Install);
        }

        /// <summary>
        /// The update thread asks the user to confirm at its next check of CancelRequested.
        /// </summary>
        public void DoCancel(bool cancel) {
            window.CancelRequested = cancel;
        }
    }
}
