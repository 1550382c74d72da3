// Stand-in for the maker's Database.Mobile library: the version a migration type leads to.
using System;
using System.Globalization;
using System.Linq;

namespace Database.Mobile
{
    /// <summary>
    /// A migration type is named after the version it leads to (…MigrationToVersion58 leads to 58):
    /// the version is the number the type's name ends with.
    /// </summary>
    internal static class MigrationVersion
    {
        public static int Of(Type migrationType)
        {
            if (migrationType == null)
                throw new ArgumentNullException(nameof(migrationType));
            var digits = new string(migrationType.Name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            if (digits.Length == 0)
                throw new InvalidOperationException("The migration " + migrationType.FullName + " does not end with the version it leads to.");
            return int.Parse(digits, CultureInfo.InvariantCulture);
        }

        public static bool TryOf(Type migrationType, out int version)
        {
            var digits = new string(migrationType.Name.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return int.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out version);
        }
    }
}
