/*
 * Declares async statistics queries over a time span, each wrapped in a Result. Every My-prefixed
 * query has a counterpart, plain or Outlet-named, with the same parameters. The exception is
 * GetSalesByDateRange, which adds needSaveDateRange. Both product queries take a
 * ProductRatingMode. The three SalesScreen properties hold a start date, a finish date and a range
 * type alongside the queries.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Statistics
{
    public interface ISalesStatisticsService
    {
        Task<Result<List<StatisticProduct>>> GetMyProductsByDateRange(DateTime startDate, DateTime finishDate, ProductRatingMode mode);

        Task<Result<List<StatisticProduct>>> GetProductsByDateRange(DateTime startDate, DateTime finishDate, ProductRatingMode mode);

        Task<Result<List<StatisticSale>>> GetMySalesByDateRange(DateTime startDate, DateTime finishDate);

        Task<Result<List<StatisticSale>>> GetSalesByDateRange(DateTime startDate, DateTime finishDate, bool needSaveDateRange);

        /// <summary>
        /// The time-series and payment-type queries accept nullable user, department and partner
        /// ids alongside the time bounds.
        /// </summary>
        Task<Result<Series[]>> GetMyTimeSeries(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);

        Task<Result<Series[]>> GetOutletTimeSeries(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);

        DateTime SalesScreenStartDate { get; set; }

        DateTime SalesScreenFinishDate { get; set; }

        SalesRangeType SalesScreenRangeType { get; set; }

        Task<Result<PaymentType>> GetMyPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);

        Task<Result<PaymentType>> GetOutletPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId);

        Task<Result<PieChart>> GetMyPieChartByDateRange(DateTime startDate, DateTime finishDate);

        Task<Result<PieChart>> GetPieChartByDateRange(DateTime startDate, DateTime finishDate);
    }
}
