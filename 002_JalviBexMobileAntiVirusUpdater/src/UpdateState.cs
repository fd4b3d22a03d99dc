/*
 * Update steps in the order the form's labels show them, with None meaning no step.
 */
namespace JalviBex.Mobile.AntiVirus.Updater {
	public enum UpdateState {
		None,
		Check,
		Download,
		Verify,
		Install,
		Reboot
	}
}
