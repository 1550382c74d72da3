/*
 * Edits the COM port stored inside the JSON connection settings held by ICydevelFiscalService.
 * CreateCommand parses that JSON, falling back to the defaults, builds the parallel port-number
 * and display-name arrays and selects the saved port. CloseCommand assigns only ComPort before
 * turning the settings back into JSON, and then asks the view to close. The ComProxy commands form
 * a separate path: a confirm dialog whose positive answer requests the web page.
 */
using System;
using System.Linq;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Fiscal.VikiPrint.Data;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Connection settings of the VikiPrint register: its COM port, chosen from the ports found or
    /// typed in. Closing the screen saves them.
    /// </summary>
    public sealed class VikiPrintSettingsViewModel : NotifyObject
    {
        /// <summary>
        /// Lets ConfirmDialogResultCommand tell the ComProxy dialog apart from any other dialog
        /// result it receives.
        /// </summary>
        private const string _comProxyDialogTag = "_comProxyDialogTag";

        private readonly ICydevelFiscalService _cydevelFiscalService;
        private readonly ISerialPortService _serialPortService;
        /// <summary>
        /// Null until CreateCommand runs; while it is null, CloseCommand saves nothing.
        /// </summary>
        private VikiPrintJsonSettings _settings;
        private int[] _comPorts = new int[0];
        private string[] _comPortsDevicesNames = new string[0];
        private int _selectedComPort = -1;
        private string _enteredComPort;

        public VikiPrintSettingsViewModel(ICydevelFiscalService cydevelFiscalService, ISerialPortService serialPortService)
        {
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _serialPortService = serialPortService ?? throw new ArgumentNullException(nameof(serialPortService));
        }

        public ViewRequest CloseRequested { get; } = new ViewRequest();

        public ViewRequest ComProxyWebPageRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public string SelectComPortTitle => FiscalResources.SelectComPort;

        public int[] ComPorts => _comPorts;

        public string[] ComPortsDevicesNames => _comPortsDevicesNames;

        /// <summary>
        /// Index into ComPorts; -1 when no port is chosen.
        /// </summary>
        public int SelectedComPort
        {
            get => _selectedComPort;
            set => Set(ref _selectedComPort, value);
        }

        /// <summary>
        /// A port number typed by hand; when set it wins over the chosen one.
        /// </summary>
        public string EnteredComPort
        {
            get => _enteredComPort;
            set => Set(ref _enteredComPort, value);
        }

        public void CreateCommand()
        {
            // JSON that deserializes to null, such as the literal null, falls back to the default
            // settings.
            _settings = JsonConvert.DeserializeObject<VikiPrintJsonSettings>(_cydevelFiscalService.VikiPrintConnectSettings)
                        ?? VikiPrintJsonSettings.GetDefaultSettings();
            var ports = _serialPortService.GetAvailablePortsWpf();
            _comPorts = ports.Select(t => t.Key).ToArray();
            _comPortsDevicesNames = ports.Select(t => string.IsNullOrWhiteSpace(t.Value) ? $"COM{t.Key}" : t.Value).ToArray();
            // A saved port that is not found now is appended with the name COM plus its number, so
            // it can still show as selected; a saved 0 is never added.
            if (_settings.ComPort > 0 && !_comPorts.Contains(_settings.ComPort))
            {
                _comPorts = _comPorts.Concat(new[] { _settings.ComPort }).ToArray();
                _comPortsDevicesNames = _comPortsDevicesNames.Concat(new[] { $"COM{_settings.ComPort}" }).ToArray();
            }

            OnPropertyChanged(nameof(ComPorts));
            OnPropertyChanged(nameof(ComPortsDevicesNames));
            // Gives -1 when the saved port is not in the list, so nothing shows as selected.
            SelectedComPort = Array.IndexOf(_comPorts, _settings.ComPort);
        }

        /// <summary>
        /// Saves the port and closes the screen.
        /// </summary>
        public void CloseCommand()
        {
            // If CreateCommand never ran, nothing is saved, but the close request below is still
            // raised.
            if (_settings != null)
            {
                // Example: typing 7 saves port 7 whatever is selected; typing abc, 0 or -2 falls
                // back to the selected entry; if neither applies, the loaded port is written back
                // unchanged.
                if (int.TryParse(EnteredComPort, out var enteredPort) && enteredPort > 0)
                    _settings.ComPort = enteredPort;
                else if (SelectedComPort >= 0 && SelectedComPort < _comPorts.Length)
                    _settings.ComPort = _comPorts[SelectedComPort];
                _cydevelFiscalService.VikiPrintConnectSettings = JsonConvert.SerializeObject(_settings);
            }

            CloseRequested.OnNext();
        }

        /// <summary>
        /// Asks whether to open the page about the ComProxy program the register needs.
        /// </summary>
        public void ComProxyClickedCommand()
            => ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_comProxyDialogTag,
                "ComProxy", null, CommonResources.common_yes_yes, CommonResources.common_no_no));

        /// <summary>
        /// Any other tag, or a button other than Positive, is ignored.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            if (tag == _comProxyDialogTag && button == ConfirmDialogButton.Positive)
                ComProxyWebPageRequested.OnNext();
        }
    }
}
