using System;
using System.Diagnostics;
using Cydevel.Core.Features.Keyboard;

namespace Cydevel.Wpf.Features.Keyboard
{
    /// <summary>
    /// Shows the Windows on-screen keyboard (osk.exe) and closes the one it started.
    /// </summary>
    internal sealed class WpfKeyboardManager : IKeyboardManager
    {
        private Process _keyboardProcess;

        public bool IsKeyboardShown => _keyboardProcess != null && !_keyboardProcess.HasExited;

        public void ShowKeyboard()
        {
            if (IsKeyboardShown)
            {
                return;
            }

            _keyboardProcess = Process.Start(new ProcessStartInfo("osk.exe") { UseShellExecute = true });
        }

        public void HideKeyboard()
        {
            if (!IsKeyboardShown)
            {
                return;
            }

            try
            {
                _keyboardProcess.Kill();
            }
            catch (InvalidOperationException)
            {
                // It closed between the check and the kill.
            }

            _keyboardProcess = null;
        }
    }
}
