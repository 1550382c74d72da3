/*
 * Each command passes one UCS terminal call to Run. Run shows a full-screen progress bar and
 * awaits the call. It raises a confirm dialog when the terminal refuses; otherwise it sends any
 * slip text the terminal returned to the fiscal register's slip printer, and then it hides the
 * bar. Exceptions escaping the guarded methods go to OnSafeInvokeException through the class-level
 * SafeInvoke aspect.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using MethodBoundaryAspect.Fody.Attributes;
using Ucs;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// The UCS terminal screen: close the day, short and full reports and a copy of a slip. Every
    /// slip the terminal returns is printed on the fiscal register.
    /// </summary>
    [SafeInvoke]
    public sealed class UcsAcquiringScreenViewModel : NotifyObject
    {
        /// <summary>
        /// Lazy, so the UCS service is resolved only when a command first runs, not when the screen
        /// is built.
        /// </summary>
        private readonly Lazy<IUcsService> _ucsService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        /// <summary>
        /// Null hides the bar; Run sets it only for the length of one operation.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;

        public UcsAcquiringScreenViewModel(
            Lazy<IUcsService> ucsService,
            ICydevelFiscalService cydevelFiscalService,
            IApplicationSettingsService applicationSettingsService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService)
        {
            _ucsService = ucsService ?? throw new ArgumentNullException(nameof(ucsService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        }

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        public bool SoftKeyboardOn => _applicationSettingsService.ApplicationSettings.SoftKeyboardOn;

        public string CloseDayTitle => CommonResources.ucs_incassation;

        public string ShortReportTitle => CommonResources.ucs_short_report;

        public string FullReportTitle => CommonResources.ucs_full_report;

        public string CheckCopyTitle => CommonResources.ucs_check_copy;

        /// <summary>
        /// Clears the progress bar first so a failed operation does not leave the full-screen bar
        /// up; the outer catch keeps error reporting itself from throwing. The dialog gets the
        /// exception's full ToString text, stack trace included.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
        {
            try
            {
                ProgressBar = null;
                _analyticsService.Error(args.Exception, false);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tells the bound view that every title and the progress state are ready to read.
        /// </summary>
        public void InitCommand()
        {
            ProgressBar = null;
            OnPropertyChanged(nameof(CloseDayTitle));
            OnPropertyChanged(nameof(ShortReportTitle));
            OnPropertyChanged(nameof(FullReportTitle));
            OnPropertyChanged(nameof(CheckCopyTitle));
        }

        /// <summary>
        /// async void, so the caller that fires the command does not wait for the operation to
        /// finish.
        /// </summary>
        public async void CloseDayCommand() => await Run(() => _ucsService.Value.CloseDay()).ConfigureAwait(false);

        public async void ShortReportCommand() => await Run(() => _ucsService.Value.ShortReport()).ConfigureAwait(false);

        public async void FullReportCommand() => await Run(() => _ucsService.Value.FullReport()).ConfigureAwait(false);

        /// <summary>
        /// Reprints the slip of the operation with the given four-digit number.
        /// </summary>
        public async void CheckCopyCommand(string checkNumber) => await Run(() => _ucsService.Value.CheckCopy(checkNumber)).ConfigureAwait(false);

        /// <summary>
        /// Runs one terminal operation under the progress bar and prints the slip it returns. A
        /// refusal or a failed print is shown in a dialog.
        /// </summary>
        private async Task Run(Func<Task<UcsResult<string>>> operation)
        {
            // Shown before the terminal call, so it covers both the terminal operation and the
            // slip printing.
            ProgressBar = new ProgressBarInfo(CommonResources.ucs_progress_title, ProgressBarInfo.ProgressBarType.FullScreen);
            try
            {
                // With ConfigureAwait(false) the code after this may run on a pool thread, so the
                // ProgressBar change and dialog requests can be raised off the UI thread.
                var result = await operation().ConfigureAwait(false);
                if (!result.Success)
                {
                    // The refusal text comes from result.Data, falling back to the common error
                    // text when it is blank. The return still runs the finally block, so the bar
                    // is cleared.
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("ucsOperationResult",
                        string.IsNullOrWhiteSpace(result.Data) ? CommonResources.common_error : result.Data));
                    return;
                }

                // A successful operation with no slip text prints nothing and simply ends.
                if (string.IsNullOrWhiteSpace(result.Result))
                    return;

                var printResult = await _cydevelFiscalService.PrintPaymentSlip(result.Result).ConfigureAwait(false);
                // The terminal operation has already succeeded here, so this dialog reports only
                // that the slip failed to print.
                if (printResult.Failure)
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs("ucsSlipPrinting", printResult.Error));
            }
            finally
            {
                // Runs on every path, including exceptions, so the bar is gone before the aspect
                // handler sees the error.
                ProgressBar = null;
            }
        }
    }
}
