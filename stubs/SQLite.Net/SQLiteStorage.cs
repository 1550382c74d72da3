// Stand-in for SQLite.Net-PCL's value conversion between .NET values and stored SQLite values.
using System;
using System.Globalization;

namespace SQLite.Net
{
    /// <summary>
    /// Values are stored as SQLite.Net-PCL stores them by default: bool, enums and integers as
    /// integers, DateTime, DateTimeOffset and TimeSpan as ticks, float, double and decimal as
    /// REAL, Guid as its text, byte[] as a blob.
    /// </summary>
    internal static class SQLiteStorage
    {
        public static string SqlType(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(bool) || t == typeof(byte) || t == typeof(sbyte) || t == typeof(short)
                || t == typeof(ushort) || t == typeof(int) || t.IsEnum)
                return "integer";
            if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong) || t == typeof(TimeSpan)
                || t == typeof(DateTime) || t == typeof(DateTimeOffset))
                return "bigint";
            if (t == typeof(float) || t == typeof(double) || t == typeof(decimal))
                return "float";
            if (t == typeof(string) || t == typeof(char))
                return "varchar";
            if (t == typeof(Guid))
                return "varchar(36)";
            if (t == typeof(byte[]))
                return "blob";
            throw new NotSupportedException("Don't know about " + type);
        }

        public static object ToStorage(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case DBNull _:
                case string _:
                case byte[] _:
                case long _:
                case int _:
                case double _:
                    return value;
                case bool b:
                    return b ? 1L : 0L;
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture);
                case Guid g:
                    return g.ToString();
                case DateTime d:
                    return d.Ticks;
                case DateTimeOffset o:
                    return o.UtcTicks;
                case TimeSpan s:
                    return s.Ticks;
                case decimal m:
                    return (double)m;
                case float f:
                    return (double)f;
                case char c:
                    return c.ToString();
                case byte _:
                case sbyte _:
                case short _:
                case ushort _:
                case uint _:
                case ulong _:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture);
                default:
                    throw new NotSupportedException("Cannot store type: " + value.GetType());
            }
        }

        public static object FromStorage(object stored, Type type)
        {
            if (stored == null || stored is DBNull)
                return null;
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsInstanceOfType(stored))
                return stored;
            if (t == typeof(string))
                return Convert.ToString(stored, CultureInfo.InvariantCulture);
            if (t == typeof(bool))
                return Convert.ToInt64(stored, CultureInfo.InvariantCulture) != 0;
            if (t.IsEnum)
                return stored is string text
                    ? Enum.Parse(t, text, true)
                    : Enum.ToObject(t, Convert.ToInt64(stored, CultureInfo.InvariantCulture));
            if (t == typeof(Guid))
                return stored is byte[] bytes ? new Guid(bytes) : Guid.Parse(Convert.ToString(stored, CultureInfo.InvariantCulture));
            if (t == typeof(DateTime))
                return stored is string dateText
                    ? DateTime.Parse(dateText, CultureInfo.InvariantCulture)
                    : new DateTime(Convert.ToInt64(stored, CultureInfo.InvariantCulture));
            if (t == typeof(DateTimeOffset))
                return new DateTimeOffset(Convert.ToInt64(stored, CultureInfo.InvariantCulture), TimeSpan.Zero);
            if (t == typeof(TimeSpan))
                return new TimeSpan(Convert.ToInt64(stored, CultureInfo.InvariantCulture));
            if (t == typeof(char))
                return Convert.ToString(stored, CultureInfo.InvariantCulture)[0];
            return Convert.ChangeType(stored, t, CultureInfo.InvariantCulture);
        }
    }
}
