/*
 * Manages the sales screen's date range and header. A range is picked from a preset or a custom
 * dialog and kept both in fields here and in ISalesStatisticsService, so a later visit to the
 * screen reuses it, and the title and subtitle are rebuilt from it. Sales are not loaded here; the
 * class raises ViewRequest signals for the view to reload, open the range or date dialogs, confirm
 * or print. The chosen range is also kept as a SalesData snapshot, which StoreSalesDataCommand and
 * RestoreSalesDataCommand convert to and from JSON. Expected order is InitCommand, an optional
 * RestoreSalesDataCommand, CreateCommand, then paired StartCommand and StopCommand calls.
 */
using System;
using System.Globalization;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Statistics
{
    public sealed class StatisticsViewModel : NotifyObject
    {
        private readonly ISalesStatisticsService _salesStatisticsService;
        private readonly IUserService _userService;
        
        private SalesType _salesType;
        private SalesRangeType _salesRangeType;
        /// <summary>
        /// These feed the ByDate and ByDateRange subtitles and seed the date dialog. Preset
        /// selections in RangeTypeSelectedCommand do not update them.
        /// </summary>
        private DateTime _startRange;
        private DateTime _finishRange;

        private string _subtitle;
        private string _title;
        private bool _firstStart;
        /// <summary>
        /// Last chosen range, kept for JSON state saving; it is null until a range is picked or
        /// restored.
        /// </summary>
        private SalesData _salesData;
        /// <summary>
        /// Set by TabSelectedCommand; decides whether printing is allowed.
        /// </summary>
        private SelectedTab _selectedTab;
        
        public StatisticsViewModel(ISalesStatisticsService salesStatisticsService, IUserService userService)
        {
            // The default range runs from yesterday 00:00 to today 23:59:59. Opened on a Tuesday
            // afternoon, it covers Monday 00:00 to Tuesday 23:59:59.
            _startRange = DateTime.Now.AddDays(-1).Date;
            _finishRange = DateTime.Now.Date + new TimeSpan(23, 59, 59);
            ConfirmRequested = new ViewRequest<ConfirmDialogRequestedArgs>();
            ReloadSalesRequested = new ViewRequest();
            RangeTypeDialogRequested = new ViewRequest();
            PrintItemsRequested = new ViewRequest<Tuple<SelectedTab, SalesType>>();
            DateRangeDialogRequested = new ViewRequest<Tuple<DateTime, DateTime>>();
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _salesStatisticsService = salesStatisticsService ?? throw new ArgumentNullException(nameof(salesStatisticsService));
        }

        public void InitCommand(SalesType salesType)
        {
            _salesType = salesType;
            // Resets the range type, so the subtitle stays empty until CreateCommand finds a saved
            // range or the user chooses one.
            _salesRangeType = SalesRangeType.Unselected;
            _firstStart = true;
        }

        public void CreateCommand(bool wasRestored)
        {
            // A restored snapshot takes priority and is also pushed into the service, which makes
            // it the shared selection.
            if (_salesData != null)
            {
                _salesStatisticsService.SalesScreenRangeType = _salesRangeType = _salesData.RangeType;
                _salesStatisticsService.SalesScreenStartDate = _startRange = _salesData.StartRange;
                _salesStatisticsService.SalesScreenFinishDate = _finishRange = _salesData.FinishRange;
            }

            // A complete selection held by the service, from a restore or an earlier visit,
            // replaces the constructor defaults. A selection with any part missing is ignored.
            if (_salesStatisticsService.SalesScreenRangeType != SalesRangeType.Unselected &&
                _salesStatisticsService.SalesScreenStartDate != DateTime.MinValue &&
                _salesStatisticsService.SalesScreenFinishDate != DateTime.MinValue)
            {
                _salesRangeType = _salesStatisticsService.SalesScreenRangeType;
                _startRange = _salesStatisticsService.SalesScreenStartDate;
                _finishRange = _salesStatisticsService.SalesScreenFinishDate;
            }
            
            SetActionBarTitle();
            
            // On a fresh opening (not restored) with no dates ever stored in the service, the user
            // is first asked to choose a range.
            if(!wasRestored && _salesStatisticsService.SalesScreenStartDate == DateTime.MinValue && _salesStatisticsService.SalesScreenFinishDate == DateTime.MinValue)
                RangeTypeDialogRequested?.OnNext();
        }

        public void StartCommand()
        {
            // Each StartCommand needs a matching StopCommand; otherwise the handler is attached
            // more than once and each department change triggers repeated reloads.
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
        }

        public void StopCommand()
        {
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
        }

        public void TabSelectedCommand(int tabIndex)
        {
            _selectedTab = (SelectedTab) tabIndex;
        }

        /// <summary>
        /// With no range picked, the result is the JSON literal null, which RestoreSalesDataCommand
        /// turns back into a null snapshot.
        /// </summary>
        public string StoreSalesDataCommand()
        {
            return JsonConvert.SerializeObject(_salesData);
        }

        public void RestoreSalesDataCommand(string data)
        {
            // SalesData has no parameterless constructor, so Json.NET fills it through its
            // constructor by matching parameter names to property names. Renaming either side
            // breaks restoring.
            _salesData = JsonConvert.DeserializeObject<SalesData>(data);
        }

        /// <summary>
        /// A department switch resets only the range type to Today and requests a reload. The
        /// dates, the service and the header are not changed here.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, Login.AccountContext e)
        {
            _salesRangeType = SalesRangeType.Today;
            ReloadSalesRequested?.OnNext();
        }

        public void ShowRangeDialogCommand()
        {
            RangeTypeDialogRequested?.OnNext();
        }

        public void PrintItemsCommand()
        {
            // Printing is refused on the Statistics tab with a confirm dialog. Other tabs pass the
            // tab and sales type on to the view.
            if (_selectedTab == SelectedTab.Statistics)
            {
                ConfirmRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(PrintItemsCommand),
                    Resources.Strings.CommonResources.statistic_print_wrong_tab));
                return;
            }

            PrintItemsRequested?.OnNext(new Tuple<SelectedTab, SalesType>(_selectedTab, _salesType));
        }

        public void RangeTypeSelectedCommand(SalesRangeType type)
        {
            // The current time is read once, so all dates in one case come from the same instant.
            var dateTime = DateTime.Now;
            switch (type)
            {
                case SalesRangeType.Today:
                    _salesStatisticsService.SalesScreenRangeType = type;
                    // Today and Yesterday store the same midnight value as both start and finish.
                    _salesStatisticsService.SalesScreenStartDate = _salesStatisticsService.SalesScreenFinishDate = dateTime.Date;
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType, dateTime.Date, dateTime.Date);
                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext();
                    break;

                case SalesRangeType.Yesterday:
                    _salesStatisticsService.SalesScreenRangeType = type;
                    _salesStatisticsService.SalesScreenStartDate = _salesStatisticsService.SalesScreenFinishDate =
                        dateTime.AddDays(-1d).Date;
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType, dateTime.AddDays(-1d).Date, dateTime.AddDays(-1d).Date);
                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext();
                    break;

                case SalesRangeType.Week:
                    _salesStatisticsService.SalesScreenRangeType = type;
                    // ((int)DayOfWeek + 6) % 7 counts days since Monday: Sunday 0→6, Monday 1→0,
                    // Wednesday 3→2. The range runs from that Monday 00:00 to the following Sunday
                    // 23:59:59.
                    _salesStatisticsService.SalesScreenStartDate = dateTime.AddDays(-(((int) dateTime.DayOfWeek + 6) % 7)).Date;
                    _salesStatisticsService.SalesScreenFinishDate = dateTime.AddDays(-(((int) dateTime.DayOfWeek + 6) % 7)).Date
                        .AddDays(6).Date + new TimeSpan(23, 59, 59);
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType, _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);
                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext();
                    break;

                case SalesRangeType.Month:
                    _salesStatisticsService.SalesScreenRangeType = type;
                    // AddDays(1 - Day) gives the first of the month, and adding DaysInMonth - 1
                    // gives the last day. For example, day 15 of a 30-day month yields day 1 00:00
                    // to day 30 23:59:59.
                    _salesStatisticsService.SalesScreenStartDate = dateTime.AddDays(-dateTime.Day + 1).Date;
                    _salesStatisticsService.SalesScreenFinishDate = dateTime.AddDays(-dateTime.Day + 1).Date
                        .AddDays(DateTime.DaysInMonth(dateTime.Year, dateTime.Month) - 1).Date + new TimeSpan(23, 59, 59);
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType, _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);
                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext();
                    break;
                
                // ByDate, ByDateRange and Unselected open the date dialog, seeded with the current
                // fields. Its result comes back through DateRangeSelected.
                default:
                    DateRangeDialogRequested?.OnNext(new Tuple<DateTime, DateTime>(_startRange, _finishRange));
                    break;
            }
        }

        /// <summary>
        /// Stores the dates exactly as given, without the 23:59:59 end of day that the Week and
        /// Month presets add. isRange chooses ByDateRange over ByDate.
        /// </summary>
        public void DateRangeSelected(DateTime dateTimeBegin, DateTime dateTimeEnd, bool isRange)
        {
            _salesRangeType = _salesStatisticsService.SalesScreenRangeType = isRange ? SalesRangeType.ByDateRange : SalesRangeType.ByDate;
            _startRange = _salesStatisticsService.SalesScreenStartDate = dateTimeBegin;
            _finishRange = _salesStatisticsService.SalesScreenFinishDate = dateTimeEnd;
            _salesData = new SalesData(_salesRangeType, _startRange, _finishRange);
            SetActionBarTitle();
            ReloadSalesRequested?.OnNext();
        }

        /// <summary>
        /// SalesByMe maps to MySales, the view kind for which StatisticCompletedSaleViewModel shows
        /// the trade point row.
        /// </summary>
        public CydevelView CydevelView => _salesType == SalesType.SalesByMe ? CydevelView.MySales : CydevelView.TradePointsSales;

        private void SetActionBarTitle()
        {
            var actionBarTitle = _salesType == SalesType.SalesByMe
                ? Resources.Strings.FromAndroidResources.my_sales_title
                : Resources.Strings.FromAndroidResources.sales_title;
            string actionBarSubtitle;
            switch (_salesRangeType)
            {
                case SalesRangeType.Today:
                    actionBarSubtitle = Resources.Strings.CommonResources.dialog_today;
                    break;

                case SalesRangeType.Yesterday:
                    actionBarSubtitle = Resources.Strings.CommonResources.dialog_yesterday;
                    break;

                case SalesRangeType.ByDate:
                    // The ByDate subtitle shows only the start date.
                    actionBarSubtitle = ValuesConverter.ConvertDateToString(_startRange);
                    break;

                case SalesRangeType.Week:
                    actionBarSubtitle = Resources.Strings.CommonResources.statistics_week;
                    break;

                case SalesRangeType.Month:
                    // Names the current calendar month in the UI culture, read from DateTime.Now
                    // and not from the stored range.
                    actionBarSubtitle =
                        CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(DateTime.Now.Month).FirstCharToUpper();
                    break;

                case SalesRangeType.ByDateRange:
                    // "d" is the current culture's short date pattern.
                    actionBarSubtitle = _startRange.ToString("d") + " - " + _finishRange.ToString("d");
                    break;

                // Unselected, or any other value, leaves the subtitle null.
                default:
                    Title = actionBarTitle;
                    Subtitle = null;
                    return;
            }

            Title = actionBarTitle;
            Subtitle = actionBarSubtitle;
        }

        public void RefreshDataCommand()
        {
            ReloadSalesRequested?.OnNext();
        }

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmRequested { get; }
        public ViewRequest ReloadSalesRequested { get; }
        public ViewRequest RangeTypeDialogRequested { get; }
        public ViewRequest<Tuple<SelectedTab, SalesType>> PrintItemsRequested { get; }
        public ViewRequest<Tuple<DateTime,DateTime>> DateRangeDialogRequested { get; }

        public string Subtitle
        {
            get => _subtitle;
            set => Set(ref _subtitle, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        /// <summary>
        /// Immutable snapshot of one range selection, used for JSON state saving and restoring.
        /// </summary>
        private class SalesData
        {
            public SalesRangeType RangeType { get; }
            public DateTime StartRange { get; }
            public DateTime FinishRange { get; }
            
            public SalesData(SalesRangeType rangeType, DateTime startRange, DateTime finishRange)
            {
                RangeType = rangeType;
                StartRange = startRange;
                FinishRange = finishRange;
            }
        }
    }
}
