/*
 * Declares stocktaking operations: list the stores available for it, then start, finish or cancel
 * a stocktake, and edit its items by product server id and amount. Current state is exposed
 * through CurrentStocktaking and two IListData lists, with StocktakeChanged as the change event.
 * Finish and cancel report Success or Conflict through StocktakeStateChangeResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;

namespace Cydevel.Core.Features.Stocktake
{
    public interface IStocktakeService
    {
        Api.Cydevel.Data.Stocktake CurrentStocktaking { get; }

        IListData<StocktakeItem> CurrentStocktakeItems { get; }

        IListData<StocktakeAddedCategory> CurrentStocktakeCategories { get; }

        Task<Result<List<Api.Cydevel.Data.Stocktake>>> GetAvailableStoresForStocktake();

        Task<Result<Api.Cydevel.Data.Stocktake>> StartStocktake(Api.Cydevel.Data.Stocktake storeStocktake);

        Task<Result<StocktakeStateChangeResult>> FinishStocktake();

        Task<Result<StocktakeStateChangeResult>> CancelStocktake();

        event EventHandler<StocktakeChangedArgs> StocktakeChanged;

        void AddStocktakeItem(Guid productServerId, decimal amount);

        void UpdateStocktakeItem(Guid productServerId, decimal amount);

        /// <summary>
        /// RemoveStocktakeItem takes an amount as well as the id, like the add and update methods.
        /// </summary>
        void RemoveStocktakeItem(Guid productServerId, decimal amount);

        void ContinueStocktake(Guid storeId);

        void SaveCurrentStocktake();

        bool HasUnfinishedStocktaking();
    }
}
