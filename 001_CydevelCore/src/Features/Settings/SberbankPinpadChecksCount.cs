/*
 * Chooses whether the Sberbank pinpad check count is one or two.
 */
namespace Cydevel.Core.Features.Settings
{
    public enum SberbankPinpadChecksCount
    {
        One,
        Two,
    }
}
