/*
 * Drives the store list screen for stocktaking. It loads the stores available for a count from the
 * stocktake service, shows a progress bar while loading and an explanatory message on an empty
 * local base or a failed load, and turns a store tap into a confirmation dialog. The view reports
 * each dialog answer back to OnDialogButtonClickedCommand with the dialog's tag. That tag decides
 * whether to ask for the count type, start a new count through the service, or continue an
 * existing one by store id. All talk to the view goes through ViewRequest streams, and Inactive
 * blocks further taps from the moment a dialog is requested until its answer arrives.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Stocktake
{
    public class StocktakeViewModel : NotifyObject
    {
        /// <summary>
        /// Each tag's value equals its own name via nameof, so every tag is a distinct string; the
        /// switches in OnDialogButtonClickedCommand and ExplanatoryButtonClickedCommand match on
        /// these values.
        /// </summary>
        private const string _stocktakeTypeTag = nameof(_stocktakeTypeTag);
        private const string _beginStocktakingTag = nameof(_beginStocktakingTag);
        private const string _continueStocktakingTag = nameof(_continueStocktakingTag);
        private const string _pricelistSyncTag = nameof(_pricelistSyncTag);
        private const string _getStoresTag = nameof(_getStoresTag);
        private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;
        private readonly IAnalyticsService _analyticsService;
        private readonly IStocktakeService _stocktakeService;
        /// <summary>
        /// Starts as an empty list so Stores is not null before the first load, and ReloadData puts
        /// an empty list back whenever a load fails.
        /// </summary>
        private IReadOnlyList<Api.Cydevel.Data.Stocktake> _stores = new List<Api.Cydevel.Data.Stocktake>();
        private Maybe<ExplanatoryInfo> _explanatory;
        private Maybe<ProgressBarInfo> _progressBar;
        private bool _inactive;
        private IAppThemeService _themeService;
        private readonly AccountContext _accountContext;
        /// <summary>
        /// The view shows a confirm dialog for each request and reports the answer through
        /// OnDialogButtonClickedCommand, passing back the same tag and stocktake.
        /// </summary>
        public ViewRequest<ConfirmDialogRequestedArgs<Api.Cydevel.Data.Stocktake>> ShowDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs<Api.Cydevel.Data.Stocktake>>();
        /// <summary>
        /// Carries the store id when an existing count is continued, and Guid.Empty after a new
        /// count has been started.
        /// </summary>
        public ViewRequest<Guid> StartStocktakeRequested { get; } = new ViewRequest<Guid>();
        public ViewRequest StartSynchronizationRequested { get; } = new ViewRequest();

        public StocktakeViewModel(ISynchronizationTimeRepository synchronizationTimeRepository,
            IAnalyticsService analyticsService, IStocktakeService stocktakeService, IAppThemeService themeService, AccountContext accountContext)
        {
            _synchronizationTimeRepository = synchronizationTimeRepository ?? throw new ArgumentNullException();
            _analyticsService = analyticsService ?? throw new ArgumentNullException();
            _stocktakeService = stocktakeService ?? throw new ArgumentNullException();
            _themeService = themeService ?? throw new ArgumentNullException();
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
        }

        public string Title => CommonResources.common_stocktake_title;
        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;
        public IReadOnlyList<Api.Cydevel.Data.Stocktake> Stores
        {
            get => _stores;
            private set => Set(ref _stores, value);
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }
        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            set => Set(ref _explanatory, value);
        }

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }
        public void StartCommand()
        {
        }

        public void StopCommand()
        {
        }

        public void CreateCommand()
        {
            GetTradePoints();
        }

        /// <summary>
        /// A canceled dialog does nothing beyond re-enabling taps. Otherwise the tag routes the
        /// answer. For the count-type dialog either button starts a count: positive gives a full
        /// count (IsPartial false) and negative gives a partial one.
        /// </summary>
        public void OnDialogButtonClickedCommand(string tag, bool isPositive, Api.Cydevel.Data.Stocktake stocktakeStore, bool canceled)
        {
            // Runs before the cancel check so that every answer, dismissal included, re-enables
            // store taps that StocktakeStoreListOnItemClickedCommand had blocked.
            Inactive = false;
            if (canceled)
            {
                return;
            }
            switch (tag)
            {
                case _beginStocktakingTag:
                    if (isPositive)
                    {
                        HandleStartStocktake(stocktakeStore);
                    }
                    break;
                case _continueStocktakingTag:
                    if (isPositive)
                    {
                        HandleContinueStocktake(stocktakeStore);
                    }
                    break;
                case _stocktakeTypeTag:
                    // IsPartial is written onto the stocktake object itself, so a retry through
                    // the begin tag after a failure reuses the same choice.
                    stocktakeStore.IsPartial = !isPositive;
                    HandleStartStocktake(stocktakeStore);
                    break;
                default:
                    // Any tag not raised by this class throws, unlike
                    // ExplanatoryButtonClickedCommand, which ignores unknown tags.
                    throw new ArgumentOutOfRangeException(nameof(tag) + " in stocktake");
            }
        }

        private void HandleContinueStocktake(Api.Cydevel.Data.Stocktake storeStocktake)
        {
            if (storeStocktake == null) throw new ArgumentNullException(nameof(storeStocktake));
            StartStocktakeRequested.OnNext(storeStocktake.StoreId);
        }

        /// <summary>
        /// Because the method is async void, callers return at once. The outcome shows only through
        /// ProgressBar, analytics, and the dialog or navigation requests.
        /// </summary>
        private async void HandleStartStocktake(Api.Cydevel.Data.Stocktake storeStocktake)
        {
            // A full-screen progress bar stays up while the server call to start the count is
            // awaited.
            ProgressBar = new ProgressBarInfo(StocktakeResources.stocktaking_awaiting_start, ProgressBarInfo.ProgressBarType.FullScreen, null);
            var result = await _stocktakeService.StartStocktake(storeStocktake);
            ProgressBar = null;
            if (result.Success)
            {
                SendReportToAnalytics(result.Value.Id);
                ProgressBar = null;
                Explanatory = null;
                // Navigation passes Guid.Empty here, unlike HandleContinueStocktake, which passes
                // the store's StoreId.
                StartStocktakeRequested.OnNext(Guid.Empty);
            }
            else
            {
                // On failure the error is shown with repeat and cancel buttons under the begin
                // tag. Repeat comes back through OnDialogButtonClickedCommand into this method
                // with the same stocktake.
                ShowDialogRequested.OnNext(new ConfirmDialogRequestedArgs<Api.Cydevel.Data.Stocktake>(_beginStocktakingTag, result.Error, storeStocktake,
                    null, CommonResources.common_repeat, CommonResources.common_cancel, true));
            }
        }

        private void SendReportToAnalytics(Guid serverId)
        {
            _analyticsService.StocktakeStarted(serverId);
        }

        /// <summary>
        /// Taps are ignored while a dialog is pending (Inactive) and for stores awaiting
        /// acceptance. Any other tap sets Inactive and requests one dialog, chosen by the store's
        /// state.
        /// </summary>
        public void StocktakeStoreListOnItemClickedCommand(Api.Cydevel.Data.Stocktake stocktakeStore)
        {
            if (Inactive)
            {
                return;
            }
            if (stocktakeStore.State == StocktakingState.AwaitingAcceptance)
            {
                return;
            }
            Inactive = true;
            // Stores with no count yet, or whose last count was canceled, accepted or refused,
            // first get the full-or-partial question.
            if (stocktakeStore.State == StocktakingState.None ||
                stocktakeStore.State == StocktakingState.Canceled ||
                stocktakeStore.State == StocktakingState.Accepted ||
                stocktakeStore.State == StocktakingState.Refused)
            {
                ShowDialogRequested.OnNext(new ConfirmDialogRequestedArgs<Api.Cydevel.Data.Stocktake>(_stocktakeTypeTag, CommonResources.stocktake_type_title, stocktakeStore, null,
                    CommonResources.stocktake_type_full, CommonResources.stocktake_type_partial, true));
            }
            else if (stocktakeStore.State == StocktakingState.InProgress)
            {
                ShowDialogRequested.OnNext(new ConfirmDialogRequestedArgs<Api.Cydevel.Data.Stocktake>(_continueStocktakingTag, string.Format(StocktakeResources.stocktaking_continue_stocktaking, stocktakeStore.StoreTitle),
                    stocktakeStore, null, CommonResources.common_continue, CommonResources.common_cancel, true));
            }
            else
            {
                // Every remaining state uses the begin tag, so a positive answer starts a count
                // directly, without the type question, keeping the current IsPartial.
                ShowDialogRequested.OnNext(new ConfirmDialogRequestedArgs<Api.Cydevel.Data.Stocktake>(_beginStocktakingTag, string.Format(StocktakeResources.stocktaking_continue_stocktaking, stocktakeStore.StoreTitle),
                    stocktakeStore, null, CommonResources.common_continue, CommonResources.common_cancel, true));
            }
        }

        public void OnRefreshCommand()
        {
            GetTradePoints(true);
        }

        public void RefreshCommand()
        {
            GetTradePoints();
        }

        /// <summary>
        /// The method is async void: the list is loaded only when the local base has data, with a
        /// progress bar during the load. The result then picks an explanatory message or clears it.
        /// </summary>
        public async void GetTradePoints(bool isSwipe = false)
        {
            // An empty local base shows a prompt whose button carries _pricelistSyncTag. The
            // method returns before any store request and leaves ProgressBar as it was.
            if (_synchronizationTimeRepository.IsLocalBaseEmpty())
            {
                Explanatory = new ExplanatoryInfo(CommonResources.explanatory_download_error_stocktake_title,
                    CommonResources.explanatory_download_error_stocktake_description,
                    CommonResources.explanatory_load_button, null, _pricelistSyncTag, ExplanatoryMessageType.None);
                return;
            }

            ProgressBar = new ProgressBarInfo(StocktakeResources.stocktaking_downloading, ProgressBarInfo.ProgressBarType.FullScreen, null);
            var operationResult = await ReloadData();
            if (operationResult.Failure)
            {
                // A failed load shows the error with a button tagged _getStoresTag that reloads.
                // In demo mode the button label is string.Empty instead of the repeat text.
                Explanatory = new ExplanatoryInfo(null, operationResult.Error, _accountContext.IsDemoMode
                    ? string.Empty
                    : CommonResources.common_repeat, null, _getStoresTag, ExplanatoryMessageType.BadConnection);
            }
            else if (operationResult.Success)
            {
                Explanatory = null;
            }

            // Cleared after both success and failure paths.
            ProgressBar = null;
        }

        /// <summary>
        /// Stores is replaced on every call, with an empty list on failure so no stale stores stay
        /// visible. The raw result is returned so GetTradePoints can choose its message.
        /// </summary>
        private async Task<Result> ReloadData()
        {
            var storesResult = await _stocktakeService.GetAvailableStoresForStocktake();
            Stores = storesResult.Success ? storesResult.Value : new List<Api.Cydevel.Data.Stocktake>();
            return storesResult;
        }

        /// <summary>
        /// Button tags come from the ExplanatoryInfo built in GetTradePoints: the price-list tag
        /// asks the view to synchronize and the stores tag reloads. Any other tag is ignored.
        /// </summary>
        public void ExplanatoryButtonClickedCommand(string tag)
        {
            switch (tag)
            {
                case _pricelistSyncTag:
                    StartSynchronizationRequested.OnNext(null);
                    break;
                case _getStoresTag:
                    GetTradePoints();
                    break;
            }
        }

        /// <summary>
        /// Reloading after the store window closes lets the list show states changed during the
        /// count.
        /// </summary>
        public void StocktakeStoreWindowClosedCommand()
        {
            GetTradePoints();
        }
    }
}
