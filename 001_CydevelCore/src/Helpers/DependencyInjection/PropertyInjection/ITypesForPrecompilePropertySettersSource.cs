/*
 * Supplies the types whose property setters get precompiled for property injection.
 */
using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers.DependencyInjection.PropertyInjection
{
    public interface ITypesForPrecompilePropertySettersSource
    {
        IEnumerable<Type> TypesForPrecompilePropertySetters();
    }
}
