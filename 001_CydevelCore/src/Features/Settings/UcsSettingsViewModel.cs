/*
 * Edits the pinpad part of the settings held by IApplicationSettingsService. CreateCommand copies
 * the stored values into the selection fields, StartCommand rebuilds the port list while holding
 * on to the chosen port number, and StopCommand reloads from storage. ApplySettings writes the
 * fields back and asks the view for a confirmation dialog. The port numbers and their display
 * names are two parallel arrays that UpdateComPorts rebuilds together, and SelectedComPort indexes
 * both. The check count and cut mode are kept as integer positions that are cast to and from their
 * enums.
 */
using System;
using System.Linq;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Settings of the UCS pinpad: its COM port, how many slips it prints and how a slip copy is
    /// separated. Nothing is saved until ApplySettings.
    /// </summary>
    public sealed class UcsSettingsViewModel : NotifyObject
    {
        /// <summary>
        /// Tag sent with the confirmation dialog that ApplySettings raises.
        /// </summary>
        private const string _settingsSavedDialogTag = "_settingsSavedDialogTag";

        private readonly IApplicationSettingsService _applicationSettingsService;
        private readonly ISerialPortService _serialPortService;
        /// <summary>
        /// Parallel to _comPortsDevicesNames: position i in both describes the same port, and both
        /// stay empty until UpdateComPorts runs.
        /// </summary>
        private int[] _comPorts = new int[0];
        private string[] _comPortsDevicesNames = new string[0];
        private int _selectedComPort = -1;
        /// <summary>
        /// Position in PinpadChecksCounts that is cast straight to UcsPinpadChecksCount, so the
        /// string order has to match the enum values.
        /// </summary>
        private int _selectedPinpadChecksCount;
        private int _selectedWayToCutCheckCopyIndex;
        private bool _printBankCheckCopy;

        public UcsSettingsViewModel(IApplicationSettingsService applicationSettingsService, ISerialPortService serialPortService)
        {
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            _serialPortService = serialPortService ?? throw new ArgumentNullException(nameof(serialPortService));
        }

        public ViewRequest CloseRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// Indexed by SelectedPinpadChecksCount; entry order must line up with UcsPinpadChecksCount
        /// because the index is cast to it.
        /// </summary>
        public string[] PinpadChecksCounts { get; } = { FiscalResources.sberbank_one_check, FiscalResources.sberbank_two_checks };

        /// <summary>
        /// Same order as UcsWayToCutCheckCopy.
        /// </summary>
        public string[] WaysToCutCheckCopy { get; } = { FiscalResources.sberbank_none_cut, FiscalResources.sberbank_knife_cut, FiscalResources.sberbank_delay_cut };

        public string SelectComPortTitle => FiscalResources.SelectComPort;

        public string ChecksCountTitle => CommonResources.sberbank_checks_amount;

        public string WayToCutChecksTitle => CommonResources.sberbank_cutter_mode;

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

        public int SelectedPinpadChecksCount
        {
            get => _selectedPinpadChecksCount;
            set => Set(ref _selectedPinpadChecksCount, value);
        }

        public int SelectedWayToCutCheckCopyIndex
        {
            get => _selectedWayToCutCheckCopyIndex;
            set => Set(ref _selectedWayToCutCheckCopyIndex, value);
        }

        public bool PrintBankCheckCopy
        {
            get => _printBankCheckCopy;
            set => Set(ref _printBankCheckCopy, value);
        }

        /// <summary>
        /// Reads the saved settings and the ports there are now.
        /// </summary>
        public void CreateCommand()
        {
            // With nothing stored, a new UcsSettings gives zero values: port 0 (none), and index 0
            // for the check count and the cut mode.
            var settings = _applicationSettingsService.UcsSettings ?? new UcsSettings();
            // The saved port number is turned into an index into the freshly built list before the
            // other fields are set.
            UpdateComPorts(settings.ComPort);
            SelectedPinpadChecksCount = (int)settings.PinpadChecksCount;
            SelectedWayToCutCheckCopyIndex = (int)settings.WayToCutCheckCopy;
            PrintBankCheckCopy = settings.PrintBankCheckCopy;
        }

        /// <summary>
        /// Looks for ports again, keeping the chosen one.
        /// </summary>
        public void StartCommand()
            => UpdateComPorts(SelectedComPort >= 0 && SelectedComPort < _comPorts.Length ? _comPorts[SelectedComPort] : 0);

        /// <summary>
        /// Drops the choices that were not applied.
        /// </summary>
        public void StopCommand() => CreateCommand();

        public void CloseCommand() => CloseRequested.OnNext();

        /// <summary>
        /// Starts from the stored object, so TerminalModel, ConnectionType, IpAddress and IpPort
        /// keep whatever it held; only the four fields this screen edits are overwritten.
        /// </summary>
        public void ApplySettings()
        {
            var settings = _applicationSettingsService.UcsSettings ?? new UcsSettings();
            // An index outside the list, such as -1 when nothing is chosen or the list is empty,
            // saves port 0.
            settings.ComPort = SelectedComPort >= 0 && SelectedComPort < _comPorts.Length ? _comPorts[SelectedComPort] : 0;
            settings.PinpadChecksCount = (UcsPinpadChecksCount)SelectedPinpadChecksCount;
            settings.WayToCutCheckCopy = (UcsWayToCutCheckCopy)SelectedWayToCutCheckCopyIndex;
            settings.PrintBankCheckCopy = PrintBankCheckCopy;
            _applicationSettingsService.UcsSettings = settings;

            // The dialog is requested only after the settings assignment has returned.
            ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_settingsSavedDialogTag, CommonResources.acquiring_settings_saved_success));
        }

        /// <summary>
        /// A saved port that is not connected now is still offered, so the choice stays visible.
        /// </summary>
        private void UpdateComPorts(int selectedPort)
        {
            // Each item's Key is the port number and its Value a device description; a blank
            // description is shown as COM plus the number, e.g. key 4 with no name becomes COM4.
            var ports = _serialPortService.GetAvailablePortsWpf();
            _comPorts = ports.Select(t => t.Key).ToArray();
            _comPortsDevicesNames = ports.Select(t => string.IsNullOrWhiteSpace(t.Value) ? $"COM{t.Key}" : t.Value).ToArray();
            // Example: ports 1 and 3 are found and the saved port is 5, giving ComPorts [1, 3, 5]
            // with COM5 as the last name; a saved 0 adds nothing.
            if (selectedPort > 0 && !_comPorts.Contains(selectedPort))
            {
                _comPorts = _comPorts.Concat(new[] { selectedPort }).ToArray();
                _comPortsDevicesNames = _comPortsDevicesNames.Concat(new[] { $"COM{selectedPort}" }).ToArray();
            }

            // Both arrays are replaced, so the bound list is refreshed before the index into it
            // changes.
            OnPropertyChanged(nameof(ComPorts));
            OnPropertyChanged(nameof(ComPortsDevicesNames));
            // Gives -1 when selectedPort is not in the list, e.g. 0 when no port 0 was found,
            // leaving nothing chosen.
            SelectedComPort = Array.IndexOf(_comPorts, selectedPort);
        }
    }
}
