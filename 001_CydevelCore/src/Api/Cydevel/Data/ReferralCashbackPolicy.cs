namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// Cashback percentage paid on a referral level; level 0 is the holder's own purchases.
    /// </summary>
    public sealed class ReferralCashbackPolicy
    {
        public int Level { get; set; }

        public decimal Cashback { get; set; }
    }
}
