/*
 * States run from -1 to 4; None is -1, so default(StocktakingState) is InProgress.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum StocktakingState
    {
        None = -1,
        InProgress = 0,
        AwaitingAcceptance = 1,
        Canceled = 2,
        Accepted = 3,
        Refused = 4,
    }
}
