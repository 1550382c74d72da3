// Stand-in for SQLite.Net-PCL's TableMapping: how a class is laid out as a table.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
    /// <summary>
    /// The table of a class is named after the class (a nested class by its own name only); its
    /// columns are the public read/write properties without [Ignore], in declaration order.
    /// </summary>
    internal sealed class TableMapping
    {
        private static readonly ConcurrentDictionary<Type, TableMapping> Mappings = new ConcurrentDictionary<Type, TableMapping>();

        private TableMapping(Type mappedType)
        {
            MappedType = mappedType;
            TableName = mappedType.Name;
            Columns = mappedType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetMethod != null && p.GetMethod.IsPublic
                            && p.SetMethod != null && p.SetMethod.IsPublic
                            && p.GetIndexParameters().Length == 0
                            && p.GetCustomAttribute<IgnoreAttribute>() == null)
                .OrderBy(p => p.MetadataToken)
                .Select(p => new TableColumn(p))
                .ToArray();
            PK = Columns.FirstOrDefault(c => c.IsPK);
        }

        public static TableMapping Get(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));
            return Mappings.GetOrAdd(type, t => new TableMapping(t));
        }

        public Type MappedType { get; }

        public string TableName { get; }

        public TableColumn[] Columns { get; }

        public TableColumn PK { get; }

        public bool HasAutoIncPK => PK != null && PK.IsAutoInc && !PK.IsGuid;

        public TableColumn FindColumn(string name)
        {
            return Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public object CreateInstance()
        {
            return Activator.CreateInstance(MappedType, true);
        }

        public TableColumn RequirePK(string action)
        {
            if (PK == null)
                throw new NotSupportedException("Cannot " + action + " " + TableName + ": it has no PK");
            return PK;
        }
    }
}
