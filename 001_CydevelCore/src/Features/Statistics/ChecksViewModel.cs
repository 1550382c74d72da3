/*
 * Keeps the date range chosen for a sales checks screen, builds the action bar title and subtitle
 * from it, and tells the view through ViewRequest objects when to reload sales or open a range
 * dialog. The range is held in three places: the private fields, the SalesScreen properties of the
 * sales statistics service, and a SalesData snapshot that can be saved to JSON and restored.
 * RestoreSalesDataCommand has to run before CreateCommand for a saved snapshot to take effect.
 * StartCommand and StopCommand add and remove the department-change handler. Picking a range
 * updates all three places, rebuilds the title and asks for a reload.
 */
using System;
using System.Globalization;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Statistics
{
    public sealed class ChecksViewModel : NotifyObject
    {
        private readonly ISalesStatisticsService _salesStatisticsService;
        private readonly IUserService _userService;
        private readonly IAppDeviceService _appDeviceService;
        private SalesRangeType _salesRangeType;
        private DateTime _startRange;
        private DateTime _finishRange;
        private string _subtitle;
        private string _title;
        private bool _firstStart;
        /// <summary>
        /// Snapshot of the last chosen range. It is null until a range is picked or restored, and
        /// when set, CreateCommand lets it override the service's values.
        /// </summary>
        private SalesData _salesData;

        public ChecksViewModel(ISalesStatisticsService salesStatisticsService,
       IUserService userService, IAppDeviceService appDeviceService)
        {
            // Default range runs from midnight yesterday to 23:59:59 today. For example, on a
            // Wednesday it covers Tuesday 00:00:00 through Wednesday 23:59:59.
            _startRange = DateTime.Now.AddDays(-1).Date;
            _finishRange = DateTime.Now.Date + new TimeSpan(23, 59, 59);

            ReloadSalesRequested = new ViewRequest();
            RangeTypeDialogRequested = new ViewRequest();
            DateRangeDialogRequested = new ViewRequest<Tuple<DateTime, DateTime>>();

            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _salesStatisticsService = salesStatisticsService ?? throw new ArgumentNullException(nameof(salesStatisticsService));
        }

        public void InitCommand()
        {
            // With Unselected, SetActionBarTitle shows the title with no subtitle until a real
            // range is known.
            _salesRangeType = SalesRangeType.Unselected;
            _firstStart = true;
        }

        public void CreateCommand(bool wasRestored)
        {
            // A restored snapshot is pushed into the service first, so the completeness check
            // below sees it and copies it back into the fields.
            if (_salesData != null)
            {
                _salesStatisticsService.SalesScreenRangeType = _salesRangeType = _salesData.RangeType;
                _salesStatisticsService.SalesScreenStartDate = _startRange = _salesData.StartRange;
                _salesStatisticsService.SalesScreenFinishDate = _finishRange = _salesData.FinishRange;
            }
            // The fields are only replaced when the service holds a full selection. A partial one
            // leaves the constructor defaults in place.
            if (_salesStatisticsService.SalesScreenRangeType != SalesRangeType.Unselected
                && _salesStatisticsService.SalesScreenStartDate != DateTime.MinValue
                && _salesStatisticsService.SalesScreenFinishDate != DateTime.MinValue)
            {
                _salesRangeType = _salesStatisticsService.SalesScreenRangeType;
                _startRange = _salesStatisticsService.SalesScreenStartDate;
                _finishRange = _salesStatisticsService.SalesScreenFinishDate;
            }
            SetActionBarTitle();

            // The range-type dialog opens only on a fresh creation where the service has no dates.
            // A restored snapshot sets those dates, so it suppresses the dialog.
            if (!wasRestored && _salesStatisticsService.SalesScreenStartDate == DateTime.MinValue && _salesStatisticsService.SalesScreenFinishDate == DateTime.MinValue)
            {
                RangeTypeDialogRequested?.OnNext(null);
            }
        }

        /// <summary>
        /// Each StartCommand needs a matching StopCommand. Two starts in a row attach the handler
        /// twice, and every department change would then request two reloads.
        /// </summary>
        public void StartCommand() => _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

        public void StopCommand() => _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;

        /// <summary>
        /// A null snapshot serializes to the JSON literal null, which RestoreSalesDataCommand turns
        /// back into null.
        /// </summary>
        public string StoreSalesDataCommand() => JsonConvert.SerializeObject(_salesData);

        public void RestoreSalesDataCommand(string data) => _salesData = JsonConvert.DeserializeObject<SalesData>(data);

        /// <summary>
        /// Only the range-type field is switched to Today before the reload is requested. The
        /// dates, the service values and the title are left unchanged.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, Login.AccountContext e)
        {
            _salesRangeType = SalesRangeType.Today;
            ReloadSalesRequested?.OnNext(null);
        }

        public void ShowRangeDialogCommand() => RangeTypeDialogRequested?.OnNext(null);

        public void RangeTypeSelectedCommand(SalesRangeType type)
        {
            var now = DateTime.Now;

            // Today, Yesterday, Week and Month compute their bounds here and write them to the
            // service and the snapshot, but not to _startRange or _finishRange.
            switch (type)
            {
                case SalesRangeType.Today:

                    _salesStatisticsService.SalesScreenRangeType = type;
                    _salesStatisticsService.SalesScreenStartDate = now.Date;
                    _salesStatisticsService.SalesScreenFinishDate = now.Date + new TimeSpan(23, 59, 59);
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType,
                        now.Date, now.Date + new TimeSpan(23, 59, 59));

                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext(null);
                    break;

                case SalesRangeType.Yesterday:

                    _salesStatisticsService.SalesScreenRangeType = type;
                    _salesStatisticsService.SalesScreenStartDate = now.AddDays(-1).Date;
                    _salesStatisticsService.SalesScreenFinishDate = now.AddDays(-1).Date + new TimeSpan(23, 59, 59);
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType,
                        now.AddDays(-1).Date, now.AddDays(-1).Date + new TimeSpan(23, 59, 59));

                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext(null);
                    break;

                case SalesRangeType.Week:

                    _salesStatisticsService.SalesScreenRangeType = type;
                    // ((int)DayOfWeek + 6) % 7 counts the days back to Monday: Monday gives 0,
                    // Thursday gives 3, and Sunday (0) gives 6. The range therefore runs from
                    // Monday midnight to Sunday 23:59:59.
                    _salesStatisticsService.SalesScreenStartDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).Date;
                    _salesStatisticsService.SalesScreenFinishDate = now.AddDays(-(((int)now.DayOfWeek + 6) % 7)).Date.AddDays(6).Date + new TimeSpan(23, 59, 59);
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType,
                        _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);

                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext(null);
                    break;

                case SalesRangeType.Month:

                    _salesStatisticsService.SalesScreenRangeType = type;
                    // Subtracting Day - 1 days lands on the first of the month, so day 17 moves
                    // back 16 days. Adding DaysInMonth - 1 then reaches the last day, for example
                    // day 30 in a 30-day month.
                    _salesStatisticsService.SalesScreenStartDate = now.AddDays(-now.Day + 1).Date;
                    _salesStatisticsService.SalesScreenFinishDate = now.AddDays(-now.Day + 1).Date.AddDays(DateTime.DaysInMonth(now.Year, now.Month) - 1).Date + new TimeSpan(23, 59, 59);
                    _salesRangeType = type;
                    _salesData = new SalesData(_salesRangeType,
                        _salesStatisticsService.SalesScreenStartDate, _salesStatisticsService.SalesScreenFinishDate);

                    SetActionBarTitle();
                    ReloadSalesRequested?.OnNext(null);
                    break;

                default:
                    // ByDate, ByDateRange, Unselected and any other value end up here. They open
                    // the date dialog seeded with the current fields and change no state until
                    // DateRangeSelected is called.
                    DateRangeDialogRequested?.OnNext(new Tuple<DateTime, DateTime>(_startRange, _finishRange));
                    break;
            }
        }

        public void DateRangeSelected(DateTime dateTimeBegin, DateTime dateTimeEnd, bool isRange)
        {
            // isRange alone decides between ByDateRange and ByDate. The given dates are stored as
            // they are, without being snapped to the start or end of a day.
            _salesStatisticsService.SalesScreenRangeType = _salesRangeType = isRange
                    ? SalesRangeType.ByDateRange : SalesRangeType.ByDate;
            _startRange = _salesStatisticsService.SalesScreenStartDate = dateTimeBegin;
            _finishRange = _salesStatisticsService.SalesScreenFinishDate = dateTimeEnd;
            _salesData = new SalesData(_salesRangeType,
                _startRange, _finishRange);

            SetActionBarTitle();
            ReloadSalesRequested?.OnNext(null);
        }

        public CydevelView CydevelView => CydevelView.Checks;

        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        /// <summary>
        /// Rebuilds Title and Subtitle from _salesRangeType and the range fields. Every path that
        /// changes the range calls it before requesting a reload.
        /// </summary>
        private void SetActionBarTitle()
        {
            var title = CommonResources.left_drawer_checks_button;
            string subTitle;

            switch (_salesRangeType)
            {
                case SalesRangeType.Today:
                    subTitle = CommonResources.dialog_today;
                    break;

                case SalesRangeType.Yesterday:
                    subTitle = CommonResources.dialog_yesterday;
                    break;

                case SalesRangeType.ByDate:
                    subTitle = ValuesConverter.ConvertDateToString(_startRange);
                    break;

                case SalesRangeType.Week:
                    subTitle = CommonResources.statistics_week;
                    break;

                case SalesRangeType.Month:
                    // The subtitle uses the current month's name in the UI culture, not the month
                    // of the stored start date.
                    subTitle = CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(DateTime.Now.Month).FirstCharToUpper();
                    break;

                case SalesRangeType.ByDateRange:
                    // The "d" format prints each bound in the current culture's short date
                    // pattern.
                    subTitle = _startRange.ToString("d") + " - " + _finishRange.ToString("d");
                    break;

                // Unselected falls through to here and clears the subtitle, so only the title is
                // shown.
                default:
                    Title = title;
                    Subtitle = null;
                    return;
            }

            Title = title;
            Subtitle = subTitle;
        }

        public void RefreshDataCommand() => ReloadSalesRequested?.OnNext(null);

        /// <summary>
        /// The view receives OnNext(null) on this request as a plain signal to fetch sales again.
        /// </summary>
        public ViewRequest ReloadSalesRequested { get; }

        public ViewRequest RangeTypeDialogRequested { get; }

        /// <summary>
        /// Carries the start and finish to seed the date range dialog with.
        /// </summary>
        public ViewRequest<Tuple<DateTime, DateTime>> DateRangeDialogRequested { get; }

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
        /// Immutable range snapshot that StoreSalesDataCommand and RestoreSalesDataCommand
        /// round-trip through JSON. Its get-only properties are filled through the constructor,
        /// whose parameter names match them.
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
