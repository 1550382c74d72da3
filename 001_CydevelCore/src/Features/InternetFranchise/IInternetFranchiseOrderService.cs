/*
 * Manages online-store orders by id: listing them, cancelling, marking ready, finishing, fetching
 * a single order and counting orders in work. Most calls return a Result wrapper.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api;
using Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.InternetFranchise
{
    public interface IInternetFranchiseOrderService
    {
        Task<Result> CancelIFOrder(long id);

        event EventHandler<NeedUpdateOrdersCountArgs> NeedUpdateOrdersCount;

        Task CheckOrdersCountAsync();

        Task<Result> MakeIFOrderReady(long id);

        Task<Result<List<Order>>> GetIFOrders();

        Task<Result> FinishIFOrder(Order order);

        Task<Result<int>> InWorkIFOrdersCount();

        /// <summary>
        /// Unlike the other calls, this returns a status and the order together as a tuple instead
        /// of a Result.
        /// </summary>
        Task<Tuple<CydevelStatus, Order>> GetIFOrder(long orderServerId);

    }
}
