/*
 * Backs a form that either fills in a new referral client profile or edits the profile of an
 * existing referral. InitFillClientInfo or InitEditCard must be called first to pick the mode; in
 * edit mode InitEditCard also supplies the referral whose Client is read here and updated after
 * saving. Apply copies the bound fields into a ReferralProfilePost and sends it through
 * CreateReferralClient in both modes. The view is driven only through the ViewRequest properties:
 * alerts, toasts, permission checks and closing. Alert answers come back through
 * ConfirmDialogResultCommand and are matched by string tag, which can re-enter ApplyImpl without
 * the existence check.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralEditClientViewModel : NotifyObject
    {
        private readonly IReferralService _referralService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IPhoneNumberService _phoneNumberService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;

        public ViewRequest ShowCameraPermissionDialogRequested { get; } = new ViewRequest();

        /// <summary>
        /// Order matters: index 0 means not selected, 1 female and 2 male, and SelectedGender holds
        /// an index into this array. InitEditCard and ApplyImpl map ReferralSex to and from these
        /// same numbers, so reordering the items would swap the saved sex.
        /// </summary>
        private readonly string[] _genders =
        {
            CommonResources.NotSelectedItem,
            CommonResources.FemaleGender,
            CommonResources.MaleGender
        };

        public string[] Genders => _genders;

        /// <summary>
        /// CameraScannerCommand reads PermissionGranted from the passed result as soon as OnNext
        /// returns, so the view has to fill it in synchronously inside its handler.
        /// </summary>
        public ViewRequest<CheckPermissionRequestedResult> CheckPermissionRequested { get; } = new ViewRequest<CheckPermissionRequestedResult>();
        public ViewRequest<ReferralViewModelCloseArgs> CloseRequest { get; } = new ViewRequest<ReferralViewModelCloseArgs>();
        public ViewRequest<ConfirmSessionArgs> ConfirmSessionRequest { get; } = new ViewRequest<ConfirmSessionArgs>();
        public ViewRequest<ConfirmDialogRequestedArgs> AlertDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<string> ToastRequested { get; } = new ViewRequest<string>();
        public ViewRequest CardNumberCameraScannerRequested { get; } = new ViewRequest();

        /// <summary>
        /// Tags travel with a dialog request and come back with the user's answer, so
        /// ConfirmDialogResultCommand and ConfirmSessionResultCommand know which action to
        /// continue.
        /// </summary>
        private const string _nothingTag = "_nothingTag";
        private const string _applyTag = "_applyTag";
        private const string _applyWithoutCheckingTag = "_applyWithoutCheckingTag";
        private const string _closeTag = "_closeTag";
        private const string _scannerEmptyPriceMessageDialogTag = "_scannerEmptyPriceMessageDialogTag";

        /// <summary>
        /// Every dependency is required, and a null argument throws ArgumentNullException.
        /// </summary>
        public ReferralEditClientViewModel(IReferralService referralService,
                                          ICydevelFiscalService cydevelFiscalService,
                                          IPhoneNumberService phoneNumberService,
                                          IAppDeviceService appDeviceService,
                                          IGlobalAlertDialogService globalAlertDialogService,
                                          IAnalyticsService analyticsService)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _referralService = referralService ?? throw new ArgumentNullException(nameof(referralService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _phoneNumberService = phoneNumberService ?? throw new ArgumentNullException(nameof(phoneNumberService));
        }

        /// <summary>
        /// Reports the exception to analytics and shows its text in a global dialog, and ignores
        /// any failure in either call. The finally block then always sends the same close request
        /// that CancelCommand sends, so an unhandled error ends the screen.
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
                CloseRequest?.OnNext(new ReferralViewModelCloseArgs(true));
            }
        }

        /// <summary>
        /// CreateClient is the first member and therefore the default of _mode, so applying without
        /// calling either Init method follows the create path.
        /// </summary>
        private enum Mode
        {
            CreateClient,
            EditClient
        }

        private Mode _mode;

        /// <summary>
        /// Set only by InitEditCard. The EditClient apply path and ConfirmSessionResultCommand
        /// dereference it without a null check.
        /// </summary>
        private Sale.Domain.Referral _editingReferral;

        public void InitFillClientInfo()
        {
            _mode = Mode.CreateClient;
        }

        /// <summary>
        /// Switches to edit mode and loads the form from the referral. If Client.Profile is null,
        /// the profile fields keep their current values, but the card number and card types are
        /// still loaded. Array.FindIndex throws when ActiveCardStrategies is null.
        /// </summary>
        public void InitEditCard(Sale.Domain.Referral referral)
        {
            _mode = Mode.EditClient;
            _editingReferral = referral;
            if (referral.Client.Profile != null)
            {
                FirstName = referral.Client.Profile.FirstName;
                LastName = referral.Client.Profile.LastName;
                Patronimyc = referral.Client.Profile.Patronymic;
                BirthDate = referral.Client.Profile.BirthDate;
                City = referral.Client.Profile.City;
                Phone = referral.Client.Profile.Phone;
                Email = referral.Client.Profile.Email;
                // A Sex value other than Female or Male leaves SelectedGender unchanged, while a
                // missing Sex resets it to 0.
                if (referral.Client.Profile.Sex.HasValue)
                {
                    switch (referral.Client.Profile.Sex.Value)
                    {
                        case ReferralSex.Female:
                            SelectedGender = 1;
                            break;
                        case ReferralSex.Male:
                            SelectedGender = 2;
                            break;
                    }
                }
                else
                {
                    SelectedGender = 0;
                }
            }
            CardNumber = referral.Card.Number;
            _cardTypesData = referral.ActiveCardStrategies;
            // With strategy Ids [5, 7] and a CardStrategyId of 7 this gives 1; an Id that is not
            // in the list gives -1.
            SelectedCardType = Array.FindIndex(_cardTypesData, t => t.Id == referral.Card.CardStrategyId);
            // Null titles become empty strings, so CardTypes stays index-aligned with
            // _cardTypesData and SelectedCardType indexes both.
            CardTypes = _cardTypesData.Select(t => t.Title ?? "").ToArray();
        }

        /// <summary>
        /// True while ApplyImpl runs, so the view can block input. Only ApplyImpl sets it.
        /// </summary>
        private bool _inactive;

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }

        private string _lastName;

        public string LastName
        {
            get => _lastName;
            set => Set(ref _lastName, value);
        }

        private string _patronimyc;

        public string Patronimyc
        {
            get => _patronimyc;
            set => Set(ref _patronimyc, value);
        }

        private string _firstName;

        public string FirstName
        {
            get => _firstName;
            set => Set(ref _firstName, value);
        }

        private int _selectedCardType;

        public int SelectedCardType
        {
            get => _selectedCardType;
            set => Set(ref _selectedCardType, value);
        }

        private System.Collections.Generic.IReadOnlyList<string> _cardTypes = Array.Empty<string>();

        private ReferralCardStrategy[] _cardTypesData = new ReferralCardStrategy[0];

        public System.Collections.Generic.IReadOnlyList<string> CardTypes
        {
            get => _cardTypes;
            private set => Set(ref _cardTypes, value);
        }

        /// <summary>
        /// A constant false, so the card type picker is hidden whatever CardTypes contains.
        /// </summary>
        public bool CardTypesVisible => false;

        public string Title => ReferralResources.FillClientInfo;

        private int _selectedGender;

        public int SelectedGender
        {
            get => _selectedGender;
            set => Set(ref _selectedGender, value);
        }

        public bool CameraButtonVisible => _appDeviceService.HasCamera;

        private DateTime? _birthDate;

        public DateTime? BirthDate
        {
            get => _birthDate;
            set => Set(ref _birthDate, value);
        }

        private string _city;

        public string City
        {
            get => _city;
            set => Set(ref _city, value);
        }

        private string _phone;

        public string Phone
        {
            get => _phone;
            set => Set(ref _phone, value);
        }

        /// <summary>
        /// Null means no error. ValidatePhone sets it, and PhoneFocusChangedCommand clears it when
        /// the field gains focus.
        /// </summary>
        private string _phoneError;

        public string PhoneError
        {
            get => _phoneError;
            set => Set(ref _phoneError, value);
        }

        private string _cardNumberError;

        public string CardNumberError
        {
            get => _cardNumberError;
            set => Set(ref _cardNumberError, value);
        }

        private string _cardNumber;

        public string CardNumber
        {
            get => _cardNumber;
            set => Set(ref _cardNumber, value);
        }

        private string _email;

        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        private string _emailError;

        public string EmailError
        {
            get => _emailError;
            set => Set(ref _emailError, value);
        }

        /// <summary>
        /// Holds a dialog-style loading indicator during the server calls in ApplyImpl and is
        /// cleared in its finally block.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }

        /// <summary>
        /// Gaining focus clears the old error so the user can type without it showing. Losing focus
        /// validates, which also raises a toast when the address is invalid.
        /// </summary>
        public void EmailFocusChangedCommand(bool hasFocus)
        {
            if (hasFocus)
            {
                EmailError = null;
                return;
            }

            ValidateEmail();
        }

        public void PhoneFocusChangedCommand(bool hasFocus)
        {
            if (hasFocus)
            {
                PhoneError = null;
                return;
            }

            ValidatePhone();
        }

        public void ConfirmSessionRequestResultCommand(string tag, bool cancelled, ReferralSession result)
        {
            // no-op
        }

        /// <summary>
        /// The public entry point always checks whether the profile exists first. Only the
        /// confirmation of the already-exists dialog skips that check.
        /// </summary>
        public async Task ApplyCommand() => await ApplyImpl(true);

        /// <summary>
        /// Inactive is set before validation so input is blocked at once, and a failed validation
        /// returns before any progress bar is shown. Every later exit, including the early returns
        /// after an error alert and any thrown exception, passes through the finally block, which
        /// restores Inactive and clears the progress bar.
        /// </summary>
        private async Task ApplyImpl(bool checkProfileExists)
        {
            Inactive = true;
            if (!ValidateIssue())
            {
                Inactive = false;
                return;
            }
            ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.Dialog);
            try
            {
                switch (_mode)
                {
                    case Mode.CreateClient:
                        {
                            // A service error shows its message in an OK-only alert. An existing
                            // profile shows a yes/no alert tagged _applyWithoutCheckingTag;
                            // confirming it calls ApplyImpl(false), which skips this block and
                            // creates the profile anyway.
                            if (checkProfileExists)
                            {
                                var existsResult = await _referralService.IsReferralProfileExists(CardNumber);
                                if (existsResult.Code != ReferralCode.Ok)
                                {
                                    AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_nothingTag,
                                        existsResult.Message, confirmText: CommonResources.common_ok));
                                    return;
                                }
                                if (existsResult.Response)
                                {
                                    AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_applyWithoutCheckingTag,
                                        ReferralResources.ProfileAlreadyExistsMessage,
                                        confirmText: CommonResources.common_yes_yes, cancelText: CommonResources.common_no_no));
                                    return;
                                }
                            }

                            // The phone number is stored as the phone service formats it, not as
                            // it was typed.
                            var referralClientProfile = new ReferralProfilePost
                            {
                                CardNumber = CardNumber,
                                FirstName = FirstName,
                                LastName = LastName,
                                BirthDate = BirthDate,
                                City = City,
                                Email = Email,
                                Patronymic = Patronimyc,
                                Phone = _phoneNumberService.FormatPhoneNumber(Phone)
                            };

                            // Indices outside 0 to 2 match no case and leave Sex at the value the
                            // new object starts with.
                            switch (SelectedGender)
                            {
                                case 0:
                                    referralClientProfile.Sex = null;
                                    break;
                                case 1:
                                    referralClientProfile.Sex = ReferralSex.Female;
                                    break;
                                case 2:
                                    referralClientProfile.Sex = ReferralSex.Male;
                                    break;
                            }

                            // On success the form shows a toast and closes with false. On failure
                            // it stays open with the server message shown.
                            var createClientResult = await _referralService.CreateReferralClient(referralClientProfile);
                            if (createClientResult.Code != ReferralCode.Ok)
                            {
                                AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_nothingTag,
                                    createClientResult.Message, confirmText: CommonResources.common_ok));
                                return;
                            }

                            ToastRequested?.OnNext(ReferralResources.InformationSuccessfullyFilled);
                            CloseRequest?.OnNext(new ReferralViewModelCloseArgs(false));
                            break;
                        }
                    // Edit mode posts the profile through the same CreateReferralClient call but
                    // runs no existence check, since the card already belongs to the referral.
                    case Mode.EditClient:
                        {
                            var referralClientProfile = new ReferralProfilePost
                            {
                                CardNumber = CardNumber,
                                FirstName = FirstName,
                                LastName = LastName,
                                BirthDate = BirthDate,
                                City = City,
                                Email = Email,
                                Patronymic = Patronimyc,
                                Phone = _phoneNumberService.FormatPhoneNumber(Phone)
                            };

                            switch (SelectedGender)
                            {
                                case 0:
                                    referralClientProfile.Sex = null;
                                    break;
                                case 1:
                                    referralClientProfile.Sex = ReferralSex.Female;
                                    break;
                                case 2:
                                    referralClientProfile.Sex = ReferralSex.Male;
                                    break;
                            }

                            var createClientResult = await _referralService.CreateReferralClient(referralClientProfile);
                            if (createClientResult.Code != ReferralCode.Ok)
                            {
                                AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_nothingTag,
                                    createClientResult.Message, confirmText: CommonResources.common_ok));
                                return;
                            }

                            // After the server accepts the change, the in-memory referral is
                            // updated to match, creating a Profile if it had none. The caller then
                            // receives the edited referral through the close args and can show it
                            // without reloading.
                            if (_editingReferral.Client.Profile == null)
                            {
                                _editingReferral.Client.Profile = new ReferralProfile();
                            }
                            _editingReferral.Client.Profile.BirthDate = referralClientProfile.BirthDate;
                            _editingReferral.Client.Profile.City = referralClientProfile.City;
                            _editingReferral.Client.Profile.Email = referralClientProfile.Email;
                            _editingReferral.Client.Profile.Sex = referralClientProfile.Sex;
                            _editingReferral.Client.Profile.FirstName = referralClientProfile.FirstName;
                            _editingReferral.Client.Profile.Patronymic = referralClientProfile.Patronymic;
                            _editingReferral.Client.Profile.Phone = referralClientProfile.Phone;
                            _editingReferral.Client.Profile.LastName = referralClientProfile.LastName;

                            ToastRequested?.OnNext(ReferralResources.BonusCardSccessfullyEdited);
                            CloseRequest?.OnNext(new ReferralViewModelCloseArgs(false, _editingReferral));
                            break;
                        }

                    default:
                        throw new ArgumentOutOfRangeException("No referral editClient mode");
                }
            }
            finally
            {
                Inactive = false;
                ProgressBar = null;
            }
        }

        public void CreateCommand()
        {
            // no-op
        }

        /// <summary>
        /// Registers the scanner handler at IssueBonusCard priority. StopCommand removes it by the
        /// same method group, so each start should be paired with a stop.
        /// </summary>
        public void StartCommand()
        {
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.IssueBonusCard);
        }

        public void StopCommand()
        {
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        public void CancelCommand()
        {
            CloseRequest?.OnNext(new ReferralViewModelCloseArgs(true));
        }

        /// <summary>
        /// Opens the camera scanner only when the view reports permission granted; otherwise it
        /// asks the view to show the permission dialog.
        /// </summary>
        public void CameraScannerCommand()
        {
            var result = new CheckPermissionRequestedResult();
            CheckPermissionRequested?.OnNext(result);
            if (result.PermissionGranted)
            {
                CardNumberCameraScannerRequested?.OnNext();
                return;
            }

            ShowCameraPermissionDialogRequested.OnNext();
        }

        public void ClearBirthDateCommand()
        {
            BirthDate = null;
        }

        /// <summary>
        /// The scanned text replaces CardNumber as-is. It is not validated here and CardNumberError
        /// is not changed.
        /// </summary>
        public void CardNumberCameraScannerResultCommand(string scannedString)
        {
            CardNumber = scannedString;
            ToastRequested?.OnNext(ReferralResources.BonusCardNumberScanned);
        }

        /// <summary>
        /// Only Confirm has an effect, and only for the three handled tags; other tags and Cancel
        /// do nothing. A button value outside the enum throws.
        /// </summary>
        public async Task ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            switch (button)
            {
                case ConfirmDialogButton.Confirm:
                {
                    switch (tag)
                    {
                        case _nothingTag:
                            break;
                        case _closeTag:
                            CloseRequest?.OnNext(new ReferralViewModelCloseArgs(true));
                            break;
                        case _applyWithoutCheckingTag:
                            await ApplyImpl(false);
                            break;
                    }

                    break;
                }
                case ConfirmDialogButton.Cancel:
                {
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException(nameof(button), button, null);
            }
        }

        /// <summary>
        /// Unless canceled, marks the edited referral's session Active, which needs a non-null
        /// _editingReferral and Session. With _applyTag it also starts ApplyCommand without
        /// awaiting it.
        /// </summary>
        public void ConfirmSessionResultCommand(string tag, bool canceled, ReferralSession result)
        {
            if (canceled) return;
            _editingReferral.Session.Status = ReferralSessionStatus.Active;
            if (tag == _applyTag)
            {
                ApplyCommand();
            }
        }

        /// <summary>
        /// The first handler to see an unhandled scan claims it by setting Handled, so scans
        /// another handler already took are ignored here.
        /// </summary>
        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            if (barcodeScannedArgs.Handled) return;
            barcodeScannedArgs.Handled = true;
            CardNumber = barcodeScannedArgs.Barcode.BarcodeValue.Value;
            ToastRequested?.OnNext(ReferralResources.BonusCardNumberScanned);
        }
     

        /// <summary>
        /// An empty phone counts as valid because the field is optional. A non-empty phone must
        /// pass the phone service check, and a failure sets PhoneError and shows a toast.
        /// </summary>
        private bool ValidatePhone()
        {
            var valid = string.IsNullOrEmpty(Phone) || _phoneNumberService.IsPhoneValid(Phone);
            PhoneError = valid ? null : ReferralResources.InvalidPhone;
            if (!valid)
            {
                ToastRequested?.OnNext(ReferralResources.InvalidPhone);
            }
            return valid;
        }

        /// <summary>
        /// Same rule as ValidatePhone: an empty email passes, and a non-empty one must pass
        /// EmailValidator.
        /// </summary>
        private bool ValidateEmail()
        {
            var valid = string.IsNullOrEmpty(Email) || EmailValidator.IsValidEMail(Email);
            EmailError = valid ? null : ReferralResources.InvalidEmail;
            if (!valid)
            {
                ToastRequested?.OnNext(ReferralResources.InvalidEmail);
            }
            return valid;
        }

        /// <summary>
        /// ValidatePhone always runs, but the &amp;&amp; means ValidateEmail runs only if the phone
        /// passed. A blank card number fails regardless. For example, an invalid phone and a blank
        /// card show the phone toast, skip the email check, then show the card toast and return
        /// false.
        /// </summary>
        private bool ValidateIssue()
        {
            var result = ValidatePhone();
            result = result && ValidateEmail();
            if (string.IsNullOrWhiteSpace(CardNumber))
            {
                ToastRequested?.OnNext(ReferralResources.IssueCardValidationError);
                CardNumberError = ReferralResources.TextFieldCardValidationError;
                return false;
            }

            return result;
        }
    }
}
