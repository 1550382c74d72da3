/*
 * Builds a separate SimpleInjector container for one signed-in account, layered beneath a
 * tenant-level resolver. CreateAndConfigureContainer checks its arguments, creates a fresh
 * Container and lets the virtual ConfigureContainer register the account's view models, services,
 * repositories and migrations. It then returns the container's own IResolver. Any type not
 * registered here is forwarded to the parent resolver through the ResolveUnregisteredType event.
 * Singletons live per container, so every call yields its own set of account-level services. Types
 * registered with plain Register are transient and are rebuilt on every resolve.
 */
using System;
using System.Collections.Generic;
using Database.Mobile;
using Database.Mobile.Sqlite;
using Fiscal;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase;
using Cydevel.Core.Database.AccountDatabase.Migrations;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.InternetFranchise;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.ViewModels.Deferred;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.Sale.ViewModels.Unsent;
using Cydevel.Core.Features.Scanner;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Features.StoreDocuments.Repositories;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Features.WhatsNew;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Helpers.DependencyInjection.PropertyInjection;
using Scale1CConnector;
using SimpleInjector;
using SQLite.Net;

namespace Cydevel.Core.Features.Ioc
{
    /// <summary>
    /// Declared abstract, so only a derived class can be created; such a class can extend
    /// ConfigureContainer, but an override that skips the base call loses every registration below.
    /// </summary>
    public abstract class SimpleInjectorAccountCompositionRootService : IAccountCompositionRootService
    {
        /// <summary>
        /// Both arguments are required: a null resolver or account throws ArgumentNullException
        /// before any container exists, so no half-built container is ever returned.
        /// </summary>
        public IResolver CreateAndConfigureContainer(IResolver tenantResolver, Database.ApplicationDatabase.Entities.Account account)
        {
            if (tenantResolver == null)
            {
                throw new ArgumentNullException(nameof(tenantResolver));
            }

            if (account == null)
            {
                throw new ArgumentNullException(nameof(account));
            }
            
            // A new container per call keeps account singletons such as the network manager,
            // current sale and account database apart between accounts. The GetInstance at the end
            // resolves the SimpleInjectorResolver singleton. SimpleInjector locks a container on
            // its first resolve, so every registration, including those in overrides, must happen
            // inside ConfigureContainer.
            var container = new Container();
            ConfigureContainer(container, tenantResolver, account);
            return container.GetInstance<IResolver>();
        }

