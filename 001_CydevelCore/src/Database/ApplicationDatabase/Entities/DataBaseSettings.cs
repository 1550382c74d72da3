using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    /// <summary>
    /// The one row holding the schema version of the database, as Database.Mobile reads and
    /// writes it after each migration step.
    /// </summary>
    public sealed class DataBaseSettings
    {
        [PrimaryKey]
        public int Id { get; set; }

        public int Version { get; set; }
    }
}
