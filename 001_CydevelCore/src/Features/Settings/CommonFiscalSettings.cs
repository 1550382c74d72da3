/*
 * Describes the fiscal settings record serialized with Newtonsoft.Json. Plain properties are
 * stored as they are, while the cliche and the Sberbank and UCS settings are kept as JSON strings.
 * Their typed properties are marked JsonIgnore and convert on each access, so only the string
 * fields are serialized.
 */
using Fiscal;
using Fiscal.Data;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Fiscal settings kept in the fiscal settings file, shared by every account on the device.
    /// The cliche and the pinpad settings are stored as JSON strings; the object properties read
    /// and write those strings and are not written to the file themselves.
    /// </summary>
    public sealed class CommonFiscalSettings
    {
        public PrintReceiptMode PrintReceiptMode { get; set; }

        public PrintBankReceiptMode PrintBankReceiptMode { get; set; }

        public string VikiPrintSettings { get; set; }

        public bool DiscountInsideProductPrice { get; set; }

        public bool UcsPaymentOn { get; set; }

        public string UcsSettingsSerialized { get; set; }

        public FfdVersion FfdVersion { get; set; }

        public bool CheckPrintingEnabled { get; set; }

        public PrinterDriver PrinterDriver { get; set; }

        public TaxNumber TaxNumber { get; set; }

        public string ClicheSerialized { get; set; }

        public bool SberbankPaymentOn { get; set; }

        public string SberbankSettingsSerialized { get; set; }

        public int OfdComPortNumber { get; set; }

        public bool PrintBarcodesOnCheck { get; set; }

        public bool PhoneTabletModeOn { get; set; }

        public string Atol10Settings { get; set; }

        [JsonIgnore]
        public Cliche Cliche
        {
            // Each read deserializes a new object, so changes made to a returned Cliche are lost
            // unless it is assigned back; a blank string gives the default cliche.
            get => string.IsNullOrWhiteSpace(ClicheSerialized) ? Cliche.GetDefaultCliche() : JsonConvert.DeserializeObject<Cliche>(ClicheSerialized);
            // Null stores null here, and reading it back then yields the default cliche, not null.
            set => ClicheSerialized = value == null ? null : JsonConvert.SerializeObject(value);
        }

        [JsonIgnore]
        public SberbankSettings SberbankSettings
        {
            get => string.IsNullOrWhiteSpace(SberbankSettingsSerialized) ? new SberbankSettings() : JsonConvert.DeserializeObject<SberbankSettings>(SberbankSettingsSerialized);
            // Unlike Cliche, null is stored as an empty string; both read back as a new default
            // SberbankSettings.
            set => SberbankSettingsSerialized = value == null ? string.Empty : JsonConvert.SerializeObject(value);
        }

        [JsonIgnore]
        public UcsSettings UcsSettings
        {
            get => string.IsNullOrWhiteSpace(UcsSettingsSerialized) ? new UcsSettings() : JsonConvert.DeserializeObject<UcsSettings>(UcsSettingsSerialized);
            set => UcsSettingsSerialized = value == null ? string.Empty : JsonConvert.SerializeObject(value);
        }
    }
}
