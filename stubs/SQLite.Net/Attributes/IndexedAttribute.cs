// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes.IndexedAttribute.
using System;

namespace SQLite.Net.Attributes
{
    /// <summary>
    /// Puts the column into an index. Columns that share a Name form one index, ordered by Order;
    /// without a Name the column gets an index of its own named Table_Column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class IndexedAttribute : Attribute
    {
        public IndexedAttribute()
        {
        }

        public IndexedAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public string Name { get; set; }

        public int Order { get; set; }
    }
}
