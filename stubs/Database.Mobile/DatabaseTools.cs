// Stand-in for the maker's Database.Mobile library (Database.Mobile.DatabaseTools).
using System;
using System.Linq;
using System.Reflection;

namespace Database.Mobile
{
    public static class DatabaseTools
    {
        /// <summary>
        /// The newest migration of a chain: of the concrete types deriving from TMigrationBase in
        /// its assembly, the one leading to the highest version. The composition roots resolve it,
        /// and the container builds the steps before it through their constructors.
        /// </summary>
        public static Type GetActualMigration<TConnection, TMigrationBase>()
            where TMigrationBase : IMigration<TConnection>
        {
            var baseType = typeof(TMigrationBase);
            Type[] types;
            try
            {
                types = baseType.Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }

            var newest = types
                .Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && baseType.IsAssignableFrom(t))
                .Select(t => new { Type = t, Ok = MigrationVersion.TryOf(t, out var version), Version = version })
                .Where(t => t.Ok)
                .OrderByDescending(t => t.Version)
                .FirstOrDefault();
            if (newest == null)
                throw new InvalidOperationException("No migration derives from " + baseType.FullName + ".");
            return newest.Type;
        }
    }
}
