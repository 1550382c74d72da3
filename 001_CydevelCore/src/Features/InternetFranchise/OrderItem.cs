using System;
using Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.InternetFranchise
{
    /// <summary>
    /// A section of the orders list: the orders of one status under its title.
    /// </summary>
    public sealed class OrderItem
    {
        public OrderItem(IListData<Order> orders, OrderStatus status)
        {
            Orders = orders ?? throw new ArgumentNullException(nameof(orders));
            Status = status;
        }

        public IListData<Order> Orders { get; }

        public OrderStatus Status { get; }

        public string Title => Status == OrderStatus.Ready
            ? FromAndroidResources.order_status_ready
            : FromAndroidResources.order_status_in_work;
    }
}
