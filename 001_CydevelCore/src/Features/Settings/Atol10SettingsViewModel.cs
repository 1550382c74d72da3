using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Fiscal.Atol10.Data;
using Fiscal.Data;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Settings
{
	/// <summary>
	/// Настройки драйвера кассы Атол 10.
	/// </summary>
	public sealed class Atol10SettingsViewModel : NotifyObject
	{
		private readonly ICydevelFiscalService _cydevelFiscalService;
		private readonly ISerialPortService _serialPortService;
		/// <summary>
		/// Set only by CreateCommand. CloseCommand and UpdateComPorts read it, so they need a
		/// completed load.
		/// </summary>
		public AtolJsonSettings _atolSettings;
		/// <summary>
		/// Each *FromDriver array matches, element for element, its description array exposed to
		/// the view. A Selected* index therefore points into both at once.
		/// </summary>
		private Atol10SettingsElement[] _atolModelsFromDriver;
		private Atol10SettingsElement[] _atolBaudRatesFromDriver;
		private Atol10SettingsElement[] _atolPortsFromDriver;
		private Atol10SettingsElement[] _atolOfdChannelsFromDriver;
		private Atol10SettingsElement[] _atolBitsFromDriver;
		private Atol10SettingsElement[] _atolStopBitsFromDriver;
		private Atol10SettingsElement[] _atolParitiesFromDriver;
		private Maybe<ProgressBarInfo> _progressBar;

		/// <summary>
		/// Ключ диалога ошибки получения элемента настроек.
		/// </summary>
		private const string _errorGettingAtolSettingsElement = "_errorGettingAtolSettingsElement";

		/// <summary>
		/// Закрыть раздел.
		/// </summary>
		public ViewRequest CloseAtolSettingsRequested { get; } = new ViewRequest();

		/// <summary>
		/// Модели ККТ с драйвера.
		/// </summary>
		private string[] _atolModels;

		/// <summary>
		/// Скорости в бодах с драйвера.
		/// </summary>
		private string[] _atolBaudRates;

		/// <summary>
		/// Порт с драйвера.
		/// </summary>
		private string[] _atolPorts;

		/// <summary>
		/// Каналы связи с ОФД с драйвера.
		/// </summary>
		private string[] _atolOfdChannels;

		/// <summary>
		/// Бит в байте с драйвера.
		/// </summary>
		private string[] _atolBits;

		/// <summary>
		/// Стоп-бит с драйвера.
		/// </summary>
		private string[] _atolStopBits;

		/// <summary>
		/// Четность с драйвера.
		/// </summary>
		private string[] _atolParities;

		/// <summary>
		/// Запрос показа диалога с ошибкой.
		/// </summary>
		public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

		/// <summary>
		/// Модели ККТ.
		/// </summary>
		private int _selectedAtolModel;

		/// <summary>
		/// Скорость обмена по последовательному порту.
		/// </summary>
		private int _selectedAtolBaudRate;

		/// <summary>
		/// Порт подключения.
		/// </summary>
		private int _selectedAtolPort;

		/// <summary>
		/// Канал связи с ОФД.
		/// </summary>
		private int _selectedAtolOfdChannel;

		/// <summary>
		/// Пароль доступа к ресурсам ККМ.
		/// </summary>
		private string _accessPassword;

		/// <summary>
		/// Пароль системного администратора ККМ.
		/// </summary>
		private string _userPassword;

		/// <summary>
		/// Адрес канала USB при прямом обмене по порту USB.
		/// </summary>
		private string _macAddress;

		/// <summary>
		/// IP адрес при работе по Tcp.
		/// </summary>
		private string _ipAddress;

		/// <summary>
		/// IP порт при работе Tcp.
		/// </summary>
		private string _ipPort;

		/// <summary>
		/// Виртуальный порт.
		/// </summary>
		private string _comFile;

		/// <summary>
		/// Индексы выбранных настроек.
		/// </summary>
		private int _selectedBitsInByte;

		/// <summary>
		/// Index into AtolStopBits, exposed through SelectedAtolStopBits.
		/// </summary>
		private int _selectedStopBits;

		/// <summary>
		/// Index into AtolParities, exposed through SelectedAtolParity.
		/// </summary>
		private int _selectedParity;

		/// <summary>
		/// These stay null until StartCommand runs, and the *Visible properties read false until
		/// then.
		/// </summary>
		private ReactiveProperty<bool> _selectComPortVisible;
		private ReactiveProperty<bool> _baudRateVisible;
		private ReactiveProperty<bool> _bitsInByteVisible;
		private ReactiveProperty<bool> _parityVisible;
		private ReactiveProperty<bool> _stopBitsVisible;
		private ReactiveProperty<bool> _ipAddressVisible;
		private ReactiveProperty<bool> _ipPortVisible;
		private ReactiveProperty<bool> _macAddressVisible;

		/// <summary>
		/// Список номеров com-портов.
		/// </summary>
		private int[] _comPorts;

		/// <summary>
		/// Список номеров com-портов и псевдонимов.
		/// </summary>
		private string[] _comPortsDevicesNames;

		/// <summary>
		/// Выбранный com-порт.
		/// </summary>
		private int _selectedComPort;

		/// <summary>
		/// Заголовок раздела.
		/// </summary>
		public string Title => FiscalResources.ConnectionToAtolPrinter;

		/// <summary>
		/// Модель ККТ.
		/// </summary>
		public string KktModelTitle => FiscalResources.KktModel;

		/// <summary>
		/// Порт подключения ККТ.
		/// </summary>
		public string PortTitle => FiscalResources.Port;

		/// <summary>
		/// Выбор com-порта.
		/// </summary>
		public string SelectComPortTitle => FiscalResources.SelectComPort;

		/// <summary>
		/// Пароль доступа к ресурсам ККТ.
		/// </summary>
		public string AccessPasswordTitle => FiscalResources.AccessPassword;

		/// <summary>
		/// Пароль системного администратора ККТ.
		/// </summary>
		public string UserPasswordTitle => FiscalResources.UserPassword;

		/// <summary>
		/// Номер канала связи с ОФД.
		/// </summary>
		public string OfdConnectionTitle => CommonResources.common_ofd_channel;

		/// <summary>
		/// IP-адрес ККТ.
		/// </summary>
		public string IpAddressTitle => FiscalResources.IpAddress;

		/// <summary>
		/// Номер порта ККТ.
		/// </summary>
		public string IpPortTitle => FiscalResources.IpPort;

		/// <summary>
		/// Mac-адрес подключения по USB.
		/// </summary>
		public string MacAddressTitle => FiscalResources.MacAddress;

		/// <summary>
		/// Скорость обмена по последовательному порту.
		/// </summary>
		public string BaudRateTitle => FiscalResources.Speed;

		/// <summary>
		/// Длина числа бит в байте.
		/// </summary>
		public string BitsInByteTitle => FiscalResources.BitsInByte;

		/// <summary>
		/// Бит четности.
		/// </summary>
		public string ParityTitle => FiscalResources.Parity;

		/// <summary>
		/// Число стоп-битов.
		/// </summary>
		public string StopBitsTitle => FiscalResources.StopBits;

		/// <summary>
		/// Видимость выбора com-порта.
		/// </summary>
		public bool SelectComPortVisible => _selectComPortVisible?.Value ?? false;

		/// <summary>
		/// Видимость скорости обмена по последовательному порту ККТ.
		/// </summary>
		public bool BaudRateVisible => _baudRateVisible?.Value ?? false;

		/// <summary>
		/// Видимость длины числа бит в байте.
		/// </summary>
		public bool BitsInByteVisible => _bitsInByteVisible?.Value ?? false;

		/// <summary>
		/// Видимость настроек бита четности.
		/// </summary>
		public bool ParityVisible => _parityVisible?.Value ?? false;

		/// <summary>
		/// Видимость настроек числа стоп-битов.
		/// </summary>
		public bool StopBitsVisible => _stopBitsVisible?.Value ?? false;

		/// <summary>
		/// Видимость настроек IP-адреса ККТ.
		/// </summary>
		public bool IpAddressVisible => _ipAddressVisible?.Value ?? false;

		/// <summary>
		/// Видимость настроек номера порта ККТ.
		/// </summary>
		public bool IpPortVisible => _ipPortVisible?.Value ?? false;

		/// <summary>
		/// Видимость настроек Mac-адреса ККТ.
		/// </summary>
		public bool MacAddressVisible => _macAddressVisible?.Value ?? false;

		/// <summary>
		/// Доступные com-порты.
		/// </summary>
		public string[] ComPorts => _comPorts?.Select(x => "COM" + x).ToArray();

		/// <summary>
		/// Выбранный порт Драйвера ККТ.
		/// </summary>
		public int OfdComPort
		{
			// This is not stored in the view model; reads and writes go straight to the fiscal
			// service.
			get { return _cydevelFiscalService.WindowsAtolEouServiceComPort; }
			set { _cydevelFiscalService.WindowsAtolEouServiceComPort = value; }
		}

		/// <summary>
		/// Список псевдонимов  com-портов.
		/// </summary>
		public string[] ComPortsDevicesNames => _comPortsDevicesNames;

		/// <summary>
		/// Автоматическое отключение Bluetooth.
		/// </summary>
		private bool _autoDisableBluetooth;

		public bool AutoDisableBluetooth
		{
			get { return _autoDisableBluetooth; }
			set { Set(ref _autoDisableBluetooth, value); }
		}

		/// <summary>
		/// Автоматическое включение Bluetooth.
		/// </summary>
		private bool _autoEnableBluetooth;

		public bool AutoEnableBluetooth
		{
			get { return _autoEnableBluetooth; }
			set { Set(ref _autoEnableBluetooth, value); }
		}

		/// <summary>
		/// COM-порт.
		/// </summary>
		public int SelectedComPort
		{
			get { return _selectedComPort; }
			set { Set(ref _selectedComPort, value); }
		}

		/// <summary>
		/// Модели ККТ.
		/// </summary>
		public string[] AtolModels
		{
			get { return _atolModels; }
			set { Set(ref _atolModels, value); }
		}

		/// <summary>
		/// Скорости в бодах с драйвера.
		/// </summary>
		public string[] AtolBaudRates
		{
			get { return _atolBaudRates; }
			set { Set(ref _atolBaudRates, value); }
		}

		/// <summary>
		/// Порт с драйвера.
		/// </summary>
		public string[] AtolPorts
		{
			get { return _atolPorts; }
			set { Set(ref _atolPorts, value); }
		}

		/// <summary>
		/// Каналы связи с ОФД с драйвера.
		/// </summary>
		public string[] AtolOfdChannels
		{
			get { return _atolOfdChannels; }
			set { Set(ref _atolOfdChannels, value); }
		}

		/// <summary>
		/// Бит в байте с драйвера.
		/// </summary>
		public string[] AtolBits
		{
			get { return _atolBits; }
			set { Set(ref _atolBits, value); }
		}

		/// <summary>
		/// Стоп-бит с драйвера.
		/// </summary>
		public string[] AtolStopBits
		{
			get { return _atolStopBits; }
			set { Set(ref _atolStopBits, value); }
		}

		/// <summary>
		/// Четность с драйвера.
		/// </summary>
		public string[] AtolParities
		{
			get { return _atolParities; }
			set { Set(ref _atolParities, value); }
		}

		/// <summary>
		/// Индекс выбранного значения модели из <see cref="AtolModels"/>.
		/// </summary>
		public int SelectedAtolModel
		{
			get { return _selectedAtolModel; }
			set { Set(ref _selectedAtolModel, value); }
		}

		/// <summary>
		/// Индекс выбранного значения скорости обмена по последовательному порту из <see cref="AtolBaudRates"/>.
		/// </summary>
		public int SelectedAtolBaudRate
		{
			get { return _selectedAtolBaudRate; }
			set { Set(ref _selectedAtolBaudRate, value); }
		}

		/// <summary>
		/// Индекс выбранного значения порта подключения из <see cref="AtolPorts"/>.
		/// </summary>
		public int SelectedAtolPort
		{
			get { return _selectedAtolPort; }
			set { Set(ref _selectedAtolPort, value); }
		}

		/// <summary>
		/// Индекс выбранного значения канала связи с ОФД из <see cref="AtolOfdChannels"/>.
		/// </summary>
		public int SelectedAtolOfdChannel
		{
			get { return _selectedAtolOfdChannel; }
			set { Set(ref _selectedAtolOfdChannel, value); }
		}

		/// <summary>
		/// Индекс выбранного значения длины числа бит в байте из <see cref="AtolBits"/>.
		/// </summary>
		public int SelectedAtolBits
		{
			get { return _selectedBitsInByte; }
			set { Set(ref _selectedBitsInByte, value); }
		}

		/// <summary>
		/// Индекс выбранного значения числа стоп-битов из <see cref="AtolStopBits"/>.
		/// </summary>
		public int SelectedAtolStopBits
		{
			get { return _selectedStopBits; }
			set { Set(ref _selectedStopBits, value); }
		}

		/// <summary>
		/// Индекс выбранного значения бита четности из <see cref="AtolParities"/>.
		/// </summary>
		public int SelectedAtolParity
		{
			get { return _selectedParity; }
			set { Set(ref _selectedParity, value); }
		}

		/// <summary>
		/// Пароль доступа к ресурсам ККМ.
		/// </summary>
		public string AccessPassword
		{
			get { return _accessPassword; }
			set { Set(ref _accessPassword, value); }
		}

		/// <summary>
		/// Пароль системного администратора ККМ.
		/// </summary>
		public string UserPassword
		{
			get { return _userPassword; }
			set { Set(ref _userPassword, value); }
		}

		/// <summary>
		/// Адрес канала USB при прямом обмене по порту USB.
		/// </summary>
		public string MacAddress
		{
			get { return _macAddress; }
			set { Set(ref _macAddress, value); }
		}

		/// <summary>
		/// IP адрес при работе по Tcp.
		/// </summary>
		public string IpAddress
		{
			get { return _ipAddress; }
			set { Set(ref _ipAddress, value); }
		}

		/// <summary>
		/// IP порт при работе Tcp.
		/// </summary>
		public string IpPort
		{
			get { return _ipPort; }
			set { Set(ref _ipPort, value); }
		}

		/// <summary>
		/// Виртуальный порт.
		/// </summary>
		public string ComFile
		{
			get { return _comFile; }
			set { Set(ref _comFile, value); }
		}

		/// <summary>
		/// Прогрессбар.
		/// </summary>
		public Maybe<ProgressBarInfo> ProgressBar
		{
			get { return _progressBar; }
			set { Set(ref _progressBar, value); }
		}

		/// <summary>
		/// Создание VM настроек ККТ.
		/// </summary>
		/// <param name="cydevelFiscalService">Сервис фискальных операций ККМ.</param>
		/// <param name="serialPortService">Сервис для работы с последовательными портами.</param>
		public Atol10SettingsViewModel(ICydevelFiscalService cydevelFiscalService, ISerialPortService serialPortService)
		{
			// Both services are required, so a missing one fails at construction rather than on
			// first use.
			_cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
			_serialPortService = serialPortService ?? throw new ArgumentNullException(nameof(serialPortService));
		}

		/// <summary>
		/// Создание окна.
		/// </summary>
		public async void CreateCommand()
		{
			// Block shows the full-screen loading bar on entry and clears it when disposed, so the
			// bar is also removed on each early return below.
			using (new Block(() => { ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.FullScreen); }, () => { ProgressBar = null; }))
			{
				// Every later step reads _atolSettings, so the saved JSON must be deserialized
				// before any driver list is matched against it. If the stored settings are empty
				// or not valid JSON, the Model lookup below cannot run.
				_atolSettings = JsonConvert.DeserializeObject<AtolJsonSettings>(_cydevelFiscalService.Atol10ConnectSettings);

				// ConfigureAwait(false) means the code after each await, including the property
				// setters that raise change notifications, may run off the thread that called
				// CreateCommand.
				var atolModels = await _cydevelFiscalService.GetAtol10Models().ConfigureAwait(false);
				// Any failed driver query shows the error dialog and stops loading. The lists
				// after it stay unset and the saved text fields are not copied. The string passed
				// in names which list failed.
				if (atolModels.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "models")));
					return;
				}

				_atolModelsFromDriver = atolModels.Value;
				AtolModels = _atolModelsFromDriver.Select(t => t.Description).ToArray();

				// The saved key is looked up among the driver's keys. If it is no longer offered,
				// the first entry (index 0) is selected instead of failing. Model and BaudRate
				// keys are compared as strings.
				var atolModelIndex = Array.FindIndex(_atolModelsFromDriver.Select(t => t.Key).ToArray(), t => t == _atolSettings.Model);
				SelectedAtolModel = atolModelIndex >= 0 ? atolModelIndex : 0;

				var atolBaudRates = await _cydevelFiscalService.GetAtol10BaudRates().ConfigureAwait(false);
				if (atolBaudRates.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "baudRates")));
					return;
				}

				_atolBaudRatesFromDriver = atolBaudRates.Value;
				AtolBaudRates = _atolBaudRatesFromDriver.Select(t => t.Description).ToArray();

				var atolBaudIndex = Array.FindIndex(_atolBaudRatesFromDriver.Select(t => t.Key).ToArray(), t => t == _atolSettings.BaudRate);
				SelectedAtolBaudRate = atolBaudIndex >= 0 ? atolBaudIndex : 0;

				var atolPorts = await _cydevelFiscalService.GetAtol10Ports().ConfigureAwait(false);
				if (atolPorts.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "ports")));
					return;
				}

				_atolPortsFromDriver = atolPorts.Value;
				AtolPorts = _atolPortsFromDriver.Select(t => t.Description).ToArray();

				// Port, OFD channel, bits, stop bits and parity keys are parsed with int.Parse, so
				// each driver key must be a numeric string or loading throws FormatException.
				var atolPortsIndex = Array.FindIndex(_atolPortsFromDriver.Select(t => t.Key).ToArray(), t => int.Parse(t) == _atolSettings.Port);
				SelectedAtolPort = atolPortsIndex >= 0 ? atolPortsIndex : 0;

				var atolOfdChannels = await _cydevelFiscalService.GetAtol10OfdChannels().ConfigureAwait(false);
				if (atolOfdChannels.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "ofdChannels")));
					return;
				}

				_atolOfdChannelsFromDriver = atolOfdChannels.Value;
				AtolOfdChannels = _atolOfdChannelsFromDriver.Select(t => t.Description).ToArray();

				var atolOfdChannelsIndex = Array.FindIndex(_atolOfdChannelsFromDriver.Select(t => t.Key).ToArray(), t => int.Parse(t) == _atolSettings.OfdChannel);
				SelectedAtolOfdChannel = atolOfdChannelsIndex >= 0 ? atolOfdChannelsIndex : 0;

				var atolBits = await _cydevelFiscalService.GetAtol10Bits().ConfigureAwait(false);
				if (atolBits.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "bitsInByte")));
					return;
				}

				_atolBitsFromDriver = atolBits.Value;
				AtolBits = _atolBitsFromDriver.Select(t => t.Description).ToArray();

				var bitsIndex = Array.FindIndex(_atolBitsFromDriver.Select(t => t.Key).ToArray(), t => int.Parse(t) == _atolSettings.Bits);
				SelectedAtolBits = bitsIndex >= 0 ? bitsIndex : 0;

				var atolStopBits = await _cydevelFiscalService.GetAtol10StopBits().ConfigureAwait(false);
				if (atolStopBits.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "stopBits")));
					return;
				}

				_atolStopBitsFromDriver = atolStopBits.Value;
				AtolStopBits = _atolStopBitsFromDriver.Select(t => t.Description).ToArray();

				var atolStopBitsIndex = Array.FindIndex(_atolStopBitsFromDriver.Select(t => t.Key).ToArray(), t => int.Parse(t) == _atolSettings.StopBits);
				SelectedAtolStopBits = atolStopBitsIndex >= 0 ? atolStopBitsIndex : 0;

				var atolParities = await _cydevelFiscalService.GetAtol10Parities().ConfigureAwait(false);
				if (atolParities.Failure)
				{
					ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_errorGettingAtolSettingsElement, string.Format(CommonResources.error_getting_atol_settings_element, "parities")));
					return;
				}

				_atolParitiesFromDriver = atolParities.Value;
				AtolParities = _atolParitiesFromDriver.Select(t => t.Description).ToArray();

				var atolParitiesIndex = Array.FindIndex(_atolParitiesFromDriver.Select(t => t.Key).ToArray(), t => int.Parse(t) == _atolSettings.Parity);
				SelectedAtolParity = atolParitiesIndex >= 0 ? atolParitiesIndex : 0;

				AccessPassword = _atolSettings.AccessPassword;
				UserPassword = _atolSettings.UserPassword;
				MacAddress = _atolSettings.MACAddress;
				IpAddress = _atolSettings.IPAddress;
				IpPort = _atolSettings.IPPort;
				ComFile = _atolSettings.ComFile;
				AutoEnableBluetooth = _atolSettings.AutoEnableBluetooth;
				AutoDisableBluetooth = _atolSettings.AutoDisableBluetooth;
				UpdateComPorts();
				OnPropertyChanged(nameof(CreateCommand));
			}
		}

		/// <summary>
		/// Обновить данные COM-портов.
		/// </summary>
		private void UpdateComPorts()
		{
			var portsDictionary = _serialPortService.GetAvailablePortsWpf();
			_comPorts = portsDictionary.Select(t => t.Key).ToArray();

			// A port with no alias (blank value) is labelled "COM" plus its number, so names stay
			// parallel to _comPorts.
			_comPortsDevicesNames = portsDictionary.Select(t => string.IsNullOrWhiteSpace(t.Value) ? $"COM{t.Key}" : t.Value).ToArray();

			// Index 0 of the driver's port list is treated as the serial connection, the same
			// index that shows the COM-port fields. A numeric ComFile that is not among the
			// currently available ports is appended so the saved choice still appears. For
			// example, with ports {1, 3} and ComFile "5", the list becomes {1, 3, 5}, the names
			// gain "COM5", and SelectedComPort becomes 2.
			if (SelectedAtolPort == 0 && int.TryParse(_atolSettings.ComFile, out var _))
			{
				if (!_comPorts.Contains(int.Parse(_atolSettings.ComFile)))
				{
					_comPorts = _comPorts.Concat(new[] {int.Parse(_atolSettings.ComFile)}).ToArray();
					_comPortsDevicesNames = _comPortsDevicesNames.Concat(new[] {"COM" + _atolSettings.ComFile}).ToArray();
				}

				// SelectedComPort is an index into _comPorts, not a port number.
				SelectedComPort = Array.IndexOf(_comPorts, int.Parse(_atolSettings.ComFile));
			}
			
			// Raised even when the index did not change, so the view rereads it after the port
			// lists were rebuilt.
			OnPropertyChanged(nameof(SelectedComPort));
		}

		/// <summary>
		/// Закрыть.
		/// </summary>
		public void CloseCommand()
		{
			// Loading did not complete, so there is nothing consistent to save.
			if (_atolParitiesFromDriver == null)
			{
				CloseAtolSettingsRequested.OnNext();
				return;
			}

			// Each selected index is mapped back to the driver key at the same position, and that
			// key is what gets saved. Every list must have loaded in CreateCommand, and every
			// index must be within its array.
			var atol10JsonSettings = new AtolJsonSettings
			{
				AccessPassword = AccessPassword,
				AutoDisableBluetooth = AutoDisableBluetooth,
				AutoEnableBluetooth = AutoEnableBluetooth,
				BaudRate = _atolBaudRatesFromDriver.Select(t => t.Key).ToArray()[_selectedAtolBaudRate],
				Bits = _atolBitsFromDriver.Select(t => int.Parse(t.Key)).ToArray()[_selectedBitsInByte],
				ComFile = SelectedAtolPort == 0 && _comPorts != null && SelectedComPort >= 0 && SelectedComPort < _comPorts.Length ? _comPorts[SelectedComPort].ToString() : ComFile,
				IPAddress = IpAddress,
				IPPort = IpPort,
				LibraryPath = _atolSettings.LibraryPath,
				MACAddress = MacAddress,
				Model = _atolModelsFromDriver.Select(t => t.Key).ToArray()[_selectedAtolModel],
				OfdChannel = _atolOfdChannelsFromDriver.Select(t => int.Parse(t.Key)).ToArray()[_selectedAtolOfdChannel],
				Parity = _atolParitiesFromDriver.Select(t => int.Parse(t.Key)).ToArray()[_selectedParity],
				Port = _atolPortsFromDriver.Select(t => int.Parse(t.Key)).ToArray()[_selectedAtolPort],
				StopBits = _atolStopBitsFromDriver.Select(t => int.Parse(t.Key)).ToArray()[_selectedStopBits],
				UsbDevicePath = _atolSettings.UsbDevicePath,
				UserPassword = UserPassword
			};
			
			// The whole settings object is replaced with the new JSON; fields not set above are
			// written with their defaults.
			_cydevelFiscalService.Atol10ConnectSettings = JsonConvert.SerializeObject(atol10JsonSettings);
			CloseAtolSettingsRequested.OnNext();
		}

		/// <summary>
		/// Начало работы.
		/// </summary>
		public void StartCommand()
		{
			// Visibility depends on the position in the driver's port list: 0 shows the serial
			// fields, 2 shows the IP address and port, and 3 shows the MAC address. If the driver
			// changes the order of its port list, different fields are shown.
			_selectComPortVisible = CreateReactiveProperty(nameof(SelectComPortVisible), () => SelectedAtolPort == 0, nameof(SelectedAtolPort));

			_baudRateVisible = CreateReactiveProperty(nameof(BaudRateVisible), () => SelectedAtolPort == 0, nameof(SelectedAtolPort));

			_bitsInByteVisible = CreateReactiveProperty(nameof(BitsInByteVisible), () => SelectedAtolPort == 0, nameof(SelectedAtolPort));

			_parityVisible = CreateReactiveProperty(nameof(ParityVisible), () => SelectedAtolPort == 0, nameof(SelectedAtolPort));

			_stopBitsVisible = CreateReactiveProperty(nameof(StopBitsVisible), () => SelectedAtolPort == 0, nameof(SelectedAtolPort));

			_ipAddressVisible = CreateReactiveProperty(nameof(IpAddressVisible), () => SelectedAtolPort == 2, nameof(SelectedAtolPort));

			_ipPortVisible = CreateReactiveProperty(nameof(IpPortVisible), () => SelectedAtolPort == 2, nameof(SelectedAtolPort));

			_macAddressVisible = CreateReactiveProperty(nameof(MacAddressVisible), () => SelectedAtolPort == 3, nameof(SelectedAtolPort));

			// Raised once so a view that is already bound reads the initial values; after this,
			// the reactive properties update when SelectedAtolPort changes.
			OnPropertyChanged(nameof(SelectComPortVisible));
			OnPropertyChanged(nameof(BaudRateVisible));
			OnPropertyChanged(nameof(BitsInByteVisible));
			OnPropertyChanged(nameof(ParityVisible));
			OnPropertyChanged(nameof(StopBitsVisible));
			OnPropertyChanged(nameof(IpAddressVisible));
			OnPropertyChanged(nameof(IpPortVisible));
			OnPropertyChanged(nameof(MacAddressVisible));
		}

		/// <summary>
		/// Конец работы.
		/// </summary>
		public void StopCommand()
		{
		}
	}
}
