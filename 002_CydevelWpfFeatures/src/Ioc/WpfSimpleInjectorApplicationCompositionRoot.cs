using Fiscal;
using SQLite.Net.Platform.Win32;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Ioc;
using Cydevel.Core.Features.Keyboard;
using Cydevel.Core.Helpers.DependencyInjection;
using SimpleInjector;
using SQLite.Net.Interop;
using Cydevel.Wpf.Features.Analytics;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Keyboard;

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
        protected override void ConfigureContainer(Container container, IResolver parentResolver)
        {
            base.ConfigureContainer(container, parentResolver);

            container.RegisterSingleton<IFileService, WpfFileService>();

            container.RegisterSingleton<IWifiService, WpfWifiService>();
            container.RegisterSingleton<IPrinterService, WpfPrinterService>();
            container.RegisterSingleton<IBluetoothPortService, WpfBluetoothPortService>();

            // Several local fiscal drivers share one service type; the WPF Modulkassa and
            // Multisoft drivers inherit NullFiscalService and add no members of their own.
            container.RegisterSingleton<IFiscalModeService, FiscalModeService>();
            container.RegisterSingleton<ILocalFiscalService, WpfAtol10FiscalService>();
            container.RegisterSingleton<ILocalFiscalService, WpfVikiPrintFiscalService>();
            container.RegisterSingleton<ILocalFiscalService, WpfModulkassaFiscalService>();
            container.RegisterSingleton<ILocalFiscalService, WpfMultisoftFiscalService>();

            container.RegisterSingleton<IKeyboardManager, WpfKeyboardManager>();
            container.RegisterSingleton<IAnalyticsManager, WpfAnalyticsManager>();
            // Registered through a factory delegate, which the container calls once to create the
            // single Win32 SQLite platform instance.
            container.RegisterSingleton<ISQLitePlatform>(() => new SQLitePlatformWin32());
        }
    }
}
