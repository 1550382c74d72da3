/*
 * Builds the three nested containers the tests sign in through. The application root registers the
 * platform services and the tenant root, the tenant root registers the account root, and the
 * account root adds the update check, a null Evotor service and the REST client. Each override
 * runs the base configuration first and then adds its own registrations. Most platform interfaces
 * map to the one Platform object, so a test can read what the program did through Platform and
 * Alerts.
 */
using System.IO;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Evotor;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Ioc;
using Cydevel.Core.Features.Keyboard;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.DependencyInjection;
using Fiscal;
using SimpleInjector;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Win32;

namespace Cydevel.Core.Tests.Roots
{
    /// <summary>
    /// The application root as the WPF part builds it, with plain platform services writing under
    /// <see cref="Folder"/>; every other class is the Core's own.
    /// </summary>
    public sealed class TestApplicationCompositionRoot : SimpleInjectorApplicationCompositionRootService
    {
        public TestApplicationCompositionRoot(string folder)
        {
            Folder = folder;
        }

        /// <summary>
        /// Folder is read when the file system service is registered, and its subfolders are
        /// created under it.
        /// </summary>
        public string Folder { get; }

        /// <summary>
        /// One object serves ten platform interfaces, so a call made through any of them is
        /// recorded in the same place.
        /// </summary>
        public TestPlatformServices Platform { get; } = new TestPlatformServices();

        public TestGlobalAlertDialogService Alerts { get; } = new TestGlobalAlertDialogService();

        protected override void ConfigureContainer(Container container)
        {
            base.ConfigureContainer(container);

            container.RegisterSingleton<ITenantCompositionRootService, TestTenantCompositionRoot>();

            // RegisterInstance builds the file system service right away, so its folders exist as
            // soon as the container is configured.
            container.RegisterInstance<IAppFileSystemService>(new TestAppFileSystemService(Folder));
            container.RegisterSingleton<IAppDeviceService, TestAppDeviceService>();
            container.RegisterSingleton<IAppVersionService, TestAppVersionService>();
            container.RegisterInstance<IAppThemeService>(Platform);
            container.RegisterInstance<IGlobalAlertDialogService>(Alerts);
            container.RegisterInstance<IBeepService>(Platform);
            container.RegisterSingleton<IReachabilityService, TestReachabilityService>();
            container.RegisterSingleton<ILoginHelper, TestLoginHelper>();
            container.RegisterSingleton<IApplicationSettingsPrepareService, TestApplicationSettingsPrepareService>();
            // The application-level REST client is the real RestSharp one, so sign-in really talks
            // to the server.
            container.RegisterSingleton<IApplicationRestApi, RestSharpApplicationRestApi>();

            container.RegisterInstance<IFileService>(Platform);
            container.RegisterInstance<IWifiService>(Platform);
            container.RegisterInstance<IPrinterService>(Platform);
            container.RegisterInstance<IBluetoothPortService>(Platform);
            container.RegisterInstance<ISerialPortService>(Platform);
            container.RegisterSingleton<IEthernetOverUsbService, EthernetOverUsbService>();

            container.RegisterSingleton<IFiscalModeService, FiscalModeService>();
            // Appends the Atol 10 register to the ILocalFiscalService collection as a singleton;
            // FiscalModeService can choose among the services in that collection.
            container.Collection.Append<ILocalFiscalService, TestAtol10FiscalService>(Lifestyle.Singleton);
            // A delegate registered without a lifestyle is transient in SimpleInjector. Each
            // resolve therefore asks FiscalModeService for the fiscal service of the current mode.
            container.Register<IFiscalService>(() => container.GetInstance<IFiscalModeService>().GetFiscalService());

            container.RegisterInstance<IKeyboardManager>(Platform);
            container.RegisterInstance<IAnalyticsManager>(Platform);
            container.RegisterInstance<IImageService>(Platform);
            // Analytics calls reach the same object registered as IAnalyticsManager, which is the
            // Platform instance.
            container.RegisterSingleton<IGoogleAnalyticsImplService>(() => container.GetInstance<IAnalyticsManager>());
            container.RegisterSingleton<IAnalyticsService, GoogleAnalyticsService>();

            // SQLite runs on the Win32 native platform, as on the Windows program.
            container.RegisterSingleton<ISQLitePlatform>(() => new SQLitePlatformWin32());
        }
    }

    public sealed class TestTenantCompositionRoot : SimpleInjectorTenantCompositionRootService
    {
        protected override void ConfigureContainer(Container container, IResolver parentResolver, Tenant tenant)
        {
            base.ConfigureContainer(container, parentResolver, tenant);
            // Each tenant container registers the account root, which builds the per-account
            // container the tests resolve from.
            container.RegisterSingleton<IAccountCompositionRootService, TestAccountCompositionRoot>();
        }
    }

    public sealed class TestAccountCompositionRoot : SimpleInjectorAccountCompositionRootService
    {
        protected override void ConfigureContainer(Container container, IResolver parentResolver, Account account)
        {
            base.ConfigureContainer(container, parentResolver, account);
            // These services depend on the signed-in account, so they live in the account
            // container rather than the application one.
            container.RegisterSingleton<IAppCheckUpdateService, TestAppCheckUpdateService>();
            container.RegisterSingleton<IEvotorService, NullEvotorService>();
            container.RegisterSingleton<IRestApi, RestSharpRestApi>();
        }
    }
}
