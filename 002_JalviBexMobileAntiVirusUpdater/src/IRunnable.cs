/*
 * Contract for an object whose work is started by calling Run.
 */
namespace JalviBex.Mobile.AntiVirus.Updater {
    public interface IRunnable {
        void Run();
    }
}
