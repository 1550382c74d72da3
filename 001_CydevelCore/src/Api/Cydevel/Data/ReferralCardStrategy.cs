using System;
using System.Linq;
using Newtonsoft.Json;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A card type of the loyalty programme: its discount, bonuses and cashback levels.
    /// </summary>
    public class ReferralCardStrategy
    {
        public long Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Discount in percent.
        /// </summary>
        public decimal Discount { get; set; }

        public decimal WelcomeBonus { get; set; }

        public decimal InviteBonus { get; set; }

        public bool IsBlocked { get; set; }

        public ReferralCashbackPolicy[] ReferralCashbackPolicies { get; set; }

        /// <summary>
        /// Products the card holder gets as a gift (at a 100 % discount).
        /// </summary>
        public Guid[] GiftProductsIds { get; set; }

        /// <summary>
        /// The discount as a fraction: 15 gives 0.15.
        /// </summary>
        [JsonIgnore]
        public decimal InternalDiscount => Discount / 100m;

        /// <summary>
        /// The cashback of the first level-0 policy, 0 when there is none.
        /// </summary>
        [JsonIgnore]
        public decimal Cashback => (ReferralCashbackPolicies?.FirstOrDefault(t => t.Level == 0)?.Cashback).GetValueOrDefault();
    }
}
