using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Tenant
{
    /// <summary>
    /// Builds per-tenant contexts and tracks the current one. CurrentTenantContextChanged fires
    /// when it switches.
    /// </summary>
    public interface ITenantService
    {
        TenantContext GetTenantContext(Database.ApplicationDatabase.Entities.Tenant tenant);
        Task<TenantContext> GetTenantContextAsync(Database.ApplicationDatabase.Entities.Tenant tenant);
        /// <summary>
        /// Empty when no tenant has been set.
        /// </summary>
        Maybe<TenantContext> GetCurrentTenantContext();
        Task<Maybe<TenantContext>> GetCurrentTenantContextAsync();
        List<Database.ApplicationDatabase.Entities.Tenant> GetTenants();
        Task<List<Database.ApplicationDatabase.Entities.Tenant>> GetTenantsAsync();
        Event<TenantContextChangedArgs> CurrentTenantContextChanged { get; }

        /// <summary>
        /// Устанавливает текущего тенанта.
        /// </summary>
        /// <param name="tenant">Тенант.</param>
        /// <returns>Контекст, созданный для установленного тенанта.</returns>
        Task<TenantContext> SetCurrentTenant(Database.ApplicationDatabase.Entities.Tenant tenant);
        /// <summary>
        /// Overloads take the tenant's name instead of the entity.
        /// </summary>
        TenantContext GetTenantContext(string tenantName);
        Task<TenantContext> GetTenantContextAsync(string tenantName);
    }
}
