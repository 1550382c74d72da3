/*
 * Sends order status changes and order queries to the network manager for the user's current
 * department. A successful ready, cancel or finish change starts a recount of in-work orders that
 * the caller does not wait for. When the department is a pickup point and the count request
 * succeeds, the NeedUpdateOrdersCount event carries the new number to subscribers. Queries return
 * either a Result or a status/order tuple from the network layer, and the order list comes back
 * sorted newest first.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ApiStatus = Cydevel.Core.Api.CydevelStatus;
using ApiOrderStatus = Cydevel.Core.Api.Cydevel.Data.OrderStatus;
using ChangeInternetFranchiseOrderModel = Cydevel.Core.Api.Cydevel.Data.ChangeInternetFranchiseOrder;

namespace Cydevel.Core.Features.InternetFranchise
{
    internal sealed class InternetFranchiseOrderService : IInternetFranchiseOrderService
    {

        private readonly INetworkManager _networkManager;
        private readonly IUserService    _userService;

        public InternetFranchiseOrderService(INetworkManager networkManager,
                                             IUserService    userService)
        {
            // Both dependencies are required, and the constructor rejects null for either with
            // ArgumentNullException.
            if(networkManager == null)
            {
                throw new ArgumentNullException(nameof(networkManager));
            }
            if(userService == null)
            {
                throw new ArgumentNullException(nameof(userService));
            }

            _networkManager = networkManager;
            _userService    = userService;
        }

        /// <summary>
        /// Raised only from CheckOrdersCount, after a successful count request for a pickup-point
        /// department; subscribers get the full in-work count, not a change.
        /// </summary>
        public event EventHandler<NeedUpdateOrdersCountArgs> NeedUpdateOrdersCount;
        private void OnNeedUpdateOrdersCount(int count)
            => NeedUpdateOrdersCount?.Invoke(this, new NeedUpdateOrdersCountArgs(count));

        /// <summary>
        /// Runs the recount without letting the caller wait, and its Result is dropped, so a failed
        /// count only means no event is raised.
        /// </summary>
        public async void CheckOrdersCountAsyncVoid()
        {
            await CheckOrdersCount();
        }

        public async Task CheckOrdersCountAsync()
        {
            await CheckOrdersCount();
        }

        public async Task<Result> MakeIFOrderReady(long id)
        {
            var result = await _networkManager.UpdateInternetFranchiseOrder(id,
                                                                            new ChangeInternetFranchiseOrderModel
                                                                            {
                                                                                Status = ApiOrderStatus.Ready
                                                                            });
            // On failure the server result goes back unchanged and no recount is started.
            if(result.Failure)
            {
                return result;
            }

            // Not awaited: the result is returned while the recount, and any NeedUpdateOrdersCount
            // event, happen later.
            CheckOrdersCountAsyncVoid();
            return result;
        }

        /// <summary>
        /// Same flow as MakeIFOrderReady, but the status sent is CanceledByClient.
        /// </summary>
        public async Task<Result> CancelIFOrder(long id)
        {
            var result = await _networkManager.UpdateInternetFranchiseOrder(id,
                                                                            new ChangeInternetFranchiseOrderModel
                                                                            {
                                                                                Status = ApiOrderStatus.CanceledByClient
                                                                            });
            if(result.Failure)
            {
                return result;
            }

            CheckOrdersCountAsyncVoid();
            return result;
        }

        public async Task<Result> FinishIFOrder(Order order)
        {
            // Payment is sent only for unpaid orders: an order with IsPaid true sends null, and
            // one with IsPaid false sends its Payment value along with the Finished status.
            var result = await _networkManager.UpdateInternetFranchiseOrder(order.ServerId,
                                                                            new ChangeInternetFranchiseOrderModel
                                                                            {
                                                                                Status  = ApiOrderStatus.Finished,
                                                                                Payment = order.IsPaid ? null : order.Payment
                                                                            });
            if(result.Failure)
            {
                return result;
            }

            CheckOrdersCountAsyncVoid();
            return result;
        }

        /// <returns> Failed result if api response fail, otherwise - orders sorted from newest</returns>
        public async Task<Result<List<Order>>> GetIFOrders()
        {
            // The current department's Id is used as the pickup point id, so CurrentDepartment
            // must be set before this call.
            var pickupPointId = _userService.CurrentDepartment.Id;
            var response      = await _networkManager.GetInternetFranchiseOrders(pickupPointId);
            if(response.Failure)
            {
                return Result.Fail<List<Order>>(response.Error);
            }

            var list = response.Value.Select(o => new Order(o))
                               .ToList();
            // Comparing order2 to order1 reverses the natural order, so an order created later
            // comes before one created earlier.
            list.Sort((order1, order2) => order2.CreationDateTime.CompareTo(order1.CreationDateTime));

            return Result.Ok(list);
        }

        public async Task<Result<int>> InWorkIFOrdersCount()
        {
            var pickupPointId = _userService.CurrentDepartment.Id;
            return await _networkManager.GetInWorkIFOrdersCount(pickupPointId);
        }

        public async Task<System.Tuple<ApiStatus, Order>> GetIFOrder(long orderServerId)
        {
            // A default Order goes back with any non-Ok status, so callers must check Item1 rather
            // than test the order for null.
            var order    = new Order();
            var response = await _networkManager.GetInternetFranchiseOrder(orderServerId);
            if(response.Item1 != ApiStatus.Ok)
            {
                return new System.Tuple<ApiStatus, Order>(response.Item1, order);
            }

            order = new Order(response.Item2);
            return new System.Tuple<ApiStatus, Order>(ApiStatus.Ok, order);
        }

        private async Task<Result> CheckOrdersCount()
        {
            // Departments that are not pickup points skip the server call and report success
            // without raising the event.
            if(!_userService.CurrentDepartment.IsPickupPoint)
            {
                return Result.Ok();
            }


            var count = await InWorkIFOrdersCount();
            // A failed count returns its failed Result but raises nothing, so subscribers keep
            // their last count.
            if(count.Success)
            {
                OnNeedUpdateOrdersCount(count.Value);
            }

            return count;
        }
    }

    public sealed class NeedUpdateOrdersCountArgs : EventArgs

    {
        public int OrdersCount { get; }

        public NeedUpdateOrdersCountArgs(int ordersCount)
        {
            OrdersCount = ordersCount;
        }
    }
}
