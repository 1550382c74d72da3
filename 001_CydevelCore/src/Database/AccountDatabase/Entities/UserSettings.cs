using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.AccountDatabase.Entities
{
    /// <summary>
    /// The settings of one user, in the layout of AccountDatabaseMigrationBase.V54Entities.UserSettings.
    /// </summary>
    public sealed class UserSettings
    {
        /// <summary>
        /// The price list chosen for each trade point; stored as JSON in SelectedPriceListsJson.
        /// </summary>
        [Ignore]
        public Dictionary<Guid?, Guid?> SelectedPriceLists { get; set; }

        /// <summary>
        /// A null map is written as "{}"; blank text reads back as an empty map.
        /// </summary>
        [JsonIgnore]
        public string SelectedPriceListsJson
        {
            get { return JsonConvert.SerializeObject(SelectedPriceLists ?? new Dictionary<Guid?, Guid?>()); }
            set { SelectedPriceLists = string.IsNullOrWhiteSpace(value) ? new Dictionary<Guid?, Guid?>() : JsonConvert.DeserializeObject<Dictionary<Guid?, Guid?>>(value); }
        }

        [PrimaryKey]
        public Guid UserServerId { get; set; }

        public Guid? CurrentDepartmentServerId { get; set; }

        public bool WhatsNew { get; set; }
    }
}
