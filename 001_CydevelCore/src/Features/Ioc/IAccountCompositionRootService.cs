/*
 * Builds a per-account dependency container from the tenant-level resolver and an account.
 */
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers.DependencyInjection;

namespace Cydevel.Core.Features.Ioc
{
    public interface IAccountCompositionRootService
    {
        IResolver CreateAndConfigureContainer(IResolver tenantResolver, Account account);
    }
}
