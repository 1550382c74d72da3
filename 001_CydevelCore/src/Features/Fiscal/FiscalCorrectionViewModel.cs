/*
 * Drives a correction-receipt form. The user picks indices into three option lists and enters a
 * sum, reason text, document date and document number. ApplyCommand validates the sum, may ask
 * whether to print, builds a ReceiptCorrectionData and hands it to the fiscal service. Outcomes
 * reach the view through CloseRequest and ConfirmDialogRequest, and dialogs are told apart by
 * string tags. ConfirmDialogResultCommand routes each answer by its tag, either re-entering
 * ApplyCommand with the print choice or first running a Z report when the service reports an
 * over-session state.
 */
using Fiscal.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using MethodBoundaryAspect.Fody.Attributes;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tools;
using Payment = Fiscal.Data.Payment;

namespace Cydevel.Core.Features.Fiscal
{
    [SafeInvoke]
    public sealed class FiscalCorrectionViewModel : NotifyObject
    {
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IUserService _userService;
        private readonly ILogger _logger;

        /// <summary>
        /// Position in each array matches the selected index that ApplyCommand maps. For
        /// CorrectionTypes, 0 becomes SELL_CORRECTION and 1 becomes SELL_REFUND_CORRECTION.
        /// </summary>
        public string[] CorrectionReasonTypes { get; } = { FiscalResources.ByMyself, FiscalResources.ByTaxServiceOrder };
        public string[] CorrectionTypes { get; } = { FiscalResources.SellCorrection, FiscalResources.SellRefundCorrection };
        public string[] PaymentTypes { get; } = { FromAndroidResources.sale_cash, FromAndroidResources.sale_cashless };

        /// <summary>
        /// These tags come back as the tag argument of ConfirmDialogResultCommand. The failure and
        /// Z-report-error tags have no case there, so answers to those dialogs do nothing.
        /// </summary>
        private const string _fiscalOverSessionDialogTag = "_fiscalOverSessionDialogTag";
        private const string _correctionFailedDialogTag = "_correctionFailedDialogTag";
        private const string _fiscalReportZErrorDialog = "_fiscalReportZErrorDialog";
        private const string _printReceiptDialogTag = "_printReceiptDialogTag";
        private const string _printZReportDialogTag = "_printZReportDialogTag";

        private int _paymentTypeSelected;
        private int _correctionTypeSelected;
        private int _correctionReasonTypeSelected;

        private string _correctionSum;

        private string _correctionReason;
        /// <summary>
        /// Starts at today, and ApplyCommand also falls back to today when the field has been
        /// cleared to null.
        /// </summary>
        private DateTime? _correctionReasonDocumentDate = DateTime.Today;
        private string _correctionReasonDocumentNumber;

        private bool _inactive;
        private ProgressBarInfo _progressBar;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;

        public FiscalCorrectionViewModel(
            ICydevelFiscalService cydevelFiscalService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService,
            IUserService userService,
            ILogger logger)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
        }

