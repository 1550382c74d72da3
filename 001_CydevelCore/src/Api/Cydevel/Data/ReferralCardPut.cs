namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The editable part of a loyalty card; SessionId names the confirmed session that allows the
    /// edit.
    /// </summary>
    public class ReferralCardPut
    {
        public string Number { get; set; }

        public long CardStrategyId { get; set; }

        public string SessionId { get; set; }
    }
}
