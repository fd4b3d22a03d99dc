using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using Device;
using JalviBex.Mobile.AntiVirus.SubscriptionPlugin;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// One step of an update run, with the exchange with the update server that the steps share.
    /// A step fails by throwing; the exception's message becomes the status text.
    /// </summary>
    public abstract class UpdateStep : IRunnable {
        protected readonly UpdateWindow window;

        protected UpdateStep(UpdateWindow window) {
            this.window = window;
        }

        public abstract void Run();

        /// <summary>
        /// The update server's address, from the updater's shipped setting UpdateServerUrl
        /// (JalviBexUpdater.exe.config).
        /// </summary>
        public static string ServerUrl {
            get { return ConfigurationManager.AppSettings["UpdateServerUrl"]; }
        }

        /// <summary>
        /// The installed product's version (the main program's).
        /// </summary>
        public static Version InstalledVersion {
            get { return typeof(MessagePump).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Id of the installed signature database, "" before the first update.
        /// </summary>
        public static string InstalledSignatureId {
            get { return RegistryStore.GetString(RegistryStore.RootKey, HostContext.GetRegistryPath(), "SignatureId") ?? ""; }
        }

        /// <summary>
        /// Stores the service state of a licence reply, which the main program's licence reads, and
        /// tells whether the server lets the device update.
        /// </summary>
        protected static bool StoreServiceState(int serviceState) {
            RegistryStore.SetValue(RegistryStore.RootKey, HostContext.GetRegistryPath(), "ServiceState", serviceState);
            RegistryStore.Flush(RegistryStore.RootKey);
            return IsServiceValid(serviceState);
        }

        /// <summary>
        /// Service states under which the server lets the device update.
        /// </summary>
        private static bool IsServiceValid(int serviceState) {
            SubscriptionPluginV1.SubscriptionStatus state = (SubscriptionPluginV1.SubscriptionStatus) serviceState;
            return state == SubscriptionPluginV1.SubscriptionStatus.Valid
                || state == SubscriptionPluginV1.SubscriptionStatus.Trial
                || state == SubscriptionPluginV1.SubscriptionStatus.Subscribed;
        }

        /// <summary>
        /// True when the server names a version above the installed one; an empty version names none.
        /// </summary>
        protected static bool IsNewer(string offeredVersion, Version installed) {
            if (offeredVersion == "") {
                return false;
            }
            return new Version(offeredVersion) > installed;
        }

        /// <summary>
        /// Asks the server (action "check", "license" or "activate") about this device and parses
        /// the reply into window.Info.
        /// </summary>
        protected void Query(string action) {
            string url = ServerUrl + "?action=" + action
                + "&device=" + Uri.EscapeDataString(window.DeviceInfo.DeviceId)
                + "&version=" + InstalledVersion
                + "&signatures=" + Uri.EscapeDataString(InstalledSignatureId);
            MemoryStream reply = new MemoryStream();
            Fetch(url, reply, -1, null);
            window.Info.Parse(Encoding.UTF8.GetString(reply.ToArray()));
        }

        /// <summary>
        /// Copies the server's answer for the URL into the target. With expectedSize of 0 or more,
        /// more or fewer bytes than that fail, and onReceived gets the bytes received so far after
        /// every block. The user's cancel is honoured while waiting and between blocks.
        /// </summary>
        protected void Fetch(string url, Stream target, int expectedSize, Action<int> onReceived) {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            // The device's data connection is the one Connect opened; no proxy is used.
            request.Proxy = null;
            try {
                IAsyncResult pending = request.BeginGetResponse(null, null);
                while (!pending.AsyncWaitHandle.WaitOne(250, false)) {
                    if (window.CancelRequested) {
                        request.Abort();
                        throw new UpdateWindow.UpdateCancelledException();
                    }
                }
                using (WebResponse response = request.EndGetResponse(pending))
                using (Stream body = response.GetResponseStream()) {
                    byte[] buffer = new byte[8192];
                    int received = 0;
                    int count;
                    while ((count = body.Read(buffer, 0, buffer.Length)) > 0) {
                        received += count;
                        if (expectedSize >= 0 && received > expectedSize) {
                            throw new Exception(Resources.GetString("M.Error.ConnectionError"));
                        }
                        target.Write(buffer, 0, count);
                        if (onReceived != null) {
                            onReceived(received);
                        }
                        if (window.CancelRequested) {
                            throw new UpdateWindow.UpdateCancelledException();
                        }
                    }
                    if (expectedSize >= 0 && received != expectedSize) {
                        throw new Exception(Resources.GetString("M.Error.ConnectionError"));
                    }
                }
            } catch (WebException) {
                throw new Exception(Resources.GetString("M.Error.ConnectionError"));
            }
        }
    }
}
