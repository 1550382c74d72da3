/*
 * Declares low-level event and timing logging calls, and numbers the custom dimensions, from sale
 * id through stocktake id, as 1 to 7.
 */
using System.Collections.Generic;

namespace Cydevel.Core.Features.Analytics
{
    public partial interface IGoogleAnalyticsImplService
    {
        void LogEvent(string category, string action, string label, long value);
        void LogTiming(string category, long intervalMillis, string variable, string label);
    }

    // Пользовательские аспекты определяются с учетом проекта 
    public enum GoogleAnalyticsDimension
    {
        SaleId = 1,
        SaleBody = 2,
        SaleSellTime = 3,
        WithBonusCard = 4,
        ItemDiscountType = 5,
        ItemId = 6,
        StocktakeId = 7
    }
}
