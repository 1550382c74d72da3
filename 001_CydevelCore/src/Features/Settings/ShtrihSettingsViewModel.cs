/*
 * Edits the connection settings of a Shtrih printer. The constructor deserializes the saved
 * settings JSON from the fiscal service and copies the port name into the field for its port type.
 * It turns the enum values into list positions for the selectors and builds visibility flags that
 * follow SelectedPortType. The UI changes only these index and text properties. CloseCommand turns
 * the indices back into enum values, takes the port name that belongs to the chosen port type,
 * saves the serialized settings through the fiscal settings repository and raises CloseRequest.
 * OnSafeInvokeException logs and shows an exception, then closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fiscal;
using Fiscal.Shtrih.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Settings
{
    [SafeInvoke]
    public sealed class ShtrihSettingsViewModel : NotifyObject
    {
        public ViewRequest CloseRequest { get; } = new ViewRequest();

        public ViewRequest SelectBluetoothDeviceRequest { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> DialogRequest { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        private readonly IFiscalSettingsRepository _fiscalSettingsRepository;
        /// <summary>
        /// A position in SerialPortNames, not a COM port number.
        /// </summary>
        private int _selectedSerialPortName;
        private string _bluetoothPortName;
        private string _socketPortName;
        private bool _searchByPortEnabled;
        private bool _searchByBaudRateEnabled;

        private readonly ShtrihSettings _shtrihSettings;

        /// <summary>
        /// PortTypes shows names in this list's order, while SelectedPortType is used as a position
        /// in Enum.GetValues(typeof(PortType)). The two orders have to match for a choice to map to
        /// the right type.
        /// </summary>
        private readonly List<PortTypeArgs> _portTypes = new List<PortTypeArgs>
        {
            new PortTypeArgs(PortType.Serial, FiscalResources.ShtrihPortSerial),
            new PortTypeArgs(PortType.Bluetooth, FiscalResources.ShtrihPortBluetooth),
            new PortTypeArgs(PortType.Socket, FiscalResources.ShtrihPortSocket)
        };
        /// <summary>
        /// Each of these is a position in the matching Enum.GetValues array, not an enum value
        /// itself.
        /// </summary>
        private int _selectedPortType;
        private int _selectedProtocolType;
        private int _selectedBaudRate;
        private readonly ReactiveProperty<bool> _searchByPortVisible;
        private readonly ReactiveProperty<bool> _searchByBaudRateVisible;
        private readonly ReactiveProperty<bool> _baudRateVisible;
        private readonly ReactiveProperty<bool> _serialPortNameVisible;
        private readonly ReactiveProperty<bool> _bluetoothPortNameVisible;
        private readonly ReactiveProperty<bool> _socketPortNameVisible;
        private readonly ISerialPortService _serialPortService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private string[] _serialPortNames;
        private ICydevelFiscalService _cydevelFiscalService;

        public ShtrihSettingsViewModel(
            IFiscalSettingsRepository fiscalSettingsRepository,
            ISerialPortService serialPortService,
            ICydevelFiscalService cydevelFiscalService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService)
        {
            _globalAlertDialogService =
                globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService =
                analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _cydevelFiscalService = cydevelFiscalService;
            _fiscalSettingsRepository =
                fiscalSettingsRepository ?? throw new ArgumentNullException(nameof(fiscalSettingsRepository));
            _serialPortService =
                serialPortService ?? throw new ArgumentNullException(nameof(serialPortService));

            // The settings are read from the fiscal service here, and CloseCommand writes them to
            // the fiscal settings repository.
            _shtrihSettings = JsonConvert.DeserializeObject<ShtrihSettings>(cydevelFiscalService.ShtrihConnectSettings);

            // Only the port-name field for the saved port type is filled. The other two start out
            // null until the user enters them.
            switch (_shtrihSettings.PortType)
            {
                case PortType.Bluetooth:
                    BluetoothPortName = _shtrihSettings.PortName;
                    break;
                case PortType.Serial:
                    UpdateSerialPortNames();
                    break;
                case PortType.Socket:
                    SocketPortName = _shtrihSettings.PortName;
                    break;
                default:
                    // A PortType outside the three handled values stops construction.
                    throw new ArgumentOutOfRangeException("unknown PortType");
            }

            SearchByPortEnabled = _shtrihSettings.SearchByPortEnabled;
            SearchByBaudRateEnabled = _shtrihSettings.SearchByBaudRateEnabled;

            // Array.IndexOf returns -1 when the saved value is not among the enum's values.
            SelectedPortType = Array.IndexOf(Enum.GetValues(typeof(PortType)), _shtrihSettings.PortType);
            SelectedProtocolType = Array.IndexOf(Enum.GetValues(typeof(ProtocolType)), _shtrihSettings.ProtocolType);
            SelectedBaudRate = Array.IndexOf(Enum.GetValues(typeof(BaudRate)), _shtrihSettings.BaudRate);

            // All four serial-only flags use the same test and name SelectedPortType as their
            // source. The socket and Bluetooth flags differ only in the type they compare against.
            _searchByPortVisible =
                CreateReactiveProperty(nameof(SearchByPortVisible),
                    () => (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType) == PortType.Serial,
                    nameof(SelectedPortType));
            _searchByBaudRateVisible =
                CreateReactiveProperty(nameof(SearchByBaudRateVisible),
                    () => (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType) == PortType.Serial,
                    nameof(SelectedPortType));

            _baudRateVisible =
                CreateReactiveProperty(nameof(BaudRateVisible),
                    () => (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType) == PortType.Serial,
                    nameof(SelectedPortType));

            _serialPortNameVisible =
                CreateReactiveProperty(nameof(SerialPortNameVisible),
                    () => (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType) == PortType.Serial,
                    nameof(SelectedPortType));

            _socketPortNameVisible =
                CreateReactiveProperty(nameof(SocketPortNameVisible),
                    () => (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType) == PortType.Socket,
                    nameof(SelectedPortType));

            _bluetoothPortNameVisible =
                CreateReactiveProperty(nameof(BluetoothPortNameVisible),
                    () => (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType) == PortType.Bluetooth,
                    nameof(SelectedPortType));

            // Runs for every port type, so SerialPortNames is filled even when the saved port is
            // Bluetooth or a socket.
            UpdateSerialPortNames();
        }

        /// <summary>
        /// Errors from logging or from showing the dialog are swallowed. The finally block raises
        /// CloseRequest in every case, so the view closes after any reported exception.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception, false);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {
                // ignored
            }
            finally
            {
                CloseRequest.OnNext(null);
            }
        }

        /// <summary>
        /// Builds the COM list from the available port numbers and always includes the saved port.
        /// For example, with a saved "COM7" and available ports 3 and 4, the list becomes COM3,
        /// COM4, COM7 and the selected index is 2. A missing or non-"COM" PortName falls back to
        /// port 1. A "COM" name without a numeric suffix makes int.Parse throw.
        /// </summary>
        private void UpdateSerialPortNames()
        {
            var ports = _serialPortService
                .GetAvailablePortsWpf()
                .Select(t => t.Key).ToArray();

            // Strips the leading "COM" and parses the remainder, so "COM12" gives 12.
            var settingsPortNumber =
                !string.IsNullOrWhiteSpace(_shtrihSettings.PortName) && _shtrihSettings.PortName.StartsWith("COM")
                    ? int.Parse(_shtrihSettings.PortName.Substring(3, _shtrihSettings.PortName.Length - 3))
                    : 1;

            if (!ports.Contains(settingsPortNumber))
            {
                ports = ports.Concat(new[] { settingsPortNumber }).ToArray();
            }

            SerialPortNames = ports.Select(t => $"COM{t}")
                .ToArray();
            SelectedSerialPortName =
                Array.IndexOf(_serialPortNames, $"COM{settingsPortNumber}");
        }

        #region Strings

        public string Title => FiscalResources.ConnectionToShtrihPrinter;

        public string PortNameTitle => FiscalResources.Device;

        public string PortTypeTitle => FiscalResources.Port;

        public string MacAddressTitle => FiscalResources.MacAddress;

        public string SocketPortNameTitle => FiscalResources.IpAddress + ":" +
                                             FiscalResources.IpPort;

        public string SerialPortTitle => FiscalResources.SelectComPort;

        public string ProtocolTypeTitle => FiscalResources.Protocol;

        public string BaudRateTitle => FiscalResources.ComPortSpeed;

        public string SearchByPortTitle => FiscalResources.SearchByComPort;

        public string SearchByBaudRateTitle => FiscalResources.SearchByComPortSpeed;

        public bool SearchByPortVisible => _searchByPortVisible.Value;

        public bool SearchByBaudRateVisible => _searchByBaudRateVisible.Value;

        public bool BaudRateVisible => _baudRateVisible.Value;

        public bool SerialPortNameVisible => _serialPortNameVisible.Value;

        public bool BluetoothPortNameVisible => _bluetoothPortNameVisible.Value;

        public bool SocketPortNameVisible => _socketPortNameVisible.Value;

        #endregion

        #region Port Types

        public string[] PortTypes => _portTypes.Select(t => t.PortTypeName).ToArray();

        public int SelectedPortType
        {
            get => _selectedPortType;
            set
            {
                // Compares the new position with the numeric value of PortType.Serial, and
                // refreshes the COM list only when Set reports that the value changed.
                if (Set(ref _selectedPortType, value) && value == (int)PortType.Serial)
                {
                    UpdateSerialPortNames();
                }
            }
        }

        #endregion

        #region Protocol Types

        public string[] ProtocolTypes => Enum.GetNames(typeof(ProtocolType));

        public int SelectedProtocolType
        {
            get => _selectedProtocolType;
            set => Set(ref _selectedProtocolType, value);
        }

        #endregion

        #region Ports

        public string SocketPortName
        {
            get => _socketPortName;
            set => Set(ref _socketPortName, value);
        }

        public string BluetoothPortName
        {
            get => _bluetoothPortName;
            set => Set(ref _bluetoothPortName, value);
        }

        public int SelectedSerialPortName
        {
            get => _selectedSerialPortName;
            set => Set(ref _selectedSerialPortName, value);
        }

        public string[] SerialPortNames
        {
            get => _serialPortNames;
            private set => Set(ref _serialPortNames, value);
        }

        #endregion

        #region Baud Rates

        /// <summary>
        /// Shows each BaudRate member's numeric value as text, in the order that SelectedBaudRate
        /// indexes.
        /// </summary>
        public string[] BaudRates => Enum.GetValues(typeof(BaudRate))
            .Cast<BaudRate>()
            .Select(t => ((int)t).ToString())
            .ToArray();

        public int SelectedBaudRate
        {
            get => _selectedBaudRate;
            set => Set(ref _selectedBaudRate, value);
        }

        #endregion

        #region SearchBy

        public bool SearchByPortEnabled
        {
            get => _searchByPortEnabled;
            set => Set(ref _searchByPortEnabled, value);
        }

        public bool SearchByBaudRateEnabled
        {
            get => _searchByBaudRateEnabled;
            set => Set(ref _searchByBaudRateEnabled, value);
        }

        #endregion

        #region Request results

        /// <summary>
        /// A cancelled selection leaves the previous Bluetooth name in place.
        /// </summary>
        public void SelectBluetoothDeviceRequestResult(bool cancelled, string portName)
        {
            if (!cancelled)
            {
                BluetoothPortName = portName;
            }
        }

        public void DialogRequestResult(string tag)
        {
        }

        #endregion

        #region Commands

        /// <summary>
        /// Copies every edited value back into the deserialized settings object before it is
        /// serialized, so any field the view does not edit keeps its loaded value.
        /// </summary>
        public void CloseCommand()
        {
            _shtrihSettings.SearchByPortEnabled = SearchByPortEnabled;
            _shtrihSettings.SearchByBaudRateEnabled = SearchByBaudRateEnabled;
            _shtrihSettings.PortType = (PortType)Enum.GetValues(typeof(PortType)).GetValue(SelectedPortType);
            _shtrihSettings.ProtocolType =
                (ProtocolType)Enum.GetValues(typeof(ProtocolType)).GetValue(SelectedProtocolType);
            _shtrihSettings.BaudRate = (BaudRate)Enum.GetValues(typeof(BaudRate)).GetValue(SelectedBaudRate);
            // Only the name field for the chosen port type is saved. A name typed for a different
            // type is discarded.
            switch (_shtrihSettings.PortType)
            {
                case PortType.Bluetooth:
                    _shtrihSettings.PortName = BluetoothPortName;
                    break;
                case PortType.Serial:
                    // Looks up the selected COM name by its index in the list that
                    // UpdateSerialPortNames built.
                    _shtrihSettings.PortName = SerialPortNames[SelectedSerialPortName];
                    break;
                case PortType.Socket:
                    _shtrihSettings.PortName = SocketPortName;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("unknown PortType");
            }

            // Stored as JSON through the repository, not through the fiscal service the settings
            // were read from.
            _fiscalSettingsRepository.ShtrihConnectSettings = JsonConvert.SerializeObject(_shtrihSettings);

            // Closes the view only after the settings have been stored.
            CloseRequest.OnNext(null);
        }

        public void StartCommand()
        {
        }

        public void StopCommand()
        {
        }

        public void CreateCommand()
        {
        }

        public void BluetoothPortNameClickCommand()
        {
            // Asks the view to pick a device. The choice comes back through
            // SelectBluetoothDeviceRequestResult.
            SelectBluetoothDeviceRequest?.OnNext(null);
        }

        #endregion
    }
}
