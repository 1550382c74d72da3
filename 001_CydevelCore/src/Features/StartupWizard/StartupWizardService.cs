/*
 * Holds a working copy of the wizard's display settings, loaded from IApplicationSettingsService
 * when constructed and written back only when SaveToService is called. The wizard edits the public
 * properties in between, so nothing reaches the settings service until the save, except
 * SetFirstStart, which writes straight through. The price list view has two stored slots, and
 * IAppDeviceService.IsSplitScreenMode picks the tablet or phone slot both on load and on save.
 * Saving also always clears the first-start flag.
 */
namespace Cydevel.Core.Features.StartupWizard
{
    using Database.ApplicationDatabase.Entities;
    using Features.Infrastructure;
    using Features.Settings;
    using System;

    public class StartupWizardService : IStartupWizardService, IDisposable
    {
        private IApplicationSettingsService _applicationSettingsService;
        private IAppDeviceService _appDeviceService;

        /// <summary>
        /// Writes through at once, unlike the properties, which are only persisted by
        /// SaveToService.
        /// </summary>
        public void SetFirstStart(bool firstStart)
        {
            _applicationSettingsService.SetIsFirstStartOn(firstStart);
        }

        public bool LeftHandedMode { get; set; }

        public PriceListAreaWidth PriceListAreaWidth { get; set; }

        public ProductsViewMode ProductsViewMode { get; set; }

        public ThumbnailItemsCount SelectedThumbnailItemsCount { get; set; }

        public PriceListView PriceListView { get; set; }

        public AppThemeEnum CurrentTheme { get; set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Takes a snapshot of the settings at construction; settings changed elsewhere afterwards
        /// are not seen by these properties.
        /// </summary>
        public StartupWizardService(IApplicationSettingsService applicationSettingsService, IAppDeviceService appDeviceService)
        {
            _applicationSettingsService = applicationSettingsService;
            _appDeviceService = appDeviceService;

            LeftHandedMode = _applicationSettingsService.ApplicationSettings.LeftHandedMode;
            PriceListAreaWidth = _applicationSettingsService.ApplicationSettings.PriceListAreaWidth;
            ProductsViewMode = _applicationSettingsService.ApplicationSettings.ProductsViewMode;
            SelectedThumbnailItemsCount = _applicationSettingsService.ApplicationSettings.ThumbnailItemsCount;
            // Split screen mode reads the tablet slot and phone mode reads the phone slot;
            // SaveToService makes the same choice, so while the mode is unchanged the value goes
            // back to the slot it came from.
            PriceListView = _appDeviceService.IsSplitScreenMode ? _applicationSettingsService.ApplicationSettings
            .TabletModePriceListView : _applicationSettingsService.ApplicationSettings.PhoneModePriceListView;
            CurrentTheme = _applicationSettingsService.ApplicationSettings.CurrentTheme;
        }

        public void SaveToService()
        {
            _applicationSettingsService.SetLeftHandModeEnabled(LeftHandedMode);
            _applicationSettingsService.SetPriceListAreaWidth(PriceListAreaWidth);
            _applicationSettingsService.SetProductsViewMode(ProductsViewMode);
            _applicationSettingsService.SetThumbnailItemsCount(SelectedThumbnailItemsCount);
            _applicationSettingsService.SetCurrentTheme(CurrentTheme);
            // The first-start flag is cleared on every save, whatever SetFirstStart set before.
            _applicationSettingsService.SetIsFirstStartOn(false);

            // The mode is read again here rather than remembered from construction.
            if (_appDeviceService.IsSplitScreenMode)
            {
                _applicationSettingsService.SetTabletModePriceListView(PriceListView);
            }
            else
            {
                _applicationSettingsService.SetPhoneModePriceListView(PriceListView);
            }
        }
    }
}
