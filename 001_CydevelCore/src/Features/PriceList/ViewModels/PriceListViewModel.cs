/*
 * Drives the price list screen: left-handed mode, whether the current sale panel is visible,
 * whether the sale screen is enabled, and the width of the price list area. StartCommand
 * subscribes to sale changes and to the phone view, tablet view and left-hand settings, computes
 * the initial state, and then raises GetLastPrintedSaleIdRequested. StopCommand removes the sale
 * handler and disposes the settings subscriptions. LastPrintedSaleIdCommand restores a sale only
 * when its id matches the current sale or one in Sales; otherwise it raises
 * ClearLastPrintedSaleIdRequested. Orientation changes recompute visibility and width.
 */
using System;
using System.Linq;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
    public sealed class PriceListViewModel : NotifyObject
    {
        private readonly IAppDeviceService _appDeviceService;
        private readonly ICurrentSaleService _currentSaleService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private bool _currentSaleVisible;
        private bool _saleScreenEnabled;
        private TabletModePriceListAreaWidth _priceListAreaWidth;
        /// <summary>
        /// Collects the settings subscriptions made in StartCommand; StopCommand disposes them.
        /// </summary>
        private readonly Disposable _startCommandDisposable = new Disposable();
        private ExplanatoryInfo _explanatoryInfo;
        private bool _leftHandedMode;

        public ViewRequest GetLastPrintedSaleIdRequested { get; } = new ViewRequest();
        public ViewRequest ClearLastPrintedSaleIdRequested { get; } = new ViewRequest();
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public PriceListViewModel(IAppDeviceService appDeviceService, ICurrentSaleService currentSaleService, IApplicationSettingsService applicationSettingsService)
        {
            _applicationSettingsService = applicationSettingsService
                ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            _appDeviceService = appDeviceService
                ?? throw new ArgumentNullException(nameof(appDeviceService));
            _currentSaleService = currentSaleService
                ?? throw new ArgumentNullException(nameof(currentSaleService));
        }

        /// <summary>
        /// Handles both the phone-mode and the tablet-mode view-change streams; the value argument
        /// is ignored and the width is recomputed from settings.
        /// </summary>
        private void ApplicationSettingsServiceOnPriceListViewChanged(object value)
        {
            ApplyPriceListView();
        }

        /// <summary>
        /// Reads the current setting from ApplicationSettings instead of the value argument, then
        /// recomputes the width.
        /// </summary>
        private void LeftHandModeChanged(object value)
        {
            LeftHandedMode = _applicationSettingsService.ApplicationSettings.LeftHandedMode;
            ApplyPriceListView();
        }

        public bool LeftHandedMode
        {
            get => _leftHandedMode;
            set => Set(ref _leftHandedMode, value);
        }

        public bool CurrentSaleVisible
        {
            get => _currentSaleVisible;
            set => Set(ref _currentSaleVisible, value);
        }

        public bool SaleScreenEnabled
        {
            get => _saleScreenEnabled;
            set => Set(ref _saleScreenEnabled, value);
        }

        public ExplanatoryInfo ExplanatoryInfo
        {
            get => _explanatoryInfo;
            set => Set(ref _explanatoryInfo, value);
        }

        public void StartCommand()
        {
            // A new ExplanatoryInfo is built on every start, with the second screen title and an
            // empty message.
            ExplanatoryInfo = new ExplanatoryInfo(CommonResources.pricelist_second_screen_title, string.Empty, "", null, null, ExplanatoryMessageType.CommonDocument);
            _currentSaleService.SaleChanged += CurrentSaleServiceOnCurrentSaleChanged;
            _applicationSettingsService.PhoneModePriceListViewChanged.Subscribe(ApplicationSettingsServiceOnPriceListViewChanged)
                .AttachTo(_startCommandDisposable);
            _applicationSettingsService.TabletModePriceListViewChanged.Subscribe(ApplicationSettingsServiceOnPriceListViewChanged)
                .AttachTo(_startCommandDisposable);
            _applicationSettingsService.LeftHandModeChanged.Subscribe(LeftHandModeChanged)
                .AttachTo(_startCommandDisposable);

            // The initial state is computed in this order, after the subscriptions: left-hand
            // mode, then sale visibility, then area width.
            LeftHandedMode = _applicationSettingsService.ApplicationSettings.LeftHandedMode;
            UpdateCurrentSaleVisible();
            ApplyPriceListView();
            // Raised last, once the state is set up; the request carries no payload.
            GetLastPrintedSaleIdRequested.OnNext(null);
        }

        public void LastPrintedSaleIdCommand(Guid id)
        {
            // An empty id returns at once without raising the clear request.
            if (id == Guid.Empty) return;

            // A null CurrentSale or a null Sales counts as no match. Example: an id matching
            // neither the current sale nor any entry in Sales leads only to the clear request.
            if (_currentSaleService.CurrentSale?.Id != id && _currentSaleService.Sales?.FirstOrDefault(t => t.Id == id) == null)
            {
                ClearLastPrintedSaleIdRequested.OnNext(null);
                return;
            }

            // The sale is restored before the confirmation dialog is raised, and the dialog shows
            // the error checkbox.
            _currentSaleService.RestoreRegisterSale(id);
            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                "sale_restored",
                CommonResources.printed_sale_register_restored,
                showIsErrorCheckbox: true
            ));
        }

        public void StopCommand()
        {
            // Removes the sale handler and disposes the settings subscriptions made in
            // StartCommand.
            _currentSaleService.SaleChanged -= CurrentSaleServiceOnCurrentSaleChanged;
            _startCommandDisposable.Dispose();
        }

        private void CurrentSaleServiceOnCurrentSaleChanged(object sender, EventArgs eventArgs)
        {
            UpdateCurrentSaleVisible();
        }

        /// <summary>
        /// PriceListAreaWidth is recalculated and re-announced so bindings re-evaluate against
        /// the new orientation.
        /// </summary>
        public void ScreenOrientationChangedCommand()
        {
            // Both recomputed values depend on the device's split-screen and orientation state,
            // which is read again here.
            UpdateCurrentSaleVisible();
            ApplyPriceListView();
            OnPropertyChanged(nameof(PriceListAreaWidth));
        }

        private void ApplyPriceListView()
        {
            // Example: in split-screen mode and landscape orientation, the stored
            // PriceListAreaWidth setting is cast to the enum; in portrait or outside split-screen
            // mode the width is Full.
            PriceListAreaWidth = _appDeviceService.IsSplitScreenMode && _appDeviceService.IsLandscapeOrientation
                ? (TabletModePriceListAreaWidth)_applicationSettingsService.ApplicationSettings.PriceListAreaWidth
                : TabletModePriceListAreaWidth.Full;
        }

        /// <summary>
        /// Computed on each read; this class raises no change notification for it.
        /// </summary>
        public bool SecondScreenVisible => _appDeviceService.IsSplitScreenMode;

        private void UpdateCurrentSaleVisible()
        {
            // Outside split-screen mode, both the sale panel and the sale screen are off, and
            // CurrentSale is not read.
            if (!_appDeviceService.IsSplitScreenMode)
            {
                CurrentSaleVisible = false;
                SaleScreenEnabled = false;
                return;
            }

            // The sale screen is enabled only when the platform is Windows.
            SaleScreenEnabled = _appDeviceService.Platform == Platform.Windows;

            var sale = _currentSaleService.CurrentSale;
            // CurrentSale must not be null here, because Items is read directly. Example: a sale
            // with 3 items that is completed stays hidden, and an empty sale is hidden too.
            CurrentSaleVisible = sale.Items.Count > 0
                && !sale.IsCompleted;
        }

        public TabletModePriceListAreaWidth PriceListAreaWidth
        {
            get => _priceListAreaWidth;
            set => Set(ref _priceListAreaWidth, value);
        }
    }
}
