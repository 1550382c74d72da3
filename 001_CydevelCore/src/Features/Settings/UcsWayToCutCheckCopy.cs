/*
 * Chooses how a UCS check copy is cut: none, knife or delay.
 */
namespace Cydevel.Core.Features.Settings
{
    public enum UcsWayToCutCheckCopy
    {
        None,
        Knife,
        Delay,
    }
}
