// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes.IgnoreAttribute.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class IgnoreAttribute : Attribute
    {
    }
}
