namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// Opens a session by card number or by phone.
    /// </summary>
    public class ReferralSessionPost
    {
        public string Key { get; set; }

        public ReferralKeyType Type { get; set; }
    }
}
