namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The card holder: profile, the card of whoever invited them and their referral level.
    /// </summary>
    public class ReferralClient
    {
        public ReferralProfile Profile { get; set; }

        public string ReferrerCardNumber { get; set; }

        public int Level { get; set; }
    }
}
