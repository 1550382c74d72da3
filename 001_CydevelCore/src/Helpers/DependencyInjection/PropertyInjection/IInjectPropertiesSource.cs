/*
 * For a given type, supplies the FastProperyInfo entries of properties that are to be injected.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DependencyInjection.PropertyInjection
{
    public interface IInjectPropertiesSource
    {
        IReadOnlyCollection<FastProperyInfo> GetInjectProperties(Type type);
    }
}
