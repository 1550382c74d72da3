/*
 * Drives a screen that issues a referral bonus card and returns the resulting referral to its
 * caller. StartCommand registers a hardware-barcode handler and loads the card strategies that are
 * not blocked. The user then gives a card number, by typing, by hardware scan or by camera, and
 * may name a referrer by card number or by phone. IssueCommand validates the input, then calls the
 * referral service step by step: issue, create session, fetch card, fetch client and fetch
 * strategies. It builds a Referral from the results and requests the screen to close. All talk
 * with the view goes through ViewRequest objects, and the Inactive flag blocks overlapping actions
 * while one is running.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Serilog;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralIssueCardViewModel : NotifyObject
    {
        /// <summary>
        /// Event args that carry an optional issued referral as Result.
        /// </summary>
        public sealed class WindowCloseArgs : System.EventArgs
        {
            public WindowCloseArgs(Maybe<Sale.Domain.Referral> result)
            {
                Result = result;
            }

            public Maybe<Features.Sale.Domain.Referral> Result { get; }
        }

        private readonly IAppDeviceService _appDeviceService;
        private readonly IReferralService _referralService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IPhoneNumberService _phoneNumberService;
        private string _cardNumber;
        private int _selectedCardType;
        private IReadOnlyList<string> _cardTypes = new string[0];
        private Maybe<ProgressBarInfo> _progressBar;
        private string _referrerCardNumber;
        private string _issueBonusCardButtonError;
        private bool _inactive;
        /// <summary>
        /// Holds the strategy objects behind CardTypes, in the same order, so SelectedCardType
        /// indexes both lists.
        /// </summary>
        private IReadOnlyList<ReferralCardStrategy> _cardTypesData = new ReferralCardStrategy[0];
        /// <summary>
        /// Dialog tags let ConfirmDialogResultCommand tell dialogs apart; only the init-error tag
        /// leads to closing the screen.
        /// </summary>
        private const string _referralErrorDialogTag = "_referralErrorDialogTag";
        private readonly IUserService _userService;
        private int _selectedReferrerIdType;
        private bool _referrerCardNumberVisible;
        private bool _referrerPhoneVisible;
        private IReadOnlyList<string> _referrerIdTypes;
        private string _referrerPhoneError;
        private string _referrerPhone;
        private const string _initErrorDialogTag = "_initErrorDialogTag";
        private bool _referrerCardNumberScannerVisible;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private const string _cameraPermissionDialogTag = "_cameraPermissionDialogTag";

        public ViewRequest<CheckPermissionRequestedResult> CheckPermissionRequested { get; } = new ViewRequest<CheckPermissionRequestedResult>();
        public ViewRequest<ReferralIssueCardClosedArgs> CloseRequest { get; } = new ViewRequest<ReferralIssueCardClosedArgs>();
        public ViewRequest ShowCameraPermissionDialogRequested { get; } = new ViewRequest();
        public ViewRequest<ConfirmSessionArgs> ConfirmSessionRequest { get; } = new ViewRequest<ConfirmSessionArgs>();
        public ViewRequest<ConfirmDialogRequestedArgs> AlertDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<string> ToastRequested { get; } = new ViewRequest<string>();
        public ViewRequest<object> CardNumberCameraScannerRequested { get; } = new ViewRequest<object>();
        public ViewRequest<object> ReferrerCardNumberCameraScannerRequested { get; } = new ViewRequest<object>();

        /// <summary>
        /// Throws ArgumentNullException if any service is null. It sets the referrer fields to
        /// match id type 0 (card number) directly, because the SelectedReferrerIdType setter never
        /// runs for the default value 0.
        /// </summary>
        public ReferralIssueCardViewModel(IReferralService referralService, IUserService userService, ICydevelFiscalService cydevelFiscalService, IPhoneNumberService phoneNumberService, IAppDeviceService appDeviceService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new System.ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new System.ArgumentNullException(nameof(analyticsService));
            _appDeviceService = appDeviceService ?? throw new System.ArgumentNullException(nameof(appDeviceService));
            _phoneNumberService = phoneNumberService ?? throw new System.ArgumentNullException(nameof(phoneNumberService));
            _referralService = referralService ?? throw new System.ArgumentNullException(nameof(referralService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new System.ArgumentNullException(nameof(cydevelFiscalService));
            _userService = userService ?? throw new System.ArgumentNullException(nameof(userService));
            ReferrerIdTypes = new[]
            {
                ReferralResources.CardNumber,
                ReferralResources.Phone
            };
            ReferrerCardNumberVisible = true;
            ReferrerCardNumberScannerVisible = _appDeviceService.HasCamera;
        }

        /// <summary>
        /// Reports the failed call's exception to analytics and shows its text in a global dialog.
        /// Any failure while reporting is swallowed.
        /// </summary>
        public void OnSafeInvokeException(MethodBoundaryAspect.Fody.Attributes.MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception, false);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs even if reporting threw, so after an error the screen is always asked to
                // close as cancelled, with no referral.
                CloseRequest.OnNext(new ReferralIssueCardClosedArgs(true, null));
            }
        }

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }

        public string CardNumber
        {
            get => _cardNumber;
            set => Set(ref _cardNumber, value);
        }

        public int SelectedCardType
        {
            get => _selectedCardType;
            set => Set(ref _selectedCardType, value);
        }

        public IReadOnlyList<string> CardTypes
        {
            get => _cardTypes;
            private set => Set(ref _cardTypes, value);
        }

        public int SelectedReferrerIdType
        {
            get => _selectedReferrerIdType;
            set
            {
                // If Set returns false, the value is unchanged, so picking the same type again
                // does not wipe what the user entered.
                if (!Set(ref _selectedReferrerIdType, value))
                    return;
                // Index 0 is card number and index 1 is phone, matching the order of
                // ReferrerIdTypes. For example, choosing 1 hides the card field and its scanner
                // button and shows the phone field.
                ReferrerCardNumberVisible = value == 0;
                ReferrerPhoneVisible = value == 1;
                ReferrerCardNumberScannerVisible = _appDeviceService.HasCamera && value == 0;
                // Clears both referrer inputs so a value typed into the now-hidden field is not
                // sent with the issue request.
                ReferrerCardNumber = ReferrerPhone = null;
            }
        }

        public bool ReferrerCardNumberVisible
        {
            get => _referrerCardNumberVisible;
            private set => Set(ref _referrerCardNumberVisible, value);
        }

        public string ReferrerPhoneError
        {
            get => _referrerPhoneError;
            set => Set(ref _referrerPhoneError, value);
        }

        /// <summary>
        /// Computed on each read, with no change notification.
        /// </summary>
        public bool CameraButtonVisible => _appDeviceService.HasCamera;

        public bool ReferrerPhoneVisible
        {
            get => _referrerPhoneVisible;
            private set => Set(ref _referrerPhoneVisible, value);
        }

        public bool ReferrerCardNumberScannerVisible
        {
            get => _referrerCardNumberScannerVisible;
            private set => Set(ref _referrerCardNumberScannerVisible, value);
        }

        public IReadOnlyList<string> ReferrerIdTypes
        {
            get => _referrerIdTypes;
            private set => Set(ref _referrerIdTypes, value);
        }

        public string ReferrerCardNumber
        {
            get => _referrerCardNumber;
            set => Set(ref _referrerCardNumber, value);
        }

        public string ReferrerPhone
        {
            get => _referrerPhone;
            set => Set(ref _referrerPhone, value);
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }

        public string IssueBonusCardButtonError
        {
            get => _issueBonusCardButtonError;
            private set => Set(ref _issueBonusCardButtonError, value);
        }

        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

        /// <summary>
        /// While the referrer card field has focus, hardware scans also go to
        /// ReferrerCardNumberOnBarcodeScanned at the IssueBonusCardReferrer priority. Losing focus
        /// removes that handler, leaving only the main card-number handler.
        /// </summary>
        public void ReferrerCardNumberFocusChangedCommand(bool hasFocus)
        {
            if (hasFocus)
            {
                _cydevelFiscalService.AddBarcodeScannedHandler(
                    ReferrerCardNumberOnBarcodeScanned,
                    FiscalBarcodeHandlerPriority.IssueBonusCardReferrer);
            }
            else
            {
                _cydevelFiscalService.RemoveBarcodeScannedHandler(ReferrerCardNumberOnBarcodeScanned);
            }
        }

        /// <summary>
        /// Inactive is set first so the view is locked during the whole action. Each early
        /// validation exit unlocks it by hand, and after the progress bar appears the finally block
        /// unlocks it on every exit, including exceptions.
        /// </summary>
        public async Task IssueCommand()
        {
            Inactive = true;
            ReferrerPhoneError = null;
            if (!ValidateIssue())
            {
                Inactive = false;
                return;
            }

            // The phone is checked only when the phone field is shown; an empty phone passes.
            if (ReferrerPhoneVisible && !ValidateReferrerPhone())
            {
                Inactive = false;
                return;
            }

            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);
            try
            {
                // Sends both referrer fields; whichever one is hidden was cleared when the id type
                // changed.
                var issueResult = await _referralService.IssueReferralCard(new ReferralCardPost
                {
                    Number = CardNumber,
                    CardStrategyId = _cardTypesData[SelectedCardType].Id,
                    ReferrerCardNumber = ReferrerCardNumber,
                    ReferrerPhoneNumber = _phoneNumberService.FormatPhoneNumber(ReferrerPhone),
                    DepartmentId = _userService.CurrentDepartment.Id
                });
                // Every service step below follows the same rule: a non-Ok code shows the service
                // message under the referral-error tag and stops. That tag does not close the
                // screen, so the user can correct the input and retry.
                if (issueResult.Code != ReferralCode.Ok)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_referralErrorDialogTag, issueResult.Message));
                    return;
                }

                var createSessionResult = await _referralService.CreateReferralSession(new ReferralSessionPost
                {
                    Key = CardNumber,
                    Type = ReferralKeyType.CardNumber
                });
                if (createSessionResult.Code != ReferralCode.Ok)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_referralErrorDialogTag, createSessionResult.Message));
                    return;
                }

                // An unconfirmed session is handed to the view for confirmation, and this command
                // ends there without fetching the card or client.
                if (createSessionResult.Response.Status == ReferralSessionStatus.NotConfirmed)
                {
                    ConfirmSessionRequest.OnNext(new ConfirmSessionArgs(_referralErrorDialogTag, createSessionResult.Response));
                    return;
                }

                // The card and the client are both fetched with the session just created, not with
                // the raw card number.
                var getCardResult = await _referralService.GetReferralCard(createSessionResult.Response);
                if (getCardResult.Code != ReferralCode.Ok)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_referralErrorDialogTag, getCardResult.Message));
                    return;
                }

                var getClientResult = await _referralService.GetReferralClient(createSessionResult.Response);
                if (getClientResult.Code != ReferralCode.Ok)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_referralErrorDialogTag, getClientResult.Message));
                    return;
                }

                var cardStrategyResult = await _referralService.GetReferralCardStrategies();
                if (cardStrategyResult.Code != ReferralCode.Ok)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_referralErrorDialogTag, cardStrategyResult.Message));
                    return;
                }

                // The strategy of the issued card must be among the fetched strategies; if it is
                // missing, a generic internal-error message is shown instead.
                if (cardStrategyResult.Response.FirstOrDefault(t => t.Id == getCardResult.Response.CardStrategyId) == null)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_referralErrorDialogTag, ApiResponseResources.internal_server_error));
                    return;
                }

                // The referral combines the session, card, full strategy list and client. It goes
                // back to the caller in the close args, with the cancelled flag set to false.
                var issuedReferral = new Features.Sale.Domain.Referral(
                    createSessionResult.Response,
                    getCardResult.Response,
                    cardStrategyResult.Response,
                    getClientResult.Response);
                ToastRequested.OnNext(ReferralResources.BonusCardSuccessfullyIssued);
                CloseRequest.OnNext(new ReferralIssueCardClosedArgs(false, issuedReferral));
            }
            finally
            {
                Inactive = false;
                ProgressBar = null;
            }
        }

        public void CreateCommand()
        {
        }

        /// <summary>
        /// Registers the main barcode handler before loading the card types, so a scan that arrives
        /// during loading still fills CardNumber.
        /// </summary>
        public async Task StartCommand()
        {
            _cydevelFiscalService.AddBarcodeScannedHandler(
                CydevelFiscalServiceOnBarcodeScanned,
                FiscalBarcodeHandlerPriority.IssueBonusCard);

            await LoadCardTypes();
        }

        /// <summary>
        /// Pairs with StartCommand; without it the service keeps calling into this view model.
        /// </summary>
        public void StopCommand()
        {
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        public void CancelCommand()
        {
            CloseRequest.OnNext(new ReferralIssueCardClosedArgs(true, null));
        }

        /// <summary>
        /// The Inactive guard stops a second tap from opening another scanner. The view answers the
        /// permission check by filling the result object during OnNext, and PermissionGranted is
        /// read right afterwards.
        /// </summary>
        public void CameraScannerCommand()
        {
            if (Inactive)
                return;

            Inactive = true;
            var checkPermissionRequestedResult = new CheckPermissionRequestedResult();
            CheckPermissionRequested?.OnNext(checkPermissionRequestedResult);
            if (checkPermissionRequestedResult.PermissionGranted)
            {
                CardNumberCameraScannerRequested.OnNext(null);
                // Unlocks at once after asking for the scanner, unlike
                // ReferrerCameraScannerCommand, which waits for ScannerClosedCommand.
                Inactive = false;
            }
            else
            {
                ShowCameraPermissionDialogRequested.OnNext(null);

                // Unlocks the screen, since no scanner was opened.
                ScannerClosedCommand();
            }
        }

        /// <summary>
        /// Validates the phone when the field loses focus while it is shown; in every other case,
        /// such as gaining focus, the old error is cleared.
        /// </summary>
        public void ReferrerPhoneFocusChangedCommand(bool hasFocus)
        {
            if (!hasFocus && ReferrerPhoneVisible)
            {
                ValidateReferrerPhone();
            }
            else
            {
                ReferrerPhoneError = null;
            }
        }

        /// <summary>
        /// On grant, Inactive stays true until the view reports the scanner closed through
        /// ScannerClosedCommand. On denial, an alert with the camera-permission tag and an OK
        /// button is shown, and the screen is unlocked.
        /// </summary>
        public void ReferrerCameraScannerCommand()
        {
            if (Inactive)
                return;

            Inactive = true;
            var checkPermissionRequestedResult = new CheckPermissionRequestedResult();
            CheckPermissionRequested?.OnNext(checkPermissionRequestedResult);
            if (checkPermissionRequestedResult.PermissionGranted)
            {
                ReferrerCardNumberCameraScannerRequested.OnNext(null);
            }
            else
            {
                AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_cameraPermissionDialogTag,
                    PermissionCheckingResources.CameraPermissionRequestMessage,
                    null, CommonResources.common_ok));
                ScannerClosedCommand();
            }
        }

        public void ScannerClosedCommand()
        {
            Inactive = false;
        }

        /// <summary>
        /// Replaces any typed card number with the camera result and confirms it with a toast.
        /// </summary>
        public void CardNumberCameraScannerResultCommand(string scannedString)
        {
            CardNumber = scannedString;
            ToastRequested.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        public void ReferrerCardNumberCameraScannerResultCommand(string scannedString)
        {
            ReferrerCardNumber = scannedString;
            ToastRequested.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        /// <summary>
        /// Only the init-error dialog closes the screen, because it means no card types could be
        /// offered, so issuing cannot go ahead. Referral-error dialogs leave the screen open.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            if (tag == _initErrorDialogTag)
            {
                CloseRequest.OnNext(new ReferralIssueCardClosedArgs(true, null));
            }
        }

        public void ConfirmSessionRequestResultCommand(
            string tag, bool cancelled, ReferralSession result)
        {
        }

        /// <summary>
        /// Skips scans that another handler has already marked Handled and marks its own as
        /// handled, so one scan fills at most one field.
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(
            object sender,
            BarcodeArgs barcodeScannedArgs)
        {
            if (barcodeScannedArgs.Handled)
                return;
            barcodeScannedArgs.Handled = true;
            CardNumber = barcodeScannedArgs.Barcode.BarcodeValue.Value;
            ToastRequested.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        private void ReferrerCardNumberOnBarcodeScanned(
            object sender,
            BarcodeArgs barcodeScannedArgs)
        {
            if (barcodeScannedArgs.Handled)
                return;
            barcodeScannedArgs.Handled = true;
            ReferrerCardNumber = barcodeScannedArgs.Barcode.BarcodeValue.Value;
            ToastRequested.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        /// <summary>
        /// Shows a loading dialog while fetching strategies and always removes it in finally. A
        /// failed fetch raises the init-error dialog and leaves the previous lists in place.
        /// </summary>
        private async Task LoadCardTypes()
        {
            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);
            try
            {
                var cardStrategyResult = await _referralService.GetReferralCardStrategies();
                if (cardStrategyResult.Code != ReferralCode.Ok)
                {
                    AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_initErrorDialogTag, cardStrategyResult.Message, null, null, null, true));
                }
                else
                {
                    // Blocked strategies are dropped before indexing. For example, given [A
                    // blocked, B, C], CardTypes becomes ["B", "C"] and SelectedCardType 0 selects
                    // B.
                    var newData = cardStrategyResult.Response.Where(t => !t.IsBlocked).ToArray();
                    _cardTypesData = newData;
                    // Null titles become empty strings, so the list shown has one entry per
                    // strategy.
                    CardTypes = newData.Select(t => t.Title ?? "").ToArray();
                    // An empty list after filtering is reported with the init-error tag, so
                    // confirming it closes the screen.
                    if (_cardTypesData.Count == 0)
                    {
                        AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_initErrorDialogTag, ReferralResources.NoCardStrategiesMessage));
                    }
                }
            }
            finally
            {
                ProgressBar = null;
            }
        }

        /// <summary>
        /// Fails if the card number is null or whitespace, or if no card type is available. Both
        /// cases give the same toast and button error, and the button error is cleared on success.
        /// </summary>
        private bool ValidateIssue()
        {
            if (string.IsNullOrWhiteSpace(CardNumber)
                || _cardTypesData.Count == 0)
            {
                ToastRequested.OnNext(ReferralResources.IssueCardValidationError);
                IssueBonusCardButtonError = ReferralResources.IssueCardValidationError;
                return false;
            }

            IssueBonusCardButtonError = null;
            return true;
        }

        private bool ValidateReferrerPhone()
        {
            // Treats a null or empty phone as valid, because the referrer is optional. Any other
            // text, whitespace included, must pass IsPhoneValid.
            var validationResult = string.IsNullOrEmpty(ReferrerPhone) || _phoneNumberService.IsPhoneValid(ReferrerPhone);
            ReferrerPhoneError = validationResult ? null : ReferralResources.InvalidPhone;
            if (!validationResult)
            {
                ToastRequested.OnNext(ReferralResources.InvalidPhone);
            }

            return validationResult;
        }
    }

    /// <summary>
    /// Plain value pair for a progress indicator: whether it is visible and the message it shows.
    /// </summary>
    public struct ReferralProgressBarArgs
    {
        public bool Visible { get; set; }

        public string Message { get; set; }

        public ReferralProgressBarArgs(bool visible, string message)
        {
            Visible = visible;
            Message = message;
        }
    }
}
