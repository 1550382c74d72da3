using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A loyalty card as the server keeps it: its bonus balance and turnover.
    /// </summary>
    public class ReferralCard : ReferralCardPut
    {
        public decimal Balance { get; set; }

        public decimal Cashflow { get; set; }

        public DateTime? LatestSaleDateTime { get; set; }

        public DateTime? IssueDate { get; set; }

        public int SaleCount { get; set; }

        public decimal TotalBonusSpent { get; set; }

        /// <summary>
        /// Clients the holder invited directly.
        /// </summary>
        public int InvitedMembersCount { get; set; }

        /// <summary>
        /// Clients of the holder's whole referral subtree, with their turnover and spent bonuses.
        /// </summary>
        public int SubClientsCount { get; set; }

        public decimal SubnetCashflow { get; set; }

        public decimal SubnetBonusSpent { get; set; }
    }
}
