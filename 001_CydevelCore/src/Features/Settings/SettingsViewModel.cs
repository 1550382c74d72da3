/*
 * Backs the preferences screen by reading each setting straight from the settings, fiscal, partner
 * and theme services on every get and writing each change back at once. Most setters go through
 * Change, which runs the write and then asks the view to re-read every property, so the derived
 * visibility flags refresh with it. Choice lists are parallel either to their enums or to static
 * arrays, and the Selected properties convert between a list index and the stored value. For
 * receipt printing, index 0 means off and indexes 1 to 3 map onto _printerDrivers. StartCommand
 * subscribes to change streams from the services until StopCommand disposes them. The other
 * commands raise view requests for dialogs, toasts, downloads and sub-screens, and the answers
 * come back through the two dialog-result methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Fiscal;
using Fiscal.Data;
using PrinterDriver = Fiscal.PrinterDriver;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// The preferences screen. Every toggle and choice is written through at once; the lists of
    /// choices and the selected indexes follow the order of the enums they stand for.
    /// </summary>
    public sealed class SettingsViewModel : NotifyObject
    {
        /// <summary>
        /// Tag of the driver-install offer raised by UcsCheckedCommand;
        /// ConfirmDialogResultedCommand acts only on this tag.
        /// </summary>
        private const string _ucsDriverDialogTag = "_ucsDriverDialogTag";
        /// <summary>
        /// Tag of the update offer raised by CheckUpdateCommand; ConfirmDialogResultCommand acts
        /// only on this tag.
        /// </summary>
        private const string _updateAppDialogTag = "_updateAppDialogTag";

        /// <summary>
        /// Where the UCS driver packages are downloaded from, beside the program's installer; the
        /// download names its package with ?target= (a key of UcsDriverVariantStringDictionary).
        /// </summary>
        private const string _ucsDriversAddress = "https://downloads.pos-vendor.example/ucs/drivers";

        /// <summary>
        /// Printer drivers offered after "no printing", in the order of ReceiptPrintingStates.
        /// </summary>
        private static readonly PrinterDriver[] _printerDrivers = { PrinterDriver.Atol10, PrinterDriver.Shtrih, PrinterDriver.VikiPrint };

        /// <summary>
        /// Fixes the order of AdditionalPaymentTypesWithTitles and of the types rebuilt from titles
        /// in SelectedAdditionalPaymentTypes. A type missing here cannot be switched on from this
        /// screen.
        /// </summary>
        private static readonly AdditionalPaymentType[] _additionalPaymentTypes =
        {
            AdditionalPaymentType.Advance, AdditionalPaymentType.Credit, AdditionalPaymentType.Other,
            AdditionalPaymentType.YandexEda, AdditionalPaymentType.DeliveryClub, AdditionalPaymentType.OkoloCheremushki,
            AdditionalPaymentType.DD, AdditionalPaymentType.Foodport, AdditionalPaymentType.Megamarket
        };

        /// <summary>
        /// Every ThumbnailItemsCount value, as Enum.GetValues returns them sorted by underlying
        /// value. Both ThumbnailItemsCountValues and SelectedThumbnailItemsCount index into this
        /// array.
        /// </summary>
        private static readonly ThumbnailItemsCount[] _thumbnailItemsCounts = (ThumbnailItemsCount[])Enum.GetValues(typeof(ThumbnailItemsCount));

        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly IPartnerService _partnerService;
        private readonly ICategoryOrderPositionService _categoryOrderPositionService;
        private readonly IPriceList _priceList;
        private readonly IAppVersionService _appVersionService;
        private readonly IAppThemeService _appThemeService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly IAppFileSystemService _appFileSystemService;
        private readonly IAppCheckUpdateService _appCheckUpdateService;
        private readonly AccountContext _accountContext;
        /// <summary>
        /// Collects the subscriptions made in StartCommand so that StopCommand ends them in one
        /// call.
        /// </summary>
        private readonly Disposable _startDisposable = new Disposable();
        /// <summary>
        /// Set while a long action runs and cleared with null when it ends; the view shows a bar
        /// only while a value is present.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;

        public SettingsViewModel(
            IApplicationSettingsService applicationSettingsService,
            ICydevelFiscalService cydevelFiscalService,
            IPartnerService partnerService,
            ICategoryOrderPositionService categoryOrderPositionService,
            IPriceList priceList,
            IAppVersionService appVersionService,
            IAppThemeService appThemeService,
            IAppDeviceService appDeviceService,
            IAppFileSystemService appFileSystemService,
            IAppCheckUpdateService appCheckUpdateService,
            AccountContext accountContext)
        {
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _partnerService = partnerService ?? throw new ArgumentNullException(nameof(partnerService));
            _categoryOrderPositionService = categoryOrderPositionService ?? throw new ArgumentNullException(nameof(categoryOrderPositionService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _appVersionService = appVersionService ?? throw new ArgumentNullException(nameof(appVersionService));
            _appThemeService = appThemeService ?? throw new ArgumentNullException(nameof(appThemeService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _appFileSystemService = appFileSystemService ?? throw new ArgumentNullException(nameof(appFileSystemService));
            _appCheckUpdateService = appCheckUpdateService ?? throw new ArgumentNullException(nameof(appCheckUpdateService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
        }

        /// <summary>
        /// Fetched from the service on each access, so every getter reflects the currently stored
        /// settings rather than an earlier snapshot.
        /// </summary>
        private ApplicationSettings Settings => _applicationSettingsService.ApplicationSettings;

        #region View requests

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();
        public ViewRequest StartupWizardDialogRequested { get; } = new ViewRequest();
        public ViewRequest Atol10PreferenceRequested { get; } = new ViewRequest();
        public ViewRequest ShtrihFiscalPreferencesRequested { get; } = new ViewRequest();
        public ViewRequest VikiPrintFiscalPreferencesRequested { get; } = new ViewRequest();
        public ViewRequest BluetoothPreferencesRequested { get; } = new ViewRequest();
        public ViewRequest ReceiptClicheDialogRequested { get; } = new ViewRequest();
        public ViewRequest SberbankPreferencesRequested { get; } = new ViewRequest();
        public ViewRequest UcsPreferencesRequested { get; } = new ViewRequest();
        public ViewRequest UcsConnectionTypeRequested { get; } = new ViewRequest();
        public ViewRequest UcsTerminalModelRequested { get; } = new ViewRequest();
        public ViewRequest ScalePreferencesRequested { get; } = new ViewRequest();
        public ViewRequest CleanBaseDialogRequested { get; } = new ViewRequest();
        public ViewRequest ResetCategoriesOrderDialogRequested { get; } = new ViewRequest();
        public ViewRequest DownloadInstallerRequested { get; } = new ViewRequest();
        public ViewRequest DownloadUcsDriversRequested { get; } = new ViewRequest();
        public ViewRequest<SendLogsArgs> SendLogsRequested { get; } = new ViewRequest<SendLogsArgs>();

        #endregion

        #region Titles

        public string ActionBarTitle => FromAndroidResources.options_title;
        public string GeneralCategoryTitle => CommonResources.settings_general_title;
        public string CheckPrinterCategoryTitle => CommonResources.settings_check_printer;
        public string PriceListScreenSettingsTitle => CommonResources.settings_pricelist_title;
        public string OtherSettingsTitle => CommonResources.settings_other_title;
        public string AcquiringSettingsTitle => CommonResources.settings_acquiring_title;
        public string AppVersionTitle => CommonResources.settings_version_app;
        public string AppVersionSummary => _appVersionService.Version;
        public string ScannerAlertPreferenceTitle => CommonResources.settings_scanning_sound;
        public string ItemAddedAlertPreferenceTitle => CommonResources.settings_fast_item_adding_sound;
        public string FastItemAddingPreferenceTitle => CommonResources.settings_fast_item_adding;
        public string FfdVersionTitle => FiscalResources.FfdVersionTitle;
        public string SberbankPaymentTitle => CommonResources.sberbank_acquiring;
        public string SberbankPaymentSettingsTitle => CommonResources.sberbank_preferences_title;
        public string UcsPaymentTitle => CommonResources.ucs_acquiring;
        public string UcsPreferencesTitle => CommonResources.ucs_preferences_title;
        public string UcsConnectionTypeTitle => CommonResources.ucs_connection_type_question;
        public string OfferReferralPreferenceTitle => CommonResources.offer_referral_title;
        public string LeftHandedModeTitle => CommonResources.left_handed_mode;
        public string CleanBasePreferenceTitle => CommonResources.settings_remove_price_list;
        public string SendLogsPreferenceTitle => CommonResources.settings_send_logs;
        public string FiscalPrintCheckPreferenceTitle => CommonResources.settings_check_printing;
        public string ReceiptClichePreferenceTitle => CommonResources.settings_check_cliche;
        public string BluetoothPreferenceTitle => CommonResources.settings_bluetooth_setting;
        public string AtolFiscalPreferenceTitle => FiscalResources.ConnectionToAtolPrinter;
        public string ShtrihFiscaPreferenceTitle => FiscalResources.ConnectionToShtrihPrinter;
        public string VikiFiscalPreferenceTitle => FiscalResources.ConnectionToVikiPrintPrinter;
        public string TaxOnItemTitle => FiscalResources.TaxVatOnItem;
        public string PrintReceiptModeTitle => FiscalResources.PrintReceiptModeTitle;
        public string PrintBankReceiptModeTitle => FiscalResources.PrintBankReceiptModeTitle;
        public string GroupingPreferenceTitle => CommonResources.settings_groupby;
        public string ScaleSettingsTitle => CommonResources.settings_scale_title;
        public string ScaleEnabledTitle => CommonResources.settings_scale_enabled;
        public string ScaleSettingsButtonTitle => CommonResources.settings_scale_settings;
        public string SoftKeyboardButtonTitle => CommonResources.settings_softkeyboard;
        public string UpdateAppTitle => CommonResources.common_update_app;
        public string ShowHiddenElementsTitle => CommonResources.settings_show_hidden_elements_title;
        public string ToggleTextSearchTitle => CommonResources.show_text_while_searching;
        public string ResetCategoriesOrderTitle => CommonResources.reset_categories_order_title;
        public string ProductsViewModeTitle => CommonResources.products_view_mode;
        public string AdditionalPaymentTypesTitle => CommonResources.additional_payment_types;
        public string PrintBarcodesOnCheckTitle => CommonResources.settings_print_barcodes_on_check;
        public string CheckCommentPreferenceTitle => CommonResources.settings_check_comment;
        public string ThumbnailItemsCountTitle => CommonResources.thumbnail_items_count;
        public string PriceListAreaWidthTitle => CommonResources.price_list_area_width;
        public string CardsOrListTitle => CommonResources.startup_wizard_step_card_with_icons_description;
        public string CheckViewTypeTitle => CommonResources.settings_check_view_type_title;
        public string StartOnStartupTitle => CommonResources.settings_start_on_startup;
        public string StartWithFullscreenTitle => CommonResources.settings_start_with_fullscreen;
        public string ExternalPaymentNoticeToggleTitle => CommonResources.show_notice_on_external_payment;
        public string DiscountInsideProductPriceTitle => CommonResources.settings_discount_inside_product_price;
        public string LockedInDemoMode => CommonResources.settings_locked_in_demo_mode;
        public string ShowSellerInfoOnTitle => CommonResources.settings_show_user_info;

        #endregion

        #region Choices

        /// <summary>
        /// Index 0 turns printing off; index n from 1 to 3 selects _printerDrivers[n - 1].
        /// </summary>
        public string[] ReceiptPrintingStates { get; } =
            { FiscalResources.ReceiptPrintingDisabled, FiscalResources.PrintingByAtol10, FiscalResources.PrintingByShtrih, FiscalResources.PrintingByVikiPrint };

        /// <summary>
        /// Same order as TaxNumber.
        /// </summary>
        public string[] TaxOnItemStates { get; } =
        {
            FiscalResources.TaxVatByDepartment, FiscalResources.TaxVat0, FiscalResources.TaxVat10, FiscalResources.TaxVat18,
            FiscalResources.TaxVatNo, FiscalResources.TaxVat110, FiscalResources.TaxVat118
        };

        /// <summary>
        /// Same order as PrintReceiptMode.
        /// </summary>
        public string[] PrintReceiptModes { get; } =
            { FiscalResources.PrintReceiptModePrint, FiscalResources.PrintReceiptModeOnlyElectron, FiscalResources.PrintReceiptModeByRequest };

        /// <summary>
        /// Same order as PrintBankReceiptMode.
        /// </summary>
        public string[] PrintBankReceiptModes { get; } =
            { FiscalResources.PrintBankReceiptModePrint, FiscalResources.PrintBankReceiptModeNotPrint };

        /// <summary>
        /// Same order as FfdVersion.
        /// </summary>
        public string[] FfdVersionStates { get; } = { FiscalResources.FfdVersionAuto, FiscalResources.FfdVersion100, FiscalResources.FfdVersion105 };

        /// <summary>
        /// Same order as ProductsGroupByMode.
        /// </summary>
        public string[] GroupingCriteria { get; } = { CommonResources.settings_groupby_category, CommonResources.settings_groupby_unit };

        /// <summary>
        /// Same order as PriceListAreaWidth.
        /// </summary>
        public string[] PriceListAreaWidthValues { get; } = { CommonResources.pricelist_width_medium, CommonResources.pricelist_width_large };

        /// <summary>
        /// Left first: index 0 is the left-handed layout.
        /// </summary>
        public string[] PriceListAreaPositionValues { get; } = { CommonResources.common_left, CommonResources.common_right };

        /// <summary>
        /// Same order as ProductsViewMode.
        /// </summary>
        public string[] ProductsViewModeValues { get; } = { CommonResources.products_view_mode_with_images, CommonResources.products_view_mode_without_images };

        /// <summary>
        /// Rebuilt on every read. Auto shows a text label, and every other value shows its integer
        /// as digits.
        /// </summary>
        public string[] ThumbnailItemsCountValues => _thumbnailItemsCounts
            .Select(t => t == ThumbnailItemsCount.Auto ? CommonResources.startup_wizard_step_number_of_cards_auto_text : ((int)t).ToString())
            .ToArray();

        /// <summary>
        /// Same order as PriceListView.
        /// </summary>
        public string[] CardsOrListValues { get; } = { CommonResources.startup_wizard_list_text, CommonResources.startup_wizard_card_text };

        /// <summary>
        /// Same order as CheckViewType.
        /// </summary>
        public string[] CheckViewTypeValues { get; } =
        {
            CommonResources.settings_check_view_type_default, CommonResources.settings_check_view_type_without_images,
            CommonResources.settings_check_view_type_optimize_many_adding
        };

        /// <summary>
        /// Same order as UcsConnectionType.
        /// </summary>
        public string[] UcsConnectionTypes => Enum.GetNames(typeof(UcsConnectionType));

        /// <summary>
        /// Same order as UcsTerminalModel.
        /// </summary>
        public string[] UcsTerminalModels => Enum.GetNames(typeof(UcsTerminalModel));

        /// <summary>
        /// GetTitle maps Other, and any type without its own case, to the generic title.
        /// </summary>
        public string[] AdditionalPaymentTypesWithTitles => _additionalPaymentTypes.Select(GetTitle).ToArray();

        public List<AppTheme> Themes => _appThemeService.Themes;

        /// <summary>
        /// The UCS driver packages for each processor, keyed by the download target.
        /// </summary>
        public Dictionary<string, string> UcsDriverVariantStringDictionary { get; } = new Dictionary<string, string>
        {
            ["x86"] = "UcsDriver_x86",
            ["x64"] = "UcsDriver_x64",
        };

        #endregion

        #region Selected values

        public bool CkeckPrintingEnabled => _cydevelFiscalService.CheckPrintingEnabled;

        public int SelectedReceiptPrintingState
        {
            // With the Shtrih driver, IndexOf gives 1, so index 2 is shown. If printing is enabled
            // with a driver missing from _printerDrivers, IndexOf gives -1, and the screen shows
            // printing as off.
            get => CkeckPrintingEnabled ? Array.IndexOf(_printerDrivers, _cydevelFiscalService.PrinterDriver) + 1 : 0;
            set
            {
                // Any value of 0 or less, including -1 for no selection, only disables printing
                // and leaves the chosen driver as it was.
                if (value <= 0)
                {
                    _cydevelFiscalService.SetCheckPrintingEnabled(false);
                }
                else
                {
                    // A value above 3 throws IndexOutOfRangeException before anything is stored.
                    _cydevelFiscalService.PrinterDriver = _printerDrivers[value - 1];
                    _cydevelFiscalService.SetCheckPrintingEnabled(true);
                }
                // Everything is refreshed because the driver-specific buttons, the receipt options
                // and the payment settings all depend on the printing state.
                OnPropertyChanged(string.Empty);
            }
        }

        public int SelectedTaxOnItemState
        {
            // The index is the TaxNumber integer, which keeps it in step with the order of
            // TaxOnItemStates.
            get => (int)_cydevelFiscalService.TaxNumber;
            set => Change(() => _cydevelFiscalService.TaxNumber = (TaxNumber)value);
        }

        public int SelectedPrintReceiptMode
        {
            get => (int)_cydevelFiscalService.PrintReceiptMode;
            set => Change(() => _cydevelFiscalService.PrintReceiptMode = (PrintReceiptMode)value);
        }

        public int SelectedBankPrintReceiptMode
        {
            get => (int)_cydevelFiscalService.PrintBankReceiptMode;
            set => Change(() => _cydevelFiscalService.PrintBankReceiptMode = (PrintBankReceiptMode)value);
        }

        public int SelectedFfdVersionState
        {
            get => (int)Settings.FfdVersion;
            // Stored through the settings service's own method, unlike the fiscal-service choices
            // above.
            set => Change(() => _applicationSettingsService.SetFfdVersion((FfdVersion)value));
        }

        public int SelectedGroupingCriterion
        {
            // When the partner has no settings yet, the by-category entry is shown.
            get => (int)(_partnerService.PartnerSettings?.ProductsGroupByMode ?? ProductsGroupByMode.ByCategory);
            set => Change(() => _partnerService.SetProductsGroupByMode((ProductsGroupByMode)value));
        }

        public int SelectedPriceListAreaWidth
        {
            get => (int)Settings.PriceListAreaWidth;
            set => Change(() => _applicationSettingsService.SetPriceListAreaWidth((PriceListAreaWidth)value));
        }

        public int SelectedPriceListAreaPosition
        {
            // Index 0 is the left side, which is stored as left-handed mode.
            get => Settings.LeftHandedMode ? 0 : 1;
            // Only 0 enables left-handed mode; any other index, -1 included, disables it.
            set => Change(() => _applicationSettingsService.SetLeftHandModeEnabled(value == 0));
        }

        public int SelectedProductsViewMode
        {
            get => (int)Settings.ProductsViewMode;
            set => Change(() => _applicationSettingsService.SetProductsViewMode((ProductsViewMode)value));
        }

        public int SelectedThumbnailItemsCount
        {
            // A stored value missing from the array gives -1, which shows as the first entry.
            get => Math.Max(0, Array.IndexOf(_thumbnailItemsCounts, Settings.ThumbnailItemsCount));
            // An index outside the array, such as -1, throws before anything is stored.
            set => Change(() => _applicationSettingsService.SetThumbnailItemsCount(_thumbnailItemsCounts[value]));
        }

        public int SelectedCardsOrList
        {
            get => (int)Settings.TabletModePriceListView;
            set => Change(() => _applicationSettingsService.SetTabletModePriceListView((PriceListView)value));
        }

        public int SelectedCheckViewType
        {
            get => (int)Settings.CheckViewType;
            set => Change(() => _applicationSettingsService.SetCheckViewType((CheckViewType)value));
        }

        /// <summary>
        /// Titles of the extra payment types switched on.
        /// </summary>
        public string[] SelectedAdditionalPaymentTypes
        {
            // A null stored list is shown as no selection.
            get => (Settings.AdditionalPaymentTypes ?? new AdditionalPaymentType[0]).Select(GetTitle).ToArray();
            // Each known type is kept when its title appears in value, so ["Credit title"] stores
            // [Credit]. A null or empty value stores an empty array, and the result always follows
            // _additionalPaymentTypes order, not the order of value.
            set => Change(() => _applicationSettingsService.SetAdditionalPaymentTypes(
                _additionalPaymentTypes.Where(t => value != null && value.Contains(GetTitle(t))).ToArray()));
        }

        public AppTheme SelectedTheme
        {
            get => _appThemeService.SelectedTheme;
            // The theme service receives the value even when it is null; only a non-null theme is
            // persisted.
            set => Change(() =>
            {
                _appThemeService.SelectedTheme = value;
                if (value != null)
                    _applicationSettingsService.SetCurrentTheme(value.AppThemeValue);
            });
        }

        public bool FastItemAddingPreferenceChecked { get => Settings.FastPhoneItemAdding; set => Change(() => _applicationSettingsService.SetFastPhoneItemAddingOn(value)); }
        public bool StartOnStartupChecked { get => Settings.StartOnStartup; set => Change(() => _applicationSettingsService.SetStartOnStartupOn(value)); }
        public bool ShowSellerInfoChecked { get => Settings.ShowSellerInfo; set => Change(() => _applicationSettingsService.SetShowSellerInfoOn(value)); }
        public bool StartWithFullscreenChecked { get => Settings.StartWithFullscreen; set => Change(() => _applicationSettingsService.SetStartWithFullscreenOn(value)); }
        public bool ShowExternalPaymentNotice { get => Settings.ShowExternalPaymentNotice; set => Change(() => _applicationSettingsService.SetExternalPaymentNoticeOn(value)); }
        public bool CheckCommentEnabled { get => Settings.CheckCommentEnabled; set => Change(() => _applicationSettingsService.SetCheckCommentEnabled(value)); }
        public bool ScannerAlertPreferenceChecked { get => Settings.ScannerAlertOn; set => Change(() => _applicationSettingsService.SetScannerAlertOn(value)); }
        public bool ItemAddedAlertPreferenceChecked { get => Settings.ItemAddedAlertOn; set => Change(() => _applicationSettingsService.SetItemAddedAlertOn(value)); }
        public bool OfferReferalPreferenceChecked { get => Settings.OfferReferralOn; set => Change(() => _applicationSettingsService.SetOfferReferalOn(value)); }
        public bool ScaleEnabledPreferenceChecked { get => Settings.ScaleOn; set => Change(() => _applicationSettingsService.SetScaleOn(value)); }
        public bool SoftKeyboardPreferenceChecked { get => Settings.SoftKeyboardOn; set => Change(() => _applicationSettingsService.SetSoftKeyboardOn(value)); }
        public bool ShowHiddenPriceElementsChecked { get => Settings.ShowHiddenPriceElementsOn; set => Change(() => _applicationSettingsService.SetShowHiddenPriceElementsEnabled(value)); }
        public bool ToggleTextSearchChecked { get => Settings.ToggleTextSearchOn; set => Change(() => _applicationSettingsService.SetToggleTextSearchEnabled(value)); }
        public bool PrintBarcodesOnCheckChecked { get => Settings.PrintBarcodesOnCheck; set => Change(() => _applicationSettingsService.SetPrintBarcodesOnCheck(value)); }
        public bool DiscountInsideProductPriceChecked { get => Settings.DiscountInsideProductPrice; set => Change(() => _applicationSettingsService.SetDiscountInsideProductPrice(value)); }

        /// <summary>
        /// Card payments need a receipt printer; without one they are switched off.
        /// </summary>
        public bool SberbankPaymentPreferenceChecked
        {
            get => Settings.SberbankPaymentOn;
            // Checking the box while printing is off stores false, and the refresh from Change
            // then returns the box to unchecked.
            set => Change(() => _applicationSettingsService.SetSberbankPaymentOn(value && CkeckPrintingEnabled));
        }

        public bool UcsPaymentPreferenceChecked
        {
            get => Settings.UcsPaymentOn;
            // Follows the same rule: the payment stays off unless receipt printing is enabled.
            set => Change(() => _applicationSettingsService.SetUcsPaymentOn(value && CkeckPrintingEnabled));
        }

        /// <summary>
        /// A driver package counts as installed once it is in the application's files, as a folder
        /// or as the downloaded archive.
        /// </summary>
        public bool UcsDriverInstalled => UcsDriverVariantStringDictionary.Values.Any(t =>
            Directory.Exists(Path.Combine(_appFileSystemService.FilesFolder.FullName, t)) ||
            File.Exists(Path.Combine(_appFileSystemService.FilesFolder.FullName, t + ".zip")));

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            // Only the view model's commands set it; the view reads it.
            private set => Set(ref _progressBar, value);
        }

        #endregion

        #region Visibility

        public bool DemoModeViewVisible => _accountContext.IsDemoMode;
        public bool PriceListAreaWidthPreferenceVisible => _appDeviceService.IsTablet;
        public bool ThumbnailItemsCountPreferenceVisible => _appDeviceService.IsTablet;
        public bool FastItemAddingPreferenceVisible => !_appDeviceService.IsTablet;
        public bool ItemAddedAlertPreferenceVisible => true;
        public bool OfferReferralVisible => true;
        /// <summary>
        /// The settings button for this payment appears only once the payment is switched on.
        /// </summary>
        public bool SberbankPaymentPreferenceVisible => Settings.SberbankPaymentOn;
        public bool UcsPaymentPreferenceVisible => Settings.UcsPaymentOn;
        /// <summary>
        /// Exactly one of these three buttons can show, the one for the active driver, and none
        /// shows while printing is off.
        /// </summary>
        public bool AtolFiscalPreferenceVisible => CkeckPrintingEnabled && _cydevelFiscalService.PrinterDriver == PrinterDriver.Atol10;
        public bool ShtrihFiscalPreferenceVisible => CkeckPrintingEnabled && _cydevelFiscalService.PrinterDriver == PrinterDriver.Shtrih;
        public bool VikiPrintFiscalPreferenceVisible => CkeckPrintingEnabled && _cydevelFiscalService.PrinterDriver == PrinterDriver.VikiPrint;
        public bool PrintReceiptModePreferenceVisible => CkeckPrintingEnabled;
        /// <summary>
        /// Needs printing, plus at least one of the two card payments switched on.
        /// </summary>
        public bool PrintBankReceiptModePreferenceVisible => CkeckPrintingEnabled && (Settings.SberbankPaymentOn || Settings.UcsPaymentOn);
        public bool PrintBarcodesOnCheckVisible => CkeckPrintingEnabled;
        public bool FfdVersionVisible => CkeckPrintingEnabled;
        public bool ReceiptClichePreferenceVisible => CkeckPrintingEnabled;
        public bool DiscountInsideProductPricePreferenceVisible => CkeckPrintingEnabled;

        #endregion

        #region Commands

        /// <summary>
        /// Settings changed elsewhere (such as printing switched off with the scanner) redraw the
        /// screen while it is shown.
        /// </summary>
        public void StartCommand()
        {
            // A printing change affects many visibility flags, so it refreshes everything; the
            // other streams refresh only their own property.
            _applicationSettingsService.CheckPrintingEnabledChanged.Subscribe(_ => OnPropertyChanged(string.Empty)).AttachTo(_startDisposable);
            _applicationSettingsService.LeftHandModeChanged.Subscribe(_ => OnPropertyChanged(nameof(SelectedPriceListAreaPosition))).AttachTo(_startDisposable);
            _applicationSettingsService.ThumbnailItemsCountChanged.Subscribe(_ => OnPropertyChanged(nameof(SelectedThumbnailItemsCount))).AttachTo(_startDisposable);
            _partnerService.ProductsGroupByModeChanged.Subscribe(_ => OnPropertyChanged(nameof(SelectedGroupingCriterion))).AttachTo(_startDisposable);
            // Refreshes everything once on start, picking up changes made while the screen was
            // hidden.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Ends every subscription made by StartCommand.
        /// </summary>
        public void StopCommand() => _startDisposable.Dispose();

        public void ShowStartupWizardClicked() => StartupWizardDialogRequested.OnNext();
        public void ShowAtolFiscalPreferencesCommand() => Atol10PreferenceRequested.OnNext();
        public void ShowShtrihFiscalPreferencesCommand() => ShtrihFiscalPreferencesRequested.OnNext();
        public void ShowVikiPrintFiscalPreferencesCommand() => VikiPrintFiscalPreferencesRequested.OnNext();
        public void ShowBluetoothPreferencesCommand() => BluetoothPreferencesRequested.OnNext();
        public void ShowReceiptClicheCommand() => ReceiptClicheDialogRequested.OnNext();
        public void ShowSberbankPreferencesCommand() => SberbankPreferencesRequested.OnNext();
        public void ShowUcsPreferencesCommand() => UcsPreferencesRequested.OnNext();
        public void ShowScalePreferencesCommand() => ScalePreferencesRequested.OnNext();
        public void CleanBaseCommand() => CleanBaseDialogRequested.OnNext();
        public void ResetCategoriesOrderCommand() => ResetCategoriesOrderDialogRequested.OnNext();
        /// <summary>
        /// SendLogsArgs throws ArgumentNullException if CommonFilesFolder is null.
        /// </summary>
        public void SendLogsCommand() => SendLogsRequested.OnNext(new SendLogsArgs(_appFileSystemService.CommonFilesFolder));

        /// <summary>
        /// Removes the downloaded price list; not in demo mode, whose data is not the user's.
        /// </summary>
        public async Task TryCleanBaseCommand()
        {
            // Demo mode shows a toast and returns before any progress bar appears.
            if (_accountContext.IsDemoMode)
            {
                ToastRequested.OnNext(new ToastRequestedArgs(LockedInDemoMode));
                return;
            }

            ProgressBar = new ProgressBarInfo(CommonResources.optionsscreen_cleaning_in_progress);
            try
            {
                // Because of ConfigureAwait(false), the code after the await, including clearing
                // ProgressBar, may run off the caller's context.
                await _priceList.CleanLocalBaseAsync().ConfigureAwait(false);
            }
            finally
            {
                // Clears the bar even when cleaning throws; the exception still reaches the
                // caller.
                ProgressBar = null;
            }
        }

        public void TryResetCategoriesOrderCommand()
        {
            // The bar is set and cleared within the same synchronous call.
            ProgressBar = new ProgressBarInfo(CommonResources.reset_categories_order_progress);
            try
            {
                _categoryOrderPositionService.ResetCategoriesOrder();
            }
            finally
            {
                // Runs even if the reset throws, so the bar cannot stay shown.
                ProgressBar = null;
            }
        }

        /// <summary>
        /// The progress bar's button cancels nothing that is running; it only hides the bar.
        /// </summary>
        public void ProgressBarActionButtonClickCommand() => ProgressBar = null;

        /// <summary>
        /// Turning UCS payments on needs the terminal driver; without it the user is offered to
        /// install it, with it the terminal's connection is asked for.
        /// </summary>
        public void UcsCheckedCommand()
        {
            // Checks the files folder on each call, so a driver installed meanwhile is found
            // without a restart.
            if (!UcsDriverInstalled)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_ucsDriverDialogTag, CommonResources.ucs_need_install_driver,
                    null, CommonResources.common_install, CommonResources.common_cancel));
                return;
            }

            // Begins the chain: connection type, then terminal model, then
            // UcsTerminalModelSelectedCommand turns the payment on.
            UcsConnectionTypeRequested.OnNext();
        }

        public void UcsConnectionTypeSelectedCommand(int index)
        {
            // Reuses the saved UCS settings if present, so only the connection type changes.
            var settings = _applicationSettingsService.UcsSettings ?? new UcsSettings();
            // The index follows UcsConnectionTypes, whose names come from Enum.GetNames sorted by
            // value. The cast does not check the range.
            settings.ConnectionType = (UcsConnectionType)index;
            _applicationSettingsService.UcsSettings = settings;
            UcsTerminalModelRequested.OnNext();
        }

        public void UcsTerminalModelSelectedCommand(int index)
        {
            var settings = _applicationSettingsService.UcsSettings ?? new UcsSettings();
            // Cast like the connection type, with the index taken from UcsTerminalModels.
            settings.TerminalModel = (UcsTerminalModel)index;
            _applicationSettingsService.UcsSettings = settings;
            // Goes through the property, so the payment turns on only when receipt printing is
            // enabled.
            UcsPaymentPreferenceChecked = true;
        }

        public async Task CheckUpdateCommand()
        {
            // A null answer and the None status both count as up to date; any other status offers
            // the update.
            var info = await _appCheckUpdateService.GetVersionInfo().ConfigureAwait(false);
            if (info == null || info.Status == CurrentVersionInfo.VersionStatus.None)
            {
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.message_actual_version_installed));
                return;
            }

            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_updateAppDialogTag, CommonResources.common_need_update_text,
                null, CommonResources.common_update, CommonResources.common_later));
        }

        /// <summary>
        /// Dialog answers the page does not handle itself; a positive answer to the UCS driver offer
        /// requests the driver download.
        /// </summary>
        public void ConfirmDialogResultedCommand(string tag, ConfirmDialogButton button)
        {
            // The target is chosen from the process bitness, so a 32-bit process gets the x86
            // package even on a 64-bit system.
            if (tag == _ucsDriverDialogTag && button == ConfirmDialogButton.Positive)
                DownloadUcsDriversRequested.OnNext(_ucsDriversAddress + "?target=" + (Environment.Is64BitProcess ? "x64" : "x86"));
        }

        /// <summary>
        /// Answers to the dialogs this view model asked for.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            // Negative answers, and answers to other tags, are ignored here.
            if (tag == _updateAppDialogTag && button == ConfirmDialogButton.Positive)
                DownloadInstallerRequested.OnNext();
        }

        #endregion

        /// <summary>
        /// Always refreshes after the write, including when the written value was unchanged.
        /// </summary>
        private void Change(Action change)
        {
            change();
            // An empty property name asks bindings to re-read every property.
            OnPropertyChanged(string.Empty);
        }

        private static string GetTitle(AdditionalPaymentType type)
        {
            switch (type)
            {
                case AdditionalPaymentType.Advance: return CommonResources.additional_payment_advance;
                case AdditionalPaymentType.Credit: return CommonResources.additional_payment_credit;
                case AdditionalPaymentType.YandexEda: return CommonResources.additional_payment_yandex_eda;
                case AdditionalPaymentType.DeliveryClub: return CommonResources.additional_payment_delivery_club;
                case AdditionalPaymentType.OkoloCheremushki: return CommonResources.additional_payment_okolo_cheremushki;
                case AdditionalPaymentType.DD: return CommonResources.additional_payment_dd;
                case AdditionalPaymentType.Foodport: return CommonResources.additional_payment_foodport;
                case AdditionalPaymentType.Megamarket: return CommonResources.additional_payment_megamarket;
                // Covers Other, and any value without a case above.
                default: return CommonResources.additional_payment_other;
            }
        }
    }
}
