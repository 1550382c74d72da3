using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The client's personal data as it is sent for an edit.
    /// </summary>
    public class ReferralProfilePut
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Patronymic { get; set; }

        public ReferralSex? Sex { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public DateTime? BirthDate { get; set; }

        public string City { get; set; }
    }
}
