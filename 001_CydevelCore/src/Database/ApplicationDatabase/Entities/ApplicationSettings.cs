using System.Linq;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Settings;
using Fiscal;
using Fiscal.Data;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    /// <summary>
    /// The device's settings, one row, in the layout of
    /// ApplicationDatabaseMigrationBase.V71Entities.ApplicationSettings. The table has no key, so
    /// the row is replaced by deleting and inserting. The cliche and the pinpad settings are kept
    /// as JSON strings; their object properties read and write those strings.
    /// </summary>
    public sealed class ApplicationSettings
    {
        public PrintReceiptMode PrintReceiptMode { get; set; }

        public PrintBankReceiptMode PrintBankReceiptMode { get; set; }

        public CheckViewType CheckViewType { get; set; }

        public string VikiPrintSettings { get; set; }

        public bool DiscountInsideProductPrice { get; set; }

        public PriceListSortMode PriceListSortMode { get; set; }

        public bool IsFirstStart { get; set; }

        public bool LeftHandedMode { get; set; }

        /// <summary>
        /// The Fiscal library's driver list, which holds every driver the program can use.
        /// </summary>
        public global::Fiscal.PrinterDriver PrinterDriver { get; set; }

        public string Atol10Settings { get; set; }

        public ThumbnailItemsCount ThumbnailItemsCount { get; set; }

        public AppThemeEnum CurrentTheme { get; set; }

        public bool ToggleTextSearchChecked { get; set; }

        public bool ShowSellerInfo { get; set; }

        public bool PhoneTabletModeOn { get; set; }

        public bool ShowExternalPaymentNotice { get; set; }

        public bool CheckCommentEnabled { get; set; }

        public bool PrintBarcodesOnCheck { get; set; }

        public bool StartOnStartup { get; set; }

        public bool StartWithFullscreen { get; set; }

        [Ignore]
        public AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

        [JsonIgnore]
        public string AdditionalPaymentTypesJson
        {
            get
            {
                return JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new AdditionalPaymentType[0]);
            }
            set
            {
                AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new AdditionalPaymentType[0] : JsonConvert.DeserializeObject<AdditionalPaymentType[]>(value);
            }
        }

        public bool ToggleTextSearchOn { get; set; }

        public ProductsViewMode ProductsViewMode { get; set; }

        public bool ShowHiddenPriceElementsOn { get; set; }

        public bool UcsPaymentOn { get; set; }

        public string UcsSettingsSerialized { get; set; }

        public FfdVersion FfdVersion { get; set; }

        public bool SoftKeyboardOn { get; set; }

        public bool ScaleOn { get; set; }

        public PriceListAreaWidth PriceListAreaWidth { get; set; }

        public bool SberbankPaymentOn { get; set; }

        public string SberbankSettingsSerialized { get; set; }

        public TaxNumber TaxNumber { get; set; }

        public bool KeepScreenOn { get; set; }

        public bool ScannerAlertOn { get; set; }

        public bool ItemAddedAlertOn { get; set; }

        public bool FastPhoneItemAdding { get; set; }

        public bool OfferReferralOn { get; set; }

        public int LastPriceWindowTabNumber { get; set; }

        public TabletMode TabletMode { get; set; }

        public PriceListView PhoneModePriceListView { get; set; }

        public PriceListView TabletModePriceListView { get; set; }

        public string AtolSettings { get; set; }

        public string ShtrihSettings { get; set; }

        public bool PrintDocumentOnOpenSession { get; set; }

        public string PrinterName { get; set; }

        public string ClicheSerialized { get; set; }

        public bool SigmaWasChecked { get; set; }

        public bool CheckPrintingEnabled { get; set; }

        public bool BarcodeScannerEnabled { get; set; }

        /// <summary>
        /// Whether the fiscal storage sends its documents to the OFD through the program (Atol's
        /// exchange over transport), so the fiscal screen may offer to send unsent documents. No
        /// layout up to V71 has this column, so it is not stored and starts off.
        /// </summary>
        [Ignore]
        public bool IsOfdAtolEoT { get; set; }

        [Ignore]
        [JsonIgnore]
        public Cliche Cliche
        {
            get => string.IsNullOrWhiteSpace(ClicheSerialized) ? Cliche.GetDefaultCliche() : JsonConvert.DeserializeObject<Cliche>(ClicheSerialized);
            set => ClicheSerialized = value == null ? null : JsonConvert.SerializeObject(value);
        }

        [Ignore]
        [JsonIgnore]
        public SberbankSettings SberbankSettings
        {
            get => string.IsNullOrWhiteSpace(SberbankSettingsSerialized) ? new SberbankSettings() : JsonConvert.DeserializeObject<SberbankSettings>(SberbankSettingsSerialized);
            set => SberbankSettingsSerialized = value == null ? string.Empty : JsonConvert.SerializeObject(value);
        }

        [Ignore]
        [JsonIgnore]
        public UcsSettings UcsSettings
        {
            get => string.IsNullOrWhiteSpace(UcsSettingsSerialized) ? new UcsSettings() : JsonConvert.DeserializeObject<UcsSettings>(UcsSettingsSerialized);
            set => UcsSettingsSerialized = value == null ? string.Empty : JsonConvert.SerializeObject(value);
        }

        /// <summary>
        /// A copy to change without touching this object; the payment types array is copied too.
        /// </summary>
        public ApplicationSettings Copy()
        {
            var copy = (ApplicationSettings)MemberwiseClone();
            copy.AdditionalPaymentTypes = AdditionalPaymentTypes?.ToArray();
            return copy;
        }
    }
}
