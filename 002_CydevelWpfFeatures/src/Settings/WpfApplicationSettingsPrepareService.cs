/*
 * Extends the base settings preparation with device detection that runs after the base pass. It
 * stores the COM port of a USB device matched by a hardware ID pattern in the terminal settings.
 * When the printer responds and check printing with the Atol10 driver is enabled, it shows a
 * progress window on a separate thread while drivers are fixed and ports read. The window sits in
 * a field shared by that thread, the application Exit handler and the closing helper.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Fiscal;
using Fiscal.Atol10;
using Fiscal.Atol10.Data;
using Fiscal.Atol10.Windows;
using Newtonsoft.Json;
using Cydevel.Core.Database.ApplicationDatabase;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Helpers.Controls;
using Application = System.Windows.Application;

namespace Cydevel.Wpf.Features.Settings
{
    public sealed class WpfApplicationSettingsPrepareService : ApplicationSettingsPrepareService
    {
        private readonly IEthernetOverUsbService _ethernetOverUsbService;
        /// <summary>
        /// Assigned on the background thread that shows the window and read from other threads when
        /// closing; it stays null until that thread creates the window.
        /// </summary>
        private SimpleProgressBox _form;

        public WpfApplicationSettingsPrepareService(
            IEthernetOverUsbService ethernetOverUsbService) 
            => _ethernetOverUsbService = ethernetOverUsbService ?? throw new ArgumentNullException(nameof(ethernetOverUsbService));

        public override async Task<ApplicationSettings> PrepareApplicationSettings(ApplicationSettings applicationSettings)
        {
            // The base pass runs first, so port detection adjusts its result rather than being
            // overwritten by it.
            applicationSettings = await base.PrepareApplicationSettings(applicationSettings).ConfigureAwait(false);

            await PreparePortsForSberbankTerminal(applicationSettings).ConfigureAwait(false);
            await PreparePortsForAtolPrinter(applicationSettings).ConfigureAwait(false);
            
            return applicationSettings;
        }

        private async Task PreparePortsForSberbankTerminal(ApplicationSettings applicationSettings)
        {
            var devices = await WindowsAtolConfigurator.DevconFind("\"USB\\VID_11CA&PID_0220*\"")
                           .ConfigureAwait(false);

            if (devices.Count > 0)
            {
                // A value of -1 means no port; only a non-negative result replaces the stored
                // port.
                var port = -1;

                port = await WindowsAtolConfigurator.DevconGetComPort("\"USB\\VID_11CA&PID_0220*\"")
                                                    .ConfigureAwait(false);

                if (port >= 0)
                {
                    var sberbankSettings = applicationSettings.SberbankSettings;
                    sberbankSettings.ComPort = port;
                    applicationSettings.SberbankSettings = sberbankSettings;
                }
                
            }   
        }

        private async Task PreparePortsForAtolPrinter(ApplicationSettings applicationSettings)
        {
            var atolIsAlive = await WindowsAtolConfigurator.IsAtolPrinterConnected().ConfigureAwait(false);

            if (atolIsAlive && applicationSettings.CheckPrintingEnabled && applicationSettings.PrinterDriver == global::Fiscal.PrinterDriver.Atol10)
            {
                // Closes a window left by an earlier call before the field is replaced.
                TryCloseForm();
                _form = null;

                Application.Current.Dispatcher.RunOnUiThread(() =>
                {
                    // Removing before adding keeps exactly one subscription however many times
                    // this runs.
                    Application.Current.Exit -= CurrentOnExit;
                    Application.Current.Exit += CurrentOnExit;
                });
                
                // ShowDialog blocks its thread until the window closes, so it runs on a dedicated
                // thread while the awaits below continue.
                new Thread(() =>
                {
                    System.Windows.Forms.Application.EnableVisualStyles();

                    _form = new SimpleProgressBox
                    {
                        Label = CommonResources.configuring_connection_with_devices
                    };

                    _form.ShowDialog();
                }).Start();

                
                if (string.IsNullOrWhiteSpace(applicationSettings.Atol10Settings))
                {
                    // Empty or whitespace settings are replaced by the default settings serialized
                    // to JSON.
                    applicationSettings.Atol10Settings = JsonConvert.SerializeObject(AtolJsonSettings.GetDefaultSettings());
                }
                
                await WindowsAtolConfigurator.FixAtolDrivers().ConfigureAwait(false);
                
                var atolComPort = await WindowsAtolConfigurator.GetAtolComPorts().ConfigureAwait(false);

                // The service port changes only when a port was found and it differs from the
                // current one.
                if (atolComPort.AtolOfdPort >= 0 && atolComPort.AtolOfdPort != _ethernetOverUsbService.WindowsAtolEouServiceComPort)
                {
                    _ethernetOverUsbService.WindowsAtolEouServiceComPort = atolComPort.AtolOfdPort;
                }
                
                TryCloseForm();
            }
        }

        private void CurrentOnExit(object sender, ExitEventArgs e)
        {
            TryCloseForm();
        }

        private void TryCloseForm()
        {
            try
            {
                // Invoke runs Close on the window's own thread; any exception is swallowed so
                // closing never fails the caller.
                _form?.Invoke(new Action(() => { _form?.Close(); }));
            }
            catch (Exception)
            {
            }
        }
    }
}
