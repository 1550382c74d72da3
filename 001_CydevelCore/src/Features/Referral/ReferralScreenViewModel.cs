/*
 * Drives the referral screen by raising view requests and reacting to the results the view reports
 * back. The Inactive flag acts as a busy gate: each command that opens a screen, dialog or scanner
 * returns early while it is set, then sets it, and the matching result command clears it on cancel
 * or when the flow ends. Successful lookups by number, phone or card issue chain into the card
 * info screen, keeping the gate closed until that screen closes. StartCommand registers a barcode
 * handler and checks the scanner connection, and the handler stays registered until StopCommand
 * removes it.
 */
using System;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Referral
{
    public sealed class ReferralScreenViewModel : NotifyObject
    {
        public ViewRequest<string> ToastRequest { get; } = new ViewRequest<string>();

        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IAppDeviceService _appDeviceService;
        /// <summary>
        /// Set while a flow started here is open; assigning it through Set raises the property
        /// change.
        /// </summary>
        private bool _inactive;
        public ViewRequest IssueCardScreenRequest { get; } = new ViewRequest();
        public ViewRequest<BonusCardInfoArgs> BonusCardInfoScreenRequested { get; } = new ViewRequest<BonusCardInfoArgs>();
        private const string _scannerEmptyPriceMessageDialogTag = "_scannerEmptyPriceMessageDialogTag";

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest ShowCameraPermissionDialogRequested { get; } = new ViewRequest();
        public ViewRequest CardNumberScannerRequest { get; } = new ViewRequest();
        public ViewRequest<string> CardNumberEnterDialogRequest { get; } = new ViewRequest<string>();
        public ViewRequest PhoneEnterDialogRequest { get; } = new ViewRequest();
        public ViewRequest FillClientInfoRequest { get; } = new ViewRequest();

        public ReferralScreenViewModel(
            ICydevelFiscalService cydevelFiscalService,
            IAppDeviceService appDeviceService)
        {
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
        }

        public ViewRequest<CheckPermissionRequestedResult> CheckPermissionRequested { get; } =
            new ViewRequest<CheckPermissionRequestedResult>();

        public Maybe<ProgressBarInfo> ProgressBar => null;

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }

        /// <summary>
        /// Read from the device service on each access.
        /// </summary>
        public bool ScannerButtonVisible => _appDeviceService.HasCamera;

        public void IssueBonusCardCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            IssueCardScreenRequest.OnNext();
        }

        /// <summary>
        /// If not cancelled, the issued card goes straight to the info screen, and Inactive stays
        /// set until BonusCardInfoScreenClosedCommand.
        /// </summary>
        public void IssueCardScreenResultCommand(bool cancelled, Cydevel.Core.Features.Sale.Domain.Referral result)
        {
            if (cancelled == false)
            {
                BonusCardInfoScreenRequested.OnNext(new BonusCardInfoArgs(result, false));
                return;
            }
            Inactive = false;
        }

        public void BonusCardInfoScreenClosedCommand(bool removeButtonClicked, Cydevel.Core.Features.Sale.Domain.Referral editedReferral)
        {
            Inactive = false;
        }

        public void FillClientInfoCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            FillClientInfoRequest.OnNext();
        }

        public void FillClientInfoRequestResult(bool cancelled, Cydevel.Core.Features.Sale.Domain.Referral editedReferral)
        {
            Inactive = false;
        }

        public void GetBonusCardByNumberCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            // A null argument opens the number dialog empty; the scanner and barcode paths pass a
            // prefilled number instead.
            CardNumberEnterDialogRequest.OnNext(null);
        }

        public void GetBonusCardByNumberScanningCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;

            var checkPermissionEvent = new CheckPermissionRequestedResult();
            // PermissionGranted is read right after OnNext returns, so a subscriber must fill it
            // in during that call.
            CheckPermissionRequested?.OnNext(checkPermissionEvent);

            if (checkPermissionEvent.PermissionGranted)
            {
                CardNumberScannerRequest.OnNext();
                // Inactive is cleared as soon as the scanner or the permission dialog has been
                // requested, not when it closes.
                Inactive = false;
                return;
            }

            ShowCameraPermissionDialogRequested.OnNext();
            Inactive = false;
        }

        public void GetBonusCardByNumberScanningResultCommand(bool cancelled, string cardNumber)
        {
            if (cancelled)
            {
                Inactive = false;
                return;
            }

            // A scanned number goes to the number entry dialog, and its outcome comes back through
            // CardNumberRequestResultedCommand.
            CardNumberEnterDialogRequest.OnNext(cardNumber);
        }

        public void CardNumberRequestResultedCommand(bool cancelled, Cydevel.Core.Features.Sale.Domain.Referral result)
        {
            if (cancelled)
            {
                Inactive = false;
                return;
            }

            BonusCardInfoScreenRequested.OnNext(new BonusCardInfoArgs(result, false));
        }

        public void GetBonusCardByPhoneCommand()
        {
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            PhoneEnterDialogRequest.OnNext();
        }

        public void PhoneEnterDialogResultedCommand(bool cancelled, Cydevel.Core.Features.Sale.Domain.Referral result)
        {
            if (cancelled)
            {
                Inactive = false;
                return;
            }

            BonusCardInfoScreenRequested.OnNext(new BonusCardInfoArgs(result, false));
        }

        /// <summary>
        /// Clears the gate whatever the tag or the button pressed.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton confirmDialogButton)
        {
            Inactive = false;
        }

        /// <summary>
        /// Declared async void. Registration happens before the first await, so the handler is
        /// active while the connection check is still pending, and a failed check shows up only as
        /// a toast.
        /// </summary>
        public async void StartCommand()
        {
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.ReferralScreen);
            await UpdateScannerConnectionIfNeeded();
        }

        public void StopCommand()
        {
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        private async System.Threading.Tasks.Task UpdateScannerConnectionIfNeeded()
        {
            var result = await _cydevelFiscalService.UpdateScannerConnectionIfNeeded();
            // On failure the toast shows FiscalResources.PrinterConnectionError formatted with the
            // error; on success nothing is shown.
            if (result.Failure)
                ToastRequest.OnNext(
                    string.Format(FiscalResources.PrinterConnectionError,
                        result.Error));
        }

        /// <summary>
        /// Ignored while another flow is open or when another handler has already marked the scan
        /// handled. Otherwise it claims the scan and opens the number dialog prefilled with the
        /// scanned value.
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            if (Inactive)
            {
                return;
            }

            if (barcodeScannedArgs.Handled)
            {
                return;
            }

            barcodeScannedArgs.Handled = true;
            Inactive = true;

            CardNumberEnterDialogRequest.OnNext(barcodeScannedArgs.Barcode.BarcodeValue.Value);
        }
    }
}
