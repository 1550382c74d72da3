/*
 * Declares the application-wide settings contract: a get-only ApplicationSettings object, one
 * setter method per option, and change notifications for some options only. Most notifications use
 * the project's Event type exposed as properties. PriceListAreaWidthChanged and
 * UcsAcquiringEnabledChanged are plain .NET EventHandler events, so subscribers attach to the two
 * groups with different syntax. Options with no listed notification, such as the scanner alert or
 * the theme, give no change signal through this interface.
 */
using System;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Fiscal;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Settings
{
    public interface IApplicationSettingsService
    {
        Event TabletModePriceListViewChanged { get; }
        Event KeepScreenOnChanged { get; }
        Event Ffd1_05Changed { get; }
        Event PhoneModePriceListViewChanged { get; }
        Event BarcodeScannerEnabledChanged { get; }
        Event CheckPrintingEnabledChanged { get; }
        Event LeftHandModeChanged { get; }
        Event ThumbnailItemsCountChanged { get; }
        event EventHandler PriceListAreaWidthChanged;
        event EventHandler UcsAcquiringEnabledChanged;
        /// <summary>
        /// Get-only: the interface offers no way to replace this object, only the Set methods
        /// below.
        /// </summary>
        ApplicationSettings ApplicationSettings { get; }
        void SetScannerAlertOn(bool scannerAlertOn);
        void SetItemAddedAlertOn(bool on);
        void SetFastPhoneItemAddingOn(bool on);
        void SetStartOnStartupOn(bool on);
        void SetIsFirstStartOn(bool on);
        void SetLastPriceWindowTabNumber(int lastPriceWindowTabNumber);
        void SetTabletMode(TabletMode tabletMode);
        void SetPhoneModePriceListView(PriceListView phoneModePriceListView);
        void SetTabletModePriceListView(PriceListView tabletModePriceListView);
        void SetKeepScreenOn(bool keepScreenOn);
        void SetSigmaWasChecked(bool wasChecked);
        void SetCurrentTheme(AppThemeEnum currentTheme);
        void SetOfferReferalOn(bool on);
        void SetFfdVersion(FfdVersion ffdVersion);
        void SetSberbankPaymentOn(bool on);
        /// <summary>
        /// SberbankSettings and UcsSettings are the only settable properties here. They take whole
        /// settings objects instead of single flags.
        /// </summary>
        SberbankSettings SberbankSettings { get; set; }
        UcsSettings UcsSettings { get; set; }
        void SetShowSellerInfoOn(bool on);
        void SetPhoneTabletModeOn(bool on);
        void SetUcsPaymentOn(bool on);
        void SetPriceListAreaWidth(PriceListAreaWidth priceListAreaWidth);
        Event ShowHiddenElementsChanged { get; }
        Event ProductsViewModeChanged { get; }
        void SaveOfdComPort(int port);
        void SetScaleOn(bool on);
        void SetSoftKeyboardOn(bool on);
        void SetCheckPrintingEnabled(bool on);
        void SetBarcodeScannerEnabled(bool on);
        void SetShowHiddenPriceElementsEnabled(bool on);
        void SetToggleTextSearchEnabled(bool on);
        void SetProductsViewMode(ProductsViewMode productsViewMode);
        /// <summary>
        /// Takes an array, so the whole set of additional payment types is passed in one call
        /// rather than toggled one type at a time.
        /// </summary>
        void SetAdditionalPaymentTypes(AdditionalPaymentType[] types);
        void SetStartWithFullscreenOn(bool on);
        void SetExternalPaymentNoticeOn(bool on);
        void SetPrintBarcodesOnCheck(bool on);
        void SetCheckCommentEnabled(bool on);
        void SetDiscountInsideProductPrice(bool on);
        void SetThumbnailItemsCount(ThumbnailItemsCount itemsCount);
        void SetLeftHandModeEnabled(bool on);
        void SetPriceListSortMode(PriceListSortMode mode);
        void SetCheckViewType(CheckViewType type);
    }
}
