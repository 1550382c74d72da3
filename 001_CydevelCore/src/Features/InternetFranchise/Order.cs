using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise;
using ApiOrderStatus = Cydevel.Core.Api.Cydevel.Data.OrderStatus;
using OrderStatus = Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise.OrderStatus;
using Payment = Cydevel.Core.Helpers.Payment;

namespace Cydevel.Core.Features.InternetFranchise
{
    /// <summary>
    /// An order of the online shop as the outlet handles it, built from the server's order.
    /// </summary>
    public sealed class Order
    {
        /// <summary>
        /// An empty order, standing for one that could not be loaded.
        /// </summary>
        public Order()
        {
            Items = new Api.Cydevel.Data.OrderItem[0];
            History = new HistoryEvent[0];
            Payment = new Payment();
        }

        public Order(InternetFranchiseOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            ServerId = order.Id;
            Number = order.Number;
            CreationDateTime = order.CreatedOn;
            DepartmentId = order.DepartmentId;
            Status = ToStatus(order.Status);
            IsOnlinePayment = order.IsOnlinePayment;
            IsPaid = order.IsPaid;
            CustomerName = order.Customer?.Name;
            CustomerPhone = order.Customer?.Phone;
            Notes = order.Notes;
            Items = order.Items ?? new Api.Cydevel.Data.OrderItem[0];
            History = order.History ?? new HistoryEvent[0];
            // Unless the cashier says otherwise, an unpaid order is paid in cash on pickup.
            Payment = new Payment { Cash = IsPaid ? 0M : Total };
        }

        public long ServerId { get; }

        public string Number { get; }

        public DateTime CreationDateTime { get; }

        public long DepartmentId { get; }

        public OrderStatus Status { get; set; }

        public bool IsOnlinePayment { get; }

        public bool IsPaid { get; }

        public string CustomerName { get; }

        public string CustomerPhone { get; }

        public string Notes { get; }

        public Api.Cydevel.Data.OrderItem[] Items { get; }

        public HistoryEvent[] History { get; }

        public decimal Total => Items.Sum(t => t.Price * t.Amount);

        /// <summary>
        /// How the customer pays on pickup; sent only for an order that is not paid yet.
        /// </summary>
        public Payment Payment { get; set; }

        /// <summary>
        /// Orders whose number, customer name or phone contains the text, ignoring case; all of
        /// them for a blank text.
        /// </summary>
        public static List<Order> Search(List<Order> orders, string text)
        {
            if (orders == null)
                throw new ArgumentNullException(nameof(orders));
            if (string.IsNullOrWhiteSpace(text))
                return orders.ToList();

            var query = text.Trim();
            return orders.Where(t => Contains(t.Number, query) || Contains(t.CustomerName, query) || Contains(t.CustomerPhone, query))
                         .ToList();
        }

        /// <summary>
        /// Splits the orders into those in work and those ready, keeping their order; canceled and
        /// finished orders go to neither.
        /// </summary>
        public static void SortOrdersByStatus(List<Order> orders, out List<Order> inWork, out List<Order> ready)
        {
            if (orders == null)
                throw new ArgumentNullException(nameof(orders));

            inWork = orders.Where(t => t.Status == OrderStatus.InWork).ToList();
            ready = orders.Where(t => t.Status == OrderStatus.Ready).ToList();
        }

        private static OrderStatus ToStatus(ApiOrderStatus status)
        {
            switch (status)
            {
                case ApiOrderStatus.Ready:
                    return OrderStatus.Ready;
                case ApiOrderStatus.CanceledByClient:
                    return OrderStatus.Canceled;
                case ApiOrderStatus.Finished:
                    return OrderStatus.Done;
                default:
                    return OrderStatus.InWork;
            }
        }

        private static bool Contains(string value, string query)
            => !string.IsNullOrEmpty(value) && value.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
    }
}
