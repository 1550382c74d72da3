// Stand-in for SQLite.Net-PCL's column mapping (TableMapping.Column).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite.Net.Attributes;

namespace SQLite.Net
{
    /// <summary>
    /// One column: a public read/write property of the mapped type that is not marked [Ignore].
    /// </summary>
    internal sealed class TableColumn
    {
        private readonly PropertyInfo _property;

        public TableColumn(PropertyInfo property)
        {
            _property = property ?? throw new ArgumentNullException(nameof(property));
            Name = property.Name;
            ColumnType = property.PropertyType;
            IsPK = property.GetCustomAttribute<PrimaryKeyAttribute>() != null;
            IsAutoInc = property.GetCustomAttribute<AutoIncrementAttribute>() != null;
            IsNotNull = IsPK || property.GetCustomAttribute<NotNullAttribute>() != null;
            Indices = property.GetCustomAttributes<IndexedAttribute>().ToArray();
        }

        public string Name { get; }

        public Type ColumnType { get; }

        public bool IsPK { get; }

        public bool IsAutoInc { get; }

        public bool IsNotNull { get; }

        public IReadOnlyList<IndexedAttribute> Indices { get; }

        /// <summary>
        /// An auto-increment Guid key is not left to SQLite: an empty one gets a new Guid on insert.
        /// </summary>
        public bool IsGuid => ColumnType == typeof(Guid);

        /// <summary>
        /// The column as it stands in CREATE TABLE or ALTER TABLE ADD COLUMN.
        /// </summary>
        public string Declaration
        {
            get
            {
                var declaration = "\"" + Name + "\" " + SQLiteStorage.SqlType(ColumnType);
                if (IsPK)
                    declaration += " primary key";
                if (IsAutoInc && !IsGuid)
                    declaration += " autoincrement";
                if (IsNotNull)
                    declaration += " not null";
                return declaration;
            }
        }

        /// <summary>
        /// The property's value in the form it is stored in.
        /// </summary>
        public object GetValue(object entity)
        {
            return SQLiteStorage.ToStorage(_property.GetValue(entity));
        }

        /// <summary>
        /// Sets the property from a stored value; NULL gives null, or the default of a value type.
        /// </summary>
        public void SetValue(object entity, object storedValue)
        {
            _property.SetValue(entity, SQLiteStorage.FromStorage(storedValue, ColumnType));
        }
    }
}
