/*
 * Outcome of a stocktake state change. Success is the zero value.
 */
namespace Cydevel.Core.Features.Stocktake
{
    public enum StocktakeStateChangeResult
    {
        Success,
        Conflict
    }
}
