/*
 * Lists the two UCS terminal models the settings can select.
 */
namespace Cydevel.Core.Features.Settings
{
    public enum UcsTerminalModel
    {
        Verifone,
        Ingenico,
    }
}
