namespace JalviBex.Mobile.AntiVirus.Updater {
    /// <summary>
    /// What UpdateWindow asks of the program that started the run.
    /// </summary>
    public interface IUpdateHost {
        /// <summary>True when the user started the run; errors are then reported to the main program too.</summary>
        bool IsInteractive();

        /// <summary>True for a product activation, false for a plain update.</summary>
        bool IsActivation();

        /// <summary>Message 0x409 arrived: bring the update screen to the front.</summary>
        void OnShowRequested();
    }
}
