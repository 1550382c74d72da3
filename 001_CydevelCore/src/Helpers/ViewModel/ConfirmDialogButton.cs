namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Button the user picked in a confirmation dialog.
    /// </summary>
    public enum ConfirmDialogButton
    {
        Confirm,
        Cancel
    }
}
