/*
 * Builds a per-tenant container from the application resolver; the account container in turn takes
 * a tenant resolver.
 */
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers.DependencyInjection;

namespace Cydevel.Core.Features.Ioc
{
    public interface ITenantCompositionRootService
    {
        IResolver CreateAndConfigureContainer(IResolver applicationResolver, Database.ApplicationDatabase.Entities.Tenant tenant);
    }
}