        protected virtual void ConfigureContainer(Container container, IResolver parentResolver,
            Database.ApplicationDatabase.Entities.Account account)
        {
            // Without this switch SimpleInjector refuses a singleton that depends on a
            // shorter-lived registration. Here such dependencies are allowed, and the dependency
            // is simply captured for the singleton's lifetime.
            container.Options.SuppressLifestyleMismatchVerification = true;

            // Fallback chain: when a requested type has no registration in this container, a
            // factory is registered that asks parentResolver for it. Tenant and application
            // services can therefore be injected into account objects. Each resolve calls the
            // parent again, so the parent's own lifestyle decides whether the same instance comes
            // back.
            container.ResolveUnregisteredType += (sender, args) =>
            {
                try
                {
                    args.Register(() =>
                        {
                            try
                            {
                                // A failure inside the parent resolver is written to the console
                                // and rethrown unchanged, so the caller's resolve still fails with
                                // the original exception.
                                return parentResolver.Resolve(args.UnregisteredServiceType);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                throw;
                            }
                        }
                    );
                }
                catch(Exception e)
                {
                    // This outer handler covers failures while registering the fallback factory
                    // itself, as opposed to failures while the parent builds the instance.
                    Console.WriteLine(e);
                    throw;
                }
            };

            // The single IResolver of this container; CreateAndConfigureContainer returns it and
            // the AccountContext factory below receives it.
            container.RegisterSingleton<IResolver, SimpleInjectorResolver>();
            container.RegisterSingleton<IPropertyInjector, PropertyInjector>();

            //Account
            container.RegisterSingleton<AccountContext>(() => new AccountContext(account, container.GetInstance<IResolver>()));
            #region NetworkManagers

            // The demo account is recognised by comparing its AccountId with one built from the
            // DemoData tenant and login. On a match DemoNetworkManager replaces NetworkManager for
            // every consumer of INetworkManager in this container.
            if (account.AccountId == new AccountId(DemoData.Account.Tenant, DemoData.Account.Login))
            {
                container.RegisterSingleton<INetworkManager, DemoNetworkManager>();
            }
            else
            {
                container.RegisterSingleton<INetworkManager, NetworkManager>();
            }

            #endregion

            #region Empty Scope 1

	            #region PriceList

                    // Price list tab view models are transient: each screen that resolves one gets
                    // a fresh instance.
                    container.Register<IPriceListAllTabViewModel, PriceListAllTabViewModel>();
                    container.Register<IPriceListFavoritesTabViewModel, PriceListFavoritesTabViewModel>();
                    container.Register<IPriceListTabHubViewModel, PriceListTabHubViewModel>();
                    container.Register<IPriceListStoreTabViewModel, PriceListStoreTabViewModel>();

	            #endregion

	            #region Common

	                // Registered as a concrete transient type, so it is resolved by its class
	                // rather than by an interface.
	                container.Register<FiscalRegistrationViewModel>();
	                
	            #endregion

	            #region Fiscal

	                // Fiscal screens are transient view models; their service dependencies come
	                // from singletons here or from the parent resolver.
	                container.Register<FiscalViewModel>();
	                container.Register<FiscalCheckClicheViewModel>();
	                container.Register<FiscalCorrectionViewModel>();
	                container.Register<UcsAcquiringScreenViewModel>();
	            #endregion

	            #region Settings

	                // Settings screens for each payment or fiscal device are transient; they share
	                // whatever singleton services they depend on.
	                container.Register<SettingsViewModel>();
	                container.Register<ShtrihSettingsViewModel>();
	                container.Register<SberbankSettingsViewModel>();
	                container.Register<UcsSettingsViewModel>();
	                container.Register<Atol10SettingsViewModel>();
	                container.Register<VikiPrintSettingsViewModel>();

	            #endregion

            #endregion

            #region Empty Scope 2

                #region Item
	                // Item-related view models that need no runtime arguments are resolved
	                // directly; those that need per-item values use the factories below.
	                container.Register<ProductAmountOnTradePointsViewModel>();
	                container.Register<CompositeItemsViewModel>();
	                container.Register<CompositeCreationViewModel>();
	                container.Register<ScanMarkingCodeViewModel>();
	                
	                #region New

	                    // The factory delegate is a singleton, but each call creates a new
	                    // AddItemViewModel. The delegate fetches its services from the container
	                    // at call time and takes only the per-item values from the caller: unit
	                    // title, optional price, base-to-unit ratio, product id and components.
	                    container.RegisterSingleton<AddItemByProductIdViewModelFactory>(
	                        (string unitTitle,
	                            decimal? unitPrice,
	                            decimal baseToUnitRatio,
	                            Guid productServerId,
	                            List<SaleItemComponent> components) =>
	                            AddItemViewModel.Create(
		                            container.GetInstance<ICydevelFiscalService>(),
	                                container.GetInstance<ICurrentSaleService>(),
	                                container.GetInstance<IUserService>(),
	                                container.GetInstance<IPriceList>(),
	                                unitTitle,
	                                unitPrice,
	                                baseToUnitRatio,
	                                productServerId,
	                                components, 
		                            container.GetInstance<IScale1CService>(),
		                            container.GetInstance<IGlobalAlertDialogService>(),
		                            container.GetInstance<IAnalyticsService>(),
		                            container.GetInstance<TenantContext>())
                            );
	                    
	                    // This barcode variant differs from the product-id factory: it also passes
	                    // AccountContext first and a string barcode instead of a Guid. Those
	                    // argument types decide which AddItemViewModel.Create overload is called.
	                    container.RegisterSingleton<AddItemByBarcodeViewModelFactory>(
		                    (string unitTitle,
		                        decimal? unitPrice,
		                        decimal baseToUnitRatio,
		                        string barcode,
		                        List<SaleItemComponent> components) =>
			                    AddItemViewModel.Create(
				                    container.GetInstance<AccountContext>(),
				                    container.GetInstance<ICydevelFiscalService>(),
				                    container.GetInstance<ICurrentSaleService>(),
				                    container.GetInstance<IUserService>(),
				                    container.GetInstance<IPriceList>(),
				                    unitTitle,
				                    unitPrice,
				                    baseToUnitRatio,
				                    barcode,
				                    components, 
				                    container.GetInstance<IScale1CService>(),
				                    container.GetInstance<IGlobalAlertDialogService>(),
				                    container.GetInstance<IAnalyticsService>(),
				                    container.GetInstance<TenantContext>())
	                    );
	                    
	                    // The delegate's parameter order differs from the Create call's order.
	                    // saleItemForEditingId is passed before unitTitle, and deferredSaleId
	                    // after baseToUnitRatio. Keep both lists in step when changing either.
	                    container.RegisterSingleton<EditItemViewModelFactory>(
		                    (string unitTitle, 
			                    decimal baseToUnitRatio, 
			                    Guid saleItemForEditingId,
			                    Guid deferredSaleId,
			                    List<SaleItemComponent> components) =>
			                    EditItemViewModel.Create(
				                    container.GetInstance<ICydevelFiscalService>(),
				                    container.GetInstance<ICurrentSaleService>(),
				                    container.GetInstance<IUserService>(),
				                    container.GetInstance<IPriceList>(),
				                    saleItemForEditingId,
				                    unitTitle,
				                    baseToUnitRatio,
								    deferredSaleId,
				                    components, 
				                    container.GetInstance<IScale1CService>(),
				                    container.GetInstance<IGlobalAlertDialogService>(),
				                    container.GetInstance<IAnalyticsService>(),
				                    container.GetInstance<TenantContext>()));
	                    
	                #endregion
                
	            #endregion

                #region PriceList


                    // Singleton shared by every ProductAmountOnTradePointsViewModel created above.
                    container.RegisterSingleton<IProductAmountOnTradePointsService, ProductAmountOnTradePointsService>();

	            #endregion

	            #region Sale
		           
	                // One instance per account container serves all sale screens.
	                container.RegisterSingleton<ICashAmountSuggestionsService, CashAmountSuggestionsService>();
		            
	            #endregion

	            #region Fiscal
		            
		            // The factories above use this registration even though it comes after them.
		            // The order is irrelevant because those lambdas only resolve when invoked,
		            // after configuration is finished.
		            container.RegisterSingleton<ICydevelFiscalService, CydevelFiscalService>();

	            #endregion
                
                #region Sale Registration
	                // Singleton, so all callers in this account share one registration service.
	                container.RegisterSingleton<ISaleRegistrationService, SaleRegistrationService>();

	            #endregion

	            #region Refund Registration
	                // Singleton per account container, like the sale counterpart above.
	                container.RegisterSingleton<IRefundRegistrationService, RefundRegistrationService>();
	                
	            #endregion

	            #region Statistics

	                // Statistics data comes from this singleton, while the statistics, sale list,
	                // scanner and refund screens below are transient.
	                container.RegisterSingleton<ISalesStatisticsService, SalesStatisticsService>();

	                container.Register<SalesViewModel>();
	                container.Register<DeferredViewModel>();
	                container.Register<UnsentViewModel>();
	                container.Register<CompletedSaleViewModel>();
	                container.Register<CommonStatisticsViewModel>();
	                container.Register<StatisticsViewModel>();
	                container.Register<ProductsStatisticsViewModel>();
	                container.Register<ChecksViewModel>();

	                container.Register<PriceListScannerViewModel>();
                    container.Register<StocktakeScannerViewModel>();
	                
	                container.Register<RefundItemViewModel>();
	                container.Register<RefundAllViewModel>();
					container.Register<RefundViewModel>();

	            #endregion
                
                #region Refund


	                // One refund service per account, shared by the refund view models registered
	                // above.
	                container.RegisterSingleton<IRefundService, RefundService>();

                #endregion
                
                #region Time
	                // Single time converter per account container.
	                container.RegisterSingleton<ITimeConverter, TimeConverter>();

	            #endregion

                #region Scanner


                    // Transient scanner screen; scanner settings come from the singleton
                    // ScannerSettingsService.
                    container.Register<SymbolScannerViewModel>();

                #endregion
                
                #region CurrentSaleService
	                // All factories and view models resolving ICurrentSaleService share this one
	                // instance, so they see the same in-progress sale within an account.
	                container.RegisterSingleton<ICurrentSaleService, CurrentSaleService>();

	            #endregion
	            
	            #region Scale1C
	                // This local registration takes precedence over the one in the application
	                // container: the fallback only fires for types absent here, so account objects
	                // get an account-level Scale1CService.
	                container.RegisterSingleton<IScale1CService, Scale1CService>();
	            
	            #endregion
	            
	            #region InternetFranchise
	                // One order service per account; the order screens below are transient.
	                container.RegisterSingleton<IInternetFranchiseOrderService, InternetFranchiseOrderService>();
	                container.Register<OrdersListViewModel>();
	                container.Register<OrderViewModel>();
	                // Fully qualified to name the SaleView namespace's SaleViewModel explicitly.
	                container.Register<Features.Sale.ViewModels.SaleView.SaleViewModel>();
	                
	            #endregion
	            
	            #region Stocktake
	                // Stocktake state lives in this singleton; every stocktake screen below is
	                // transient and reads it through the service.
	                container.RegisterSingleton<IStocktakeService, StocktakeService>();
	                container.Register<StocktakingScreenViewModel>();
                    container.Register<CurrentStocktakeViewModel>();
	                container.Register<StocktakeItemInfoViewModel>();
	                container.Register<StocktakeStoreViewModel>();
		            container.Register<StocktakeViewModel>();
	                container.Register<CurrentStocktakeCategoriesViewModel>();
	                container.Register<CurrentStocktakeTabHubViewModel>();
	            #endregion
	            
	            #region WhatsNew

	                // One instance per account container.
	                container.RegisterSingleton<IWhatsNewService, WhatsNewService>();

	            #endregion
	            
	            #region Repositories
	                // Repositories and user-level services are singletons, so they are created at
	                // most once per account container.
	                container.RegisterSingleton<ISaleRepository, SQLiteSaleRepository>();
	                container.RegisterSingleton<IRefundRepository, SqliteRefundRepository>();
	                container.RegisterSingleton<IScannerSettingsService, ScannerSettingsService>();
	                container.RegisterSingleton<IUserService, UserService>();
	                container.RegisterSingleton<IUserSettingsRepository, SQLiteUserSettingsRepository>();
	                container.RegisterSingleton<IReferralService, ReferralService>();

	            #endregion
	            
	            #region Referral

	                // Referral screens are transient and share the singleton ReferralService
	                // registered above.
	                container.Register<ReferralInfoViewModel>();
	                container.Register<ReferralIssueCardViewModel>();
	                container.Register<ReferralEditClientViewModel>();
	                container.Register<ReferralEditCardViewModel>();
	                container.Register<ReferralGetCardByPhoneViewModel>();
	                container.Register<ReferralGetCardByNumberViewModel>();
	                container.Register<ReferralScreenViewModel>();
                    container.Register<ReferralConfirmSessionViewModel>();
	            #endregion
	            
	            #region PriceList

	                // Transient price list screen; the tab view models it may use are registered
	                // near the top.
	                container.Register<PriceListViewModel>();
	                
	            #endregion
	            
	            #region StoreDocumnets
	            
		            // Store document storage and logic are singletons; the editing and viewing
		            // screens that follow are transient.
		            container.RegisterSingleton<IStoreDocumentRepository, SQLiteStoreDocumentRepository>();
		            container.RegisterSingleton<IStoreDocumentService, StoreDocumentService>();
		            container.Register<StoreDocumentItemViewModel>();
		            container.Register<StoreDocumentItemListViewModel>();
		            container.Register<StoreDocumentListViewModel>();
		            container.Register<StoreDocumentPriceListViewModel>();
		            container.Register<EditStoreDocumentScreenViewModel>();
		            container.Register<StoreDocumentInfoTabHubViewModel>();
		            container.Register<StoreDocumentDescriptionViewModel>();
		            container.Register<StoreDocumentItemInfoListViewModel>();
		            container.Register<StoreDocumentEditTabHubViewModel>();
		            container.Register<StoreDocumentEditDescriptionViewModel>();
		            container.Register<StoreDocumentShowAttachedFilesViewModel>();
		            container.Register<StoreDocumentEditAttachedFilesViewModel>();
	            #endregion
	            
	            #region Statistic
	                // Transient, like the other statistics screens.
	                container.Register<StatisticCompletedSaleViewModel>();
	            #endregion
            #endregion

            #region Empty Scope 3

                
                #region Migrations


                    // Migrations are registered as transient concrete types, so the account
                    // database factory below can resolve whichever one DatabaseTools selects by
                    // its Type.
                    container.Register<AccountDatabaseMigrationToVersion39>();
                    container.Register<AccountDatabaseMigrationToVersion40>();
                    container.Register<AccountDatabaseMigrationToVersion41>();
                    container.Register<AccountDatabaseMigrationToVersion42>();
                    container.Register<AccountDatabaseMigrationToVersion43>();
                    container.Register<AccountDatabaseMigrationToVersion44>();
                    container.Register<AccountDatabaseMigrationToVersion45>();
                    container.Register<AccountDatabaseMigrationToVersion46>();
                    container.Register<AccountDatabaseMigrationToVersion47>();
                    container.Register<AccountDatabaseMigrationToVersion48>();
                    container.Register<AccountDatabaseMigrationToVersion49>();
                    container.Register<AccountDatabaseMigrationToVersion50>();
                    container.Register<AccountDatabaseMigrationToVersion51>();
                    container.Register<AccountDatabaseMigrationToVersion52>();
                    container.Register<AccountDatabaseMigrationToVersion53>();
                    container.Register<AccountDatabaseMigrationToVersion54>();
                    container.Register<AccountDatabaseMigrationToVersion55>();
                    container.Register<AccountDatabaseMigrationToVersion56>();
                    container.Register<AccountDatabaseMigrationToVersion57>();
                    container.Register<AccountDatabaseMigrationToVersion58>();
                #endregion
                #region Repository

                // Built lazily on first request, then kept for the container's lifetime. The
                // connector and ITenantDatabase are not registered here and arrive through the
                // parent fallback, and the file path comes from AccountContext. The migration is
                // resolved by Type and cast, so a type not derived from
                // AccountDatabaseMigrationBase fails with InvalidCastException.
                container.RegisterSingleton<IAccountDatabase>(() => new AccountDatabase(
                    container.GetInstance<IDatabaseConnector<SQLiteConnectionWithLock>>(),
                    container.GetInstance<AccountContext>().GetAccountDatabasePath(),
                    (AccountDatabaseMigrationBase)container.GetInstance(
                        DatabaseTools
                            .GetActualMigration<SQLiteConnectionWithLock,
                                AccountDatabaseMigrationBase>()),
                    container.GetInstance<ITenantDatabase>()));

                #endregion


            #endregion


        }
    }
}
