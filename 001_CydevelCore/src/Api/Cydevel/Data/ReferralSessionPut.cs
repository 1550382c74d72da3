namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A session as sent back to confirm it with the code the client received.
    /// </summary>
    public class ReferralSessionPut
    {
        public string Id { get; set; }

        public ReferralSessionStatus Status { get; set; }

        public string ConfirmationCode { get; set; }
    }
}
