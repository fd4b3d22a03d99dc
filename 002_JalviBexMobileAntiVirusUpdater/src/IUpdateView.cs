/*
 * Contract that the update logic uses to drive its window. It covers Yes/No and restart dialogs,
 * step and phase changes, and status text. It also covers progress, where the two totals set the
 * scale that UpdateProgress divides by.
 */
using System;

namespace JalviBex.Mobile.AntiVirus.Updater {

    public interface IUpdateView {
        IntPtr GetWindowHandle();

        bool ConfirmMessage(String message, String caption, bool currentlyInForeground);

        void PromptRestart(RestartChoice restartChoice);

        void NotifyRestart(RestartChoice restartChoice);

        void OnClosing();

        void ApplyPhase(UpdatePhase phase);

        void SetStatusText(string status);

        UpdateState GetState();

        void SetState(UpdateState state);

        void UpdateProgress(int curvalue);

        void SetCheckTotal(int total);

        void SetDownloadTotal(int total);
    }
}
