/*
 * Chooses how a Sberbank check copy is cut: none, knife or delay.
 */
namespace Cydevel.Core.Features.Settings
{
    public enum SberbankWayToCutCheckCopy
    {
        None,
        Knife,
        Delay,
    }
}
