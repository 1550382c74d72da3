/*
 * Edits the card number and card strategy of a referral's bonus card and sends the change to the
 * server. InitEditCard copies the referral and fills the number, the strategy titles and the
 * selected index. The number can come from typing, the camera scanner, or hardware barcodes while
 * StartCommand's handler is registered. ApplyCommand validates, sends the session and card data,
 * and on success writes them into the copy and closes with it. Alert tags decide whether
 * dismissing a dialog closes the view; a confirmed session result can re-run ApplyCommand through
 * _editTag.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.User;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralEditCardViewModel : NotifyObject
    {
        #region Attributes

        private readonly IAppDeviceService _appDeviceService;
        private readonly IUserService _userService;
        /// <summary>
        /// _nothingTag leaves the view open, _closeTag closes it as cancelled, and _editTag makes
        /// ConfirmSessionResultCommand re-run ApplyCommand.
        /// </summary>
        private const string _nothingTag = "_nothingTag";
        const string _editTag = "_editTag";
        private const string _closeTag = "_closeTag";
        /// <summary>
        /// Holds the result of referral.Copy(); ApplyCommand and ConfirmSessionResultCommand change
        /// this object, and it is what the close request returns.
        /// </summary>
        private Cydevel.Core.Features.Sale.Domain.Referral _editingReferral;
        
        private string _cardNumber;
        /// <summary>
        /// Parallel to CardTypes: SelectedCardType indexes both arrays, mapping a shown title to a
        /// strategy id.
        /// </summary>
        private ReferralCardStrategy[] _cardTypesData;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private Maybe<ProgressBarInfo> _progressBar;
        private readonly IReferralService _referralService;
        private bool _inactive;
        private string[] _cardTypes;
        private string _cardNumberError;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;

        #endregion

        #region Requests

        public ViewRequest<string> ToastRequested { get; } = new ViewRequest<string>();
        public ViewRequest<ConfirmDialogRequestedArgs> AlertDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<ReferralViewModelCloseArgs> CloseRequest { get; } = new ViewRequest<ReferralViewModelCloseArgs>();
        public ViewRequest<object> CardNumberCameraScannerRequested { get; } = new ViewRequest<object>();
        public ViewRequest<ConfirmSessionArgs> ConfirmSessionRequest { get; } = new ViewRequest<ConfirmSessionArgs>();

        #endregion

        #region Constructors

        public ReferralEditCardViewModel(ICydevelFiscalService cydevelFiscalService,
            IReferralService referralService,
            IAppDeviceService appDeviceService,
            IUserService userService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService  analyticsService)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException();
            _referralService = referralService ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Logs and shows the exception, swallowing any failure in doing so; the finally block
        /// always closes the view as cancelled.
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
                // ignored
            }
            finally
            {
                CloseRequest.OnNext(new ReferralViewModelCloseArgs(true, null));
            }
        }
        #endregion

        #region Methods

        public void InitEditCard(Cydevel.Core.Features.Sale.Domain.Referral referral)
        {
            // A null referral throws a NullReferenceException on this line.
            _editingReferral = referral.Copy(); // сохранить изначальное состояние
            CardNumber = referral.Card.Number;
            
            _cardTypesData = referral.ActiveCardStrategies;
            // Example: strategies with ids 5 and 7 and a card strategy id of 7 give index 1. An id
            // not in the list, or an empty list, gives -1, which ApplyCommand rejects.
            SelectedCardType = Array.FindIndex(_cardTypesData, t => t.Id == referral.Card.CardStrategyId);
            // Null titles become empty strings, so the list stays the same length as
            // _cardTypesData.
            CardTypes = _cardTypesData.Select(t => t.Title ?? "").ToArray();
            
            if (_cardTypesData.Length == 0)
            {
                // With no strategies nothing can be applied; the _closeTag makes dismissing this
                // alert close the view.
                AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_closeTag, ReferralResources.NoCardStrategiesMessage));
            }
        }

        #endregion

        #region Properties
        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;
        public string[] CardTypes { get => _cardTypes; set => Set(ref _cardTypes, value); }
        /// <summary>
        /// A plain property with no change notification; the view writes the chosen index here, and
        /// -1 means none is chosen.
        /// </summary>
        public int SelectedCardType { get; set; }

        public string CardNumberError
        {
            get => _cardNumberError;
            set => Set(ref _cardNumberError, value);
        }
        public bool Inactive { get => _inactive; set => Set(ref _inactive, value); }

        public string CardNumber { get => _cardNumber; set => Set(ref _cardNumber, value); }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }
        
        /// <summary>
        /// Read from the device service on every get.
        /// </summary>
        public bool CameraButtonVisible => _appDeviceService.HasCamera;
        
        #endregion

        #region Commands

        public string Title => ReferralResources.EditCard;

        public void CreateCommand()
        {
        }

        public void StartCommand()
        {
            // StartCommand and StopCommand must be paired: while the handler is registered, every
            // unhandled scanned barcode overwrites CardNumber.
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.IssueBonusCard);
        }
        public void StopCommand()
        {
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        public void CancelCommand()
        {
            CloseRequest.OnNext(new ReferralViewModelCloseArgs(true, null));
        }

        public void CameraScannerCommand()
        {
            CardNumberCameraScannerRequested.OnNext(null);
        }

        public void CardNumberCameraScannerResultCommand(string scannedString)
        {
            // The scanned text replaces the number as is, with no validation until ApplyCommand.
            CardNumber = scannedString;
            ToastRequested.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            // Another handler may already have consumed the barcode; marking it handled stops
            // later handlers from using it too.
            if (barcodeScannedArgs.Handled) return;

            barcodeScannedArgs.Handled = true;

            CardNumber = barcodeScannedArgs.Barcode.BarcodeValue.Value;

            ToastRequested.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        /// <summary>
        /// The button is ignored; only the tag decides the outcome. _nothingTag does nothing, and
        /// _closeTag closes the view as cancelled.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            if (tag == _nothingTag)
            {
            }
            else
            {
                if (tag == _closeTag)
                {
                    CloseRequest.OnNext(new ReferralViewModelCloseArgs(true, null));
                }
            }
        }

        public void ConfirmSessionResultCommand(string tag, bool canceled, ReferralSession result)
        {
            // A cancelled confirmation leaves the referral unchanged and nothing is retried.
            if (canceled)
            {
                return;
            }

            // The session is marked active locally to match the confirmed result before any
            // retried edit.
            _editingReferral.Session.Status = ReferralSessionStatus.Active;
            
            // внесём изменения
            if (tag == _editTag)
            {
                // The returned Task is not awaited, so this method returns before the edit
                // finishes; errors inside ApplyCommand surface only through its own handling.
                ApplyCommand();
            }
        }
        public async Task ApplyCommand()
        {
            // Inactive is set before validation, so the failing branch has to reset it itself.
            Inactive = true;
            // An empty number, no card types or no card type chosen is reported as a validation
            // error before any server call.
            if (string.IsNullOrWhiteSpace(CardNumber) || _cardTypesData.Length == 0 || SelectedCardType < 0)
            {
                Inactive = false;
                ToastRequested.OnNext(ReferralResources.IssueCardValidationError);
                CardNumberError = ReferralResources.IssueCardValidationError;
                return;
            }
            
            // The loading dialog is cleared in the finally block, as is Inactive, whatever the
            // outcome.
            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);

            try
            {
                ReferralCardPut cardData = new ReferralCardPut
                {
                    Number = CardNumber,
                    CardStrategyId = _cardTypesData[SelectedCardType].Id
                };

                // The edit goes out with the session of the copied referral, which
                // ConfirmSessionResultCommand may have marked active.
                var response = await _referralService.EditReferralCard(_editingReferral.Session, cardData);
                switch (response.Code)
                {
                    case ReferralCode.Ok:
                    {
                        // Only after the server accepts are the sent values written into the copy,
                        // so a failed call leaves it as it was.
                        _editingReferral.Card.Number = cardData.Number;
                        _editingReferral.Card.CardStrategyId = cardData.CardStrategyId;
                        ToastRequested.OnNext(ReferralResources.BonusCardSccessfullyEdited);
                        CloseRequest.OnNext(new ReferralViewModelCloseArgs(false, _editingReferral));
                        break;
                    }
                    case ReferralCode.ReferralInvalidSession:
                    {
                        // An invalid session cannot be edited further; the _closeTag makes
                        // dismissing this alert close the view as cancelled.
                        AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_closeTag, response.Message));
                        break;
                    }
                    default:
                    {
                        // Other server codes show the message with _nothingTag, which keeps the
                        // view open so the user can correct the input and retry.
                        AlertDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_nothingTag, response.Message));
                        break;
                    }
                }
            }
            finally
            {
                Inactive = false;
                ProgressBar = null;
            }
        }

        #endregion
    }
}
