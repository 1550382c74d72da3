/*
 * Backs the screen that lists the categories added to the current stocktake and lets the user
 * finish it. The title is the item count plus a SKU label, and the category list is read straight
 * from the stocktake service. StartCommand subscribes to the service's StocktakeChanged event so
 * the title refreshes, and StopCommand must follow to detach it. Finishing goes through a confirm
 * dialog. Its result comes back through DialogConfirmClickedCommand, which calls FinishStocktake
 * behind a progress bar. On success it resets the user's stocktake category to the root and closes
 * the screen; on failure it offers a repeat dialog.
 */
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.Stocktake
{
    public sealed class CurrentStocktakeCategoriesViewModel : NotifyObject
    {
        private readonly IAppDeviceService _appDeviceService;
        private readonly IStocktakeService _stocktakeService;
        private readonly IUserService _userService;
        /// <summary>
        /// These dialog tags identify which dialog a result belongs to. The error tag is accepted
        /// by the same handler as the confirm tag, so choosing repeat on the error dialog runs the
        /// finish again.
        /// </summary>
        private const string _stocktakingFinishConfirmDialogTag = "_stocktakingFinishConfirmDialogTag";
        private const string _stocktakingFinishErrorDialogTag = "_stocktakingFinishErrorDialogTag";
        /// <summary>
        /// Holds a value only while a finish request is in flight; the finally block in
        /// DialogConfirmClickedCommand resets it.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;
        private bool _isClosed;
        private bool _inactive;
        
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();
        
        public CurrentStocktakeCategoriesViewModel([NotNull] IStocktakeService stocktakeService,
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

        /// <summary>
        /// Only refreshed when the StocktakeChanged handler raises Title. For example, with 12
        /// current items it reads "12 " followed by the SKU label.
        /// </summary>
        public string Title => $"{_stocktakeService.CurrentStocktakeItems.Count} {CommonResources.common_sku}";
        public bool ConfirmButtonVisibility => true;
        public string CancelButtonText => FromAndroidResources.sale_close_button;
        public string ConfirmButtonText => StocktakeResources.stocktaking_finish_button_title.ToUpper();

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        public IListData<StocktakeAddedCategory> StocktakeCategories => _stocktakeService.CurrentStocktakeCategories;

        public bool IsClosed
        {
            get => _isClosed;
            private set => Set(ref _isClosed, value);
        }
        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }
        
        public void Init()
        {
        }

        /// <summary>
        /// Every kind of change raises Title only, whatever the StocktakeChangedArgs subtype. The
        /// category list is not re-notified here.
        /// </summary>
        private void StocktakeServiceOnStocktakeChanged(object sender, StocktakeChangedArgs stocktakeChangedArgs)
        {
            OnPropertyChanged("Title");
        }

        public void StartCommand()
        {
            // The service holds a reference to this handler until StopCommand removes it, so every
            // StartCommand call needs a matching StopCommand. Subscribing twice makes the handler
            // run twice.
            _stocktakeService.StocktakeChanged += StocktakeServiceOnStocktakeChanged;
        }

        public void StopCommand()
        {
            _stocktakeService.StocktakeChanged -= StocktakeServiceOnStocktakeChanged;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void CancelButtonClickedCommand()
        {
            IsClosed = true;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ConfirmButtonClickedCommand()
        {
            // The message depends on whether the stocktake has items: with none, the empty-finish
            // question is asked instead. The result arrives later in DialogConfirmClickedCommand
            // under the confirm tag.
            ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(_stocktakingFinishConfirmDialogTag,
                _stocktakeService.CurrentStocktakeItems.Any()
                    ? StocktakeResources.stocktaking_finish_question
                    : StocktakeResources.stocktaking_empty_finish_question,
                null, StocktakeResources.stocktaking_finish_button_title, CommonResources.common_cancel, true));
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ToolbarBackClickedCommand()
        {
            IsClosed = true;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public async void DialogConfirmClickedCommand(string tag, ConfirmDialogButton confirmDialogButton)
        {
            // Only a Right button press on one of this screen's two dialogs continues. For
            // example, the confirm tag with the Left button returns without doing anything.
            if ((_stocktakingFinishErrorDialogTag != tag && _stocktakingFinishConfirmDialogTag != tag) ||
                confirmDialogButton != ConfirmDialogButton.Right)
            {
                return;
            }

            // The progress bar is shown before the await so the user sees it while the service
            // finishes the stocktake.
            ProgressBar =
                new ProgressBarInfo(StocktakeResources.stocktaking_awaiting_finish,
                    ProgressBarInfo.ProgressBarType.Dialog);

            try
            {
                // Because the method is async void, an exception from FinishStocktake does not
                // reach the caller. The finally block still clears the progress bar.
                var stocktakeState = await _stocktakeService.FinishStocktake();

                if (stocktakeState.Failure)
                {
                    // A blank or whitespace error falls back to the generic error text. The repeat
                    // button sits where the finish button sat in the first dialog, so pressing it
                    // comes back here under the error tag.
                    ConfirmDialogRequested?.OnNext(new ConfirmDialogRequestedArgs(_stocktakingFinishErrorDialogTag,
                        string.IsNullOrWhiteSpace(stocktakeState.Error)
                            ? CommonResources.common_error
                            : stocktakeState.Error, null, CommonResources.common_repeat,
                        CommonResources.common_cancel, true));
                    return;
                }

                // The category is reset to the root only after a successful finish, and before the
                // screen is closed.
                await _userService.SetStocktakeCategoryId(Category.RootCategoryId);
                IsClosed = true;
            }
            finally
            {
                // Runs on success, on failure and on exception, so the progress bar never stays on
                // screen.
                ProgressBar = null;
            }
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ItemClosedCommand()
        {
            Inactive = false;
        }
    }
}
