/*
 * Carries a radio dialog's single-choice outcome: the dialog, the chosen index in Which, and the
 * dialog's tag.
 */
namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    public class SingleChoiseDialogResultedArgs
    {
        public RadioDialog Dialog { get; set; }
        public int Which { get; set; }
        public string Tag { get; set; }

        public SingleChoiseDialogResultedArgs(RadioDialog dialog, int which, string tag)
        {
            Dialog = dialog;
            Which = which;
            Tag = tag;
        }
    }
}
