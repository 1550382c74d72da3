/*
 * Choices offered when a referral card has expired: detach, add or cancel.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public enum RefferalCardExpiredSelection
    {
        DetachCard,
        AddCard,
        Cancel,
    }
}
