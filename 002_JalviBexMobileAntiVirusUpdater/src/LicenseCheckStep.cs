using Device;

namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// Check: asks the licence server whether this device may activate or take the updates.
    /// </summary>
    public class LicenseCheckStep : UpdateStep {
        public LicenseCheckStep(UpdateWindow window) : base(window) {
        }

        public override void Run() {
            Query(window.Host.IsActivation() ? "activate" : "license");
            UpdateInfo info = window.Info;
            window.Expired = !StoreServiceState(info.ServiceState);
            if (!window.Expired) {
                // The main program's licence reads the subscription's end and number from here.
                RegistryStore.SetValue(RegistryStore.RootKey, HostContext.GetRegistryPath(), "ExpiryDate", info.SubscriptionExpires);
                RegistryStore.SetValue(RegistryStore.RootKey, HostContext.GetRegistryPath(), "SubscriptionNumber", info.LicenseKey);
            }
            if (!window.Expired && window.Host.IsActivation()) {
                RegistryStore.SetValue(RegistryStore.RootKey, HostContext.GetRegistryPath(), "ActivationDone", 1);
                window.SettingsChanged = true;
            }
            RegistryStore.Flush(RegistryStore.RootKey);
            if (info.DeviceChanged == 1) {
                // The subscription moved to this device.
                window.SettingsChanged = true;
                window.Progress.PromptRestart(RestartChoice.SubscriptionTransferred);
            }
        }
    }
}
