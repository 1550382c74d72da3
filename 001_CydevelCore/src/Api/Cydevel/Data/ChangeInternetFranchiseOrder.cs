/*
 * Holds an order status and a payment, the two values this change type carries.
 */
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class ChangeInternetFranchiseOrder
    {
        public OrderStatus Status { get; set; }

        public Payment Payment { get; set; }
    }
}
