/*
 * Serves the application settings from a repository and writes options through a
 * compare-then-modify helper, Set, which skips the write when the new value equals the stored one
 * and reports whether it wrote. Setters raise their change event, and copy the value into the
 * fiscal settings through SaveFiscalSetting, only when Set reports a write, so both stores and all
 * listeners see each real change once. Most change events are Event objects on get-only
 * properties; two are plain .NET events. The Sberbank and UCS settings, SaveOfdComPort and the
 * additional payment types bypass Set and write unconditionally.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Fiscal;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Writes each option through the repository and raises its change notification only when the
    /// stored value really changed. Options that the fiscal settings file also keeps are written
    /// there too, so both stores agree.
    /// </summary>
    internal sealed class ApplicationSettingsService : IApplicationSettingsService
    {
        private readonly IApplicationSettingsRepository _repository;

        /// <summary>
        /// Each Event is created once with the service and the property has no setter, so
        /// subscribers attached early keep receiving from the same instance.
        /// </summary>
        public Event TabletModePriceListViewChanged { get; } = new Event();
        public Event KeepScreenOnChanged { get; } = new Event();
        public Event Ffd1_05Changed { get; } = new Event();
        public Event PhoneModePriceListViewChanged { get; } = new Event();
        public Event BarcodeScannerEnabledChanged { get; } = new Event();
        public Event CheckPrintingEnabledChanged { get; } = new Event();
        public Event LeftHandModeChanged { get; } = new Event();
        public Event ThumbnailItemsCountChanged { get; } = new Event();
        public Event ShowHiddenElementsChanged { get; } = new Event();
        public Event ProductsViewModeChanged { get; } = new Event();
        /// <summary>
        /// These two are ordinary events, raised with ?. so that nothing happens while no handler
        /// is attached.
        /// </summary>
        public event EventHandler PriceListAreaWidthChanged;
        public event EventHandler UcsAcquiringEnabledChanged;

        public ApplicationSettingsService(IApplicationSettingsRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// Not cached in this service; every access asks the repository.
        /// </summary>
        public ApplicationSettings ApplicationSettings => _repository.Get();

        public SberbankSettings SberbankSettings
        {
            get => ApplicationSettings.SberbankSettings;
            set
            {
                // No comparison and no event here: every assignment rewrites the object in both
                // the application settings and the fiscal settings, even when nothing in it
                // changed.
                _repository.Modify(s => s.SberbankSettings = value);
                _repository.SaveFiscalSetting(f => f.SberbankSettings = value);
            }
        }

        public UcsSettings UcsSettings
        {
            get => ApplicationSettings.UcsSettings;
            set
            {
                _repository.Modify(s => s.UcsSettings = value);
                _repository.SaveFiscalSetting(f => f.UcsSettings = value);
            }
        }

        /// <summary>
        /// These one-line setters store through Set and raise no event, so code that depends on
        /// these options must read them again to see a change.
        /// </summary>
        public void SetScannerAlertOn(bool scannerAlertOn) => Set(s => s.ScannerAlertOn, (s, v) => s.ScannerAlertOn = v, scannerAlertOn);

        public void SetItemAddedAlertOn(bool on) => Set(s => s.ItemAddedAlertOn, (s, v) => s.ItemAddedAlertOn = v, on);

        public void SetFastPhoneItemAddingOn(bool on) => Set(s => s.FastPhoneItemAdding, (s, v) => s.FastPhoneItemAdding = v, on);

        public void SetStartOnStartupOn(bool on) => Set(s => s.StartOnStartup, (s, v) => s.StartOnStartup = v, on);

        public void SetIsFirstStartOn(bool on) => Set(s => s.IsFirstStart, (s, v) => s.IsFirstStart = v, on);

        public void SetLastPriceWindowTabNumber(int lastPriceWindowTabNumber) =>
            Set(s => s.LastPriceWindowTabNumber, (s, v) => s.LastPriceWindowTabNumber = v, lastPriceWindowTabNumber);

        public void SetTabletMode(TabletMode tabletMode) => Set(s => s.TabletMode, (s, v) => s.TabletMode = v, tabletMode);

        public void SetPhoneModePriceListView(PriceListView phoneModePriceListView)
        {
            // Set returns true only for a new value, so the event is raised once per real change,
            // and writing the same view again is silent.
            if (Set(s => s.PhoneModePriceListView, (s, v) => s.PhoneModePriceListView = v, phoneModePriceListView))
                PhoneModePriceListViewChanged.OnNext();
        }

        public void SetTabletModePriceListView(PriceListView tabletModePriceListView)
        {
            if (Set(s => s.TabletModePriceListView, (s, v) => s.TabletModePriceListView = v, tabletModePriceListView))
                TabletModePriceListViewChanged.OnNext();
        }

        public void SetKeepScreenOn(bool keepScreenOn)
        {
            if (Set(s => s.KeepScreenOn, (s, v) => s.KeepScreenOn = v, keepScreenOn))
                KeepScreenOnChanged.OnNext();
        }

        public void SetSigmaWasChecked(bool wasChecked) => Set(s => s.SigmaWasChecked, (s, v) => s.SigmaWasChecked = v, wasChecked);

        public void SetCurrentTheme(AppThemeEnum currentTheme) => Set(s => s.CurrentTheme, (s, v) => s.CurrentTheme = v, currentTheme);

        public void SetOfferReferalOn(bool on) => Set(s => s.OfferReferralOn, (s, v) => s.OfferReferralOn = v, on);

        public void SetFfdVersion(FfdVersion ffdVersion)
        {
            // The fiscal copy and the event follow only a real change; Ffd1_05Changed is raised
            // for every FfdVersion change, whatever the new version is.
            if (Set(s => s.FfdVersion, (s, v) => s.FfdVersion = v, ffdVersion))
            {
                _repository.SaveFiscalSetting(f => f.FfdVersion = ffdVersion);
                Ffd1_05Changed.OnNext();
            }
        }

        public void SetSberbankPaymentOn(bool on)
        {
            // The fiscal copy is written after the application settings and only when they
            // changed; if the stored value already matched, the fiscal settings are not touched.
            if (Set(s => s.SberbankPaymentOn, (s, v) => s.SberbankPaymentOn = v, on))
                _repository.SaveFiscalSetting(f => f.SberbankPaymentOn = on);
        }

        public void SetShowSellerInfoOn(bool on) => Set(s => s.ShowSellerInfo, (s, v) => s.ShowSellerInfo = v, on);

        public void SetPhoneTabletModeOn(bool on)
        {
            if (Set(s => s.PhoneTabletModeOn, (s, v) => s.PhoneTabletModeOn = v, on))
                _repository.SaveFiscalSetting(f => f.PhoneTabletModeOn = on);
        }

        public void SetUcsPaymentOn(bool on)
        {
            if (Set(s => s.UcsPaymentOn, (s, v) => s.UcsPaymentOn = v, on))
            {
                _repository.SaveFiscalSetting(f => f.UcsPaymentOn = on);
                // UCS payment changes are announced through a plain EventHandler rather than an
                // Event object.
                UcsAcquiringEnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void SetPriceListAreaWidth(PriceListAreaWidth priceListAreaWidth)
        {
            if (Set(s => s.PriceListAreaWidth, (s, v) => s.PriceListAreaWidth = v, priceListAreaWidth))
                PriceListAreaWidthChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The port lives only in the fiscal settings file.
        /// </summary>
        public void SaveOfdComPort(int port)
        {
            // Written without comparison or event, so every call rewrites the fiscal setting.
            _repository.SaveFiscalSetting(f => f.OfdComPortNumber = port);
        }

        public void SetScaleOn(bool on) => Set(s => s.ScaleOn, (s, v) => s.ScaleOn = v, on);

        public void SetSoftKeyboardOn(bool on) => Set(s => s.SoftKeyboardOn, (s, v) => s.SoftKeyboardOn = v, on);

        public void SetCheckPrintingEnabled(bool on)
        {
            if (Set(s => s.CheckPrintingEnabled, (s, v) => s.CheckPrintingEnabled = v, on))
            {
                _repository.SaveFiscalSetting(f => f.CheckPrintingEnabled = on);
                CheckPrintingEnabledChanged.OnNext();
            }
        }

        public void SetBarcodeScannerEnabled(bool on)
        {
            if (Set(s => s.BarcodeScannerEnabled, (s, v) => s.BarcodeScannerEnabled = v, on))
                BarcodeScannerEnabledChanged.OnNext();
        }

        public void SetShowHiddenPriceElementsEnabled(bool on)
        {
            if (Set(s => s.ShowHiddenPriceElementsOn, (s, v) => s.ShowHiddenPriceElementsOn = v, on))
                ShowHiddenElementsChanged.OnNext();
        }

        public void SetToggleTextSearchEnabled(bool on) => Set(s => s.ToggleTextSearchOn, (s, v) => s.ToggleTextSearchOn = v, on);

        public void SetProductsViewMode(ProductsViewMode productsViewMode)
        {
            if (Set(s => s.ProductsViewMode, (s, v) => s.ProductsViewMode = v, productsViewMode))
                ProductsViewModeChanged.OnNext();
        }

        public void SetAdditionalPaymentTypes(AdditionalPaymentType[] types)
        {
            if (types == null)
            {
                throw new ArgumentNullException(nameof(types));
            }

            // The array is stored as given, with no comparison and no event; an empty array is
            // accepted.
            _repository.Modify(s => s.AdditionalPaymentTypes = types);
        }

        public void SetStartWithFullscreenOn(bool on) => Set(s => s.StartWithFullscreen, (s, v) => s.StartWithFullscreen = v, on);

        public void SetExternalPaymentNoticeOn(bool on) => Set(s => s.ShowExternalPaymentNotice, (s, v) => s.ShowExternalPaymentNotice = v, on);

        public void SetPrintBarcodesOnCheck(bool on)
        {
            if (Set(s => s.PrintBarcodesOnCheck, (s, v) => s.PrintBarcodesOnCheck = v, on))
                _repository.SaveFiscalSetting(f => f.PrintBarcodesOnCheck = on);
        }

        public void SetCheckCommentEnabled(bool on) => Set(s => s.CheckCommentEnabled, (s, v) => s.CheckCommentEnabled = v, on);

        public void SetDiscountInsideProductPrice(bool on)
        {
            if (Set(s => s.DiscountInsideProductPrice, (s, v) => s.DiscountInsideProductPrice = v, on))
                _repository.SaveFiscalSetting(f => f.DiscountInsideProductPrice = on);
        }

        public void SetThumbnailItemsCount(ThumbnailItemsCount itemsCount)
        {
            if (Set(s => s.ThumbnailItemsCount, (s, v) => s.ThumbnailItemsCount = v, itemsCount))
                ThumbnailItemsCountChanged.OnNext();
        }

        public void SetLeftHandModeEnabled(bool on)
        {
            if (Set(s => s.LeftHandedMode, (s, v) => s.LeftHandedMode = v, on))
                LeftHandModeChanged.OnNext();
        }

        public void SetPriceListSortMode(PriceListSortMode mode) => Set(s => s.PriceListSortMode, (s, v) => s.PriceListSortMode = v, mode);

        public void SetCheckViewType(CheckViewType type) => Set(s => s.CheckViewType, (s, v) => s.CheckViewType = v, type);

        /// <summary>
        /// Writes the value when it differs from the stored one; true when it did.
        /// </summary>
        private bool Set<T>(Func<ApplicationSettings, T> get, Action<ApplicationSettings, T> set, T value)
        {
            // EqualityComparer<T>.Default compares bools, ints and enums by value. For example,
            // with KeepScreenOn stored as true, SetKeepScreenOn(true) returns false here, so
            // neither Modify nor KeepScreenOnChanged runs. SetKeepScreenOn(false) goes on to the
            // write and the event.
            if (EqualityComparer<T>.Default.Equals(get(_repository.Get()), value))
            {
                return false;
            }

            // The value is captured by the lambda and applied through Modify; the stored value is
            // read by one repository call and written by another.
            _repository.Modify(s => set(s, value));
            return true;
        }
    }
}
