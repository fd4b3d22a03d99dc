using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Hands what the update thread reports to the status view on the view's own thread.
    /// </summary>
    public class ProgressReporter {
        private readonly UpdateWindow window;
        private bool paused;

        public ProgressReporter(UpdateWindow window) {
            this.window = window;
        }

        /// <summary>
        /// Runs the call on the thread that owns the view and waits for it to finish.
        /// </summary>
        private void OnView(MethodInvoker call) {
            Control control = window.StatusView as Control;
            if (control != null && control.InvokeRequired) {
                control.Invoke(call);
            } else {
                call();
            }
        }

        public void SetState(UpdateState state) {
            OnView(delegate { window.StatusView.SetState(state); });
        }

        public void SetDownloadTotal(int total) {
            OnView(delegate { window.StatusView.SetDownloadTotal(total); });
        }

        public void SetCheckTotal(int total) {
            OnView(delegate { window.StatusView.SetCheckTotal(total); });
        }

        /// <summary>
        /// Progress is dropped while paused (the cancel question is open).
        /// </summary>
        public void UpdateProgress(int curvalue) {
            if (paused) {
                return;
            }
            OnView(delegate { window.StatusView.UpdateProgress(curvalue); });
        }

        public void SetStatusText(string status) {
            OnView(delegate { window.StatusView.SetStatusText(status); });
        }

        public bool Confirm(string message, string caption, bool currentlyInForeground) {
            bool confirmed = false;
            OnView(delegate { confirmed = window.StatusView.ConfirmMessage(message, caption, currentlyInForeground); });
            return confirmed;
        }

        public void ApplyPhase(UpdatePhase phase) {
            OnView(delegate { window.StatusView.ApplyPhase(phase); });
        }

        public void PromptRestart(RestartChoice restartChoice) {
            OnView(delegate { window.StatusView.PromptRestart(restartChoice); });
        }

        /// <summary>
        /// An activity starts: the check (None) or the download (Cancel).
        /// </summary>
        public void NotifyRestart(RestartChoice restartChoice) {
            OnView(delegate { window.StatusView.NotifyRestart(restartChoice); });
        }

        /// <summary>
        /// The activity ends when finished is true; the view is then told that none runs (None).
        /// </summary>
        public void NotifyRestart(RestartChoice restartChoice, bool finished) {
            NotifyRestart(finished ? RestartChoice.None : restartChoice);
        }

        public void SetPaused(bool paused) {
            this.paused = paused;
        }
    }
}
