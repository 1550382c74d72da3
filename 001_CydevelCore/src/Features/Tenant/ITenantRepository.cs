/*
 * Declares tenant storage in sync and async forms. It returns the current tenant wrapped in Maybe,
 * since there may be none, and the full tenant list. An async method sets the current tenant.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Helpers;
using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Tenant
{
    public interface ITenantRepository
    {
        Maybe<Database.ApplicationDatabase.Entities.Tenant> GetCurrentTenant();
        Task<Maybe<Database.ApplicationDatabase.Entities.Tenant>> GetCurrentTenantAsync();
        List<Database.ApplicationDatabase.Entities.Tenant> GetTenants();
        Task<List<Database.ApplicationDatabase.Entities.Tenant>> GetTenantsAsync();
        Task SetTenant(Database.ApplicationDatabase.Entities.Tenant tenant);
    }
}
