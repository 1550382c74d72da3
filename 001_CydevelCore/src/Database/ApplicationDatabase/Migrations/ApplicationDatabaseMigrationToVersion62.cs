/*
 * Converts stored cash-register settings from an XML layout to a JSON layout for the Atol10
 * printer driver, first in the application settings table and then in the fiscal settings JSON
 * file. For each settings row that has XML and is not already on Atol10, AtolXmlSettings reads the
 * named values, the port and OFD values are remapped, and an AtolJsonSettings is serialized into
 * Atol10Settings while the driver is switched to Atol10. The last JSON produced is kept in a local
 * and then written into the fiscal settings file, if that file exists. The constructor hands the
 * version-61 migration to the base constructor.
 */
using Database.Mobile.Sqlite;
using Cydevel.Core.Database.ApplicationDatabase.Migrations;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Xml.Linq;


namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
	/// <summary>
	///     Миграция БД на версию 62: Переносим настройки ККТ из XML (AtolSettings) в Atol10Settings, а также в JSON файле.
	/// </summary>
	public sealed class ApplicationDatabaseMigrationToVersion62 : ApplicationDatabaseMigrationBase
	{
		/// <summary>
		/// Supplies the path of the fiscal settings JSON file that is rewritten after the database
		/// step.
		/// </summary>
		private readonly IAppFileSystemService _appFileSystemService;


		public ApplicationDatabaseMigrationToVersion62(ApplicationDatabaseMigrationToVersion61 migrationToVersion61,
			IAppFileSystemService appFileSystemService)
			: base(migrationToVersion61) => _appFileSystemService = appFileSystemService;

		
		/// <summary>
		/// The database step must run before the file step, because the file step writes the JSON
		/// that the database step leaves in atol10Settings.
		/// </summary>
		protected override void MigrateImpl(SQLite.Net.SQLiteConnection database)
		{
			// Declared outside the lambda so the file step can read it. It stays empty when no
			// conversion builds JSON, and otherwise holds the JSON from whichever conversion ran
			// last.
			var atol10Settings = string.Empty;
			database.ConvertTableEntity<V59Entities.ApplicationSettings, V59Entities.ApplicationSettings>((old, @new) =>
			{
				// Rows already on Atol10, or with blank XML, are left without any change to @new,
				// so a second run does not convert them again.
				if (old.PrinterDriver == V59Entities.PrinterDriver.Atol10 || string.IsNullOrWhiteSpace(old.AtolSettings))
					return;

				// This line is outside the try below, so malformed XML, or a missing required
				// element in the constructor, ends MigrateImpl with that exception.
				var settingsXml = new AtolXmlSettings(XDocument.Parse(old.AtolSettings));

				// Parity, StopBits, BitsInByte and BaudRate call int.Parse on every read, so a
				// non-numeric value throws here.
				var port = settingsXml.Port;
				var userPassword = settingsXml.UserPassword;
				var ofdConnection = settingsXml.OfdConnection;
				var parity = settingsXml.Parity;
				var stopBits = settingsXml.StopBits;
				var macAddress = settingsXml.MacAddress;
				var ipAddress = settingsXml.IpAddress;
				var ipPort = settingsXml.IpPort;
				var bitsInByte = settingsXml.BitsInByte;
				var baudRate = settingsXml.BaudRate;
				var ttySuffix = settingsXml.TtySuffix;

				var selectedPortNumber = 1;
				// A numeric Port value is used as is. Otherwise only the named
				// connection types below change it, and an unknown name stays at 1.
				if (int.TryParse(port, out var portNumber))
					selectedPortNumber = portNumber;
				else
				{
					// Example: "TCPIP" and "UDPIP" both give 2, "5" gives 5 through TryParse
					// above, and an unlisted name such as "COM" keeps 1.
					switch (port)
					{
						case "TTY":
							selectedPortNumber = 0;
							break;
						case "USB":
							selectedPortNumber = 1;
							break;
						case "TCPIP":
						case "UDPIP":
							selectedPortNumber = 2;
							break;
						case "BLUETOOTH":
							selectedPortNumber = 3;
							break;
					}
				}
				// Model is always the string "500". LibraryPath and UsbDevicePath are never set,
				// so they serialize as null under Json.NET's default settings.
				var atolSettings = new AtolJsonSettings
				{
					AccessPassword = settingsXml.AccessPassword,
					AutoDisableBluetooth = false,
					AutoEnableBluetooth = true,
					BaudRate = baudRate.ToString(),
					Bits = bitsInByte,
					Model = 500.ToString(),
					IPAddress = ipAddress,
					IPPort = ipPort,
					MACAddress = macAddress,
					Port = selectedPortNumber,
					UserPassword = userPassword,
					Parity = parity,
					StopBits = stopBits,
					OfdChannel = ofdConnection == "PROTO" ? 2 : 0,
					ComFile = string.IsNullOrWhiteSpace(ttySuffix) ? string.Empty : ttySuffix.Contains("/dev/") ? ttySuffix : "/dev/" + ttySuffix
				};
				atol10Settings = JsonConvert.SerializeObject(atolSettings);

				@new.Atol10Settings = atol10Settings;
				// Switching the driver is what makes the guard above skip this row on a later run.
				@new.PrinterDriver = V59Entities.PrinterDriver.Atol10;
			});

			// The empty catch discards any exception from the file step, so a missing directory,
			// an I/O error or bad JSON does not fail the migration.
			try
			{
				var fiscalSettingsFilePath = _appFileSystemService.FiscalSettingsFilePath.ToString();

				// With no fiscal settings file there is nothing to rewrite, and the migration ends
				// here.
				if (!System.IO.File.Exists(fiscalSettingsFilePath))
					return;

				var oldSettings = JsonConvert.DeserializeObject<V59Entities.CommonFiscalSettings>(System.IO.File.ReadAllText(fiscalSettingsFilePath));
				// Every listed property is copied from the old object; only Atol10Settings takes
				// the value built in the database step.
				var newSettings = new V59Entities.CommonFiscalSettings
				{
					AtolSettings = oldSettings.AtolSettings,
					FfdVersion = oldSettings.FfdVersion,
					CheckPrintingEnabled = oldSettings.CheckPrintingEnabled,
					ClicheSerialized = oldSettings.ClicheSerialized,
					OfdComPortNumber = oldSettings.OfdComPortNumber,
					PrinterDriver = oldSettings.PrinterDriver,
					SberbankPaymentOn = oldSettings.SberbankPaymentOn,
					SberbankSettingsSerialized = oldSettings.SberbankSettingsSerialized,
					TaxNumber = oldSettings.TaxNumber,
					UcsPaymentOn = oldSettings.UcsPaymentOn,
					UcsSettingsSerialized = oldSettings.UcsSettingsSerialized,
					PrintBarcodesOnCheck = oldSettings.PrintBarcodesOnCheck,
					PhoneTabletModeOn = oldSettings.PhoneTabletModeOn,
					Atol10Settings = atol10Settings
				};
				// The file is overwritten in place with the new serialized object.
				System.IO.File.WriteAllText(fiscalSettingsFilePath, JsonConvert.SerializeObject(newSettings));
			}
			catch { }
		}

		/// <summary>
		/// Reads settings from the direct child elements of the XML root, matching each element by
		/// its "name" attribute rather than by element name.
		/// </summary>
		private class AtolXmlSettings
		{
			/// <summary>
			/// Public, and changed by the constructor when missing optional elements are added to
			/// the root.
			/// </summary>
			public XDocument SettingsXml;
			private readonly XElement _ttySuffix;
			private readonly XElement _model;
			private readonly XElement _protocol;
			private readonly XElement _port;
			private readonly XElement _accessPassword;
			private readonly XElement _userPassword;
			private readonly XElement _ofdConnection;
			private readonly XElement _parity;
			private readonly XElement _stopBits;
			private readonly XElement _macAddress;
			private readonly XElement _ipAddress;
			private readonly XElement _ipPort;
			private readonly XElement _bitsInByte;
			private readonly XElement _baudRate;
			private readonly XElement _pId;
			private readonly XElement _vId;
			private readonly XElement _deviceName;
			
			/// <summary>
			/// Required elements are looked up with First, which throws InvalidOperationException
			/// when one is missing. A child element with no "name" attribute makes
			/// Attribute("name") return null and the lookup throw NullReferenceException.
			/// </summary>
			public AtolXmlSettings(XDocument settings)
			{
				this.SettingsXml = settings;

				this._model = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Model");
				this._protocol = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Protocol");
				this._port = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Port");
				this._accessPassword = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "AccessPassword");
				this._userPassword = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "UserPassword");
				this._ofdConnection = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "OfdPort");
				this._parity = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Parity");
				this._stopBits = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "StopBits");
				this._macAddress = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "MACAddress");
				this._ipAddress = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "IPAddress");
				this._ipPort = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "IPPort");
				this._bitsInByte = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Bits");
				this._baudRate = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "BaudRate");
				this._deviceName = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "DeviceName");
				// Pid, Vid and TTYSuffix are optional; FirstOrDefault returns null when they are
				// absent, and they are filled in below.
				this._pId = this.SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "Pid");
				this._vId = this.SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "Vid");
				this._ttySuffix = this.SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "TTYSuffix");
				// A missing element is created as <value name="…"> with empty content and appended
				// to the root, so its getter returns an empty string.
				if (this._ttySuffix == null)
				{
					this._ttySuffix = new XElement("value", string.Empty);
					this._ttySuffix.SetAttributeValue("name", "TTYSuffix");
					this.SettingsXml.Root.Add(this._ttySuffix);
				}

				if (this._pId == null)
				{
					this._pId = new XElement("value", string.Empty);
					this._pId.SetAttributeValue("name", "Pid");
					this.SettingsXml.Root.Add(this._pId);
				}

				if (this._vId == null)
				{
					this._vId = new XElement("value", string.Empty);
					this._vId.SetAttributeValue("name", "Vid");
					this.SettingsXml.Root.Add(this._vId);
				}

				// Looks each of the three up again by name; First returns the earliest match,
				// which is the existing element or the one just added.
				this._ttySuffix = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "TTYSuffix");
				this._pId = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Pid");
				this._vId = this.SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Vid");
			}

			/// <summary>
			///     Модель устройства.
			/// </summary>
			public int Model => int.Parse(this._model.Value);

			/// <summary>
			///     Тип соединения.
			/// </summary>
			public int Protocol => int.Parse(this._protocol.Value);

			/// <summary>
			///     Тип устройства. 0 - терминал (COM-порт), 1 - USB, 2 - Ethernet, 3 - Bluetooth.
			/// </summary>
			public string Port => this._port.Value;

			/// <summary>
			///     Пароль доступа к устройству.
			/// </summary>
			public string AccessPassword => this._accessPassword.Value;

			/// <summary>
			///     Пароль аторизации системного администратора.
			/// </summary>
			public string UserPassword => this._userPassword.Value;

			/// <summary>
			///     Подключение к ОФД.
			/// </summary>
			public string OfdConnection => this._ofdConnection.Value;

			/// <summary>
			///     Контроль четности. 0 - нет, 1 - контрольный разряд не анализируется, 2 - четность, 3 - нечетность.
			/// </summary>
			public int Parity => int.Parse(this._parity.Value);

			/// <summary>
			///     Количество стоповых битов в байте.
			/// </summary>
			public int StopBits => int.Parse(this._stopBits.Value);

			/// <summary>
			///     MAC-адрес.
			/// </summary>
			public string MacAddress => this._macAddress.Value;

			/// <summary>
			///     IP-адрес.
			/// </summary>
			public string IpAddress => this._ipAddress.Value;

			/// <summary>
			///     IP-порт.
			/// </summary>
			public string IpPort => this._ipPort.Value;

			/// <summary>
			///     Уточняет длину информационного слова в битовом интерфейсе входа/выхода.
			/// </summary>
			public int BitsInByte => int.Parse(this._bitsInByte.Value);

			/// <summary>
			///     Выбор последовательных интерфейсов.
			/// </summary>
			public int BaudRate => int.Parse(this._baudRate.Value);

			/// <summary>
			///     Pid.
			/// </summary>
			public string PId => this._pId.Value;

			/// <summary>
			///     Vid.
			/// </summary>
			public string VId => this._vId.Value;

			/// <summary>
			///     Имя устройства.
			/// </summary>
			public string DeviceName => this._deviceName.Value;

			/// <summary>
			///     Суффикс для подключения.
			/// </summary>
			public string TtySuffix => this._ttySuffix.Value;
		}

		/// <summary>
		/// Shape written by JsonConvert.SerializeObject into Atol10Settings; each property name
		/// becomes a JSON key as written.
		/// </summary>
		private class AtolJsonSettings
		{
			public string AccessPassword { get; set; }

			public bool AutoDisableBluetooth { get; set; }

			public bool AutoEnableBluetooth { get; set; }

			public string BaudRate { get; set; }

			public int Bits { get; set; }

			public string ComFile { get; set; }

			public string IPAddress { get; set; }

			public string IPPort { get; set; }

			public string LibraryPath { get; set; }

			public string MACAddress { get; set; }

			public string Model { get; set; }

			public int OfdChannel { get; set; }

			public int Parity { get; set; }

			public int Port { get; set; }

			public int StopBits { get; set; }

			public string UsbDevicePath { get; set; }

			public string UserPassword { get; set; }
		}
	}
}
