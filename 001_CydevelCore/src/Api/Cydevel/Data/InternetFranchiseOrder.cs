/*
 * Describes an order with its identifiers, creation time, department, status, payment flags,
 * customer, item lines, notes and event history. Id is a numeric key while Number is a separate
 * string, and the item and history arrays stay null until something assigns them.
 */
using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class InternetFranchiseOrder
    {
        public long Id { get; set; }

        public string Number { get; set; }

        public DateTime CreatedOn { get; set; }
        
        public long DepartmentId { get; set; }

        public OrderStatus Status { get; set; }

        public bool IsOnlinePayment { get; set; }

        public bool IsPaid { get; set; }

        public Customer Customer { get; set; }

        public OrderItem[] Items { get; set; }

        public string Notes { get; set; }

        public HistoryEvent[] History { get; set; }
    }
}
