using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Device;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Starts the updater from its command line and connects the update screen, the message
    /// window that runs the steps, and the run's session.
    /// </summary>
    public class UpdaterUI : IUpdateHost {
        private const string StringTableName = "JalviBex.Mobile.AntiVirus.Resource.Common.strings";

        private bool activation;
        private bool interactive;
        private IUpdateView view;
        private UpdateWindow window;
        private UpdateSession session;

        /// <summary>
        /// Reads the command line ("activate", "interactive", "target=&lt;main window title&gt;"),
        /// loads the main program's string table, shows the update screen and returns when it closes.
        /// The first run starts from the screen's reset timer.
        /// </summary>
        public void ExecuteUpdate(string[] args) {
            CommandLineArgs commandLine = new CommandLineArgs(args);
            activation = commandLine["activate"] != null;
            interactive = commandLine["interactive"] != null;
            Resources.ResourceManager = new ResourceManager(StringTableName, typeof(MessagePump).Assembly);

            UpdateForm form = new UpdateForm(this);
            view = form;
            window = new UpdateWindow(this, form, commandLine["target"], HostContext.UpdaterWindowName);
            session = new UpdateSession(window);
            try {
                Application.Run(form);
            } finally {
                window.Dispose();
            }
        }

        public UpdateSession Session() {
            return session;
        }

        /// <summary>
        /// A run nobody started by hand (no "interactive") puts the device back to sleep when it ends.
        /// </summary>
        public bool IsAborted() {
            return !interactive;
        }

        /// <summary>
        /// Starts a run on its own thread, so the screen stays responsive while the steps wait.
        /// </summary>
        public void ResetScan() {
            Thread runThread = new Thread(new ThreadStart(window.RunUpdate));
            runThread.IsBackground = true;
            runThread.Start();
        }

        /// <summary>
        /// The screen is closing: it is replaced by the given view (null: none), and nothing more
        /// is sent to the main program.
        /// </summary>
        public void RemoveUpdateUI(IUpdateView replacement) {
            view = replacement;
            window.ShuttingDown = true;
        }

        public bool IsInteractive() {
            return interactive;
        }

        public bool IsActivation() {
            return activation;
        }

        public void OnShowRequested() {
            Form form = view as Form;
            if (form != null) {
                form.Show();
                form.BringToFront();
                form.Activate();
            }
        }
    }
}
