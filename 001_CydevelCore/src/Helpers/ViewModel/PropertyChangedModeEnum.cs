/*
 * Origin of a property change; None is explicitly 0, so ByUser is 1 and ByCode is 2.
 */
namespace Cydevel.Core.Helpers.ViewModel
{
    public enum PropertyChangedModeEnum
    {
        None = 0,
        ByUser,
        ByCode
    }
}
