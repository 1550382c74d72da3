/*
 * Builds the root SimpleInjector container that is shared across the application.
 * CreateAndConfigureResolver creates a Container and lets the virtual ConfigureContainer register
 * tenant and account context services, login, startup wizard, settings, payment, logging and
 * application database services. It then returns the container's IResolver. No
 * ResolveUnregisteredType handler is attached here, unlike the account container. Registrations
 * must all happen before the final GetInstance, because SimpleInjector locks a container on its
 * first resolve.
 */
using Database.Mobile;
using Database.Mobile.Sqlite;
using Fiscal;
using Cydevel.Core.Api;
using Cydevel.Core.Database.ApplicationDatabase;
using Cydevel.Core.Database.ApplicationDatabase.Migrations;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.InternetFranchise;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Scanner;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.StartupWizard;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Helpers.DependencyInjection.PropertyInjection;
using PilotNt;
using Scale1CConnector;
using SimpleInjector;
using SQLite.Net;

namespace Cydevel.Core.Features.Ioc
{
	/// <summary>
	/// Abstract, so a derived class supplies the instance; overrides of ConfigureContainer keep
	/// these registrations only if they call the base method.
	/// </summary>
	public abstract class SimpleInjectorApplicationCompositionRootService : IApplicationCompositionRootService
    {
        public IResolver CreateAndConfigureResolver()
        {
            var container = new Container();
            ConfigureContainer(container);
            return container.GetInstance<IResolver>();
        }
        
	    protected virtual void ConfigureContainer(Container container)
        {
            container.RegisterSingleton<IResolver, SimpleInjectorResolver>();
            // Open generic mapping: each closed ITenantContextService<T> resolves to
            // TenantContextService<T>, with one singleton per distinct T.
            container.Register(typeof(ITenantContextService<>),
				typeof(TenantContextService<>),
				Lifestyle.Singleton);
			// Same open generic pattern for account contexts: one singleton per closed type
			// argument.
			container.Register(typeof(IAccountContextService<>),
				typeof(AccountContextService<>),
				Lifestyle.Singleton);
            container.RegisterSingleton<IPropertyInjector, PropertyInjector>();

            container.RegisterSingleton<ITenantRepository, SQLiteTenantRepository>();
            container.RegisterSingleton<ITenantService, TenantService>();

            container.Register<LoginViewModel>();
            container.Register<ForgotPasswordViewModel>();
            container.Register<DrawerViewModel>();
	        container.Register<FeedbackViewModel>();
	        container.RegisterSingleton<IFeedbackService, FeedbackService>();
	        
            
	        container.RegisterSingleton<IStartupWizardService, StartupWizardService>();
            container.RegisterSingleton<IForgotPasswordService, ForgotPasswordService>();
            
            //Api
            container.RegisterSingleton<IApplicationNetworkManager, ApplicationNetworkManager>();

            #region Repositories

            // Property injection is driven by InjectAttribute: PropertyInjector uses this source
            // to decide which properties to fill.
            container.RegisterSingleton<IInjectPropertiesSource, AttributedInjectPropertiesSource<InjectAttribute>>();
	        // A single SQLite connector instance; account containers reach it through their parent
	        // fallback.
	        container.RegisterSingleton<IDatabaseConnector<SQLiteConnectionWithLock>, SQLiteDatabaseConnector>();
	        container.RegisterSingleton<IAccountRepository, SQLiteAccountRepository>();
	        container.RegisterSingleton<IPhoneNumberService, PhoneNumberService>();
	        container.RegisterSingleton<IAccountService, AccountService>();
	        container.RegisterSingleton<IFiscalSettingsRepository, PrintingSettingsRepository>();
	        container.RegisterSingleton<IApplicationSettingsService, ApplicationSettingsService>();
	        container.RegisterSingleton<IApplicationSettingsRepository, SQLiteApplicationSettingsRepository>();
	        
	        container.RegisterSingleton<ISberbankPaymentService, SberbankPaymentService>();
	        container.RegisterSingleton<Ucs.IUcsService, Ucs.UcsService>();
	        // Each resolve yields a new Lazy, but its Value resolves the singleton IUcsService.
	        // Consumers can therefore delay creating it until first use.
	        container.Register(() => new System.Lazy<Ucs.IUcsService>(container.GetInstance<Ucs.IUcsService>));
	        // The Lazy defers resolving IFiscalService until Value is first read, so the service's
	        // own registration decides the instance returned.
	        container.Register(() => new System.Lazy<IFiscalService>(container.GetInstance<IFiscalService>));
	        // Application-level instance; account containers register their own, which they use
	        // instead of this one.
	        container.RegisterSingleton<IScale1CService, Scale1CService>();
	        container.RegisterSingleton<IHeartBeatService, HeartBeatService>();

            
            #endregion

            

            #region StartupWizard


	            container.Register<StartupWizardViewModel>();

            #endregion
            
            #region Migrations

	            // Migrations are singletons listed newest first; the listing order does not choose
	            // anything, since DatabaseTools.GetActualMigration selects the type resolved
	            // below.
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion36>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion35>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion34>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion33>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion32>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion31>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion30>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion29>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion28>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion27>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion26>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion25>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion24>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion23>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion22>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion21>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion20>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion19>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion18>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion17>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion16>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion15>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion14>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion13>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion12>();
	            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion11>();

	            #endregion

	            #region Logging

	            // Config.LoggingFeature is read once while configuring, so changing it later does
	            // not swap the logger in an existing container.
	            if (Config.LoggingFeature)
	            {
		            container.RegisterSingleton<ILogger, SerilogLogger>();
	            }
	            else
	            {
		            container.RegisterSingleton<ILogger, NullLogger>();
	            }

	            #endregion
	            
	            #region Databases
		            // Created lazily on first request and then shared. The path is computed from
		            // IAppFileSystemService, and the migration is resolved by Type and cast to
		            // ApplicationDatabaseMigrationBase, which throws InvalidCastException for any
		            // other type.
		            container.RegisterSingleton<IApplicationDatabase>(() =>
			            new ApplicationDatabase(
				            container.GetInstance<IDatabaseConnector<SQLiteConnectionWithLock>>(),
				            Config.GetApplicationDatabasePath(container.GetInstance<IAppFileSystemService>()),
				            (ApplicationDatabaseMigrationBase) container.GetInstance(
					            DatabaseTools
						            .GetActualMigration<SQLiteConnectionWithLock,
							            ApplicationDatabaseMigrationBase>()))
			            );
	            #endregion

        }
    }
}
