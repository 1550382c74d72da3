/*
 * Shows a message dialog from anywhere in the app.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public interface IGlobalAlertDialogService
    {
        void ShowDialog(string message);
    }
}
