using System;
using System.Linq;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The signed-in user as the server describes them: role, partner, outlets they may work in
    /// and their clock's difference from the server's.
    /// </summary>
    public class User
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Surname { get; set; }

        [Ignore]
        [JsonIgnore]
        public string FullName => Surname + " " + Name;

        public UserRole Role { get; set; }

        public Guid PartnerId { get; set; }

        public bool IsBlocked { get; set; }

        [Ignore]
        public Guid[] Outlets { get; set; }

        [JsonIgnore]
        public string OutletsJson
        {
            get => JsonConvert.SerializeObject(Outlets ?? new Guid[0]);
            set => Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
        }

        public string AvatarUrl { get; set; }

        public TimeSpan TimeDifference { get; set; }

        public string FiscalName { get; set; }

        public string FiscalInn { get; set; }

        public bool ChangePriceAbility { get; set; } = true;

        /// <summary>
        /// The name printed on receipts: FiscalName when set, otherwise the full name.
        /// </summary>
        public string GetFiscalName()
        {
            return string.IsNullOrWhiteSpace(FiscalName) ? FullName : FiscalName;
        }

        /// <summary>
        /// True when every field, the outlets in any order included, is the same.
        /// </summary>
        public static bool IsEqualTo(User a, User b)
        {
            if (a == null)
                throw new ArgumentNullException(nameof(a));
            if (b == null)
                throw new ArgumentNullException(nameof(b));

            return a.Id == b.Id && a.Name == b.Name && a.Surname == b.Surname && a.Role == b.Role &&
                   a.PartnerId == b.PartnerId && a.IsBlocked == b.IsBlocked && a.AvatarUrl == b.AvatarUrl &&
                   a.TimeDifference == b.TimeDifference && a.FiscalName == b.FiscalName &&
                   a.FiscalInn == b.FiscalInn && a.ChangePriceAbility == b.ChangePriceAbility &&
                   (a.Outlets ?? new Guid[0]).OrderBy(t => t).SequenceEqual((b.Outlets ?? new Guid[0]).OrderBy(t => t));
        }
    }
}
