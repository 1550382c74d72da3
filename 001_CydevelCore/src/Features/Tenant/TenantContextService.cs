/*
 * Resolves a service of type T from a given tenant context's own resolver and rejects a null
 * context.
 */
using System;

namespace Cydevel.Core.Features.Tenant
{
    public sealed class TenantContextService<T> : ITenantContextService<T> where T : class
    {
        public T GetService(TenantContext tenantContext)
        {
            if (tenantContext == null)
                throw new ArgumentNullException(nameof(tenantContext));
            return tenantContext.Resolver.Resolve<T>();
        }
    }
}
