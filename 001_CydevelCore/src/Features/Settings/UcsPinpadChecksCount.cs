/*
 * Chooses whether the UCS pinpad check count is one or two.
 */
namespace Cydevel.Core.Features.Settings
{
    public enum UcsPinpadChecksCount
    {
        One,
        Two,
    }
}
