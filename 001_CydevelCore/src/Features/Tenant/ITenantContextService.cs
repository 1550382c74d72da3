/*
 * Declares resolving a class-typed service for a given tenant context.
 */
using Cydevel.Core.Api.Cydevel;

namespace Cydevel.Core.Features.Tenant
{
    public interface ITenantContextService<T> where T : class
    {
        T GetService(TenantContext tenantContext);
    }
}
