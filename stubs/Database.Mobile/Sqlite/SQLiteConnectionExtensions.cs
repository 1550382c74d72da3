// Stand-in for the maker's Database.Mobile.Sqlite library: the connection helpers the migrations use.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace Database.Mobile.Sqlite
{
    public static class SQLiteConnectionExtensions
    {
        public static bool IsTableExists(this SQLiteConnection connection, string tableName)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            return connection.ExecuteScalar<long>(
                "select count(*) from sqlite_master where type = 'table' and name = ?", tableName) > 0;
        }

        public static bool IsColumnExists(this SQLiteConnection connection, string tableName, string columnName)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            return connection.ExecuteScalar<long>(
                "select count(*) from pragma_table_info(?) where name = ?", tableName, columnName) > 0;
        }

        public static void DropTable(this SQLiteConnection connection, string tableName)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            connection.Execute("drop table \"" + tableName + "\"");
        }

        /// <summary>
        /// Adds a column of the given SQLite type; existing rows hold NULL in it.
        /// </summary>
        public static void AddColumnToTable(this SQLiteConnection connection, string tableName, string columnName, string columnType)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            connection.Execute("alter table \"" + tableName + "\" add column \"" + columnName + "\" " + columnType);
        }

        /// <summary>
        /// Rebuilds a table in a new layout: each row, read in the old layout, gets the columns of
        /// the same name (converted to the new column's type where they differ), then the action
        /// fills in the rest; the table is dropped, created in the new layout and refilled.
        /// </summary>
        public static void ConvertTableEntity<TOld, TNew>(this SQLiteConnection connection, Action<TOld, TNew> convert)
            where TOld : class
            where TNew : class, new()
        {
            if (convert == null)
                throw new ArgumentNullException(nameof(convert));
            var shared = Columns(typeof(TNew))
                .Select(n => new { New = n, Old = Columns(typeof(TOld)).FirstOrDefault(o => o.Name == n.Name) })
                .Where(p => p.Old != null)
                .ToArray();
            connection.ConvertTableEntity<TOld, TNew>(old =>
            {
                var @new = new TNew();
                foreach (var pair in shared)
                {
                    if (TryConvert(pair.Old.GetValue(old), pair.New.PropertyType, out var value))
                        pair.New.SetValue(@new, value);
                }

                convert(old, @new);
                return @new;
            });
        }

        /// <summary>
        /// Rebuilds a table in a new layout from the rows the function makes of the old rows; the
        /// table is dropped, created in the new layout and refilled, in one transaction. A table
        /// that is not there is created empty. The keys of the rows are kept, save an
        /// auto-increment key left at 0, which SQLite then gives.
        /// </summary>
        public static void ConvertTableEntity<TOld, TNew>(this SQLiteConnection connection, Func<TOld, TNew> convert)
            where TOld : class
            where TNew : class
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (convert == null)
                throw new ArgumentNullException(nameof(convert));
            var autoIncrementKey = Columns(typeof(TNew)).FirstOrDefault(p =>
                p.GetCustomAttribute<PrimaryKeyAttribute>() != null && p.GetCustomAttribute<AutoIncrementAttribute>() != null
                && p.PropertyType != typeof(Guid));
            connection.RunInTransaction(() =>
            {
                var rows = connection.IsTableExists(typeof(TOld).Name)
                    ? connection.Table<TOld>().Select(convert).ToList()
                    : new List<TNew>();
                connection.DropTable<TOld>();
                connection.DropTable<TNew>();
                connection.CreateTable<TNew>();
                foreach (var row in rows)
                {
                    if (autoIncrementKey != null && Convert.ToInt64(autoIncrementKey.GetValue(row), CultureInfo.InvariantCulture) == 0)
                        connection.Insert(row);
                    else
                        connection.InsertOrReplace(row);
                }
            });
        }

        /// <summary>
        /// The properties SQLite.Net maps to columns: public, readable and writable, without [Ignore].
        /// </summary>
        private static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetMethod != null && p.GetMethod.IsPublic && p.SetMethod != null && p.SetMethod.IsPublic
                            && p.GetIndexParameters().Length == 0
                            && p.GetCustomAttribute<IgnoreAttribute>() == null)
                .OrderBy(p => p.MetadataToken);
        }

        private static bool TryConvert(object value, Type targetType, out object result)
        {
            var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
            result = null;
            if (value == null)
                return !targetType.IsValueType || target != targetType;
            if (targetType.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }

            try
            {
                if (target.IsEnum && (value is Enum || value is IConvertible))
                {
                    result = value is string text
                        ? Enum.Parse(target, text, true)
                        : Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return true;
                }

                if (value is IConvertible && (target.IsPrimitive || target == typeof(decimal) || target == typeof(string)))
                {
                    result = Convert.ChangeType(value is Enum ? Convert.ToInt64(value, CultureInfo.InvariantCulture) : value, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }

            return false;
        }
    }
}
