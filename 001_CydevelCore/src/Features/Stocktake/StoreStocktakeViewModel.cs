/*
 * Wraps one store stocktake for a list row. The constructor copies the store title and maps the
 * state to a label: in progress, awaiting acceptance, or an empty string for every other state.
 * ClickCommand raises OpenStoreStocktakeRequest with the wrapped stocktake.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Stocktake
{
    public class StoreStocktakeViewModel
    {
        private readonly Api.Cydevel.Data.Stocktake _currentStoreStocktake;
        public string Title { get; set; }
        public string State { get; set; }

        public event EventHandler<Api.Cydevel.Data.Stocktake> OpenStoreStocktakeRequest;

        public StoreStocktakeViewModel(Api.Cydevel.Data.Stocktake storeStocktake)
        {
            _currentStoreStocktake = storeStocktake;
            Title = storeStocktake.StoreTitle;

            switch (storeStocktake.State)
            {
                case StocktakingState.InProgress:
                    State = StocktakeResources.stocktaking_in_progress;
                    break;
                case StocktakingState.AwaitingAcceptance:
                    State = StocktakeResources.stocktaking_awaiting_acceptance;
                    break;
                default:
                    State = string.Empty;
                    break;
            }
        }

        public void ClickCommand()
        {
            // With no subscriber the null-conditional invoke makes the click a no-op.
            OpenStoreStocktakeRequest?.Invoke(this, _currentStoreStocktake);
        }
    }
}
