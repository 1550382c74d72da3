// Stand-in for SQLite.Net-PCL's SQLite.Net.Attributes.AutoIncrementAttribute.
using System;

namespace SQLite.Net.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class AutoIncrementAttribute : Attribute
    {
    }
}
