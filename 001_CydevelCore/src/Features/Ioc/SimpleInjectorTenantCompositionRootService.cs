/*
 * Builds a separate SimpleInjector container for one tenant and hands back that container's
 * IResolver. The container registers tenant-level singletons: repositories, the price list,
 * synchronization services and the tenant database. Any type not registered here is resolved from
 * the application-level resolver passed in. Each call creates a new container, so each tenant
 * container gets its own singleton instances. Subclasses can extend the setup by overriding
 * ConfigureContainer.
 */
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Database.TenantDatabase.Migrations;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Helpers.DependencyInjection.PropertyInjection;
using System;
using SimpleInjector;

namespace Cydevel.Core.Features.Ioc
{
    /// <summary>
    /// Service for building container from tenant settings
    /// </summary>
    public abstract class SimpleInjectorTenantCompositionRootService : ITenantCompositionRootService
    {
        public IResolver CreateAndConfigureContainer(IResolver applicationResolver,
                                                     Cydevel.Core.Database.ApplicationDatabase.Entities.Tenant tenant)
        {
            if(applicationResolver == null)
            {
                throw new ArgumentNullException(nameof(applicationResolver));
            }
            if(tenant == null)
            {
                throw new ArgumentNullException(nameof(tenant));
            }

            // A new container per call; nothing is shared between tenant containers except what
            // comes from the parent resolver.
            var container = new Container();

            ConfigureContainer(container, applicationResolver, tenant);

            // All registration must be finished by this point, because SimpleInjector locks a
            // container on its first resolve and rejects later registrations.
            return container.GetInstance<IResolver>();
        }

        protected virtual void ConfigureContainer(Container container,
                                                  IResolver parentResolver,
                                                  Cydevel.Core.Database.ApplicationDatabase.Entities.Tenant tenant)
        {
            //possible Lifestyle mismatch on singleton service resolving
            container.Options.SuppressLifestyleMismatchVerification = true;

            // This is the fallback for anything not registered below, such as the database
            // connector, IAccountService and IAccountContextService<ITimeConverter> used by the
            // factories further down; each such request is forwarded to the parent resolver.
            container.ResolveUnregisteredType += (sender, args) =>
            {
                try
                {
                    args.Register(() =>
                    {
                        try

                        {
                            return parentResolver.Resolve(args.UnregisteredServiceType);
                        }
                        catch(Exception e)
                        {
                            // Errors from the parent are written to the console and rethrown, so a
                            // failed lookup still fails the resolve.
                            Console.WriteLine(e);
                            throw;
                        }
                    });
                }
                catch(Exception e)
                {
                    Console.WriteLine(e);
                    throw;
                }

            };

            // IResolver maps to SimpleInjectorResolver, which is the instance
            // CreateAndConfigureContainer returns.
            container.RegisterSingleton<IResolver, SimpleInjectorResolver>();
            container.RegisterSingleton<IPropertyInjector, PropertyInjector>();

            //***************
            // External
            container.RegisterSingleton(()
                                            => new TenantContext(tenant, container.GetInstance<IResolver>()));

            container.RegisterSingleton<IPartnerService, PartnerService>();

            container.RegisterSingleton<IFullSynchronizationByUserService, FullSynchronizationByUserService>();
            container.RegisterSingleton<IFullSynchronizationService, FullSynchronizationService>();
            container.RegisterSingleton<IPriceList, Features.PriceList.PriceList>();

            container.RegisterSingleton<IProductRepository, SQLiteProductRepository>();
            container.RegisterSingleton<ISynchronizationTimeRepository, SQLiteSynchronizationTimeRepository>();
            container.RegisterSingleton<ICategoryRepository, SQLiteCategoryRepository>();
            container.RegisterSingleton<IPriceListRepository, PriceListRepository>();
            container.RegisterSingleton<ITransformedPriceListService, TransformedPriceListService>();
            container.RegisterSingleton<IPartnerSettingsRepository, SQLitePartnerSettingsRepository>();
            container.RegisterSingleton<IProductFavoriteRepository, ProductFavoriteRepository>();
            container.RegisterSingleton<IFavoriteProductService, FavoriteProductService>();
            container.RegisterSingleton<IPriceElementHiddenRepository, PriceElementHiddenRepository>();
            container.RegisterSingleton<IPriceElementHiddenService, PriceElementHiddenService>();
            container.RegisterSingleton<ICategoryOrderPositionRepository, CategoryOrderPositionRepository>();
            container.RegisterSingleton<ICategoryOrderPositionService, CategoryOrderPositionService>();

            // The path comes from the TenantContext singleton, which is built from the tenant
            // given to CreateAndConfigureContainer. The migration type chosen by
            // DatabaseTools.GetActualMigration is resolved from the container and cast to
            // TenantDatabaseMigrationBase, so a type not derived from it fails with
            // InvalidCastException when the database is first requested.
            container.RegisterSingleton<ITenantDatabase>(()
                                                         => new TenantDatabase(container.GetInstance<global::Database.Mobile.IDatabaseConnector<SQLite.Net.SQLiteConnectionWithLock>>(),
                                                                               container.GetInstance<TenantContext>()
                                                                                        .GetTenantDatabasePath(),
                                                                               (TenantDatabaseMigrationBase)container.GetInstance(global::Database.Mobile.DatabaseTools
                                                                                                              .GetActualMigration
                                                                                                              <
                                                                                                              SQLite.Net
                                                                                                                     .SQLiteConnectionWithLock
                                                                                                              ,
                                                                                                              TenantDatabaseMigrationBase>())));
            // The period comes from Config.AutoSynchronizationPeriod rather than from the
            // container; like the other factories here, this one runs on first request, not at
            // registration.
            container.RegisterSingleton<ISynchroniazationTimerService>(()
                                                                           => new SynchronizationTimerService(container.GetInstance<ISynchronizationTimeRepository>(),
                                                                                                              container.GetInstance<IAccountService>(),
                                                                                                              container.GetInstance<IAccountContextService<ITimeConverter>>(),
                                                                                                              Config.AutoSynchronizationPeriod));
        }
    }

}
