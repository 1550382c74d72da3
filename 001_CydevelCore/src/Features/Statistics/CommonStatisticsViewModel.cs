/*
 * Drives a sales statistics screen. It picks a local date interval from the range chosen in the
 * sales statistics service, then fetches time series and payment type totals for either the
 * current user or the whole outlet. From these it builds formatted totals, legend texts and
 * OxyPlot models for the view to bind to. CreateCommand has to run before any chart is built,
 * because it creates the PlotManager that every chart path uses, and InitCommand decides whose
 * sales are fetched. ReloadStatistics awaits UpdateData, which loads the series and then the
 * payment types, and afterwards builds the mini area plots from the lists the series step filled.
 * A lost connection or a failed fetch is shown through ExplanatoryInfo, and the tag on that info
 * sends the button press back into ExplanatoryButtonClickedCommand.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics.OxyPlot;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using OxyPlot;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Statistics
{
	public sealed class CommonStatisticsViewModel : NotifyObject
	{
		public ViewRequest StartSyncRequest { get; } = new ViewRequest();
		public ViewRequest RefreshDataRequested { get; } = new ViewRequest();
		/// <summary>
		/// Each tag's value is its own name. The tags are attached to an ExplanatoryInfo and later
		/// matched as case labels in ExplanatoryButtonClickedCommand, so a button press maps to an
		/// action.
		/// </summary>
		private const string _explanatoryEmptyDatabase = nameof(_explanatoryEmptyDatabase);
		private const string _explanatoryBadConnection = nameof(_explanatoryBadConnection);
		/// <summary>
		/// Created only in CreateCommand. ReloadStatistics and UpdatePaymentTypesGraphImpl
		/// dereference it, so calling them before CreateCommand hits a null reference.
		/// </summary>
		private PlotManager _plotManager;
		
		private PlotModel _salesPlotModel;
		private PlotModel _refundsPlotModel;
		private PlotModel _totalPlotModel;
		private PlotModel _averageReceiptPlotModel;
		private PlotModel _pieSlicesPlotModel;
		private string _legendCashText;
		private string _legendCashlessText;
		private string _legendBonusText;
		private string _salesTotal;
		private string _refundsTotal;
		private string _totalTotal;

		private readonly INetworkManager _networkManager;
		private readonly ISalesStatisticsService _salesStatisticsService;
		private readonly IUserService _userService;
		private readonly IAppDeviceService _appDeviceService;

		private readonly TenantContext _tenantContext;
		private readonly AccountContext _accountContext;
		private ExplanatoryInfo _explanatoryInfo;
		private readonly ITimeConverter _timeConverter;

		/// <summary>
		/// The four series lists are replaced as a whole on every successful series load in
		/// UpdateSeriesGraphsImpl, and ReloadStatistics reads them afterwards. They start empty, so
		/// the first plots can be built even before any data arrives.
		/// </summary>
		private List<GraphSeriesBlock> _salesDataSource = new List<GraphSeriesBlock>();
		private List<GraphSeriesBlock> _totalDataSource = new List<GraphSeriesBlock>();
		private List<GraphSeriesBlock> _refundsDataSource = new List<GraphSeriesBlock>();
		/// <summary>
		/// Selects which part of the payment data (Sales, Refunds or Total) feeds the pie and the
		/// legends. It survives reloads, but CreateCommand resets it to Total.
		/// </summary>
		private SaleStatisticType _currentMoneySaleStatisticsType = SaleStatisticType.Total;
		private List<GraphSeriesBlock> _averageReceiptDataSource = new List<GraphSeriesBlock>();
		private ProgressBarInfo _progressBarInfo;
		private ProgressBarInfo _paymentTypesProgressBarInfo;
		private string _legendTotalText;
		private string _title;
		private string _averageReceiptTotal;
		private bool _twoColumnMode;
		private bool _averageReceiptGraphVisible;
		/// <summary>
		/// Captured once at construction, so the Today, Yesterday, Week and Month intervals stay
		/// anchored to the moment the view model was created, not to the moment of each reload.
		/// </summary>
		private DateTime _now;
		private SalesType _salesType;
		private string _legendAdditionalText;
		private bool _legendAdditionalVisible;

		public CommonStatisticsViewModel(INetworkManager networkManager,
										 ISalesStatisticsService salesStatisticsService,
				IUserService userService, ITimeConverter timeConverter, IAppDeviceService appDeviceService,
				AccountContext accountContext,TenantContext tenantContext)
		{
			this._networkManager = networkManager;
			this._salesStatisticsService = salesStatisticsService;
			this._userService = userService;
			this._timeConverter = timeConverter;
			this._appDeviceService = appDeviceService;
			_accountContext                                  = accountContext    ?? throw new ArgumentNullException(nameof(accountContext));
			_tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));

			_now = DateTime.Now;
		}

		public bool TwoColumnMode
		{
			get { return _twoColumnMode; }
			set { Set(ref _twoColumnMode, value); }
		}

		/// <summary>
		/// Computed from the service on every read and has no backing field. ReloadStatistics
		/// therefore raises its change notification by hand. Explicit date ranges and months show
		/// the start date, weeks show fixed resource text, and every other selected type falls
		/// through to the today text.
		/// </summary>
		public string RangeBegin
		{
			get
			{
				if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Unselected)
				{
					return string.Empty;
				}

				switch (_salesStatisticsService.SalesScreenRangeType)
				{
					case SalesRangeType.ByDateRange:
					case SalesRangeType.Month:
						return _salesStatisticsService.SalesScreenStartDate.Date.ToShortDateString();
					case SalesRangeType.Week:
						return CommonResources.week_range_begin;
					default:
						return CommonResources.today_range_begin;
				}
			}
		}

		/// <summary>
		/// Mirrors RangeBegin but uses the finish date, and is refreshed at the same point in
		/// ReloadStatistics.
		/// </summary>
		public string RangeEnd
		{
			get
			{
				if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Unselected)
				{
					return string.Empty;
				}

				switch (_salesStatisticsService.SalesScreenRangeType)
				{
					case SalesRangeType.ByDateRange:
					case SalesRangeType.Month:
						return _salesStatisticsService.SalesScreenFinishDate.Date.ToShortDateString();
					case SalesRangeType.Week:
						return CommonResources.week_range_end;
					default:
						return CommonResources.today_range_end;
				}
			}
		}

		public bool AverageReceiptGraphVisible
		{
			get { return _averageReceiptGraphVisible; }
			set { Set(ref _averageReceiptGraphVisible, value); }
		}

		public string LegendTotalText
		{
			get { return _legendTotalText; }
			set { Set(ref _legendTotalText, value); }
		}

		public ProgressBarInfo PaymentTypesProgressBarInfo
		{
			get { return _paymentTypesProgressBarInfo; }
			set { Set(ref _paymentTypesProgressBarInfo, value); }
		}

		public ProgressBarInfo ProgressBarInfo
		{
			get { return _progressBarInfo; }
			set { Set(ref _progressBarInfo, value); }
		}

		public ExplanatoryInfo ExplanatoryInfo
		{
			get { return _explanatoryInfo; }
			set { Set(ref _explanatoryInfo, value); }
		}

		public string SalesTotal
		{
			get { return _salesTotal; }
			set { Set(ref _salesTotal, value); }
		}

		public string RefundsTotal
		{
			get { return _refundsTotal; }
			set { Set(ref _refundsTotal, value); }
		}

		public string TotalTotal
		{
			get { return _totalTotal; }
			set { Set(ref _totalTotal, value); }
		}

		public PlotModel RefundsPlotModel
		{
			get { return _refundsPlotModel; }
			set { Set(ref _refundsPlotModel, value); }
		}

		public PlotModel TotalPlotModel
		{
			get { return _totalPlotModel; }
			set { Set(ref _totalPlotModel, value); }
		}

		public PlotModel SalesPlotModel
		{
			get { return _salesPlotModel; }
			set { Set(ref _salesPlotModel, value); }
		}

		public string LegendCashText
		{
			get { return _legendCashText; }
			set { Set(ref _legendCashText, value); }
		}

		public string LegendCashlessText
		{
			get { return _legendCashlessText; }
			set { Set(ref _legendCashlessText, value); }
		}

		public string LegendBonusText
		{
			get { return _legendBonusText; }
			set { Set(ref _legendBonusText, value); }
		}

		public string LegendAdditionalText
		{
			get { return _legendAdditionalText; }
			set { Set(ref _legendAdditionalText, value); }
		}
		public bool LegendAdditionalVisible
		{
			get { return _legendAdditionalVisible; }
			set { Set(ref _legendAdditionalVisible, value); }
		}

		public PlotModel PieSlicesPlotModel
		{
			get { return _pieSlicesPlotModel; }
			set { Set(ref _pieSlicesPlotModel, value); }
		}

		public PlotModel AverageReceiptPlotModel
		{
			get { return _averageReceiptPlotModel; }
			set { Set(ref _averageReceiptPlotModel, value); }
		}

		public string AverageReceiptTotal
		{
			get { return _averageReceiptTotal; }
			set { Set(ref _averageReceiptTotal, value); }
		}

		/// <summary>
		/// Entry point for showing the screen. It resets the column mode and creates a fresh
		/// PlotManager before doing anything else. The chart models are then rebuilt only if the
		/// connection check passes and both stored dates are set.
		/// </summary>
		public async void CreateCommand()
		{
			TwoColumnMode = false;
			_plotManager = new PlotManager();

			var isConnected = await _networkManager.IsConnected()
													   .ConfigureAwait(false);

			// When offline, the bad-connection tag makes the repeat button call ReloadStatistics
			// later. The method returns without loading anything.
			if (!isConnected)
			{
				ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_bad_connection_title,
													CommonResources.explanatory_bad_connection_refund_description,
													CommonResources.explanatory_repeat_button,
													null,
													_explanatoryBadConnection,
													ExplanatoryMessageType.BadConnection);
				return;
			}

			// Both dates must differ from DateTime.MinValue, which is how the service marks "not
			// chosen". Only then is the money type reset to Total and a load started.
			if (_salesStatisticsService.SalesScreenStartDate != DateTime.MinValue
					&& _salesStatisticsService.SalesScreenFinishDate != DateTime.MinValue)
			{
				_currentMoneySaleStatisticsType = SaleStatisticType.Total;
				ReloadStatistics();
				return;
			}
			// With no range stored, a default prompt with no tag and message type None is shown
			// instead of charts.
			ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_sales_default_title, "",                                                  "",
                                              null, null,                                                  
                                            ExplanatoryMessageType.None);
		}

		/// <summary>
		/// Sets whether GetSeries and GetPaymentTypesDataByType call the "my" or the "outlet"
		/// service methods. Until this runs, _salesType keeps its enum default.
		/// </summary>
		public void InitCommand(SalesType salesType)
		{
			_salesType = salesType;
		}

		public void StopCommand()
		{
			
		}

		/// <summary>
		/// Skips the load when the range is Unselected or when both dates are MinValue. If only one
		/// date is MinValue, the load still runs.
		/// </summary>
		public async void ReloadStatistics()
		{
			var rangeUnselected = _salesStatisticsService.SalesScreenRangeType == SalesRangeType.Unselected;
			if (rangeUnselected || _salesStatisticsService.SalesScreenStartDate == DateTime.MinValue && _salesStatisticsService.SalesScreenFinishDate == DateTime.MinValue)
			{
				return;
			}
			// If UpdateData fails, the series lists still hold the previous load's blocks, or
			// empty lists on the first run. The plots below are built from those in either case.
			await
				UpdateData(_currentMoneySaleStatisticsType, GetDateTimeInterval()).ConfigureAwait(false);

			
			SalesPlotModel = _plotManager.GetMiniAreaPlotModel(_salesDataSource, _salesStatisticsService.SalesScreenRangeType, _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);
			RefundsPlotModel = _plotManager.GetMiniAreaPlotModel(_refundsDataSource, _salesStatisticsService.SalesScreenRangeType, _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);
			TotalPlotModel = _plotManager.GetMiniAreaPlotModel(_totalDataSource, _salesStatisticsService.SalesScreenRangeType, _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);

			// For Today the average receipt chart is hidden and its model is not rebuilt, so any
			// earlier AverageReceiptPlotModel stays assigned.
			if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Today)
			{
				AverageReceiptGraphVisible = false;
			}
			else
			{
				AverageReceiptGraphVisible = true;
				AverageReceiptPlotModel = _plotManager.GetMiniAreaPlotModel(_averageReceiptDataSource, _salesStatisticsService.SalesScreenRangeType, _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);
			}

			OnPropertyChanged(nameof(RangeBegin));
			OnPropertyChanged(nameof(RangeEnd));
		}

		/// <summary>
		/// Clears only the three mini area plot models. The pie and the average receipt models are
		/// left in place.
		/// </summary>
		public void CloseCommand()
		{
			SalesPlotModel = null;
			RefundsPlotModel = null;
			TotalPlotModel = null;
		}

		/// <summary>
		/// Stores the selection so later reloads keep it, but refetches only the payment type data
		/// for the current interval. The time series and their plots are not reloaded.
		/// </summary>
		public async void SaleStatisticTypeForMoneySelectedCommand(SaleStatisticType type)
		{
			_currentMoneySaleStatisticsType = type;
			await UpdatePaymentTypesGraph(type, GetDateTimeInterval()).ConfigureAwait(false);
		}

		/// <summary>
		/// The tag comes from the ExplanatoryInfo whose button was pressed. The empty-database tag
		/// asks the view to start a sync, and the bad-connection tag signals a refresh and reloads.
		/// Any other tag, a null one included, reaches default and throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void ExplanatoryButtonClickedCommand(string tag)
		{
			switch (tag)
			{
				case _explanatoryEmptyDatabase:
					StartSyncRequest.OnNext(null);
					break;

				case _explanatoryBadConnection:
					RefreshDataRequested?.OnNext(null);
					ReloadStatistics();
					break;
				default:
					throw new ArgumentOutOfRangeException(tag);
					
			}
		}


		#region Private Methods

		/// <summary>
		/// Returns local-time bounds that GetSeries and GetPaymentTypesDataByType later convert to
		/// UTC. Each fixed range ends at 23:59:59 of its last day.
		/// </summary>
		private Tuple<DateTime, DateTime> GetDateTimeInterval()
		{
			// если диапазон не был выбран - сегодня
			if (_salesStatisticsService.SalesScreenRangeType == SalesRangeType.Unselected)
			{
				return new Tuple<DateTime, DateTime>(_now.Date, _now.Date + new TimeSpan(23, 59, 59));
			}

			switch (_salesStatisticsService.SalesScreenRangeType)
			{
				// если сегодня - сегодня
				case SalesRangeType.Today:
									  return new Tuple<DateTime, DateTime>(_now.Date, _now.Date + new TimeSpan(23, 59, 59));

				// если вчера - вчера
				case SalesRangeType.Yesterday:
										return new Tuple<DateTime, DateTime>(_now.AddDays(-1).Date,
																			 _now.AddDays(-1).Date + new TimeSpan(23, 59, 59));

				// если неделя, то с понедельника до воскресенья включительно текущей недели
				case SalesRangeType.Week:
					// Days elapsed since Monday. DayOfWeek counts Sunday as 0, so adding 6 modulo
					// 7 shifts the count to start at Monday. Wednesday (3) gives 2, and Sunday (0)
					// gives 6, so a Sunday maps back to the Monday six days earlier.
					var daysSinceMonday = ((int)_now.DayOfWeek + 6) % 7;
					var weekStart = _now.AddDays(-daysSinceMonday).Date;
					var weekEnd = _now.AddDays(-daysSinceMonday).Date.AddDays(6);
										return new Tuple<DateTime, DateTime>(weekStart,weekEnd.Date + new TimeSpan(23, 59, 59));

				// если месяц - с первого числа до последнего в этом месяце
				case SalesRangeType.Month:
					// Subtracting Day minus 1 lands on the first of the month. Adding DaysInMonth
					// minus 1 then reaches the last day. For example, the 15th of a 30-day month
					// goes back 14 days to the 1st, and 29 days forward to the 30th.
					var monthStart = _now.AddDays(-_now.Day + 1).Date;
					var monthEnd = _now.AddDays(-_now.Day + 1).Date.AddDays(DateTime.DaysInMonth(_now.Year,_now.Month) - 1);
					return new Tuple<DateTime, DateTime>(monthStart,monthEnd.Date + new TimeSpan(23,59,59));
				// иначе, показываем по дате 
				default:
					// Explicit ranges use the stored start and finish dates as they are, without
					// truncating to the day or extending to 23:59:59.
					return new Tuple<DateTime, DateTime>(_salesStatisticsService.SalesScreenStartDate,
														 _salesStatisticsService.SalesScreenFinishDate);
			}
		}

		/// <summary>
		/// Fetches the payment breakdown, picks the Sales, Refunds or Total part according to type,
		/// writes the legends and builds the pie chart. A failed fetch is returned unchanged, and
		/// no legend or pie is touched.
		/// </summary>
		private async Task<Result> UpdatePaymentTypesGraphImpl(SaleStatisticType type,
													 Tuple<DateTime, DateTime> interval)
		{
			var paymentTypesResult = await GetPaymentTypesDataByType(interval)
					.ConfigureAwait(false);

			if (paymentTypesResult.Failure)
			{
				return paymentTypesResult;
			}

			var paymentType = paymentTypesResult.Value;
			var paymentData = type == SaleStatisticType.Sales
				? paymentType.Sales
				: type == SaleStatisticType.Refunds ? paymentType.Refunds : paymentType.Total;



			// Legends are set before clamping, so they show the signed amounts. For example, Cash
			// of -50 appears as -50 in the legend while its pie slice becomes 0.
			SetLegend(paymentData);

			// Negative amounts are clamped to zero in paymentData before it is handed to the pie
			// model, so no slice receives a negative value.
			paymentData.Cash = paymentData.Cash < 0 ? 0 : paymentData.Cash;
			paymentData.Cashless = paymentData.Cashless < 0 ? 0 : paymentData.Cashless;
			paymentData.Bonus = paymentData.Bonus < 0 ? 0 : paymentData.Bonus;
			paymentData.Other = paymentData.Other < 0 ? 0 : paymentData.Other;
		    
            PieSlicesPlotModel = _plotManager.GetPieSlicesPlotModel(paymentData);
			return paymentTypesResult;
		}

		/// <summary>
		/// Wraps UpdatePaymentTypesGraphImpl with its own progress indicator, separate from
		/// ProgressBarInfo. Errors go to ExplanatoryInfo, and the indicator is cleared in finally
		/// even if the call throws.
		/// </summary>
		private async Task<Result> UpdatePaymentTypesGraph(SaleStatisticType type,
															Tuple<DateTime, DateTime> interval)
		{
		
			PaymentTypesProgressBarInfo =
				new ProgressBarInfo(CommonResources.statistics_getting_data,
									ProgressBarInfo.ProgressBarType.FullScreen);





			try
			{
			   var result = await UpdatePaymentTypesGraphImpl(type, interval)
					.ConfigureAwait(false);

				if (result.Failure)
				{
					ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_bad_connection_title,
														  result.Error,
														  CommonResources.explanatory_repeat_button, null,
														  _explanatoryBadConnection,
														  ExplanatoryMessageType.BadConnection);
					return result;
				}

				// On success the explanatory message is cleared, which removes any earlier error
				// shown on the screen.
				ExplanatoryInfo = null;
				return result;
			}
			finally
			{
				PaymentTypesProgressBarInfo = null;
			}
		}

		/// <summary>
		/// Every legend, including the total, is formatted with the current tenant's currency
		/// symbol. The total is the sum of the four unclamped amounts.
		/// </summary>
		private void SetLegend(PaymentData paymentData)
		{
			LegendCashText =
					paymentData.Cash.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			LegendCashlessText =
					paymentData.Cashless.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			LegendBonusText =
					paymentData.Bonus.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			LegendAdditionalText =
					paymentData.Other.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			LegendTotalText =
					(paymentData.Cash + paymentData.Cashless + paymentData.Bonus+paymentData.Other)
					.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			SetLegendVisible(paymentData);
		}
		private void SetLegendVisible(PaymentData paymentData)
        {
            // The additional legend appears when there is a positive Other amount or when the
            // application settings list any additional payment types, even if the Other amount is
            // zero.
            if (paymentData.Other > 0 || _userService.ApplicationSettings.AdditionalPaymentTypes.Length > 0)
            {
                LegendAdditionalVisible = true;
                return;
            }

            LegendAdditionalVisible = false;
        }


		/// <summary>
		/// SalesByMe fetches the user's own payment types, any other SalesType fetches the
		/// whole outlet; the local interval bounds are converted to UTC first.
		/// </summary>
		private async Task<Result<PaymentType>> GetPaymentTypesDataByType(Tuple<DateTime, DateTime> interval)
		{
			
				return _salesType == SalesType.SalesByMe
					? await _salesStatisticsService
							.GetMyPaymentTypes(_timeConverter.ToUtc(interval.Item1), _timeConverter.ToUtc(interval.Item2),
											   _userService.User.Id, _userService.CurrentDepartment.Id, _userService.User.PartnerId)
							.ConfigureAwait(false)
					: await _salesStatisticsService
							.GetOutletPaymentTypes(_timeConverter.ToUtc(interval.Item1), _timeConverter.ToUtc(interval.Item2),
												   _userService.User.Id, _userService.CurrentDepartment.Id, _userService.User.PartnerId)
							.ConfigureAwait(false);
		}

		/// <summary>
		/// Runs the two loads in order under one full-screen progress bar: first the series, then
		/// the payment types. The first failure sets the bad-connection message and stops, so a
		/// failed series load never fetches payment types. The bar is cleared in finally.
		/// </summary>
		private async Task<Result> UpdateData(SaleStatisticType type,
											  Tuple<DateTime, DateTime> interval)
		{
			
			

			ProgressBarInfo =
				new ProgressBarInfo(CommonResources.statistics_getting_data,
									ProgressBarInfo.ProgressBarType.FullScreen);

			try
			{
				var result = await UpdateSeriesGraphsImpl(interval)
									 .ConfigureAwait(false);

				if (result.Failure)
				{
					ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_bad_connection_title,
														  result.Error,
														  CommonResources.explanatory_repeat_button, null,
														  _explanatoryBadConnection,
														  ExplanatoryMessageType.BadConnection);
					return result;
				}

				result = await UpdatePaymentTypesGraphImpl(type, interval)
							   .ConfigureAwait(false);

				if (result.Failure)
				{
					ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_bad_connection_title,
														  result.Error,
														  CommonResources.explanatory_repeat_button, null,
														  _explanatoryBadConnection,
														  ExplanatoryMessageType.BadConnection);
					return result;
				}

				ExplanatoryInfo = null;
				return result;
			}
			finally
			{
				ProgressBarInfo = null;
			}
		}


		/// <summary>
		/// The totals are summed over every block and formatted in the tenant currency before the
		/// chart lists are rebuilt. For example, blocks with Sales prices 500 and 1000 and counts 1
		/// and 2 give 1500 in sales over 3 receipts, so the average is 500.
		/// </summary>
		private async Task<Result> UpdateSeriesGraphsImpl(Tuple<DateTime, DateTime> interval)
		{
			var series = await GetSeries(interval)
							 .ConfigureAwait(false);

			if (series.Failure)
			{
				return series;
			}


			var data = series.Value;

			var salesTotal = data.Sum(t => t.Sales.Price);
			// This counts the Sales series, matching the numerator in the average below, which is
			// the Sales price sum.
			var salesReceiptCount = data.Sum(t => t.Sales.Count);
			SalesTotal = salesTotal.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			RefundsTotal = data.Sum(t => t.Refunds.Price)
								.GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			TotalTotal = data.Sum(t => t.Total.Price)
							 .GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());
			// Average receipt = sales total / Sales.Count over all blocks; a zero count is
			// replaced by 1 so the division cannot throw, e.g. 0 sales and 0 count shows 0 instead
			// of failing.
			AverageReceiptTotal = (salesTotal / (salesReceiptCount == 0 ? 1 : salesReceiptCount)).GetFormatPriceWithCurrency(_tenantContext.Tenant.GetCurrencySymbol());

			// Each series list keeps one GraphSeriesBlock per returned block. The block time is
			// converted from UTC to local time so the charts line up with the local interval.
			_salesDataSource = data.Select(t => new GraphSeriesBlock()
			{
				Price = t.Sales.Price,
				Date = _timeConverter.ToLocalTime(t.Time)
			}).ToList();

			_refundsDataSource = data.Select(t => new GraphSeriesBlock()
			{
				Price = t.Refunds.Price,
				Date = _timeConverter.ToLocalTime(t.Time)
			}).ToList();

			_totalDataSource = data.Select(t => new GraphSeriesBlock()
			{
				Price = t.Total.Price,
				Date = _timeConverter.ToLocalTime(t.Time)
			}).ToList();

			// The average receipt chart plots each block's Total.Average. The headline
			// AverageReceiptTotal above is computed from Sales instead.
			_averageReceiptDataSource = data.Select(t => new GraphSeriesBlock()
			{
				Price = t.Total.Average,
				Date = _timeConverter.ToLocalTime(t.Time)
			}).ToList();
			return series;
		}

		/// <summary>
		/// Series-only counterpart of UpdateData, using the same progress bar and error handling
		/// but with no payment type step.
		/// </summary>
		private async Task<Result> UpdateSeriesGraphs(Tuple<DateTime, DateTime> interval)
		{
			
		

			ProgressBarInfo =
				new ProgressBarInfo(CommonResources.statistics_getting_data,
									ProgressBarInfo.ProgressBarType.FullScreen);

			try
			{
				var series = await UpdateSeriesGraphsImpl(interval)
									.ConfigureAwait(false);

                if (series.Failure)
					{
						ExplanatoryInfo = new ExplanatoryInfo(CommonResources.explanatory_bad_connection_title,
															  series.Error,
															  CommonResources.explanatory_repeat_button, null,
															  _explanatoryBadConnection,
															  ExplanatoryMessageType.BadConnection);
						return series;
					}

					ExplanatoryInfo = null;
				
				return series;
			}
			finally
			{
				ProgressBarInfo = null;
			}
		}


		/// <summary>
		/// Returns the service task directly without awaiting it, so a failure or exception
		/// surfaces where the caller awaits the result.
		/// </summary>
		private Task<Result<Series[]>> GetSeries(Tuple<DateTime, DateTime> interval)
		{
			// Same SalesByMe/outlet split as the payment type fetch, with the bounds converted
			// to UTC; the returned block times are converted back to local time for the charts.
			return _salesType == SalesType.SalesByMe
				? _salesStatisticsService.GetMyTimeSeries(_timeConverter.ToUtc(interval.Item1), _timeConverter.ToUtc(interval.Item2),
														  _userService.User.Id, _userService.CurrentDepartment.Id, _userService.User.PartnerId)
				: _salesStatisticsService.GetOutletTimeSeries(_timeConverter.ToUtc(interval.Item1), _timeConverter.ToUtc(interval.Item2),
															  _userService.User.Id, _userService.CurrentDepartment.Id, _userService.User.PartnerId);
		}

		#endregion Private Methods

		/// <summary>
		/// Any orientation change switches back to single-column mode, the same state CreateCommand
		/// starts from.
		/// </summary>
		public void ScreenOrientationChangedCommand()
		{
			TwoColumnMode = false;
		}
	}
}
