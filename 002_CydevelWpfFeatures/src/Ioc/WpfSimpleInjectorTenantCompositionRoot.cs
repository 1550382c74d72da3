/*
 * Configures each tenant's SimpleInjector container for WPF, adding a singleton account
 * composition root on top of the shared tenant setup.
 */
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Wpf.Features.Ioc;
using Cydevel.Core.Helpers.DependencyInjection;
using SimpleInjector;

namespace Cydevel.Wpf.Features.Ioc {
    internal sealed class WpfSimpleInjectorTenantCompositionRoot : Cydevel.Core.Features.Ioc.SimpleInjectorTenantCompositionRootService {
        protected override void ConfigureContainer(Container container, IResolver parentResolver, Tenant tenant) {
            // The shared tenant registrations are added first; the WPF account root below is
            // registered after them.
            base.ConfigureContainer(container, parentResolver, tenant);

            // Register the WPF-specific implementation
            container.RegisterSingleton<Cydevel.Core.Features.Ioc.IAccountCompositionRootService, WpfSimpleInjectorAccountCompositionRoot>();
        }
    }
}
