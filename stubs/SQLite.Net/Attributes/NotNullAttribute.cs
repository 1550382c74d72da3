// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes.NotNullAttribute.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}
