/*
 * Adds WPF services to an account's SimpleInjector container on top of the Core setup. Update
 * checks go to the WPF checker, Evotor calls to a null service and REST calls to the RestSharp
 * client, each as one instance per container.
 */
using Cydevel.Core;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Evotor;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Ioc;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Wpf.Features.Infrastructure;
using SimpleInjector;

namespace Cydevel.Wpf.Features.Ioc
{
    /// <summary>
    /// Точка, в которой указываем, что нужно использовать для Wpf-версии ПО.
    /// </summary>
    internal sealed class WpfSimpleInjectorAccountCompositionRoot : SimpleInjectorAccountCompositionRootService
    {
        protected override void ConfigureContainer(Container container, IResolver parentResolver, Account account)
        {
            // The base setup runs first, so these registrations are added after what the Core has
            // already registered.
            base.ConfigureContainer(container, parentResolver, account);

            container.RegisterSingleton<IAppCheckUpdateService, WpfAppCheckUpdateService>();
            container.RegisterSingleton<IEvotorService, NullEvotorService>();
            container.RegisterSingleton<IRestApi, RestSharpRestApi>();
        }
    }
}
