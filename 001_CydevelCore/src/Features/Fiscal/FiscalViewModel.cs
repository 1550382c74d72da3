/*
 * Runs a cash register screen: opening a shift, X and Z reports, cash in and out, an OFD test,
 * cancelling a check, opening the drawer, and showing the register's state. Every command calls
 * ICydevelFiscalService, shows a ProgressBar while it waits, and reports a failed Result through
 * ConfirmDialogRequested. The shared Inactive flag stops a second command from starting while one
 * is running. Questions such as whether to print come back through ConfirmDialogResultCommand with
 * their tag, which then calls the matching private command. UpdateCommand re-reads the drawer sum,
 * the session state and OFD/FN details, and several entry points call it.
 */
using System;
using System.Linq;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Features.User;
using Fiscal.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Helpers;
using System.Threading.Tasks;
using Fiscal;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using PrinterDriver = Fiscal.PrinterDriver;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// Most bindable properties store their values through the base class's Set helper. The view
    /// reacts to the ViewRequest members, which work as outgoing events, and calls the public
    /// *Command and *Result methods in response.
    /// </summary>
    public sealed class FiscalViewModel : NotifyObject
    {
        /// <summary>
        /// These five dependencies are checked for null in the constructor and never reassigned, so
        /// every method can use them without a null check.
        /// </summary>
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IUserService _userService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly ISalesStatisticsService _salesStatisticsService;
        private readonly ILogger _logger;

        /// <summary>
        /// Each tag's value is its own field name, so the four tags are distinct. Because they are
        /// const, ConfirmDialogResultCommand can use them as switch labels to tell which question a
        /// dialog answer belongs to.
        /// </summary>
        private const string _reportXWithNonFiscalTag = nameof(_reportXWithNonFiscalTag);
        private const string _reportZWithNonFiscalTag = nameof(_reportZWithNonFiscalTag);
        private const string _reportZPrintTag = nameof(_reportZPrintTag);
        private const string _openShiftPrintTag = nameof(_openShiftPrintTag);

        /// <summary>
        /// The first argument of ConfirmDialogRequestedArgs is a tag that the view passes back to
        /// ConfirmDialogResultCommand. Error dialogs use tags such as nameof(ReportZCommand), which
        /// match no case in that switch, so answering them does nothing.
        /// </summary>
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        /// <summary>
        /// CashIncomeCommand, CashOutcomeCommand, CorrectionCommand and RegistrationCommand set
        /// Inactive before they raise these requests. The view therefore has to call the matching
        /// result method, and for the first three those methods are the ones that clear Inactive.
        /// </summary>
        public ViewRequest CashIncomeDialogRequested { get; } = new ViewRequest();
        public ViewRequest CashOutcomeDialogRequested { get; } = new ViewRequest();
        public ViewRequest OpenRegistrationRequest { get; } = new ViewRequest();
        public ViewRequest CorrectionDialogRequest { get; } = new ViewRequest();
        public ViewRequest CheckComProxyRunningRequested { get; } = new ViewRequest();
        public ViewRequest TrySendOfdByEoTRequested { get; } = new ViewRequest();

        public FiscalViewModel(
            ICydevelFiscalService cydevelFiscalService,
            IUserService userService,
            IAppDeviceService appDeviceService,
            ISalesStatisticsService salesStatisticsService,
            ILogger logger)
        {
            if (cydevelFiscalService == null) throw new ArgumentNullException(nameof(cydevelFiscalService));
            if (userService == null) throw new ArgumentNullException(nameof(userService));
            if (appDeviceService == null) throw new ArgumentNullException(nameof(appDeviceService));
            if (salesStatisticsService == null) throw new ArgumentNullException(nameof(salesStatisticsService));
            if (logger == null) throw new ArgumentNullException(nameof(logger));

            _cydevelFiscalService = cydevelFiscalService;
            _userService = userService;
            _appDeviceService = appDeviceService;
            _salesStatisticsService = salesStatisticsService;
            _logger = logger;

            // The screen starts out showing the session as opened, with the open button disabled.
            // UpdateCommand replaces this state once it reads the real status from the register.
            SetOpenSesionButtonState(true);
        }

        private bool _openSessionButtonEnabled;
        private string _openSessionButtonText;
        /// <summary>
        /// A null value hides the progress indicator. A Dialog-type bar is used while a command
        /// runs, and a FullScreen-type bar is used while UpdateCommand refreshes.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;
        private Maybe<ExplanatoryInfo> _explanatory;
        /// <summary>
        /// Inactive acts as a simple busy lock. Each guarded command returns at once if it is set,
        /// sets it before its first await, and clears it at the end.
        /// </summary>
        private bool _inactive;

        private bool _refreshButtonVisibility;

        private string _ofdUnsentCount;
        private string _ofdFirstUnsentDate;
        private string _fnExpirationDate;

        private bool _ofdFirstUnsentDateVisible;
        private bool _fnExpirationDateVisible;
        private bool _ofdUnsentCountVisible;
        private bool _trySendOfdButtonVisible;
        private bool _ofdSendingInProgress;

        /// <summary>
        /// Explanatory holds the connection-error panel that UpdateCommand shows when reading the
        /// drawer sum fails, and it is null otherwise. Its setter raises PropertyChanged only when
        /// the new value differs under the == comparison.
        /// </summary>
        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            private set
            {
                if (_explanatory == value)
                {
                    return;
                }
                _explanatory = value;
                OnPropertyChanged(nameof(Explanatory));
            }
        }

        /// <summary>
        /// Runs a Z report. withNonFiscalData first prints the payment-type summary, and needPrint
        /// is passed through to the service. Confirmation flows reach it through
        /// ConfirmDialogResultCommand. The method is async void, so callers cannot await it and
        /// rely on Inactive to block overlapping runs.
        /// </summary>
        private async void ReportZCommand(bool withNonFiscalData, bool needPrint)
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);

            // The non-fiscal summary is printed before the fiscal report, so it comes out ahead of
            // the report on paper and uses shift data from before the Z report closes the shift.
            if (withNonFiscalData)
            {
                await PrintNonFiscalData().ConfigureAwait(false);
            }

            Result r = await _cydevelFiscalService.ReportZ(needPrint);

            _logger.Log("Report-Z from FiscalViewModel");

            if (r.Failure)
            {
                _logger.Log("Report-Z from FiscalViewModel FAILED");
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(ReportZCommand), r.Error));
            }
            else
            {
                _logger.Log("Report-Z from FiscalViewModel SUCCESS");
                // A successful Z report ends the session. Passing false re-enables the
                // open-session button and restores its "open" text, and the local drawer sum is
                // reset to 0 without asking the register again.
                SetOpenSesionButtonState(false);
                MoneyBoxSumm = 0;

                // When the driver matches the value tested here, a second informational dialog is
                // shown after the report. Its tag has no case in ConfirmDialogResultCommand.
                if (_cydevelFiscalService.PrinterDriver == PrinterDriver.VikiPrint)
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("vikiPrintReportZ", CommonResources.fiscal_z_report_complete_message, CommonResources.common_attension.ToUpper()));
                }
            }

            // The progress bar is cleared and Inactive is reset on both the success path and the
            // failure path, so the screen is never left locked.
            ProgressBar = null;
            Inactive = false;
        }

        /// <summary>
        /// Prints a non-fiscal summary of the additional payment types, but only for the driver
        /// tested below and only when at least one of the six listed types is enabled in settings.
        /// Otherwise the method finishes without printing anything. If the shift expiry time cannot
        /// be read, nothing is printed either.
        /// </summary>
        private async Task PrintNonFiscalData()
        {
            if (_cydevelFiscalService.PrinterDriver == PrinterDriver.PilotNt)
            {
                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                {
                    Result<DateTime> shiftExpiredTimeResult = await _cydevelFiscalService.GetShiftExpiredTime().ConfigureAwait(false);

                    if (shiftExpiredTimeResult.Success)
                    {
                        // The statistics window reaches back 24 hours from the shift's expiry time
                        // and ends now. For example, if the shift expires at 10:00, the window
                        // runs from 10:00 the previous day up to the current moment.
                        DateTime from = shiftExpiredTimeResult.Value.AddHours(-24);

                        Result<Api.Cydevel.Data.PieChart> pieChartResult = await _salesStatisticsService.GetPieChartByDateRange(from, DateTime.Now).ConfigureAwait(false);

                        if (pieChartResult.Success)
                        {
                            // The header line is printed with an empty value, and it is printed
                            // before choosing between the detailed layout and the totals-only
                            // layout.
                            await _cydevelFiscalService.PrintParameterWithValue(CommonResources.printing_non_fiscal_types.ToUpper(), string.Empty).ConfigureAwait(false);

                            // The detailed layout (sales, refunds and totals) is chosen only if
                            // some refund entry has PaymentType Other, one of the six additional
                            // types, and an Amount above zero. If there are no such refunds, the
                            // else branch prints the totals only.
                            if (pieChartResult.Value.Refunds.Values.Any(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other)
                                    && ((t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.YandexEda) || (t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DeliveryClub) || (t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.OkoloCheremushki) || (t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DD) || (t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Foodport) || (t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Megamarket))
                                    && t.Amount > 0))
                            {
                                await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_sales.ToUpper(), string.Empty).ConfigureAwait(false);

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda))
                                {
                                    // Each line sums Amount over the entries whose PaymentType is
                                    // Other and whose OtherPaymentType matches, and counts every
                                    // other entry as 0M. For example, entries of 150 and 50 for
                                    // this type plus a card entry of 300 sum to 200. If
                                    // GetFormatPrice returns null, an empty value is printed
                                    // instead.
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda, pieChartResult.Value.Sales.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.YandexEda) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club, pieChartResult.Value.Sales.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DeliveryClub) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki, pieChartResult.Value.Sales.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.OkoloCheremushki) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd, pieChartResult.Value.Sales.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DD) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport, pieChartResult.Value.Sales.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Foodport) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket, pieChartResult.Value.Sales.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Megamarket) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                // The refunds section repeats the same per-type lines as the sales
                                // section, but sums Refunds instead of Sales, and each line is
                                // printed only for types enabled in settings.
                                await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_refunds.ToUpper(), string.Empty).ConfigureAwait(false);

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda, pieChartResult.Value.Refunds.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.YandexEda) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club, pieChartResult.Value.Refunds.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DeliveryClub) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki, pieChartResult.Value.Refunds.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.OkoloCheremushki) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd, pieChartResult.Value.Refunds.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DD) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport, pieChartResult.Value.Refunds.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Foodport) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket, pieChartResult.Value.Refunds.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Megamarket) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                // The totals section sums pieChartResult.Value.Total in the same
                                // way. Each printed line is awaited before the next one, so the
                                // lines come out in the order written here.
                                await _cydevelFiscalService.PrintParameterWithValue(CommonResources.products_print_total.ToUpper(), string.Empty).ConfigureAwait(false);

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.YandexEda) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DeliveryClub) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.OkoloCheremushki) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DD) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Foodport) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Megamarket) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }
                            }
                            else
                            {
                                // Without qualifying refunds, only the Total figures are printed
                                // for each enabled type, and then a newline payment slip is
                                // printed after them.
                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_yandex_eda, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.YandexEda) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_delivery_club, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DeliveryClub) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_okolo_cheremushki, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.OkoloCheremushki) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_dd, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.DD) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_foodport, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Foodport) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                                {
                                    await _cydevelFiscalService.PrintParameterWithValue(CommonResources.additional_payment_megamarket, pieChartResult.Value.Total.Values.Sum(t => (t.PaymentType == Api.Cydevel.Data.PieChartPaymentType.Other && t.OtherPaymentType == Features.Sale.Domain.OtherPaymentType.Megamarket) ? t.Amount : 0M).GetFormatPrice() ?? "").ConfigureAwait(false);
                                }

                                await _cydevelFiscalService.PrintPaymentSlip("\n").ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // If the statistics request fails, the header is still printed,
                            // followed by an error line with an empty label and then a newline
                            // slip. The report that follows still runs.
                            await _cydevelFiscalService.PrintParameterWithValue(CommonResources.printing_non_fiscal_types.ToUpper(), string.Empty).ConfigureAwait(false);
                            await _cydevelFiscalService.PrintParameterWithValue(string.Empty, CommonResources.error_data_from_server).ConfigureAwait(false);
                            await _cydevelFiscalService.PrintPaymentSlip("\n").ConfigureAwait(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when the screen starts; it loads the register state through UpdateCommand.
        /// </summary>
        public void InitCommand()
        {
            UpdateCommand();
        }

        /// <summary>
        /// This is set only inside UpdateCommand, and is true only when there are unsent OFD
        /// documents and the driver and application-setting conditions there hold.
        /// </summary>
        public bool TrySendOfdButtonVisible
        {
            get => _trySendOfdButtonVisible;
            private set => Set(ref _trySendOfdButtonVisible, value);
        }

        /// <summary>
        /// For the driver tested here, when any of the six additional payment types is enabled, the
        /// user is first asked whether to print non-fiscal data, and the answer arrives under
        /// _reportXWithNonFiscalTag. In every other case the X report runs at once without that
        /// data.
        /// </summary>
        public void ReportXClickedCommand()
        {
            if (_cydevelFiscalService.PrinterDriver == PrinterDriver.PilotNt)
            {
                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_reportXWithNonFiscalTag, CommonResources.need_print_non_fiscal_data, null, CommonResources.common_yes_yes, CommonResources.common_no));
                    return;
                }
            }

            ReportXCommand(false);
        }

        /// <summary>
        /// The questions come in a fixed order: the non-fiscal-data question first (same conditions
        /// as the X report), then the print-receipt question if printing is by request. With
        /// neither, the Z report runs at once and prints.
        /// </summary>
        public void ReportZClickedCommand()
        {
            if (_cydevelFiscalService.PrinterDriver == PrinterDriver.PilotNt)
            {
                if (_userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DeliveryClub) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.YandexEda) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.OkoloCheremushki) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.DD) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Foodport) ||
                    _userService.ApplicationSettings.AdditionalPaymentTypes.Contains(AdditionalPaymentType.Megamarket))
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_reportZWithNonFiscalTag, CommonResources.need_print_non_fiscal_data, null, CommonResources.common_yes_yes, CommonResources.common_no));
                    return;
                }
            }

            if (_userService.IsPrintingByRequest())
            {
                // The answer comes back under _reportZPrintTag, and ConfirmDialogResultCommand
                // passes it on as needPrint with no non-fiscal data.
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_reportZPrintTag, CommonResources.need_print_receipt, null, CommonResources.need_print_receipt_yes, CommonResources.need_print_receipt_no));
                return;
            }

            ReportZCommand(false, true);
        }

        /// <summary>
        /// Same shape as ReportZCommand, but it calls ReportX, takes no needPrint flag, and leaves
        /// the session state and drawer sum unchanged.
        /// </summary>
        public async void ReportXCommand(bool withNonFiscalData)
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            ProgressBar = new ProgressBarInfo(FiscalResources.ReportXPrinting, ProgressBarInfo.ProgressBarType.Dialog);

            if (withNonFiscalData)
            {
                await PrintNonFiscalData().ConfigureAwait(false);
            }

            Result r = await _cydevelFiscalService.ReportX();
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(ReportXCommand), r.Error));
            }
            else if (_cydevelFiscalService.PrinterDriver == PrinterDriver.VikiPrint)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("vikiPrintReportX", CommonResources.fiscal_z_report_complete_message, CommonResources.common_attension.ToUpper()));
            }

            ProgressBar = null;
            Inactive = false;
        }

        /// <summary>
        /// When printing is by request, the user chooses whether to print, and the answer is routed
        /// through _openShiftPrintTag. Otherwise the session opens with printing.
        /// </summary>
        public void OpenSessionClickedCommand()
        {
            if (_userService.IsPrintingByRequest())
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_openShiftPrintTag, CommonResources.need_print_receipt, null, CommonResources.need_print_receipt_yes, CommonResources.need_print_receipt_no));
                return;
            }

            OpenSessionCommand(true);
        }

        /// <summary>
        /// On success the button switches to its disabled "session opened" state. On failure the
        /// error is shown and the button keeps its previous state.
        /// </summary>
        private async void OpenSessionCommand(bool needPrint)
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            ProgressBar = new ProgressBarInfo(FiscalResources.SessionOpenning, ProgressBarInfo.ProgressBarType.Dialog);
            Result r = await _cydevelFiscalService.OpenSession(needPrint);
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(OpenSessionCommand), r.Error));
            }
            else
            {
                SetOpenSesionButtonState(true);
            }

            ProgressBar = null;
            Inactive = false;
        }

        /// <summary>
        /// Prints the OFD test report, and only shows a dialog if it fails. The view can check
        /// OfdTestButtonVisible to know when this applies.
        /// </summary>
        public async void OfdTestCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            ProgressBar = new ProgressBarInfo(CommonResources.ofd_test_printing, ProgressBarInfo.ProgressBarType.Dialog);
            Result r = await _cydevelFiscalService.ReportOfdTest();
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(OfdTestCommand), r.Error));
            }

            ProgressBar = null;
            Inactive = false;
        }

        /// <summary>
        /// Uses the same busy-lock and progress pattern as the other commands, with a generic
        /// loading text, and changes no other view state.
        /// </summary>
        public async void CancelCheckCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

            Result r = await _cydevelFiscalService.CancelCheck();
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(CancelCheckCommand), r.Error));
            }

            ProgressBar = null;
            Inactive = false;
        }

        /// <summary>
        /// Opens the cash drawer and shows an error dialog on failure. It does not change
        /// MoneyBoxSumm.
        /// </summary>
        public async void OpenMoneyBoxDrawerCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            ProgressBar = new ProgressBarInfo(FiscalResources.MoneyBoxDrawerOpenning, ProgressBarInfo.ProgressBarType.Dialog);
            Result r = await _cydevelFiscalService.OpenMoneyBoxDrawer();
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(OpenMoneyBoxDrawerCommand), r.Error));
            }
            ProgressBar = null;
            Inactive = false;
        }

        /// <summary>
        /// This and ExplanatoryButtonClickedCommand are both plain re-entries into UpdateCommand.
        /// </summary>
        public void RefreshCommand()
        {
            UpdateCommand();
        }

        /// <summary>
        /// Refreshes the screen from the register. It does not check or set Inactive, so it can run
        /// alongside other commands. Reading the drawer sum works as a connectivity probe: if it
        /// fails, the status and OFD/FN steps are skipped. Callers cannot await this method because
        /// it is async void.
        /// </summary>
        private async void UpdateCommand()
        {
            ProgressBar = new ProgressBarInfo(FiscalResources.InformationUpdating, ProgressBarInfo.ProgressBarType.FullScreen);
            Result<decimal> resultMoneyBoxSumm = await _cydevelFiscalService.GetMoneyBoxSumm();
            if (resultMoneyBoxSumm.Failure)
            {
                RefreshButtonVisibility = false;
                // The panel shows the formatted connection error and a retry button that calls
                // ExplanatoryButtonClickedCommand. The refresh button is hidden while this panel
                // is shown.
                Explanatory = new ExplanatoryInfo(string.Format(FiscalResources.PrinterConnectionError, resultMoneyBoxSumm.Error), "", FiscalResources.TryConnectToPrinterAgainButton);
            }
            else
            {
                RefreshButtonVisibility = true;
                Explanatory = null;
                MoneyBoxSumm = resultMoneyBoxSumm.Value;

                Result<Status> resultStatus = await _cydevelFiscalService.GetStatus();
                if (resultStatus.Failure)
                {
                    // A status failure shows a dialog except on the device type excluded here. In
                    // every case it sets the button to the not-opened state, so the user can try
                    // to open a session.
                    if (_appDeviceService.DeviceType != DeviceType.Modulkassa)
                    {
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(UpdateCommand), resultStatus.Error));
                    }
                    SetOpenSesionButtonState(false);
                }
                else
                {
                    SetOpenSesionButtonState(resultStatus.Value.SessionOpened);
                }

                // The OFD/FN block is wrapped in a catch that ignores any exception. If a read
                // throws part-way through, the properties already set keep their new values and
                // the rest keep their old ones.
                try
                {
                    if (_cydevelFiscalService.PrinterDriver == PrinterDriver.PilotNt)
                    {
                        Result<DateTime> expDateResult = await _cydevelFiscalService.GetFnExpirationDate();
                        // Each value falls back to a shared error text when its read fails, so the
                        // screen still shows a label.
                        FnExpirationDate = expDateResult.Failure ? CommonResources.common_error_getting_data : expDateResult.Value.ToLongDateString();

                        Result<int> unsentCountResult = await _cydevelFiscalService.GetOfdUnsentCount();
                        OfdUnsentCount = unsentCountResult.Failure ? CommonResources.common_error_getting_data : unsentCountResult.Value.ToString();

                        Result<DateTime> firstUnsentDateResult = await _cydevelFiscalService.GetOfdFirstUnsentDate();
                        OfdFirstUnsentDate = firstUnsentDateResult.Failure ? CommonResources.common_error_getting_data : firstUnsentDateResult.Value.ToLongDateString();

                        // The date is compared at midnight. For example, a first unsent document
                        // from 23:00 yesterday, checked at 10:00 today, gives a gap of 1 day 10
                        // hours, so Days is 1 and the field stays hidden; three days back gives 3,
                        // so it is shown. A year of 2000 or earlier also keeps it hidden.
                        OfdFirstUnsentDateVisible = firstUnsentDateResult.Success && firstUnsentDateResult.Value.Date.Year > 2000 && (DateTime.Now - firstUnsentDateResult.Value.Date).Days > 1;
                        FnExpirationDateVisible = expDateResult.Success && expDateResult.Value.Date.Year > 2000;
                        OfdUnsentCountVisible = true;
                        // OfdUnsentCountVisible was set to true just above, and the enclosing if
                        // already checked the driver, so in practice this depends on the unsent
                        // count being above zero and on the IsOfdAtolEoT setting.
                        TrySendOfdButtonVisible = OfdUnsentCountVisible && unsentCountResult.Value > 0 && _cydevelFiscalService.PrinterDriver == PrinterDriver.PilotNt && _userService.ApplicationSettings.IsOfdAtolEoT;

                        // When sending is possible, an informational dialog is shown and the view
                        // is asked at once to try sending. This happens on every refresh that
                        // finds unsent documents.
                        if (TrySendOfdButtonVisible)
                        {
                            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("fdjfndjfjdf", FiscalResources.OfdSendingText));
                            TrySendOfdByEoTRequested.OnNext(null);
                        }

                        // The warning uses a stricter age than the visibility rule. Days must be
                        // above 2, so with the midnight comparison the first unsent document has
                        // to be at least three calendar days old.
                        if (unsentCountResult.Success && unsentCountResult.Value > 0 && firstUnsentDateResult.Success && firstUnsentDateResult.Value.Date.Year > 2000 && (DateTime.Now - firstUnsentDateResult.Value.Date).Days > 2)
                        {
                            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("ofd_unsent_warning", CommonResources.ofd_unsent_warning));
                        }
                    }
                }
                catch (Exception) { }
            }

            // This check runs whether or not the register answered, just before the progress bar
            // is cleared.
            if (_cydevelFiscalService.PrinterDriver == PrinterDriver.VikiPrint)
            {
                CheckComProxyRunningRequested.OnNext(null);
            }

            ProgressBar = null;
        }

        /// <summary>
        /// Routes each dialog answer by tag to the next step. Tags not listed, such as error
        /// dialogs, are ignored.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            switch (tag)
            {
                case _reportXWithNonFiscalTag:
                    // Both answers run the X report; Confirm only decides whether the non-fiscal
                    // summary is printed first.
                    ReportXCommand(button == ConfirmDialogButton.Confirm);
                    break;

                case _reportZWithNonFiscalTag:
                    if (button == ConfirmDialogButton.Confirm)
                    {
                        // Confirm prints the non-fiscal data and then the Z report with printing,
                        // and skips the print-receipt question.
                        ReportZCommand(button == ConfirmDialogButton.Confirm, true);
                        break;
                    }
                    // On a decline, the print-receipt question is still asked when printing is by
                    // request, matching the order used in ReportZClickedCommand.
                    if (_userService.IsPrintingByRequest())
                    {
                        ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_reportZPrintTag, CommonResources.need_print_receipt, null, CommonResources.need_print_receipt_yes, CommonResources.need_print_receipt_no));
                        break;
                    }
                    // Here the button was not Confirm, so the first argument is false: the Z
                    // report runs with printing and without the non-fiscal summary.
                    ReportZCommand(button == ConfirmDialogButton.Confirm, true);
                    break;

                case _reportZPrintTag:
                    // Confirm means print the report; any other button runs it without printing.
                    ReportZCommand(false, button == ConfirmDialogButton.Confirm);
                    break;

                case _openShiftPrintTag:
                    // Confirm opens the session with a printed receipt; any other button opens it
                    // without one.
                    OpenSessionCommand(button == ConfirmDialogButton.Confirm);
                    break;
            }
        }

        /// <summary>
        /// This is computed on every read and this class never raises a change notification for it,
        /// so bindings read it once unless the view asks again.
        /// </summary>
        public bool OfdTestButtonVisible => _cydevelFiscalService.PrinterDriver == PrinterDriver.PilotNt;

        public void ExplanatoryButtonClickedCommand()
        {
            UpdateCommand();
        }

        /// <summary>
        /// The sum starts at -1 until UpdateCommand reads it from the register. After that, a Z
        /// report resets it to 0 and cash in and out adjust it locally.
        /// </summary>
        private decimal _moneyBoxSumm = -1;
        public decimal MoneyBoxSumm
        {
            get => _moneyBoxSumm;
            private set => Set(ref _moneyBoxSumm, value);
        }

        public string OfdUnsentCount
        {
            get => _ofdUnsentCount;
            private set => Set(ref _ofdUnsentCount, value);
        }

        public bool OfdUnsentCountVisible
        {
            get => _ofdUnsentCountVisible;
            private set => Set(ref _ofdUnsentCountVisible, value);
        }

        public string OfdFirstUnsentDate
        {
            get => _ofdFirstUnsentDate;
            private set => Set(ref _ofdFirstUnsentDate, value);
        }

        public bool OfdFirstUnsentDateVisible
        {
            get => _ofdFirstUnsentDateVisible;
            private set => Set(ref _ofdFirstUnsentDateVisible, value);
        }

        public string FnExpirationDate
        {
            get => _fnExpirationDate;
            private set => Set(ref _fnExpirationDate, value);
        }

        public bool FnExpirationDateVisible
        {
            get => _fnExpirationDateVisible;
            private set => Set(ref _fnExpirationDateVisible, value);
        }

        /// <summary>
        /// These titles come straight from the string resources on every read, and none of them
        /// raises a change notification.
        /// </summary>
        public string OfdUnsentCountTitle => CommonResources.ofd_unsent_count;

        public string OfdFirstUnsentDateTitle => CommonResources.ofd_first_unsent_date;

        public string FnExpirationDateTitle => CommonResources.fn_expiration_date;

        public string OfdTestTitle => CommonResources.ofd_test;

        public string CancelCheckTitle => CommonResources.cancel_check;

        /// <summary>
        /// The drawer sum is hidden on the excluded device type and for the driver compared here.
        /// </summary>
        public bool MoneyBoxSummVisible => _appDeviceService.DeviceType != DeviceType.Modulkassa && !(_cydevelFiscalService.PrinterDriver == PrinterDriver.VikiPrint);

        public bool OpenSessionButtonEnabled { get => _openSessionButtonEnabled; private set => Set(ref _openSessionButtonEnabled, value); }
        public string OpenSessionButtonText { get => _openSessionButtonText; private set => Set(ref _openSessionButtonText, value); }
        public Maybe<ProgressBarInfo> ProgressBar { get => _progressBar; private set => Set(ref _progressBar, value); }
        public bool Inactive { get => _inactive; private set => Set(ref _inactive, value); }
        /// <summary>
        /// Unlike the other state properties, this one has a public setter, so the view can change
        /// it as well; UpdateCommand sets it from whether the register answered.
        /// </summary>
        public bool RefreshButtonVisibility { get => _refreshButtonVisibility; set => Set(ref _refreshButtonVisibility, value); }
        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

        /// <summary>
        /// sessionOpened true disables the button and shows the opened text; false enables it with
        /// the open-session text.
        /// </summary>
        private void SetOpenSesionButtonState(bool sessionOpened)
        {
            OpenSessionButtonEnabled = !sessionOpened;
            OpenSessionButtonText = sessionOpened ? FiscalResources.SessionOpened : FiscalResources.OpenSessionButton;
        }

        /// <summary>
        /// Only opens the amount dialog and leaves Inactive set. CashIncomeDialogResulted clears it
        /// and carries out the operation.
        /// </summary>
        public void CashIncomeCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            CashIncomeDialogRequested.OnNext(EventArgs.Empty);
        }

        public void CashOutcomeCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            CashOutcomeDialogRequested.OnNext(EventArgs.Empty);
        }

        /// <summary>
        /// Inactive stays set until CorrectionDialogResult, which clears it and then refreshes
        /// everything.
        /// </summary>
        public void CorrectionCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            CorrectionDialogRequest.OnNext(null);
        }

        public bool CorrectionVisible => _appDeviceService.DeviceType != DeviceType.Modulkassa;

        /// <summary>
        /// Sets Inactive and asks the view to open registration.
        /// </summary>
        public void RegistrationCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            OpenRegistrationRequest.OnNext(EventArgs.Empty);
        }

        /// <summary>
        /// A correction may change the register state, so the whole screen is reloaded after
        /// clearing the lock.
        /// </summary>
        public void CorrectionDialogResult()
        {
            Inactive = false;
            UpdateCommand();
        }

        /// <summary>
        /// Inactive is cleared first, so cancelling, a null amount, or an amount of zero or less
        /// still unlocks the screen while doing nothing else.
        /// </summary>
        public async void CashIncomeDialogResulted(bool canceled, decimal? summ)
        {
            Inactive = false;
            if (canceled || summ == null || summ.Value <= 0)
            {
                return;
            }

            ProgressBar = new ProgressBarInfo(FiscalResources.CashIncomming, ProgressBarInfo.ProgressBarType.Dialog);
            Result r = await _cydevelFiscalService.CashIncome(summ.Value);
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(CashIncomeDialogResulted), r.Error));
            }
            else
            {
                // The drawer sum is updated locally rather than read again. For example, 1000 plus
                // an income of 250 shows 1250. After a successful income the view also shows the
                // session as opened.
                MoneyBoxSumm += summ.Value;
                SetOpenSesionButtonState(true);
            }

            ProgressBar = null;
        }

        /// <summary>
        /// Mirrors CashIncomeDialogResulted: it clears the lock first, ignores empty or
        /// non-positive amounts, and calls the cash outcome operation on the service.
        /// </summary>
        public async void CashOutcomeDialogResulted(bool canceled, decimal? summ)
        {
            Inactive = false;
            if (canceled || summ == null || summ.Value <= 0)
            {
                return;
            }

            ProgressBar = new ProgressBarInfo(FiscalResources.CashOutcomming, ProgressBarInfo.ProgressBarType.Dialog);
            Result r = await _cydevelFiscalService.CashOutcome(summ.Value);
            if (r.Failure)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(nameof(CashIncomeDialogResulted), r.Error));
            }
            else
            {
                // The amount is subtracted without a lower bound check here. For example, 1000
                // minus an outcome of 300 shows 700.
                MoneyBoxSumm -= summ.Value;
            }

            ProgressBar = null;
        }
    }
}
