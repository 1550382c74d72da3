/*
 * A marker attribute with no data of its own, which may be placed only on properties.
 */
using System;

namespace Cydevel.Core.Helpers.DependencyInjection
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class InjectAttribute : Attribute
    {
    }
}
