/*
 * Backs the hub screen for the current stocktake. Like the categories screen, it shows an
 * item-count title, confirms and performs the finish, and reacts to StocktakeChanged between
 * StartCommand and StopCommand. It also adapts to split-screen layouts: Init sets a force-phone
 * flag, and unless that flag is set the device's split-screen state hides the toolbar and the
 * cancel button. ConfigurationChangedCommand closes the screen when a small tablet enters split
 * screen. A successful finish resets the user's stocktake category to the root and closes the
 * screen.
 */
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.Stocktake
{
    public sealed class CurrentStocktakeTabHubViewModel : NotifyObject
    {
        /// <summary>
        /// These tags route dialog results back into DialogConfirmClickedCommand. Both are accepted
        /// there, so the error dialog's repeat retries the finish.
        /// </summary>
        private const string _stocktakingFinishConfirmDialogTag = "_stocktakingFinishConfirmDialogTag";
        private const string _stocktakingFinishErrorDialogTag = "_stocktakingFinishErrorDialogTag";
        private readonly IAppDeviceService _appDeviceService;
        private readonly IStocktakeService _stocktakeService;
        private readonly IUserService _userService;
        /// <summary>
        /// Set only by Init. While false it has no effect, so the device service alone decides
        /// split-screen mode.
        /// </summary>
        private bool _forcePhoneMode;
        private Maybe<ProgressBarInfo> _progressBar;
        private bool _isClosed;

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        public CurrentStocktakeTabHubViewModel(
            [NotNull] IStocktakeService stocktakeService,
            [NotNull] IPriceList priceList,
            [NotNull] IAppDeviceService appDeviceService,
            [NotNull] IUserService userService)
        {
            _stocktakeService = stocktakeService;
            PriceList = priceList;
            _appDeviceService = appDeviceService;
            _userService = userService;
        }

        public IPriceList PriceList { get; }
        public string Title => $"{_stocktakeService.CurrentStocktakeItems.Count} {CommonResources.common_sku}";
        /// <summary>
        /// Hidden in split-screen mode, like the toolbar below.
        /// </summary>
        public bool CancelButtonVisibility => !IsSplitScreenMode;
        public bool ConfirmButtonVisibility => true;
        public string CancelButtonText => FromAndroidResources.sale_close_button;
        public string ConfirmButtonText => StocktakeResources.stocktaking_finish_button_title.ToUpper();
        public bool ToolbarVisibility => !IsSplitScreenMode;

        /// <summary>
        /// True only when phone mode is not forced and the device reports split screen. For
        /// example, with forcePhoneMode false on a split-screen device, the toolbar and cancel
        /// button are hidden; with forcePhoneMode true, both show regardless of the device.
        /// </summary>
        private bool IsSplitScreenMode => !_forcePhoneMode && _appDeviceService.IsSplitScreenMode;

        public bool IsClosed
        {
            get => _isClosed;
            private set => Set(ref _isClosed, value);
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ConfirmButtonClickedCommand()
        {
            // The empty-stocktake question is used when there are no current items.
            ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(_stocktakingFinishConfirmDialogTag,
                _stocktakeService.CurrentStocktakeItems.Any()
                    ? StocktakeResources.stocktaking_finish_question
                    : StocktakeResources.stocktaking_empty_finish_question,
                null, StocktakeResources.stocktaking_finish_button_title, CommonResources.common_cancel, true));
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public async void DialogConfirmClickedCommand(string tag, ConfirmDialogButton confirmDialogButton)
        {
            // Ignores any result that is not the Right button on one of this screen's two dialogs.
            if ((_stocktakingFinishErrorDialogTag != tag && _stocktakingFinishConfirmDialogTag != tag) ||
                confirmDialogButton != ConfirmDialogButton.Right)
            {
                return;
            }

            ProgressBar =
                new ProgressBarInfo(StocktakeResources.stocktaking_awaiting_finish,
                    ProgressBarInfo.ProgressBarType.Dialog);

            try
            {
                var stocktakeState = await _stocktakeService.FinishStocktake();

                if (stocktakeState.Failure)
                {
                    // A blank error message falls back to the generic error text. The error tag
                    // lets the repeat choice re-enter this method.
                    ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(_stocktakingFinishErrorDialogTag,
                        string.IsNullOrWhiteSpace(stocktakeState.Error)
                            ? CommonResources.common_error
                            : stocktakeState.Error, null, CommonResources.common_repeat,
                        CommonResources.common_cancel, true));
                    return;
                }

                // The progress bar is cleared as soon as the finish succeeds, before the category
                // reset is awaited. The finally block clears it again on every path.
                ProgressBar = null;

                // The category is reset only after a successful finish, and before the screen
                // closes.
                await _userService.SetStocktakeCategoryId(Category.RootCategoryId);
                IsClosed = true;
            }
            finally
            {
                ProgressBar = null;
            }
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        /// <summary>
        /// Call before the view reads the visibility properties, since they depend on this flag.
        /// </summary>
        public void Init(bool forcePhoneMode)
        {
            _forcePhoneMode = forcePhoneMode;
        }

        private void StocktakeServiceOnStocktakeChanged(object sender, StocktakeChangedArgs stocktakeChangedArgs)
        {
            OnPropertyChanged("Title");
        }

        public void StartCommand()
        {
            // Each StartCommand needs a matching StopCommand, or the service keeps calling this
            // view model's handler.
            _stocktakeService.StocktakeChanged += StocktakeServiceOnStocktakeChanged;
        }

        public void StopCommand()
        {
            _stocktakeService.StocktakeChanged -= StocktakeServiceOnStocktakeChanged;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ConfigurationChangedCommand()
        {
            // With phone mode forced, layout changes never close the screen.
            if (_forcePhoneMode)
            {
                return;
            }

            // Only the SmallTablet and PhoneSmallTablet sizes close on entering split screen; on
            // other sizes the hub stays open in split screen.
            if (_appDeviceService.DeviceSize == DeviceSize.SmallTablet ||
                _appDeviceService.DeviceSize == DeviceSize.PhoneSmallTablet)
            {
                if (_appDeviceService.IsSplitScreenMode)
                {
                    IsClosed = true;
                }
            }
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void CancelButtonClickedCommand()
        {
            IsClosed = true;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ToolbarBackClickedCommand()
        {
            IsClosed = true;
        }
    }
}
