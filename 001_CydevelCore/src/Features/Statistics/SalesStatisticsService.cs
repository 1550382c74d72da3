/*
 * Fetches sales statistics from the network manager: pie charts, product ratings, sales lists,
 * time series and payment-type breakdowns. The date-range methods first store the caller's range
 * in the SalesScreen properties and then convert both bounds to UTC, so the stored range keeps the
 * caller's values while the request carries UTC. The user or department id is read from the user
 * service on each call and sent as a one-element array. The time-series and payment-type methods
 * pass their dates through unconverted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Statistics
{
	internal sealed class SalesStatisticsService : ISalesStatisticsService
	{
		private readonly IUserService _userService;
		private readonly INetworkManager _networkManager;
		private readonly ITimeConverter _timeConverter;
		
		public SalesStatisticsService(
			ITimeConverter timeConverter,
			INetworkManager networkManager,
			IUserService userService
		)
		{
			// Each dependency is checked here, so a missing one fails at construction rather than
			// on the first request.
			_timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
			_userService = userService ?? throw new ArgumentNullException(nameof(userService));
			_networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
		}
		
		public async Task<Result<PieChart>> GetPieChartByDateRange(DateTime startDate, DateTime finishDate)
		{
			// The range is stored before the parameters are reassigned to UTC below, so the
			// properties keep the values the caller passed.
			SalesScreenStartDate = startDate;
			SalesScreenFinishDate = finishDate;
			
			startDate = _timeConverter.ToUtc(startDate);
			finishDate = _timeConverter.ToUtc(finishDate);
			
			// The department id goes in the last array slot of GetPieChart; the user-scoped
			// variant below fills the slot before it instead. The slot used decides whether the
			// chart covers the department or one user.
			var departmentId = _userService.CurrentDepartment.Id;
			
			return await _networkManager.GetPieChart(startDate, finishDate, null, null, new Guid[] {departmentId});
		}
		
		public async Task<Result<PieChart>> GetMyPieChartByDateRange(DateTime startDate, DateTime finishDate)
		{
			SalesScreenStartDate = startDate;
			SalesScreenFinishDate = finishDate;
			
			startDate = _timeConverter.ToUtc(startDate);
			finishDate = _timeConverter.ToUtc(finishDate);
			
			var userId = _userService.User.Id;
			
			return await _networkManager.GetPieChart(startDate, finishDate, null, new Guid[] { userId}, null);
		}

		public async Task<Result<List<StatisticProduct>>> GetProductsByDateRange(DateTime startDate, DateTime finishDate, ProductRatingMode mode)
		{
			SalesScreenStartDate = startDate;
			SalesScreenFinishDate = finishDate;

			startDate = _timeConverter.ToUtc(startDate);
			finishDate = _timeConverter.ToUtc(finishDate);

			var departmentId = _userService.CurrentDepartment.Id;
			// The department array is the sixth argument here, while GetMyProductsByDateRange puts
			// the user array in the fifth.
			return await _networkManager.GetProducts(startDate, finishDate, mode, null, null, new Guid[] {departmentId}, null);
		}
		
		public async Task<Result<List<StatisticProduct>>> GetMyProductsByDateRange(DateTime startDate, DateTime finishDate, ProductRatingMode mode)
		{
			SalesScreenStartDate = startDate;
			SalesScreenFinishDate = finishDate;

			startDate = _timeConverter.ToUtc(startDate);
			finishDate = _timeConverter.ToUtc(finishDate);

			var userId = _userService.User.Id;
			return await _networkManager.GetProducts(startDate, finishDate, mode, null, new Guid[] { userId }, null, null);
		}
		
		public async Task<Result<List<StatisticSale>>> GetMySalesByDateRange(DateTime startDate, DateTime finishDate)
		{
			SalesScreenStartDate = startDate;
			SalesScreenFinishDate = finishDate;
			
			startDate = _timeConverter.ToUtc(startDate);
			finishDate = _timeConverter.ToUtc(finishDate);
			
			var userId = _userService.User.Id;
			return await _networkManager.GetSales(startDate, finishDate, null, new Guid[] { userId }, null, null);
		}

		public async Task<Result<List<StatisticSale>>> GetSalesByDateRange(DateTime startDate, DateTime finishDate, bool needSaveDateRange)
		{
			// With needSaveDateRange false, sales are fetched without replacing the stored
			// SalesScreen range.
			if (needSaveDateRange)
			{
				SalesScreenStartDate = startDate;
				SalesScreenFinishDate = finishDate;
			}

			startDate = _timeConverter.ToUtc(startDate);
			finishDate = _timeConverter.ToUtc(finishDate);

			var departmentId = _userService.CurrentDepartment.Id;
			return await _networkManager.GetSales(startDate, finishDate, null, null, new Guid[]{departmentId}, null);
		}

		public Task<Result<Series[]>> GetMyTimeSeries(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId)
		{
			// The departmentId argument is not forwarded; null goes in its place, so only userId
			// and partnerId filter the series.
			return _networkManager.GetMyTimeSeries(startTime, endTime, userId, null, partnerId);
		}
		
		public Task<Result<Series[]>> GetOutletTimeSeries(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId)
		{
			// Only departmentId is forwarded; userId and partnerId are replaced with null.
			return _networkManager.GetOutletTimeSeries(startTime, endTime, null, departmentId, null);
		}

		public Task<Result<PaymentType>> GetMyPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId)
		{
			return _networkManager.GetMyPaymentTypes(startTime, endTime, userId, null, partnerId);
		}

		public Task<Result<PaymentType>> GetOutletPaymentTypes(DateTime startTime, DateTime endTime, Guid? userId, Guid? departmentId, Guid? partnerId)
		{
			return _networkManager.GetOutletPaymentTypes(startTime, endTime, null, departmentId, null);
		}

		/// <summary>
		/// These hold the most recent range stored by the methods above. SalesScreenRangeType is
		/// never set in this class.
		/// </summary>
		public DateTime SalesScreenStartDate { get; set; }
		public DateTime SalesScreenFinishDate { get; set; }
		public SalesRangeType SalesScreenRangeType { get; set; }
	}
}
