/*
 * Backs the active stocktaking screen. InitWithStocktaking selects a store's count. StartCommand
 * subscribes to stocktake, department and price-list-view changes, then closes the screen unless
 * an unfinished count exists. While the screen is open, it keeps Title, check visibility and
 * price-list width in step with split-screen mode, orientation and user settings. It raises
 * IsClosed when the count is finished, cancelled or saved, or when the department changes.
 * StopCommand undoes StartCommand's subscriptions, and barcodes from a USB scanner go straight to
 * the fiscal service.
 */
using System;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Stocktake
{
    public sealed class StocktakingScreenViewModel : NotifyObject
    {
        private readonly IAppDeviceService _appDeviceService;
        private readonly IStocktakeService _stocktakeService;
        private readonly IUserService _userService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        private bool _isStocktakeCheckVisible;
        private string _title;
        /// <summary>
        /// Only ever set to true, at three points, and nothing here resets it, so a closed screen
        /// stays closed for this instance.
        /// </summary>
        private bool _isClosed;
        private TabletModePriceListAreaWidth _priceListAreaWidth;
        public bool IsTablet => _appDeviceService.IsTablet;

        public bool IsStocktakeCheckVisible
        {
            get => _isStocktakeCheckVisible;
            set => Set(ref _isStocktakeCheckVisible, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public bool IsClosed
        {
            get => _isClosed;
            private set => Set(ref _isClosed, value);
        }

        public TabletModePriceListAreaWidth PriceListAreaWidth
        {
            get => _priceListAreaWidth;
            set => Set(ref _priceListAreaWidth, value);
        }

        public bool LeftHandedMode => _userService.ApplicationSettings.LeftHandedMode;

        public StocktakingScreenViewModel(IAppDeviceService appDeviceService, IStocktakeService stocktakeService, IUserService userService,
            ICydevelFiscalService cydevelFiscalService)
        {
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _stocktakeService = stocktakeService;
            _userService = userService;
            _cydevelFiscalService = cydevelFiscalService;
        }

        private void ApplyPriceListView()
        {
            // The user's stored width applies only in split-screen landscape, cast from the
            // settings value to the enum. In any other layout the price list takes the Full width.
            PriceListAreaWidth = _appDeviceService.IsSplitScreenMode && _appDeviceService.IsLandscapeOrientation ?
                (TabletModePriceListAreaWidth)_userService.ApplicationSettings.PriceListAreaWidth : TabletModePriceListAreaWidth.Full;
        }

        public void InitWithStocktaking(Guid storeId)
        {
            // Makes the store's unfinished count the current one; StartCommand then closes the
            // screen if no unfinished count exists.
            _stocktakeService.ContinueStocktake(storeId);
        }

        public void StartCommand()
        {
            // Subscriptions are made before the unfinished-count check, so even when StartCommand
            // closes the screen early, StopCommand still has handlers and subscriptions to remove.
            _stocktakeService.StocktakeChanged += StocktakeServiceOnStocktakeChanged;
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            _userService.PhoneModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startCommandDisposable);
            _userService.TabletModePriceListViewChanged.Subscribe(UserServiceOnPriceListViewChanged).AttachTo(_startCommandDisposable);
            if (!_stocktakeService.HasUnfinishedStocktaking())
            {
                IsClosed = true;
                return;
            }
            // UpdateTitle reads CurrentStocktaking, so these updates run only after an unfinished
            // count has been confirmed.
            UpdateCheckVisibility();
            UpdateTitle();
            ApplyPriceListView();
        }

        private void UserServiceOnPriceListViewChanged(object args)
        {
            ApplyPriceListView();
        }

        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
        {
            IsClosed = true;
        }

        private void StocktakeServiceOnStocktakeChanged(object sender, StocktakeChangedArgs eventArgs)
        {
            // Finished, cancelled and saved counts close the screen. Any other change kind only
            // refreshes the title, which in split-screen mode includes the item count.
            if (eventArgs is StocktakeChangedArgs.Finished || eventArgs is StocktakeChangedArgs.Cancelled || eventArgs is StocktakeChangedArgs.Saved)
            {
                IsClosed = true;
            }
            else
            {
                UpdateTitle();
            }
        }

        /// <summary>
        /// Holds the two price-list-view subscriptions attached in StartCommand so that StopCommand
        /// can release them together.
        /// </summary>
        private readonly Disposable _startCommandDisposable = new Disposable();

        public void StopCommand()
        {
            _startCommandDisposable.Dispose();
            _stocktakeService.StocktakeChanged -= StocktakeServiceOnStocktakeChanged;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
        }

        public void UsbScannerInputCommand(string barcode)
        {
            _cydevelFiscalService.USBScannerInput(barcode);
        }

        public void ScreenOrientationChangedCommand()
        {
            UpdateTitle();
            UpdateCheckVisibility();
            ApplyPriceListView();
        }

        private void UpdateTitle()
        {
            var stocktake = _stocktakeService.CurrentStocktaking;
            // In split-screen mode the title reads store title, dash, item count and SKU label.
            // Otherwise it is the store title alone, with null shown as an empty string.
            Title = _appDeviceService.IsSplitScreenMode
                ? $"{stocktake.StoreTitle} - {_stocktakeService.CurrentStocktakeItems.Count} {CommonResources.common_sku}"
                : stocktake.StoreTitle ?? "";
        }

        private void UpdateCheckVisibility()
        {
            IsStocktakeCheckVisible = _appDeviceService.IsSplitScreenMode;
        }
    }
}
