namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A new client, registered together with the number of the card they hold.
    /// </summary>
    public class ReferralProfilePost : ReferralProfilePut
    {
        public string CardNumber { get; set; }
    }
}
