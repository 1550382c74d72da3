namespace Cydevel.Core.Features.Keyboard
{
    /// <summary>
    /// Shows and hides the platform's on-screen keyboard.
    /// </summary>
    public interface IKeyboardManager
    {
        bool IsKeyboardShown { get; }

        void ShowKeyboard();

        void HideKeyboard();
    }
}
