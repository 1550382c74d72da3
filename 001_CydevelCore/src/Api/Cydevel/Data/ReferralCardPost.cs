using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A new loyalty card, issued in a department, optionally with the card or phone of the client
    /// who invited the holder.
    /// </summary>
    public class ReferralCardPost : ReferralCardPut
    {
        public string ReferrerCardNumber { get; set; }

        public string ReferrerPhoneNumber { get; set; }

        public Guid DepartmentId { get; set; }
    }
}
