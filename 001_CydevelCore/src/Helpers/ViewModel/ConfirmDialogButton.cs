namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Button the user picked in a confirmation dialog. Positive, Yes, Accept, Ok and Right name the
    /// confirming button and Negative and Left the cancelling one, so they equal Confirm and Cancel.
    /// </summary>
    public enum ConfirmDialogButton
    {
        Confirm,
        Cancel,
        Positive = Confirm,
        Yes = Confirm,
        Accept = Confirm,
        Ok = Confirm,
        Right = Confirm,
        Negative = Cancel,
        Left = Cancel
    }
}
