/*
 * Declares small enums for statistics screens: statistic kind, range presets, tab selection and
 * sales scope.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Statistics
{
    public enum SaleStatisticType
    {
        /// <summary>Продажи</summary>
        Sales,

        /// <summary>Возвраты</summary>
        Refunds,

        /// <summary>Итог</summary>
        Total,
    }
    /// <summary>
    /// Unselected comes last, so default(SalesRangeType) is Today, not Unselected.
    /// </summary>
    public enum SalesRangeType
    {
        Today,
        Yesterday,
        Week,
        Month,
        ByDate,
        ByDateRange,
        Unselected,
    }

    /// <summary>
    /// Products is the zero value and so the default tab.
    /// </summary>
    public enum SelectedTab
    {
        Products,
        Components,
        Statistics
    }

    public enum SalesType
    {
        /// <summary>Продажи к моей кассе</summary>
        SalesByMe,

        /// <summary>Продажи к моей точке продаж</summary>
        SalesByTradePoint,
    }
}
