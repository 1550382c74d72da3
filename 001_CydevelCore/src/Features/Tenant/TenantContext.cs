/*
 * Groups a tenant entity with the dependency resolver built for it, plus a dynamic per-tenant
 * cache. It derives the file path of that tenant's database.
 */
using System.Dynamic;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Features.Infrastructure;
using Entities = Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Tenant
{

    public sealed class TenantContext
    {
        public TenantContext(Entities.Tenant tenant,
            IResolver resolver)
        {
            Tenant = tenant ?? throw new System.ArgumentNullException(nameof(tenant));
            Resolver = resolver ?? throw new System.ArgumentNullException(nameof(resolver));
        }


        /// <summary>
        /// An ExpandoObject, so members can be added to it at run time and they live as long as
        /// this context does.
        /// </summary>
        public object Cache { get; } = new ExpandoObject();
        public Entities.Tenant Tenant { get; }

        public IResolver Resolver { get; }

        public string GetTenantDatabasePath()
        {

            var tenantName = (Tenant.Name.IsTenantCustomUrl() ? Tenant.Name.Replace("/", string.Empty).Replace(":", string.Empty) : Tenant.Name) + ".service.example";
            var databaseFileName = $"accountBase{tenantName}.db";
            return Config.GetDatabasePath(Resolver.Resolve<IAppFileSystemService>()
                .DatabaseFolder
                .FullName,
                databaseFileName);
        }
    }
}
