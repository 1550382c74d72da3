/*
 * Identifies which of three dialog buttons was chosen, using negative values.
 */
namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    public enum DialogButton
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }
}
