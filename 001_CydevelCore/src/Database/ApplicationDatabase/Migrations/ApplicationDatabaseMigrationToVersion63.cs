/*
 * Moves application settings from the version-59 entity shape to the version-60 shape in the
 * database, then rewrites the fiscal settings JSON file into its version-60 shape. The database
 * step runs first and always runs. The file step runs only when the file exists, and any exception
 * inside it is swallowed, so a bad file never fails the migration. Both steps use the same
 * printer-driver mapping. Two nested classes model Atol settings, one as an XML document and one
 * as a JSON property bag.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Database.Mobile.Sqlite;
using Cydevel.Core.Features.Infrastructure;
using Newtonsoft.Json;
using SQLite.Net;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
    /// <summary>
    /// Migration to version 63. The constructor takes the version-62 migration and passes it to the
    /// base class, which chains the steps in order.
    /// </summary>
    public sealed class ApplicationDatabaseMigrationToVersion63 : ApplicationDatabaseMigrationBase
    {
        /// <summary>
        /// Supplies the path of the fiscal settings file that MigrateImpl reads and rewrites.
        /// </summary>
        private readonly IAppFileSystemService _appFileSystemService;

        public ApplicationDatabaseMigrationToVersion63(ApplicationDatabaseMigrationToVersion62 migrationToVersion62,
                                                       IAppFileSystemService appFileSystemService) :
            base(migrationToVersion62)
        {
            _appFileSystemService = appFileSystemService;
        }

        protected override void MigrateImpl(SQLiteConnection database)
        {
            // Stays the empty string, and this is the value the rewritten file receives as
            // Atol10Settings.
            string atolXmlSettings = string.Empty;
            // Converts the settings rows from the version-59 entity to the version-60 entity, with
            // the callback filling each new row from the old one.
            database.ConvertTableEntity<V59Entities.ApplicationSettings, V60Entities.ApplicationSettings>(
                (old, @new) =>
                {
                    // Multisoft and Shtrih map to their version-60 counterparts, and every other
                    // old driver value becomes Atol10.
                    @new.PrinterDriver = old.PrinterDriver ==
                                         V59Entities.PrinterDriver.Multisoft
                                             ? V60Entities.PrinterDriver.Multisoft
                                             : (old.PrinterDriver == V59Entities.PrinterDriver.Shtrih
                                                    ? V60Entities.PrinterDriver.Shtrih
                                                    : V60Entities.PrinterDriver.Atol10);

                    // Every converted row gets LeftHandedMode set to true, whatever the old row
                    // holds.
                    @new.LeftHandedMode = true;
                });

            // Everything below sits in a try block, so a missing path, an unreadable file,
            // malformed JSON or a null deserialization result (which throws on the first property
            // access) lets the migration finish without changing the file.
            try
            {
                var fiscalSettingsFilePath = _appFileSystemService.FiscalSettingsFilePath.ToString();
                // With no file there is nothing to convert, and returning here skips nothing else
                // because the database step has already run.
                if (!File.Exists(fiscalSettingsFilePath))
                    return;

                var fiscalSettings =
                    JsonConvert.DeserializeObject<V59Entities.CommonFiscalSettings>(File.ReadAllText(fiscalSettingsFilePath));
                // Copies each version-59 field one-for-one and remaps PrinterDriver with the same
                // rule as the database step. For example, Shtrih stays Shtrih, while anything
                // other than Multisoft or Shtrih becomes Atol10. Atol10Settings gets the local
                // atolXmlSettings.
                var fiscalSettingsNew = new V60Entities.CommonFiscalSettings
                                        {
                                            FfdVersion = fiscalSettings.FfdVersion,
                                            CheckPrintingEnabled = fiscalSettings.CheckPrintingEnabled,
                                            ClicheSerialized = fiscalSettings.ClicheSerialized,
                                            OfdComPortNumber = fiscalSettings.OfdComPortNumber,
                                            PrinterDriver = fiscalSettings.PrinterDriver == V59Entities.PrinterDriver.Multisoft
                                                                ? V60Entities.PrinterDriver.Multisoft
                                                                : (fiscalSettings.PrinterDriver == V59Entities.PrinterDriver.Shtrih
                                                                       ? V60Entities.PrinterDriver.Shtrih
                                                                       : V60Entities.PrinterDriver.Atol10),
                                            SberbankPaymentOn = fiscalSettings.SberbankPaymentOn,
                                            SberbankSettingsSerialized = fiscalSettings.SberbankSettingsSerialized,
                                            TaxNumber = fiscalSettings.TaxNumber,
                                            UcsPaymentOn = fiscalSettings.UcsPaymentOn,
                                            UcsSettingsSerialized = fiscalSettings.UcsSettingsSerialized,
                                            PrintBarcodesOnCheck = fiscalSettings.PrintBarcodesOnCheck,
                                            PhoneTabletModeOn = fiscalSettings.PhoneTabletModeOn,
                                            Atol10Settings = atolXmlSettings
                                        };

                // Overwrites the same file in place with the version-60 JSON. If serialization or
                // the write throws, the empty catch below discards the error.
                File.WriteAllText(_appFileSystemService.FiscalSettingsFilePath.ToString(),
                                  JsonConvert.SerializeObject(fiscalSettingsNew));
            }
            catch {}
        }

        /// <summary>
        /// Wraps an XDocument of Atol settings whose root holds child elements identified by their
        /// name attribute, and exposes each entry as a typed property.
        /// </summary>
        private class AtolXmlSettings
        {
            /// <summary>
            /// Public, and changed by the constructor, which may append Pid, Vid and TTYSuffix
            /// elements, so the document callers see can differ from the one passed in.
            /// </summary>
            public XDocument SettingsXml;

            /// <summary>
            /// Each field holds the first root child whose name attribute matches. The properties
            /// read that element's current text, so later edits to the element show through.
            /// </summary>
            private readonly XElement
                _ttySuffix,
                _model,
                _protocol,
                _port,
                _accessPassword,
                _userPassword,
                _ofdConnection,
                _parity,
                _stopBits,
                _macAddress,
                _ipAddress,
                _ipPort,
                _bitsInByte,
                _baudRate,
                _pId,
                _vId,
                _deviceName;

            public AtolXmlSettings(XDocument settings)
            {
                SettingsXml = settings;
                // First throws InvalidOperationException when no child has the requested name, so
                // every entry from Model through DeviceName is required. A child without a name
                // attribute makes the lambda throw NullReferenceException.
                _model = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Model");

                _protocol = SettingsXml.Root.Nodes().OfType<XElement>()
                                       .First(t => t.Attribute("name").Value == "Protocol");

                _port = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Port");

                _accessPassword = SettingsXml.Root.Nodes()
                                             .OfType<XElement>()
                                             .First(t => t.Attribute("name").Value == "AccessPassword");

                _userPassword = SettingsXml.Root.Nodes()
                                           .OfType<XElement>()
                                           .First(t => t.Attribute("name").Value == "UserPassword");

                _ofdConnection = SettingsXml.Root.Nodes()
                                            .OfType<XElement>()
                                            .First(t => t.Attribute("name").Value == "OfdPort");

                _parity = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Parity");

                _stopBits = SettingsXml.Root.Nodes()
                                       .OfType<XElement>()
                                       .First(t => t.Attribute("name").Value == "StopBits");

                _macAddress = SettingsXml.Root.Nodes()
                                         .OfType<XElement>()
                                         .First(t => t.Attribute("name").Value == "MACAddress");

                _ipAddress = SettingsXml.Root.Nodes()
                                        .OfType<XElement>()
                                        .First(t => t.Attribute("name").Value == "IPAddress");

                _ipPort = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "IPPort");

                _bitsInByte = SettingsXml.Root.Nodes()
                                         .OfType<XElement>()
                                         .First(t => t.Attribute("name").Value == "Bits");

                _baudRate = SettingsXml.Root.Nodes()
                                       .OfType<XElement>()
                                       .First(t => t.Attribute("name").Value == "BaudRate");

                _deviceName = SettingsXml.Root.Nodes()
                                         .OfType<XElement>()
                                         .First(t => t.Attribute("name").Value == "DeviceName");

                // Pid, Vid and TTYSuffix are optional. They use FirstOrDefault, which yields null
                // when the entry is absent.
                _pId = SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "Pid");

                _vId = SettingsXml.Root.Nodes().OfType<XElement>().FirstOrDefault(t => t.Attribute("name").Value == "Vid");

                _ttySuffix = SettingsXml.Root.Nodes()
                                        .OfType<XElement>()
                                        .FirstOrDefault(t => t.Attribute("name").Value == "TTYSuffix");

                // A missing optional entry is appended as a value element with empty text and the
                // matching name attribute. Lookups compare only name attributes, so the element's
                // own name does not matter.
                if (_ttySuffix == null)
                {
                    var node = new XElement("value", string.Empty);
                    node.SetAttributeValue("name", "TTYSuffix");
                    SettingsXml.Root.Add(node);
                }

                if (_pId == null)
                {
                    var node = new XElement("value", string.Empty);
                    node.SetAttributeValue("name", "Pid");
                    SettingsXml.Root.Add(node);
                }

                if (_vId == null)
                {
                    var node = new XElement("value", string.Empty);
                    node.SetAttributeValue("name", "Vid");
                    SettingsXml.Root.Add(node);
                }

                // Looks the three optional entries up again so each field points at an element
                // inside SettingsXml. After the additions above, First cannot fail here for lack
                // of a match.
                _ttySuffix = SettingsXml.Root.Nodes()
                                        .OfType<XElement>()
                                        .First(t => t.Attribute("name").Value == "TTYSuffix");

                _pId = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Pid");

                _vId = SettingsXml.Root.Nodes().OfType<XElement>().First(t => t.Attribute("name").Value == "Vid");
            }

            /// <summary>
            /// int.Parse throws FormatException for non-numeric text such as an empty value.
            /// Protocol, Parity, StopBits, BitsInByte and BaudRate behave the same way.
            /// </summary>
            public int Model => int.Parse(_model.Value);

            public int Protocol => int.Parse(_protocol.Value);

            /// <summary>
            /// String properties return the element text unchanged.
            /// </summary>
            public string Port => _port.Value;

            public string AccessPassword => _accessPassword.Value;

            public string UserPassword => _userPassword.Value;

            public string OfdConnection => _ofdConnection.Value;

            public int Parity => int.Parse(_parity.Value);

            public int StopBits => int.Parse(_stopBits.Value);

            public string MacAddress => _macAddress.Value;

            public string IpAddress => _ipAddress.Value;

            public string IpPort => _ipPort.Value;

            public int BitsInByte => int.Parse(_bitsInByte.Value);

            public int BaudRate => int.Parse(_baudRate.Value);

            /// <summary>
            /// PId, VId and TtySuffix return an empty string when the constructor had to add the
            /// entry.
            /// </summary>
            public string PId => _pId.Value;

            public string VId => _vId.Value;

            public string DeviceName => _deviceName.Value;

            public string TtySuffix => _ttySuffix.Value;
        }

        /// <summary>
        /// Plain property bag of Atol settings in JSON form. Unlike the XML view, Model and
        /// BaudRate are strings here, while Port and OfdChannel are integers.
        /// </summary>
        private class AtolJsonSettings
        {
            public string AccessPassword
            {
                get;
                set;
            }

            public bool AutoDisableBluetooth
            {
                get;
                set;
            }

            public bool AutoEnableBluetooth
            {
                get;
                set;
            }

            public string BaudRate
            {
                get;
                set;
            }

            public int Bits
            {
                get;
                set;
            }

            public string ComFile
            {
                get;
                set;
            }

            public string IPAddress
            {
                get;
                set;
            }

            public string IPPort
            {
                get;
                set;
            }

            public string LibraryPath
            {
                get;
                set;
            }

            public string MACAddress
            {
                get;
                set;
            }

            public string Model
            {
                get;
                set;
            }

            public int OfdChannel
            {
                get;
                set;
            }

            public int Parity
            {
                get;
                set;
            }

            public int Port
            {
                get;
                set;
            }

            public int StopBits
            {
                get;
                set;
            }

            public string UsbDevicePath
            {
                get;
                set;
            }

            public string UserPassword
            {
                get;
                set;
            }
        }
    }
}
