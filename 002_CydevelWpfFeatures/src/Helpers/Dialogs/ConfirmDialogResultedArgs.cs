/*
 * Carries one confirm-dialog outcome: the dialog, its tag, the button pressed and whether it
 * closed without a choice, which defaults to false.
 */
namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    public class ConfirmDialogResultedArgs
    {
        public ConfirmDialog Dialog { get; set; }

        public string Tag { get; set; }

        public DialogButton Button { get; set; }

        public bool Canceled { get; set; }

        public ConfirmDialogResultedArgs(ConfirmDialog dialog, string tag, DialogButton button, bool canceled = false)
        {
            Dialog = dialog;
            Tag = tag;
            Button = button;
            Canceled = canceled;
        }
    }
}
