// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes.PrimaryKeyAttribute.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
    }
}
