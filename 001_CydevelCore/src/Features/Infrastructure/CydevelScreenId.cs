/*
 * Identifies the app's screens as plain enum values, from the price list and fiscal settings
 * through stocktake, statistics and store documents.
 */
namespace Cydevel.Core.Features.Infrastructure
{
    public enum CydevelScreenId
    {
        PriceList,
        Fiscal,
        UcsAcquiring,
        Referral,
        DeferredSales,
        UnsentSales,
        Refund,
        TradePointSales,
        MySales,
        Checks,
        Orders,
        Preferences,
        Guide,
        Stocktake,
        Statistics,
        StoreDocuments,
    }
}