        /// <summary>
        /// Reports the exception to analytics and shows its text in a global dialog. Any failure
        /// while doing so is swallowed, so the finally block still closes the view in every case.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception, false);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {
            }
            finally
            {
                CloseRequest.OnNext(null);
            }
        }

        public ViewRequest CloseRequest { get; } = new ViewRequest();
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<ToastRequestedArgs> ToastRequest { get; } = new ViewRequest<ToastRequestedArgs>();

        public string Title => FiscalResources.CorrectionCheck;

        public string CorrectionReasonTypeTitle => FiscalResources.CorrectionReasonType;
        public int CorrectionReasonTypeSelected { get => _correctionReasonTypeSelected; set => Set(ref _correctionReasonTypeSelected, value); }

        public string CorrectionTypeTitle => FiscalResources.CorrectionType;
        public int CorrectionTypeSelected { get => _correctionTypeSelected; set => Set(ref _correctionTypeSelected, value); }

        public string PaymentTypeTitle => FiscalResources.PaymentType;
        public int PaymentTypeSelected { get => _paymentTypeSelected; set => Set(ref _paymentTypeSelected, value); }

        public string CorrectionSumTitle => CommonResources.sum;
        public string CorrectionSum { get => _correctionSum; set => Set(ref _correctionSum, value); }
        /// <summary>
        /// Restricts typed input to price formatting, so CorrectionSum is usually parseable by the
        /// time ApplyCommand reads it.
        /// </summary>
        public FilterFieldData CorrectionSumFilter(FilterFieldData filterFieldData) => filterFieldData.PriceInputFilter();

        public string CorrectionReasonTitle => FiscalResources.CorrectionReason;
        public string CorrectionReason { get => _correctionReason; set => Set(ref _correctionReason, value); }

        public string CorrectionReasonDocumentDateTitle => FiscalResources.CorrectionReasonDocumentDate;
        public DateTime? CorrectionReasonDocumentDate { get => _correctionReasonDocumentDate; set => Set(ref _correctionReasonDocumentDate, value); }

        public string CorrectionReasonDocumentNumberTitle => FiscalResources.CorrectionReasonDocumentNumber;
        public string CorrectionReasonDocumentNumber { get => _correctionReasonDocumentNumber; set => Set(ref _correctionReasonDocumentNumber, value); }
        /// <summary>
        /// Strips every whitespace run from the text being inserted. For example, pasting "AB 12 3"
        /// inserts "AB123".
        /// </summary>
        public FilterFieldData CorrectionReasonDocumentNumberFilter(FilterFieldData filterFieldData) => filterFieldData.WithOtherInsert(Regex.Replace(filterFieldData.ForInsert, @"\s+", string.Empty));

        public bool Inactive { get => _inactive; set => Set(ref _inactive, value); }
        public ProgressBarInfo ProgressBar { get => _progressBar; set => Set(ref _progressBar, value); }

        /// <summary>
        /// Lifecycle hooks that do no work here; all state is set up by field initialisers and the
        /// constructor.
        /// </summary>
        public void CreateCommand()
        {
        }

        public void StartCommand()
        {
        }

        public void StopCommand()
        {
        }

        public string ApplyButtonTitle => CommonResources.common_apply;

        /// <summary>
        /// A null needPrint means the user has not yet been asked about printing.
        /// ConfirmDialogResultCommand calls back in with true or false once the print dialog is
        /// answered.
        /// </summary>
        public async Task ApplyCommand(bool? needPrint = null)
        {
            // The first delegate sets Inactive and the second clears it, paired around the body by
            // the using scope. Because the early returns leave this scope, the form is active
            // again while a dialog is open.
            using (new Block(() =>
            {
                Inactive = true;
            }, () =>
            {
                Inactive = false;
            }))
            {
                // A blank, unparseable, zero or negative sum closes the view without sending
                // anything. For example, "abc", "0" and "-5" all close. The parse uses the current
                // culture.
                if (string.IsNullOrWhiteSpace(CorrectionSum) ||
                    !decimal.TryParse(CorrectionSum, out var sum) ||
                    sum <= decimal.Zero)
                {
                    CloseRequest.OnNext(null);
                    return;
                }

                var needPrintFromUser = true;
                // When printing is by request, the first call with needPrint null only publishes
                // the print question and returns. When printing is not by request,
                // needPrintFromUser stays true whatever argument was passed.
                if (_userService.IsPrintingByRequest())
                {
                    if (!needPrint.HasValue)
                    {
                        ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(tag: _printReceiptDialogTag, CommonResources.need_print_receipt, confirmText: CommonResources.need_print_receipt_yes, cancelText: CommonResources.need_print_receipt_no));
                        return;
                    }
                    else
                        needPrintFromUser = needPrint.Value;
                }

                // The progress dialog covers only the service call and the handling of its result.
                using (new Block(() =>
                {
                    ProgressBar = new ProgressBarInfo(FiscalResources.CorrectionReceiptPrinting, ProgressBarInfo.ProgressBarType.Dialog);
                }, () =>
                {
                    ProgressBar = null;
                }))
                {
                    var fiscalCorrectionData = new ReceiptCorrectionData
                    {
                        Atol = new ReceiptCorrectionData.AtolData
                        {
                            CorrectionType = CorrectionTypeSelected.Let(s =>
                            {
                                // Indices 2 and 3 map to the buy corrections; any other value
                                // falls back to SELL_CORRECTION.
                                switch (s)
                                {
                                    case 1:
                                        return CorrectionType.SELL_REFUND_CORRECTION;
                                    case 2:
                                        return CorrectionType.BUY_CORRECTION;
                                    case 3:
                                        return CorrectionType.BUY_REFUND_CORRECTION;
                                    default:
                                        return CorrectionType.SELL_CORRECTION;
                                }
                            }),
                            Payment = new Payment(PaymentTypeSelected.Let(s =>
                            {
                                // Index 1 means electronic payment; anything else, including 0, is
                                // cash.
                                switch (s)
                                {
                                    case 1:
                                        return PaymentType.ELECTRONIC;
                                    default:
                                        return PaymentType.CASH;
                                }
                            }), decimal.Parse(CorrectionSum), decimal.Zero),
                            CorrectionReasonType = CorrectionReasonTypeSelected.Let(s =>
                            {
                                // Index 1 is a tax-service order; every other index is sent as
                                // ANOTHER.
                                switch (s)
                                {
                                    case 1:
                                        return CorrectionReasonType.TAX_SERVICE_ORDER;
                                    default:
                                        return CorrectionReasonType.ANOTHER;
                                }
                            }),
                            Name = CorrectionReason,
                            CorrectionReason = CorrectionReason,
                            CorrectionReasonDocumentDate = CorrectionReasonDocumentDate ?? DateTime.Today,
                            CorrectionReasonDocumentNumber = CorrectionReasonDocumentNumber,
                            TaxNumber = _cydevelFiscalService.TaxNumber,
                            CashierName = _userService.User.GetFiscalName(),
                            CashierInn = _userService.User.FiscalInn,
                            TradePoint = _userService.CurrentDepartment.Title,
                        },
                    };

                    // ConfigureAwait(false) means the code after this await, including the request
                    // publications and the closing delegates of both blocks, may run off the
                    // calling context.
                    var result = await _cydevelFiscalService.PrintCorrectionCheck(fiscalCorrectionData, needPrint: needPrintFromUser).ConfigureAwait(false);
                    // There are three outcomes. A failure shows the service error, an over-session
                    // result asks whether to proceed, and anything else counts as success and
                    // closes the form.
                    if (result.Failure)
                    {
                        ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(tag: _correctionFailedDialogTag, title: result.Error));
                    }
                    else if (result.Value == PrintCheckResult.OverSession)
                    {
                        // A yes answer is handled under the over-session case of
                        // ConfirmDialogResultCommand, which runs a Z report and then retries the
                        // correction.
                        ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalOverSessionDialogTag, title: FiscalResources.OverSessionDialogText, confirmText: CommonResources.common_yes_yes, cancelText: CommonResources.common_no_no));
                    }
                    else
                    {
                        CloseRequest.OnNext(null);
                    }
                }
            }
        }

        /// <summary>
        /// Always false, so the view hides the clear button; the command below still works if
        /// invoked.
        /// </summary>
        public bool ClearCorrectionReasonDocumentDateButtonVisible => false;
        public void ClearCorrectionReasonDocumentDateCommand()
        {
            CorrectionReasonDocumentDate = null;
        }

        public string CancelButtonTitle => CommonResources.common_cancel;
        public void CancelCommand()
        {
            CloseRequest.OnNext(null);
        }

        /// <summary>
        /// Each case turns the dialog's answer into the next step. Unlisted tags fall through
        /// silently.
        /// </summary>
        public async Task ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            switch (tag)
            {
                case _printReceiptDialogTag:
                    // Confirm becomes true; any other button, including dismissal, becomes false,
                    // so the receipt is sent unprinted.
                    await ApplyCommand(button == ConfirmDialogButton.Confirm);
                    break;
                // This dialog is only raised when printing is by request, and the button decides
                // whether the Z report is printed.
                case _printZReportDialogTag:
                    // The progress bar is set and cleared by hand here rather than through a
                    // Block.
                    ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
                    var resultPrintZReport = await _cydevelFiscalService.ReportZ(button == ConfirmDialogButton.Confirm).ConfigureAwait(false);
                    _logger.Log("Report-Z from FiscalCorrectionViewModel");
                    ProgressBar = null;

                    if (resultPrintZReport.Failure)
                    {
                        _logger.Log("Report-Z from FiscalCorrectionViewModel FAILED");
                        ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalReportZErrorDialog, title: resultPrintZReport.Error));
                    }
                    else
                    {
                        _logger.Log("Report-Z from FiscalCorrectionViewModel SUCCESS");
                        // Retrying with null re-enters the by-request branch, so the user is asked
                        // again whether to print the correction receipt.
                        await ApplyCommand(null).ConfigureAwait(false);
                    }
                    break;
                case _fiscalOverSessionDialogTag:
                    // Any answer other than Confirm leaves the form open with nothing sent.
                    if (button == ConfirmDialogButton.Confirm)
                    {
                        // Without print-by-request, the Z report is printed straight away;
                        // otherwise the user is first asked whether to print it.
                        if (!_userService.IsPrintingByRequest())
                        {
                            ProgressBar = new ProgressBarInfo(FiscalResources.ReportZPrinting, ProgressBarInfo.ProgressBarType.Dialog);
                            var reportZResult = await _cydevelFiscalService.ReportZ(true).ConfigureAwait(false);
                            _logger.Log("Report-Z from FiscalCorrectionViewModel");
                            ProgressBar = null;

                            if (reportZResult.Failure)
                            {
                                _logger.Log("Report-Z from FiscalCorrectionViewModel FAILED");
                                ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(tag: _fiscalReportZErrorDialog, title: reportZResult.Error));
                            }
                            else
                            {
                                _logger.Log("Report-Z from FiscalCorrectionViewModel SUCCESS");
                                // Here printing is not by request, so ApplyCommand(null) goes
                                // straight to sending the correction with printing on.
                                await ApplyCommand(null).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // The answer returns under _printZReportDialogTag, which runs the Z
                            // report with the chosen print flag.
                            ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(tag: _printZReportDialogTag, CommonResources.need_print_z_receipt, confirmText: CommonResources.need_print_receipt_yes, cancelText: CommonResources.need_print_receipt_no));
                        }
                    }
                    break;
            }
        }
    }
}
