using Fiscal;
using SQLite.Net.Platform.Win32;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Database.ApplicationDatabase.Migrations;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Ioc;
using Cydevel.Core.Features.Keyboard;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Settings;
using SimpleInjector;
using SQLite.Net.Interop;
using Cydevel.Wpf.Database.ApplicationDatabase.Migrations;
using Cydevel.Wpf.Features.Analytics;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Keyboard;
using Cydevel.Wpf.Features.Login;
using Cydevel.Wpf.Features.Settings;

namespace Cydevel.Wpf.Features.Ioc
{
    /// <summary>
    /// Точка, в которой указываем, что нужно использовать для Wpf-версии ПО.
    /// </summary>
    internal sealed class WpfSimpleInjectorApplicationCompositionRoot : SimpleInjectorApplicationCompositionRootService
    {
        /// <summary>
        /// Adds the Windows implementations after the shared application registrations from the
        /// base class.
        /// </summary>
        protected override void ConfigureContainer(Container container)
        {
            base.ConfigureContainer(container);

            // Tenant containers are built by the WPF tenant root, which adds the WPF account root.
            container.RegisterSingleton<ITenantCompositionRootService, WpfSimpleInjectorTenantCompositionRoot>();

            container.RegisterSingleton<IAppFileSystemService, WpfAppFileSystemService>();
            container.RegisterSingleton<IAppDeviceService, WpfAppDeviceService>();
            container.RegisterSingleton<IAppVersionService, WpfAppVersionService>();
            container.RegisterSingleton<IAppThemeService, WpfAppThemeService>();
            container.RegisterSingleton<IGlobalAlertDialogService, WpfGlobalAlertDialogService>();
            container.RegisterSingleton<IBeepService, WpfBeepService>();
            container.RegisterSingleton<IReachabilityService, WpfReachabilityService>();
            container.RegisterSingleton<ILoginHelper, WpfLoginHelper>();
            container.RegisterSingleton<IApplicationSettingsPrepareService, WpfApplicationSettingsPrepareService>();
            container.RegisterSingleton<IApplicationRestApi, RestSharpApplicationRestApi>();

            container.RegisterSingleton<IFileService, WpfFileService>();

            container.RegisterSingleton<IWifiService, WpfWifiService>();
            container.RegisterSingleton<IPrinterService, WpfPrinterService>();
            container.RegisterSingleton<IBluetoothPortService, WpfBluetoothPortService>();
            container.RegisterSingleton<ISerialPortService, WpfSerialPortService>();
            container.RegisterSingleton<IEthernetOverUsbService, EthernetOverUsbService>();

            // One driver for each register the Windows build knows; the fiscal mode service picks
            // the one the fiscal settings name. The WPF Modulkassa and Multisoft drivers are null
            // drivers that answer every call with an error.
            container.RegisterSingleton<IFiscalModeService, FiscalModeService>();
            container.Collection.Append<ILocalFiscalService, WpfAtol10FiscalService>(Lifestyle.Singleton);
            container.Collection.Append<ILocalFiscalService, WpfVikiPrintFiscalService>(Lifestyle.Singleton);
            container.Collection.Append<ILocalFiscalService, WpfModulkassaFiscalService>(Lifestyle.Singleton);
            container.Collection.Append<ILocalFiscalService, WpfMultisoftFiscalService>(Lifestyle.Singleton);
            // Asked for each time, so a service built after the register was changed in the
            // settings gets the new register's driver.
            container.Register<IFiscalService>(() => container.GetInstance<IFiscalModeService>().GetFiscalService());

            container.RegisterSingleton<IKeyboardManager, WpfKeyboardManager>();
            container.RegisterSingleton<IAnalyticsManager, WpfAnalyticsManager>();
            container.RegisterSingleton<IImageService, WpfImageService>();
            container.RegisterSingleton<IGoogleAnalyticsImplService>(() => container.GetInstance<IAnalyticsManager>());
            container.RegisterSingleton<IAnalyticsService, GoogleAnalyticsService>();

            // The settings migrations to versions 31 and 32 read the fiscal settings Windows kept
            // for earlier versions; they replace the Core's own registrations of these two steps.
            container.Options.AllowOverridingRegistrations = true;
            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion31, WpfApplicationDatabaseMigrationToVersion31>();
            container.RegisterSingleton<ApplicationDatabaseMigrationToVersion32, WpfApplicationDatabaseMigrationToVersion32>();
            container.Options.AllowOverridingRegistrations = false;

            // Registered through a factory delegate, which the container calls once to create the
            // single Win32 SQLite platform instance.
            container.RegisterSingleton<ISQLitePlatform>(() => new SQLitePlatformWin32());
        }
    }
}
