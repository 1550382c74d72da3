using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// What the server proposes to pay back for a refund of a whole sale (ItemId null) or of a
    /// quantity of one item: the money and the bonuses to return. The client splits the money
    /// between the payment channels.
    /// </summary>
    public class RefundTemplate
    {
        public Guid SaleId { get; set; }

        public long? ItemId { get; set; }

        public decimal RefundSum { get; set; }

        public decimal RefundBonus { get; set; }
    }
}
