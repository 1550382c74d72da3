/*
 * Declares the row and JSON shapes of the application database at numbered schema versions, each
 * grouped in a protected nested static class named after its version, so that classes deriving
 * from this SQLiteMigration base can read and write tables in the layout each version expects. The
 * shapes are plain property bags mapped by SQLite.Net attributes. [Ignore] keeps arrays and object
 * graphs out of a table, and a paired string property ending in Json stores them as Json.NET text
 * in one column, while [JsonIgnore] keeps that string out of nested JSON. Later shapes reuse enum
 * types from the nested class that declares them, so a stored number keeps one meaning wherever
 * the same enum type is used. The base constructor only forwards the previous migration, and the
 * class holds no state.
 */
using System;
using Database.Mobile;
using Database.Mobile.Sqlite;
using SQLite.Net;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.ApplicationDatabase.Migrations
{
	/// <summary>
	/// Abstract, so derived classes supply the migration steps; only derived classes can reach the
	/// protected nested shapes below. A type that has the same layout at a later version is not
	/// declared again there, so later shapes point back to the older nested class that holds it;
	/// for example, V71Entities.ApplicationSettings uses V30Entities.TabletMode.
	/// </summary>
	public abstract class ApplicationDatabaseMigrationBase : SQLiteMigration
	{
		/// <summary>
		/// Hands prevMigration to the SQLiteMigration constructor as given and adds no state of its
		/// own, so a derived migration gets everything else from the nested shapes.
		/// </summary>
		protected ApplicationDatabaseMigrationBase(IMigration<SQLiteConnectionWithLock> prevMigration)
			: base(prevMigration)
		{
		}

		#region Older ApplivcationSettings

		/// <summary>
		/// Newest settings shape in this class. Its columns match V70Entities.ApplicationSettings
		/// one for one; only the element enum of AdditionalPaymentTypes differs, and here it is
		/// V71Entities.AdditionalPaymentType.
		/// </summary>
		protected static class V71Entities
		{
			/// <summary>
			/// Numbers match V70Entities.AdditionalPaymentType for 1, 2, 100, 101, 102 and 104;
			/// value 103 carries a different member name here, and 105 and 106 are new. Because the
			/// list is stored as Json.NET numbers, a stored list such as [1,103] reads into either
			/// enum with the same numeric values, whatever the members are called.
			/// </summary>
			public enum AdditionalPaymentType
			{
				/// <summary>
				/// No member has the value 0, so default(AdditionalPaymentType) is not a named
				/// member; the explicit numbers leave a gap from 3 to 99, and the numbers, not the
				/// names, are what the JSON column holds.
				/// </summary>
				Advance = 1,
				Credit = 2,
				Other = 100,
				YandexEda = 101,
				DeliveryClub = 102,
				OkoloCheremushki = 103,
				DD = 104,
				Foodport = 105,
				/// <summary>
				/// The highest value in the set; adding a new member with a fresh number keeps
				/// every number already stored in a JSON list valid.
				/// </summary>
				Megamarket = 106,
			}

			/// <summary>
			/// Settings row for this version. Scalar properties map to columns by SQLite.Net's
			/// conventions. Enum-typed properties use enums declared in older nested classes, so
			/// their stored numbers mean the same here as in those versions.
			/// </summary>
			public sealed class ApplicationSettings
			{
				/// <summary>
				/// Uses the V69 enum, which adds value 2 to the V68 pair and keeps 0 and 1.
				/// </summary>
				public V69Entities.PrintReceiptMode PrintReceiptMode { get; set; }

				public V68Entities.PrintBankReceiptMode PrintBankReceiptMode { get; set; }

				/// <summary>
				/// CheckViewType, PriceListSortMode and CurrentTheme all use enums whose first
				/// member is 0, so a newly constructed object starts on Default, None and Red
				/// respectively.
				/// </summary>
				public V65Entities.CheckViewType CheckViewType { get; set; }

				/// <summary>
				/// This class never parses the string settings columns here and below; they are
				/// opaque text, and their format is set by whatever code writes them.
				/// </summary>
				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				/// <summary>
				/// V64Entities.PrinterDriver has no member for 0, so a newly constructed object
				/// holds an unnamed 0 here until the property is set.
				/// </summary>
				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				/// <summary>
				/// [Ignore] keeps the array itself out of the table, so the list reaches the
				/// database only through AdditionalPaymentTypesJson below. The array is not
				/// [JsonIgnore], so it is the form that appears when a whole settings object goes
				/// through Json.NET.
				/// </summary>
				[Ignore]
				public AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				/// <summary>
				/// The string form is the mapped column. [JsonIgnore] keeps it out of Json.NET
				/// output when the whole object is serialized; without it, the list would appear
				/// twice, once as an array and once as escaped text.
				/// </summary>
				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						// A null array is written as the text "[]", never as NULL. With Json.NET's
						// default enum handling the elements are numbers, so an array holding
						// values 1 and 100 becomes "[1,100]".
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new AdditionalPaymentType[0]);
					}
					set
					{
						// Null, empty or whitespace text yields an empty array rather than null,
						// so NULL in the column, "" and "[]" all load as a zero-length array. Only
						// the JSON literal null gives a null array. Non-blank text that is not
						// valid JSON makes Json.NET throw from inside this setter.
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				/// <summary>
				/// V45Entities.FfdVersion starts at Auto = 0, which is what a new object holds.
				/// </summary>
				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				/// <summary>
				/// Plain int with no range check in this class; a new object holds 0.
				/// </summary>
				public int LastPriceWindowTabNumber { get; set; }

				/// <summary>
				/// TabletMode and the two PriceListView columns use V30Entities enums, as every
				/// ApplicationSettings shape from V30 onward does, so their stored numbers read
				/// alike across all those versions.
				/// </summary>
				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Settings shape whose AdditionalPaymentTypes uses V70Entities.AdditionalPaymentType;
		/// every other column matches the V71 shape.
		/// </summary>
		protected static class V70Entities
		{
			/// <summary>
			/// Extends V67Entities.AdditionalPaymentType with value 104; the other six values keep
			/// their numbers.
			/// </summary>
			public enum AdditionalPaymentType
			{
				Advance = 1,
				Credit = 2,
				Other = 100,
				YandexEda = 101,
				DeliveryClub = 102,
				/// <summary>
				/// Value 103 keeps the member name used in V67Entities; V71Entities gives the same
				/// number another name.
				/// </summary>
				Okolo = 103,
				DD = 104,
			}

			/// <summary>
			/// Column list matches V71Entities.ApplicationSettings one for one, including the
			/// receipt-mode columns typed from V69 and V68.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V69Entities.PrintReceiptMode PrintReceiptMode { get; set; }

				public V68Entities.PrintBankReceiptMode PrintBankReceiptMode { get; set; }

				public V65Entities.CheckViewType CheckViewType { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				/// <summary>
				/// The element type is this class's enum, so values up to 104 are named members
				/// here.
				/// </summary>
				[Ignore]
				public AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Declares a three-value PrintReceiptMode and uses it in both ApplicationSettings and
		/// CommonFiscalSettings; the payment-type list at this version still uses
		/// V67Entities.AdditionalPaymentType.
		/// </summary>
		protected static class V69Entities
		{
			/// <summary>
			/// The first two members take their values from the V68 members, so the numbers stay in
			/// step: Print is 0 and OnlyElectronically is 1 in both types. A stored 1 therefore
			/// reads back as OnlyElectronically whether the column is read through V68Entities or
			/// V69Entities, and only 2 is new.
			/// </summary>
			public enum PrintReceiptMode
			{
				/// <summary>
				/// Defined from the V68 member rather than by a literal, so both enums share one
				/// source for the number 0.
				/// </summary>
				Print = V68Entities.PrintReceiptMode.Print,
				OnlyElectronically = V68Entities.PrintReceiptMode.OnlyElectronically,
				/// <summary>
				/// The only value with no V68 counterpart; casting 2 to
				/// V68Entities.PrintReceiptMode gives an unnamed value.
				/// </summary>
				ByRequest = 2,
			}

			/// <summary>
			/// Same columns as V68Entities.ApplicationSettings; PrintReceiptMode is the only column
			/// whose type differs.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V69Entities.PrintReceiptMode PrintReceiptMode { get; set; }

				public V68Entities.PrintBankReceiptMode PrintBankReceiptMode { get; set; }

				public V65Entities.CheckViewType CheckViewType { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				/// <summary>
				/// The element type comes from V67Entities, so this shape names values 1, 2 and 100
				/// through 103, and 104 is not a named member.
				/// </summary>
				[Ignore]
				public V67Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V67Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V67Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V67Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

			/// <summary>
			/// Fiscal subset of the settings. Every property except OfdComPortNumber also appears
			/// on ApplicationSettings of this version; OfdComPortNumber appears only on the
			/// CommonFiscalSettings shapes. The two receipt modes lead the column list, as in
			/// V68Entities.CommonFiscalSettings.
			/// </summary>
			public sealed class CommonFiscalSettings
			{
				public V69Entities.PrintReceiptMode PrintReceiptMode { get; set; }

				public V68Entities.PrintBankReceiptMode PrintBankReceiptMode { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				/// <summary>
				/// Plain int; a newly constructed object carries 0.
				/// </summary>
				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public string Atol10Settings { get; set; }
			}
		}

		/// <summary>
		/// Declares the two-value receipt enums. PrintReceiptMode here is the base from which
		/// V69Entities.PrintReceiptMode takes its first two numbers.
		/// </summary>
		protected static class V68Entities
		{
			/// <summary>
			/// Implicit numbering gives Print 0 and NotPrint 1, so a newly constructed settings
			/// object holds Print.
			/// </summary>
			public enum PrintBankReceiptMode
			{
				Print,
				NotPrint,
			}

			/// <summary>
			/// Implicit numbering gives 0 and 1; a new object holds Print (0), and the V69 enum
			/// reuses both numbers.
			/// </summary>
			public enum PrintReceiptMode
			{
				Print,
				OnlyElectronically,
			}

			/// <summary>
			/// Compared with V67Entities.ApplicationSettings, adds the two receipt-mode columns at
			/// the head and keeps the V67 payment-type enum.
			/// </summary>
			public sealed class ApplicationSettings
			{
				/// <summary>
				/// Two-value V68 enum; 2 is not a named member of this type.
				/// </summary>
				public V68Entities.PrintReceiptMode PrintReceiptMode { get; set; }

				public V68Entities.PrintBankReceiptMode PrintBankReceiptMode { get; set; }

				public V65Entities.CheckViewType CheckViewType { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V67Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V67Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V67Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V67Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

			/// <summary>
			/// Compared with V64Entities.CommonFiscalSettings, adds the two receipt-mode columns at
			/// the head; the rest of the columns match one for one.
			/// </summary>
			public sealed class CommonFiscalSettings
			{
				public V68Entities.PrintReceiptMode PrintReceiptMode { get; set; }

				public V68Entities.PrintBankReceiptMode PrintBankReceiptMode { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public string Atol10Settings { get; set; }
			}
		}

		/// <summary>
		/// Declares value 103 for additional payment types; ApplicationSettings here uses it for
		/// the JSON list.
		/// </summary>
		protected static class V67Entities
		{
			/// <summary>
			/// Adds 103 to the V56 set of 1, 2, 100, 101 and 102; the existing numbers stay the
			/// same, so a list written as JSON through the V56 enum reads into this type unchanged.
			/// </summary>
			public enum AdditionalPaymentType
			{
				Advance = 1,
				Credit = 2,
				Other = 100,
				YandexEda = 101,
				DeliveryClub = 102,
				Okolo = 103,
			}

			/// <summary>
			/// Same column list as V65Entities.ApplicationSettings; only the element enum of
			/// AdditionalPaymentTypes differs.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V65Entities.CheckViewType CheckViewType { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				/// <summary>
				/// The array is not a column, so the V67 enum only shapes how
				/// AdditionalPaymentTypesJson is read and written.
				/// </summary>
				[Ignore]
				public AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Declares Tenant with Currency and ReferralEnabled, and a Partner that has neither of
		/// them, compared with V58Entities.Partner; Account is redeclared so its PartnerJson reads
		/// this Partner.
		/// </summary>
		protected static class V66Entities
		{
			/// <summary>
			/// Keyed by its Name string, so a plain insert of a second row with the same Name
			/// breaks the primary key.
			/// </summary>
			public sealed class Tenant
			{
				[PrimaryKey]
				public string Name { get; set; }

				public string Currency { get; set; }

				public bool ReferralEnabled { get; set; }
			}

			/// <summary>
			/// Account row keyed by the serialized AccountId. User and Partner are stored as JSON
			/// text columns and rebuilt on load; the unqualified Partner resolves to
			/// V66Entities.Partner, while User comes from V38Entities.
			/// </summary>
			public sealed class Account
			{
				public DateTime LastUpdate { get; set; }

				/// <summary>
				/// Not a column and not part of JSON output; it exists only in memory and is kept
				/// in step with AccountIdJson through that property's accessors.
				/// </summary>
				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V30Entities.AccountId AccountId { get; set; }

				/// <summary>
				/// The primary key column is the JSON text of AccountId. Reading it needs AccountId
				/// to be set, because the getter calls Serialize on it and a null AccountId throws
				/// NullReferenceException. Two AccountIds with equal Tenant and Login give
				/// identical text and so the same key.
				/// </summary>
				[PrimaryKey]
				public string AccountIdJson
				{
					get
					{
						return AccountId.Serialize();
					}
					set
					{
						// Null is rejected here, but an empty or whitespace string passes this
						// check; AccountId.Deserialize then returns null and leaves AccountId
						// null.
						if (value == null)
							throw new ArgumentNullException();
						AccountId = V30Entities.AccountId.Deserialize(value);
					}
				}

				/// <summary>
				/// Gives null rather than "null" or "{}" when there is no user, so the column holds
				/// NULL in that case.
				/// </summary>
				public string UserJson
				{
					get
					{
						if (User != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(User);
						return null;
					}
					// Blank text, including NULL from the column, gives a null User. Otherwise the
					// JSON is read as V38Entities.User, so properties missing from the text keep
					// their C# initial values.
					set
					{
						User = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<V38Entities.User>(value);
					}
				}

				/// <summary>
				/// Excluded from the table and from JSON; UserJson is the only persisted form.
				/// </summary>
				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V38Entities.User User { get; set; }

				/// <summary>
				/// A serialized Partner includes its Outlets and Suppliers arrays as nested JSON,
				/// because those arrays are only [Ignore], which affects the table alone, while the
				/// OutletsJson and SuppliersJson strings are [JsonIgnore].
				/// </summary>
				public string PartnerJson
				{
					get
					{
						if (Partner != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(Partner);
						return null;
					}
					set
					{
						Partner = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Partner>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public Partner Partner { get; set; }

				/// <summary>
				/// Raw token text as stored. No accessor in this class fills DeserializedToken from
				/// it, so code that needs the parsed token sets that property separately.
				/// </summary>
				public string Token { get; set; }

				/// <summary>
				/// Excluded from both the table and JSON, so its value does not survive a save or a
				/// serialization round trip.
				/// </summary>
				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V30Entities.Token DeserializedToken { get; set; }
			}

			/// <summary>
			/// Partner shape for this version: keyed by Id, with outlets in the V58 shape and
			/// suppliers in the V49 shape, each stored through a JSON text column.
			/// </summary>
			public class Partner
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public bool InternetFranchiseAllowed { get; set; }

				public bool IsBlocked { get; set; }

				public Guid ReserveStoreId { get; set; }

				public Guid SalePriceListId { get; set; }

				/// <summary>
				/// Outlets use V58Entities.Outlet, so each outlet's AdditionalPriceListIds are
				/// written inside the outlet objects when the Partner is serialized.
				/// </summary>
				[Ignore]
				public V58Entities.Outlet[] Outlets { get; set; }

				[Ignore]
				public V49Entities.Supplier[] Suppliers { get; set; }

				/// <summary>
				/// A null array writes "[]", and blank text reads back as an empty array, so
				/// Outlets is non-null after any load unless the text is the JSON literal null.
				/// </summary>
				[Newtonsoft.Json.JsonIgnore]
				public string OutletsJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Outlets ?? new V58Entities.Outlet[0]);
					}
					set
					{
						Outlets = string.IsNullOrWhiteSpace(value) ? new V58Entities.Outlet[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V58Entities.Outlet[]>(value);
					}
				}

				/// <summary>
				/// Same pattern for suppliers; each element carries only its Guid Id, so the text
				/// is a list of objects holding one id each.
				/// </summary>
				[Newtonsoft.Json.JsonIgnore]
				public string SuppliersJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Suppliers ?? new V49Entities.Supplier[0]);
					}
					set
					{
						Suppliers = string.IsNullOrWhiteSpace(value) ? new V49Entities.Supplier[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.Supplier[]>(value);
					}
				}
			}
		}

		/// <summary>
		/// Declares CheckViewType and places it at the head of the settings columns; the payment
		/// list still uses V56Entities.AdditionalPaymentType.
		/// </summary>
		protected static class V65Entities
		{
			/// <summary>
			/// Implicit numbers 0, 1 and 2; Default (0) is what a newly constructed settings object
			/// holds.
			/// </summary>
			public enum CheckViewType
			{
				Default,
				WithoutImages,
				OptimizationManyAddings,
			}

			/// <summary>
			/// Compared with V64Entities.ApplicationSettings, adds only the CheckViewType column.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V65Entities.CheckViewType CheckViewType { get; set; }

				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Widens the printer driver enum and adds VikiPrintSettings at the head of both settings
		/// shapes.
		/// </summary>
		protected static class V64Entities
		{
			/// <summary>
			/// Compared with V63Entities.CommonFiscalSettings, adds VikiPrintSettings and types
			/// PrinterDriver with the V64 enum.
			/// </summary>
			public sealed class CommonFiscalSettings
			{
				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public string Atol10Settings { get; set; }
			}

			/// <summary>
			/// Compared with V63Entities.ApplicationSettings, adds VikiPrintSettings and types
			/// PrinterDriver with the V64 enum.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public string VikiPrintSettings { get; set; }

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V64Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

			/// <summary>
			/// Values 1, 2 and 4 keep the numbers they have in V60Entities.PrinterDriver, and 3 and
			/// 5 are added, so a stored 4 reads as the same-named member through either enum. There
			/// is no 0 member, so default(PrinterDriver) is unnamed.
			/// </summary>
			public enum PrinterDriver
			{
				Shtrih = 1,
				Multisoft = 2,
				Modulkassa = 3,
				Atol10 = 4,
				VikiPrint = 5,
			}
		}

		/// <summary>
		/// Adds DiscountInsideProductPrice to both settings shapes while still using the V60 driver
		/// enum.
		/// </summary>
		protected static class V63Entities
		{
			/// <summary>
			/// Compared with V60Entities.CommonFiscalSettings, adds DiscountInsideProductPrice at
			/// the head.
			/// </summary>
			public sealed class CommonFiscalSettings
			{

				public bool DiscountInsideProductPrice { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V60Entities.PrinterDriver PrinterDriver { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public string Atol10Settings { get; set; }
			}

			/// <summary>
			/// Compared with V62Entities.ApplicationSettings, adds DiscountInsideProductPrice at
			/// the head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool DiscountInsideProductPrice { get; set; }

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V60Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Declares the price list sort order and its settings column.
		/// </summary>
		protected static class V62Entities
		{
			/// <summary>
			/// Implicit numbering runs from None = 0 to ByCountDesc = 6, and each ascending mode is
			/// followed by its descending twin, so ByPrice is 3 and ByPriceDesc is 4. Inserting a
			/// member anywhere but the end would shift every later stored number.
			/// </summary>
			public enum PriceListSortMode
			{
				None,
				ByName,
				ByNameDesc,
				ByPrice,
				ByPriceDesc,
				ByCount,
				ByCountDesc,
			}

			/// <summary>
			/// Compared with V61Entities.ApplicationSettings, adds the PriceListSortMode column at
			/// the head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public V62Entities.PriceListSortMode PriceListSortMode { get; set; }

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V60Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		protected static class V61Entities
		{

			/// <summary>
			/// Starts with IsFirstStart and LeftHandedMode ahead of the driver columns; the printer
			/// driver column still uses V60Entities.PrinterDriver.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool IsFirstStart { get; set; }

				public bool LeftHandedMode { get; set; }

				public V60Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Declares a driver enum without a 0 member, plus the fiscal and settings shapes that use
		/// it.
		/// </summary>
		protected static class V60Entities
		{
			/// <summary>
			/// Keeps 1, 2 and 4 from V59Entities.PrinterDriver but defines no member for 0. A row
			/// that still holds 0 reads as an unnamed value of this enum, and a freshly constructed
			/// settings object also holds 0 until the property is set.
			/// </summary>
			public enum PrinterDriver
			{
				Shtrih = 1,
				Multisoft = 2,
				Atol10 = 4,
			}

			/// <summary>
			/// Types PrinterDriver with the V60 enum; compared with
			/// V59Entities.CommonFiscalSettings, it has one string settings column fewer and the
			/// rest match.
			/// </summary>
			public sealed class CommonFiscalSettings
			{

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V60Entities.PrinterDriver PrinterDriver { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public string Atol10Settings { get; set; }
			}

			/// <summary>
			/// Compared with V59Entities.ApplicationSettings, adds LeftHandedMode at the head and
			/// types PrinterDriver with the V60 enum.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool LeftHandedMode { get; set; }

				public V60Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		/// <summary>
		/// Adds value 4 to the driver enum and Atol10Settings to both settings shapes.
		/// </summary>
		protected static class V59Entities
		{
			/// <summary>
			/// Keeps 0, 1 and 2 from V31Entities.PrinterDriver and adds 4; 3 has no member. The
			/// explicit numbers keep the shared values equal to the V31 ones, so a stored 2 means
			/// the same-named member through either type.
			/// </summary>
			public enum PrinterDriver
			{
				Atol = 0,
				Shtrih = 1,
				Multisoft = 2,
				Atol10 = 4,
			}

			/// <summary>
			/// Compared with V53Entities.CommonFiscalSettings, adds one more settings string column
			/// at the end and types PrinterDriver with the V59 enum.
			/// </summary>
			public sealed class CommonFiscalSettings
			{

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V59Entities.PrinterDriver PrinterDriver { get; set; }

				public string AtolSettings { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public string Atol10Settings { get; set; }
			}

			/// <summary>
			/// Compared with V57Entities.ApplicationSettings, types PrinterDriver with the V59 enum
			/// and adds ToggleTextSearchChecked and one more driver settings string.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public V59Entities.PrinterDriver PrinterDriver { get; set; }

				public string Atol10Settings { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public bool ToggleTextSearchOn { get; set; }

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		/// <summary>
		/// Adds additional price list ids to Outlet; Account and Partner are declared again so
		/// their JSON columns carry the V58 outlet shape.
		/// </summary>
		protected static class V58Entities
		{
			/// <summary>
			/// Outlet shape embedded in Partner JSON. Compared with V49Entities.Outlet, adds
			/// AdditionalPriceListIds, which is [Ignore] for the table but still written into JSON
			/// when an Outlet is serialized as part of a Partner.
			/// </summary>
			public class Outlet
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public string Country { get; set; }

				public string City { get; set; }

				public string Title { get; set; }

				public string PictureUrl { get; set; }

				public bool IsPickupPoint { get; set; }

				public Guid StoreId { get; set; }

				public Guid PriceListId { get; set; }

				public bool AllowSubzeroSales { get; set; }

				/// <summary>
				/// Array of Guids; as a nested JSON value it appears as a list of GUID strings.
				/// </summary>
				[Ignore]
				public Guid[] AdditionalPriceListIds { get; set; }

				/// <summary>
				/// With [JsonIgnore], an Outlet serialized inside Partner JSON carries the ids
				/// once, as the array; this text form serves the table mapping. Blank text gives an
				/// empty array, and a null array is written as "[]".
				/// </summary>
				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPriceListIdsJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPriceListIds ?? new Guid[0]);
					}
					set
					{
						AdditionalPriceListIds = string.IsNullOrWhiteSpace(value) ? new Guid[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<Guid[]>(value);
					}
				}
			}

			/// <summary>
			/// Same layout as V66Entities.Account, except that Partner is typed as
			/// V58Entities.Partner, which still holds Currency and ReferralEnabled.
			/// </summary>
			public sealed class Account
			{
				public DateTime LastUpdate { get; set; }

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V30Entities.AccountId AccountId { get; set; }

				[PrimaryKey]
				public string AccountIdJson
				{
					get
					{
						return AccountId.Serialize();
					}
					set
					{
						if (value == null)
							throw new ArgumentNullException();
						AccountId = V30Entities.AccountId.Deserialize(value);
					}
				}

				public string UserJson
				{
					get
					{
						if (User != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(User);
						return null;
					}
					set
					{
						User = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<V38Entities.User>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V38Entities.User User { get; set; }

				public string PartnerJson
				{
					get
					{
						if (Partner != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(Partner);
						return null;
					}
					set
					{
						// Reads into V58Entities.Partner; blank text gives null, so a NULL column
						// leaves Partner null.
						Partner = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<V58Entities.Partner>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V58Entities.Partner Partner { get; set; }

				public string Token { get; set; }

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V30Entities.Token DeserializedToken { get; set; }
			}

			/// <summary>
			/// Partner shape carried as JSON in V58Entities.Account.PartnerJson. Its Outlets array
			/// uses V58Entities.Outlet, so each outlet's AdditionalPriceListIds ride along in the
			/// nested JSON.
			/// </summary>
			public class Partner
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public string Currency { get; set; }

				public bool InternetFranchiseAllowed { get; set; }

				public bool IsBlocked { get; set; }

				public Guid ReserveStoreId { get; set; }

				public bool ReferralEnabled { get; set; }

				public Guid SalePriceListId { get; set; }

				[Ignore]
				public V58Entities.Outlet[] Outlets { get; set; }

				[Ignore]
				public V49Entities.Supplier[] Suppliers { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string OutletsJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Outlets ?? new V58Entities.Outlet[0]);
					}
					set
					{
						Outlets = string.IsNullOrWhiteSpace(value) ? new V58Entities.Outlet[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V58Entities.Outlet[]>(value);
					}
				}

				[Newtonsoft.Json.JsonIgnore]
				public string SuppliersJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Suppliers ?? new V49Entities.Supplier[0]);
					}
					set
					{
						Suppliers = string.IsNullOrWhiteSpace(value) ? new V49Entities.Supplier[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.Supplier[]>(value);
					}
				}
			}
		}

		/// <summary>
		/// Only an ApplicationSettings shape is declared for this version.
		/// </summary>
		protected static class V57Entities
		{
			/// <summary>
			/// Compared with V56Entities.ApplicationSettings, has ToggleTextSearchOn at the head
			/// where V56Entities.ApplicationSettings has ToggleTextSearchChecked.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool ToggleTextSearchOn { get; set; }

				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				/// <summary>
				/// The driver column still uses V31Entities.PrinterDriver, whose members are 0 to
				/// 2.
				/// </summary>
				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		/// <summary>
		/// Declares the thumbnail count and widens the payment type set.
		/// </summary>
		protected static class V56Entities
		{
			/// <summary>
			/// Adds 101 and 102 to the 1, 2 and 100 of V49Entities.AdditionalPaymentType and keeps
			/// those three numbers.
			/// </summary>
			public enum AdditionalPaymentType
			{
				Advance = 1,
				Credit = 2,
				Other = 100,
				YandexEda = 101,
				DeliveryClub = 102,
			}

			/// <summary>
			/// Apart from Auto = 0, each member's number matches its name, from Three = 3 to Ten =
			/// 10. The numbers 1 and 2 have no member, and a new settings object holds Auto.
			/// </summary>
			public enum ThumbnailItemsCount
			{
				Auto = 0,
				Three = 3,
				Four = 4,
				Five = 5,
				Six = 6,
				Seven = 7,
				Eight = 8,
				Nine = 9,
				Ten = 10,
			}

			/// <summary>
			/// Compared with V55Entities.ApplicationSettings, adds ThumbnailItemsCount at the head
			/// and switches the payment list to the V56 enum.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V56Entities.ThumbnailItemsCount ThumbnailItemsCount { get; set; }

				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V56Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V56Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V56Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V56Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		/// <summary>
		/// Declares the colour theme enum and its settings column.
		/// </summary>
		protected static class V55Entities
		{
			/// <summary>
			/// Implicit numbering runs from Red = 0 to Gray = 4; a new settings object holds Red.
			/// </summary>
			public enum AppThemeEnum
			{
				Red,
				Blue,
				Green,
				Orange,
				Gray,
			}

			/// <summary>
			/// Compared with V54Entities.ApplicationSettings, adds CurrentTheme at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V55Entities.AppThemeEnum CurrentTheme { get; set; }

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				/// <summary>
				/// Still the three-member V49 payment enum at this version.
				/// </summary>
				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		protected static class V54Entities
		{
			/// <summary>
			/// Compared with V53Entities.ApplicationSettings, adds ToggleTextSearchChecked at the
			/// head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool ToggleTextSearchChecked { get; set; }

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		/// <summary>
		/// Adds PhoneTabletModeOn to both the fiscal and the general settings shapes.
		/// </summary>
		protected static class V53Entities
		{
			/// <summary>
			/// Compared with V50Entities.CommonFiscalSettings, adds PhoneTabletModeOn at the end.
			/// </summary>
			public sealed class CommonFiscalSettings
			{

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string AtolSettings { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool PhoneTabletModeOn { get; set; }
			}

			/// <summary>
			/// Compared with V52Entities.ApplicationSettings, adds PhoneTabletModeOn after
			/// ShowSellerInfo.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool ShowSellerInfo { get; set; }

				public bool PhoneTabletModeOn { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		protected static class V52Entities
		{
			/// <summary>
			/// Compared with V51Entities.ApplicationSettings, adds ShowSellerInfo at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool ShowSellerInfo { get; set; }

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		protected static class V51Entities
		{
			/// <summary>
			/// Compared with V50Entities.ApplicationSettings, adds ShowExternalPaymentNotice and
			/// CheckCommentEnabled at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool ShowExternalPaymentNotice { get; set; }

				public bool CheckCommentEnabled { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}

		}

		/// <summary>
		/// Adds PrintBarcodesOnCheck to both settings shapes.
		/// </summary>
		protected static class V50Entities
		{
			/// <summary>
			/// Compared with V47Entities.CommonFiscalSettings, adds PrintBarcodesOnCheck at the
			/// end.
			/// </summary>
			public sealed class CommonFiscalSettings
			{

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string AtolSettings { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }

				public bool PrintBarcodesOnCheck { get; set; }
			}

			/// <summary>
			/// Compared with V49Entities.ApplicationSettings, adds PrintBarcodesOnCheck,
			/// StartOnStartup and StartWithFullscreen at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool PrintBarcodesOnCheck { get; set; }

				public bool StartOnStartup { get; set; }

				public bool StartWithFullscreen { get; set; }

				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Declares the additional payment list, plus the Partner, Outlet and Supplier shapes that
		/// later Account shapes embed as JSON.
		/// </summary>
		protected static class V49Entities
		{
			/// <summary>
			/// Three explicit values: 1, 2 and 100. Every later AdditionalPaymentType in this class
			/// keeps these three numbers and adds values from 101 upward, so a JSON list written as
			/// [1,100] reads the same through any of them.
			/// </summary>
			public enum AdditionalPaymentType
			{
				Advance = 1,
				Credit = 2,
				Other = 100,
			}

			/// <summary>
			/// Outlet without the Address field of V46Entities.Outlet; it is embedded in the JSON
			/// of V49Entities.Partner.
			/// </summary>
			public class Outlet
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				/// <summary>
				/// The odd spacing in these accessors has no effect on the properties.
				/// </summary>
				public string Country { get ; set; }

				public string City { get ; set; }

				public string Title { get ; set; }

				public string PictureUrl { get ; set; }

				public bool IsPickupPoint { get ; set; }

				public Guid StoreId { get ; set; }

				public Guid PriceListId { get ; set; }

				public bool AllowSubzeroSales { get ; set; }
			}

			/// <summary>
			/// Supplier carries only its Guid key, so a serialized supplier list is a list of
			/// objects holding one Id each.
			/// </summary>
			public sealed class Supplier
			{
				[PrimaryKey]
				public Guid Id { get; set; }
			}

			/// <summary>
			/// Partner shape with Currency and ReferralEnabled. Outlets and Suppliers are kept out
			/// of the table by [Ignore] and stored through the two Json text columns.
			/// </summary>
			public class Partner
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public string Currency { get; set; }

				public bool InternetFranchiseAllowed { get; set; }

				public bool IsBlocked { get; set; }

				public Guid ReserveStoreId { get; set; }

				public bool ReferralEnabled { get; set; }

				public Guid SalePriceListId { get; set; }

				[Ignore]
				public V49Entities.Outlet[] Outlets { get; set; }

				[Ignore]
				public V49Entities.Supplier[] Suppliers { get; set; }

				/// <summary>
				/// [JsonIgnore] stops the text form from being written when the Partner is itself
				/// serialized, where Outlets already appears as a nested array.
				/// </summary>
				[Newtonsoft.Json.JsonIgnore]
				public string OutletsJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Outlets ?? new V49Entities.Outlet[0]);
					}
					set
					{
						Outlets = string.IsNullOrWhiteSpace(value) ? new V49Entities.Outlet[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.Outlet[]>(value);
					}
				}

				[Newtonsoft.Json.JsonIgnore]
				public string SuppliersJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Suppliers ?? new V49Entities.Supplier[0]);
					}
					set
					{
						Suppliers = string.IsNullOrWhiteSpace(value) ? new V49Entities.Supplier[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.Supplier[]>(value);
					}
				}
			}

			/// <summary>
			/// Compared with V48Entities.ApplicationSettings, adds AdditionalPaymentTypes, stored
			/// through AdditionalPaymentTypesJson at the head of the column list.
			/// </summary>
			public sealed class ApplicationSettings
			{
				[Ignore]
				public V49Entities.AdditionalPaymentType[] AdditionalPaymentTypes { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string AdditionalPaymentTypesJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(AdditionalPaymentTypes ?? new V49Entities.AdditionalPaymentType[0]);
					}
					set
					{
						AdditionalPaymentTypes = string.IsNullOrWhiteSpace(value) ? new V49Entities.AdditionalPaymentType[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<V49Entities.AdditionalPaymentType[]>(value);
					}
				}

				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Declares ProductsViewMode and its settings column.
		/// </summary>
		protected static class V48Entities
		{
			/// <summary>
			/// Explicit 0 and 1; WithImages is what a new object holds.
			/// </summary>
			public enum ProductsViewMode
			{
				WithImages = 0,
				WithoutImages = 1,
			}

			/// <summary>
			/// Compared with V47Entities.ApplicationSettings, adds ProductsViewMode at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V48Entities.ProductsViewMode ProductsViewMode { get; set; }

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Adds UcsPaymentOn and UcsSettingsSerialized to both settings shapes.
		/// </summary>
		protected static class V47Entities
		{
			/// <summary>
			/// Compared with V45Entities.CommonFiscalSettings, adds UcsPaymentOn and
			/// UcsSettingsSerialized at the head.
			/// </summary>
			public sealed class CommonFiscalSettings
			{

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string AtolSettings { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }
			}

			/// <summary>
			/// Compared with V45Entities.ApplicationSettings, adds ShowHiddenPriceElementsOn and
			/// the two Ucs columns at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{

				public bool ShowHiddenPriceElementsOn { get; set; }

				public bool UcsPaymentOn { get; set; }

				public string UcsSettingsSerialized { get; set; }

				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Only an Outlet shape is declared for this version.
		/// </summary>
		protected static class V46Entities
		{
			/// <summary>
			/// Outlet with Address; V49Entities.Outlet and V58Entities.Outlet carry the same fields
			/// without Address.
			/// </summary>
			public class Outlet
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public string Country { get; set; }

				public string City { get; set; }

				public string Address { get; set; }

				public string Title { get; set; }

				public string PictureUrl { get; set; }

				public bool IsPickupPoint { get; set; }

				public Guid StoreId { get; set; }

				public Guid PriceListId { get; set; }

				public bool AllowSubzeroSales { get; set; }
			}
		}

		/// <summary>
		/// Uses a three-value FfdVersion enum in both settings shapes where the V44 shapes have the
		/// boolean Ffd1_05.
		/// </summary>
		protected static class V45Entities
		{
			/// <summary>
			/// Implicit numbering gives Auto = 0, Ffd1_00 = 1 and Ffd1_05 = 2. SQLite.Net stores
			/// the V44 bool as 0 or 1, so a raw 1 meaning true there would read here as Ffd1_00 if
			/// copied as is; the two columns do not match by value.
			/// </summary>
			public enum FfdVersion
			{
				Auto,
				Ffd1_00,
				Ffd1_05,
			}

			/// <summary>
			/// Compared with V44Entities.CommonFiscalSettings, FfdVersion takes the place of the
			/// Ffd1_05 bool and moves to the head.
			/// </summary>
			public sealed class CommonFiscalSettings
			{
				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string AtolSettings { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }
			}

			/// <summary>
			/// Compared with V44Entities.ApplicationSettings, FfdVersion takes the place of Ffd1_05
			/// and sits at the head of the list.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V45Entities.FfdVersion FfdVersion { get; set; }

				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		/// <summary>
		/// Holds the earliest fiscal subset shape in this class, next to the matching general
		/// settings shape.
		/// </summary>
		protected static class V44Entities
		{
			/// <summary>
			/// Every property except OfdComPortNumber also sits on V44Entities.ApplicationSettings.
			/// </summary>
			public sealed class CommonFiscalSettings
			{
				public bool CheckPrintingEnabled { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string AtolSettings { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public string ClicheSerialized { get; set; }

				/// <summary>
				/// Boolean form of the format version choice; the V45Entities shapes use the
				/// FfdVersion enum in its place.
				/// </summary>
				public bool Ffd1_05 { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public int OfdComPortNumber { get; set; }
			}

			/// <summary>
			/// Compared with V43Entities.ApplicationSettings, adds CheckPrintingEnabled and
			/// BarcodeScannerEnabled at the end.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool Ffd1_05 { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		protected static class V43Entities
		{
			/// <summary>
			/// Compared with V42Entities.ApplicationSettings, adds SoftKeyboardOn at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool SoftKeyboardOn { get; set; }

				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool Ffd1_05 { get; set; }
			}
		}

		protected static class V42Entities
		{
			/// <summary>
			/// Compared with V41Entities.ApplicationSettings, adds ScaleOn at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool ScaleOn { get; set; }

				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool Ffd1_05 { get; set; }
			}
		}

		/// <summary>
		/// Declares PriceListAreaWidth and its settings column.
		/// </summary>
		protected static class V41Entities
		{
			/// <summary>
			/// Implicit numbering gives Medium = 0 and Large = 1; Medium is what a new object
			/// holds.
			/// </summary>
			public enum PriceListAreaWidth
			{
				Medium,
				Large,
			}

			/// <summary>
			/// Compared with V40Entities.ApplicationSettings, adds PriceListAreaWidth at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V41Entities.PriceListAreaWidth PriceListAreaWidth { get; set; }

				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool Ffd1_05 { get; set; }
			}
		}

		protected static class V40Entities
		{
			/// <summary>
			/// Compared with V39Entities.ApplicationSettings, adds a payment flag and its
			/// serialized settings string at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool SberbankPaymentOn { get; set; }

				public string SberbankSettingsSerialized { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }

				public bool Ffd1_05 { get; set; }
			}
		}

		protected static class V39Entities
		{
			/// <summary>
			/// Compared with V38Entities.ApplicationSettings, adds Ffd1_05 at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool Ffd1_05 { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }

				public bool SigmaWasChecked { get; set; }
			}
		}

		/// <summary>
		/// Declares Account again with its own User and Partner shapes, and adds SigmaWasChecked to
		/// the settings.
		/// </summary>
		protected static class V38Entities
		{
			/// <summary>
			/// Same column layout as V30Entities.Account; UserJson and PartnerJson read into
			/// V38Entities.User and V38Entities.Partner, because the unqualified names resolve to
			/// this nested class's types first.
			/// </summary>
			public sealed class Account
			{
				public DateTime LastUpdate { get; set; }

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V30Entities.AccountId AccountId { get; set; }

				[PrimaryKey]
				public string AccountIdJson
				{
					get
					{
						return AccountId.Serialize();
					}
					set
					{
						if (value == null)
							throw new ArgumentNullException();
						AccountId = V30Entities.AccountId.Deserialize(value);
					}
				}

				public string UserJson
				{
					get
					{
						if (User != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(User);
						return null;
					}
					set
					{
						// Unqualified User resolves to V38Entities.User here; blank text gives
						// null.
						User = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<User>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V38Entities.User User { get; set; }

				public string PartnerJson
				{
					get
					{
						if (Partner != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(Partner);
						return null;
					}
					set
					{
						// Unqualified Partner resolves to V38Entities.Partner; a NULL column
						// leaves Partner null.
						Partner = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Partner>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V38Entities.Partner Partner { get; set; }

				public string Token { get; set; }

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public V30Entities.Token DeserializedToken { get; set; }
			}

			/// <summary>
			/// Compared with V30Entities.Partner, this Partner shape adds a Guid primary key,
			/// SalePriceListId and JSON text columns for its outlets and suppliers.
			/// </summary>
			public class Partner
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public bool InternetFranchiseAllowed { get; set; }

				public bool IsBlocked { get; set; }

				public Guid ReserveStoreId { get; set; }

				public bool ReferralEnabled { get; set; }

				public Guid SalePriceListId { get; set; }

				[Ignore]
				public V38Entities.Outlet[] Outlets { get; set; }

				[Ignore]
				public V38Entities.Supplier[] Suppliers { get; set; }

				[Newtonsoft.Json.JsonIgnore]
				public string OutletsJson
				{
					get
					{
						// Outlet and Supplier here are the V38Entities types; a null array is
						// written as "[]".
						return Newtonsoft.Json.JsonConvert.SerializeObject(Outlets ?? new Outlet[0]);
					}
					set
					{
						Outlets = string.IsNullOrWhiteSpace(value) ? new Outlet[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<Outlet[]>(value);
					}
				}

				[Newtonsoft.Json.JsonIgnore]
				public string SuppliersJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Suppliers ?? new Supplier[0]);
					}
					set
					{
						Suppliers = string.IsNullOrWhiteSpace(value) ? new Supplier[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<Supplier[]>(value);
					}
				}
			}

			public sealed class Supplier
			{
				[PrimaryKey]
				public Guid Id { get; set; }
			}

			/// <summary>
			/// Compared with V30Entities.Department, this outlet shape adds Country, PriceListId
			/// and AllowSubzeroSales and has no IsLoyaltyProgramAllowed.
			/// </summary>
			public class Outlet
			{
				[PrimaryKey]
				public Guid Id { get; set; }

				public string Country { get; set; }

				public string City { get; set; }

				public string Title { get; set; }

				public string PictureUrl { get; set; }

				public bool IsPickupPoint { get; set; }

				public Guid StoreId { get; set; }

				public Guid PriceListId { get; set; }

				public bool AllowSubzeroSales { get; set; }
			}

			/// <summary>
			/// User shape read from Account.UserJson. Compared with V30Entities.User, it uses Id,
			/// PartnerId, Name and AvatarUrl, holds the offset as a TimeSpan instead of ticks, and
			/// adds FiscalName and IsBlocked.
			/// </summary>
			public class User
			{
				public string FiscalName { get; set; }

				[PrimaryKey]
				public Guid Id { get; set; }

				/// <summary>
				/// Initialised to true, so a JSON document without this key yields true;
				/// V30Entities.User has no initialiser and gives false in the same case.
				/// </summary>
				public bool ChangePriceAbility { get; set; } = true;

				public string Name { get; set; }

				public V30Entities.UserRole Role { get; set; }

				public Guid PartnerId { get; set; }

				public bool IsBlocked { get; set; }

				[Ignore]
				public Guid[] Outlets { get; set; }

				/// <summary>
				/// Marked [JsonIgnore], unlike V30Entities.User.OutletsJson, so a serialized V38
				/// user carries the outlet ids only once, as the Outlets array.
				/// </summary>
				[Newtonsoft.Json.JsonIgnore]
				public string OutletsJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Outlets ?? new Guid[0]);
					}
					set
					{
						Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<Guid[]>(value);
					}
				}

				public string AvatarUrl { get; set; }

				/// <summary>
				/// A TimeSpan; Json.NET writes it as text such as "03:00:00" inside UserJson.
				/// </summary>
				public TimeSpan TimeDifference { get; set; }
			}

			/// <summary>
			/// Compared with V37Entities.ApplicationSettings, adds SigmaWasChecked at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool SigmaWasChecked { get; set; }

				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }
			}
		}

		protected static class V37Entities
		{
			/// <summary>
			/// Compared with V36Entities.ApplicationSettings, adds OfferReferralOn after
			/// FastPhoneItemAdding.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public bool OfferReferralOn { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }
			}
		}

		/// <summary>
		/// Declares TaxNumber and its settings column.
		/// </summary>
		protected static class V36Entities
		{
			/// <summary>
			/// Implicit numbering follows declaration order, from TaxVatByDepartment = 0 to
			/// TaxVat118 = 6, and the default is 0. Inserting a member anywhere but the end would
			/// shift every later stored number.
			/// </summary>
			public enum TaxNumber
			{
				TaxVatByDepartment,
				TaxVat0,
				TaxVat10,
				TaxVat18,
				TaxVatNo,
				TaxVat110,
				TaxVat118,
			}

			/// <summary>
			/// Compared with V31Entities.ApplicationSettings, adds TaxNumber at the head.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public V36Entities.TaxNumber TaxNumber { get; set; }

				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }
			}
		}

		/// <summary>
		/// Declares the printer driver choice.
		/// </summary>
		protected static class V31Entities
		{
			/// <summary>
			/// Explicit 0, 1 and 2; V59Entities.PrinterDriver repeats these numbers and adds 4.
			/// </summary>
			public enum PrinterDriver
			{
				Atol = 0,
				Shtrih = 1,
				Multisoft = 2,
			}

			/// <summary>
			/// Compared with V30Entities.ApplicationSettings, adds six columns after
			/// TabletModePriceListView: two driver settings strings, PrintDocumentOnOpenSession,
			/// PrinterDriver, PrinterName and ClicheSerialized.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }

				public string AtolSettings { get; set; }

				public string ShtrihSettings { get; set; }

				public bool PrintDocumentOnOpenSession { get; set; }

				public V31Entities.PrinterDriver PrinterDriver { get; set; }

				public string PrinterName { get; set; }

				public string ClicheSerialized { get; set; }
			}
		}

		/// <summary>
		/// Base shapes that many later versions point back to: the account key type, the token, the
		/// interface enums and the role enum.
		/// </summary>
		protected static class V30Entities
		{
			/// <summary>
			/// Smallest settings shape here; its enum properties use types declared in this same
			/// class.
			/// </summary>
			public sealed class ApplicationSettings
			{
				public bool KeepScreenOn { get; set; }

				public bool ScannerAlertOn { get; set; }

				public bool ItemAddedAlertOn { get; set; }

				public bool FastPhoneItemAdding { get; set; }

				public int LastPriceWindowTabNumber { get; set; }

				public V30Entities.TabletMode TabletMode { get; set; }

				public V30Entities.PriceListView PhoneModePriceListView { get; set; }

				public V30Entities.PriceListView TabletModePriceListView { get; set; }
			}

			/// <summary>
			/// Identity of an account as a tenant name plus a login, fixed once constructed because
			/// both properties are get-only.
			/// </summary>
			public sealed class AccountId
			{
				public string Tenant { get; }

				public string Login { get; }

				/// <summary>
				/// Both arguments must be non-blank, and whitespace-only counts as blank. The check
				/// order only decides which parameter the exception names when both are blank:
				/// tenant.
				/// </summary>
				public AccountId(string tenant, string login)
				{
					if (string.IsNullOrWhiteSpace(tenant))
						throw new ArgumentNullException("tenant");
					Tenant = tenant;
					if (string.IsNullOrWhiteSpace(login))
						throw new ArgumentNullException("login");
					Login = login;
				}

				/// <summary>
				/// Json.NET writes both get-only properties, so new AccountId("a", "b") becomes
				/// {"Tenant":"a","Login":"b"}; this text is what Account.AccountIdJson stores as
				/// the key.
				/// </summary>
				public string Serialize()
				{
					return Newtonsoft.Json.JsonConvert.SerializeObject(this);
				}

				/// <summary>
				/// Blank text gives null instead of throwing. Otherwise Json.NET builds the object
				/// through the public constructor, matching JSON keys to its parameter names, so
				/// text whose Tenant or Login is missing or blank fails the constructor's check and
				/// deserialization throws.
				/// </summary>
				public static AccountId Deserialize(string accountId)
				{
					return string.IsNullOrWhiteSpace(accountId) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<AccountId>(accountId);
				}
			}

			/// <summary>
			/// Account row keyed by AccountIdJson; User and Partner here are the V30Entities
			/// shapes.
			/// </summary>
			public sealed class Account
			{
				public DateTime LastUpdate { get; set; }

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public AccountId AccountId { get; set; }

				[PrimaryKey]
				public string AccountIdJson
				{
					get
					{
						return AccountId.Serialize();
					}
					set
					{
						if (value == null)
							throw new ArgumentNullException();
						// Because the property is named after its type, AccountId.Deserialize here
						// calls the static V30Entities.AccountId.Deserialize; blank text leaves
						// AccountId null.
						AccountId = AccountId.Deserialize(value);
					}
				}

				public string UserJson
				{
					get
					{
						if (User != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(User);
						return null;
					}
					set
					{
						// User here is V30Entities.User, so its OutletsJson key is read as well as
						// its Outlets array.
						User = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<User>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public User User { get; set; }

				public string PartnerJson
				{
					get
					{
						if (Partner != null)
							return Newtonsoft.Json.JsonConvert.SerializeObject(Partner);
						return null;
					}
					set
					{
						Partner = string.IsNullOrWhiteSpace(value) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<Partner>(value);
					}
				}

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public Partner Partner { get; set; }

				public string Token { get; set; }

				[Ignore]
				[Newtonsoft.Json.JsonIgnore]
				public Token DeserializedToken { get; set; }
			}

			/// <summary>
			/// Token payload read from JSON with snake_case keys; it has no key attribute and no
			/// serialize helpers of its own.
			/// </summary>
			public class Token
			{
				/// <summary>
				/// JsonProperty maps the snake_case keys of the token text onto these properties.
				/// Error and ExpirationDate have no attribute and use their own names, which
				/// Json.NET matches case-insensitively when reading.
				/// </summary>
				[Newtonsoft.Json.JsonProperty("access_token")]
				public string AccessToken { get; set; }

				[Newtonsoft.Json.JsonProperty("token_type")]
				public string TokenType { get; set; }

				/// <summary>
				/// Lifetime read from expires_in as an int; nothing in this class computes
				/// ExpirationDate from it.
				/// </summary>
				[Newtonsoft.Json.JsonProperty("expires_in")]
				public int ExpiresIn { get; set; }

				[Newtonsoft.Json.JsonProperty("refresh_token")]
				public string RefreshToken { get; set; }

				[Newtonsoft.Json.JsonProperty("user_id")]
				public Guid UserId { get; set; }

				public string Error { get; set; }

				/// <summary>
				/// Read into V30Entities.AuthorizationError; Json.NET accepts either a member name
				/// or its number, so "UserBlocked" and 2 give the same value.
				/// </summary>
				[Newtonsoft.Json.JsonProperty("error_description")]
				public V30Entities.AuthorizationError ErrorDescription { get; set; }

				public DateTime ExpirationDate { get; set; }
			}

			/// <summary>
			/// Partner as held inside V30 Account JSON: it has no [PrimaryKey], its arrays are
			/// typed directly and it has no JSON text columns, so it is only read and written here
			/// through Account.PartnerJson.
			/// </summary>
			public class Partner
			{
				public Guid Id { get; set; }

				public bool InternetFranchiseAllowed { get; set; }

				public bool IsBlocked { get; set; }

				public Guid ReserveStoreId { get; set; }

				public bool ReferralEnabled { get; set; }

				/// <summary>
				/// Outlets are V30Entities.Department objects, which have no key attribute.
				/// </summary>
				public Department[] Outlets { get; set; }

				public V30Entities.Supplier[] Suppliers { get; set; }
			}

			/// <summary>
			/// Supplier holds only its Guid key, as the later supplier shapes do.
			/// </summary>
			public sealed class Supplier
			{
				[PrimaryKey]
				public Guid Id { get; set; }
			}

			/// <summary>
			/// Outlet-like shape with IsLoyaltyProgramAllowed and no key attribute.
			/// </summary>
			public class Department
			{
				public Guid Id { get; set; }

				public string City { get; set; }

				public string Title { get; set; }

				public bool IsLoyaltyProgramAllowed { get; set; }

				public string PictureUrl { get; set; }

				public bool IsPickupPoint { get; set; }

				public Guid StoreId { get; set; }
			}

			/// <summary>
			/// Tenant keyed only by Name; V66Entities.Tenant adds Currency and ReferralEnabled.
			/// </summary>
			public sealed class Tenant
			{
				[PrimaryKey]
				public string Name { get; set; }
			}

			/// <summary>
			/// User keyed by UserServerId, a Guid. Compared with V15Entities.User, which has a long
			/// UserServerId and an int Id key, it has no login, password hash or department id.
			/// </summary>
			public class User
			{
				[PrimaryKey]
				public Guid UserServerId { get; set; }

				public string UserName { get; set; }

				public V30Entities.UserRole Role { get; set; }

				public Guid PartnerServerId { get; set; }

				/// <summary>
				/// Offset kept as a tick count in a long; one tick is 100 ns, so one hour is
				/// 36,000,000,000 ticks.
				/// </summary>
				public long UtcOffsetTicks { get; set; }

				public string AvatarURL { get; set; }

				/// <summary>
				/// No initialiser, so a JSON document without this key gives false.
				/// </summary>
				public bool ChangePriceAbility { get; set; }

				[Ignore]
				public Guid[] Outlets { get; set; }

				/// <summary>
				/// Not marked [JsonIgnore], and Outlets is only [Ignore], so a serialized V30 user
				/// carries the outlet ids twice, as an array and as escaped text; reading it back
				/// sets Outlets from both keys, in the order they appear.
				/// </summary>
				public string OutletsJson
				{
					get
					{
						return Newtonsoft.Json.JsonConvert.SerializeObject(Outlets ?? new Guid[0]);
					}
					set
					{
						Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : Newtonsoft.Json.JsonConvert.DeserializeObject<Guid[]>(value);
					}
				}
			}

			/// <summary>
			/// Implicit numbering from None = 0 to InvalidApikey = 4, identical to
			/// V16Entities.AuthorizationError, so stored numbers or names read the same through
			/// either.
			/// </summary>
			public enum AuthorizationError
			{
				None,
				UserNotFound,
				UserBlocked,
				MoldyApi,
				InvalidApikey,
			}

			/// <summary>
			/// List = 0 and Thumbnail = 1; both the phone-mode and the tablet-mode price list views
			/// use it.
			/// </summary>
			public enum PriceListView
			{
				List,
				Thumbnail,
			}

			/// <summary>
			/// Auto = 0, ForceOn = 1 and ForceOff = 2; a new settings object holds Auto.
			/// </summary>
			public enum TabletMode
			{
				Auto,
				ForceOn,
				ForceOff,
			}

			/// <summary>
			/// Explicit 2 and 3, while V15Entities.UserRole uses 0 and 1 for the same names. A raw
			/// 1 meaning Seller under V15 is not a named member here, and neither is the default 0.
			/// </summary>
			public enum UserRole
			{
				Partner = 2,
				Seller = 3,
			}
		}

		/// <summary>
		/// Token shape with a Guid user id and its own serialize helpers.
		/// </summary>
		protected static class V27Entities
		{
			/// <summary>
			/// Compared with V16Entities.Token, UserId is a Guid instead of a long, while
			/// ErrorDescription still uses V16Entities.AuthorizationError.
			/// </summary>
			public class Token
			{
				[Newtonsoft.Json.JsonProperty("access_token")]
				public string AccessToken { get; set; }

				[Newtonsoft.Json.JsonProperty("token_type")]
				public string TokenType { get; set; }

				[Newtonsoft.Json.JsonProperty("expires_in")]
				public int ExpiresIn { get; set; }

				[Newtonsoft.Json.JsonProperty("refresh_token")]
				public string RefreshToken { get; set; }

				[Newtonsoft.Json.JsonProperty("user_id")]
				public Guid UserId { get; set; }

				public string Error { get; set; }

				[Newtonsoft.Json.JsonProperty("error_description")]
				public V16Entities.AuthorizationError ErrorDescription { get; set; }

				public DateTime ExpirationDate { get; set; }

				/// <summary>
				/// Thin wrapper over Json.NET with no blank check, unlike AccountId.Deserialize;
				/// blank input goes straight to JsonConvert.
				/// </summary>
				public static Token Deserialize(string str)
				{
					return Newtonsoft.Json.JsonConvert.DeserializeObject<Token>(str);
				}

				/// <summary>
				/// Writes every public property, using the JsonProperty names where given, so
				/// Deserialize can read the text back into an equal token.
				/// </summary>
				public string Serialize()
				{
					return Newtonsoft.Json.JsonConvert.SerializeObject(this);
				}
			}
		}

		/// <summary>
		/// FiscalSettings with an auto-increment integer key.
		/// </summary>
		protected static class V18Entities
		{
			/// <summary>
			/// Compared with V17Entities.FiscalSettings, adds BarcodeScannerEnabled. Id is
			/// [AutoIncrement], so SQLite assigns the next id when a new row is inserted.
			/// </summary>
			public sealed class FiscalSettings
			{
				[PrimaryKey]
				[AutoIncrement]
				public int Id { get; set; }

				public bool CheckPrintingEnabled { get; set; }

				public bool BarcodeScannerEnabled { get; set; }
			}
		}

		protected static class V17Entities
		{
			/// <summary>
			/// Smallest fiscal shape here: the auto-increment key and one flag.
			/// </summary>
			public sealed class FiscalSettings
			{
				[PrimaryKey]
				[AutoIncrement]
				public int Id { get; set; }

				public bool CheckPrintingEnabled { get; set; }
			}
		}

		/// <summary>
		/// Account keyed by an auto-increment int, with plain Tenant and Login strings and the
		/// token kept as text.
		/// </summary>
		protected static class V16Entities
		{
			/// <summary>
			/// Tenant and Login here are separate plain columns; V30Entities.Account instead keys
			/// rows by the JSON of an AccountId built from the same two values.
			/// </summary>
			public sealed class Account
			{
				[PrimaryKey]
				[AutoIncrement]
				public int Id { get; set; }

				public string Tenant { get; set; }

				public string Login { get; set; }

				public string Token { get; set; }
			}

			/// <summary>
			/// Token with a long user id; ErrorDescription uses the AuthorizationError declared
			/// beside it.
			/// </summary>
			public class Token
			{
				[Newtonsoft.Json.JsonProperty("access_token")]
				public string AccessToken { get; set; }

				[Newtonsoft.Json.JsonProperty("token_type")]
				public string TokenType { get; set; }

				[Newtonsoft.Json.JsonProperty("expires_in")]
				public int ExpiresIn { get; set; }

				[Newtonsoft.Json.JsonProperty("refresh_token")]
				public string RefreshToken { get; set; }

				/// <summary>
				/// A long, so a user_id holding a GUID string cannot be read into this shape;
				/// V27Entities.Token uses Guid.
				/// </summary>
				[Newtonsoft.Json.JsonProperty("user_id")]
				public long UserId { get; set; }

				public string Error { get; set; }

				[Newtonsoft.Json.JsonProperty("error_description")]
				public AuthorizationError ErrorDescription { get; set; }

				public DateTime ExpirationDate { get; set; }

				/// <summary>
				/// Same wrapper as V27Entities.Token.Deserialize, with no blank check.
				/// </summary>
				public static Token Deserialize(string str)
				{
					return Newtonsoft.Json.JsonConvert.DeserializeObject<Token>(str);
				}

				public string Serialize()
				{
					return Newtonsoft.Json.JsonConvert.SerializeObject(this);
				}
			}

			/// <summary>
			/// None = 0 through InvalidApikey = 4; ErrorDescription holds None on a new token.
			/// </summary>
			public enum AuthorizationError
			{
				None,
				UserNotFound,
				UserBlocked,
				MoldyApi,
				InvalidApikey,
			}
		}

		/// <summary>
		/// Oldest user shape in this class, keyed by an int Id.
		/// </summary>
		protected static class V15Entities
		{
			/// <summary>
			/// User row with a login, a PassHash text column, long server ids and a role typed as
			/// V15Entities.UserRole.
			/// </summary>
			public class User
			{
				[PrimaryKey]
				public int Id { get; set; }

				public string Login { get; set; }

				public string PassHash { get; set; }

				public long UserServerId { get; set; }

				public string UserName { get; set; }

				public string CorporativeAccountURL { get; set; }

				public long CurrentDepartmentServerId { get; set; }

				public UserRole Role { get; set; }

				public string AvatarURL { get; set; }
			}

			/// <summary>
			/// Partner = 0 and Seller = 1, so a new user object holds Partner.
			/// </summary>
			public enum UserRole
			{
				Partner = 0,
				Seller = 1,
			}
		}

		/// <summary>
		/// Settings shape whose class name carries no version number: an auto-increment key, a long
		/// user server id, one flag and an offset stored as ticks.
		/// </summary>
		protected static class SomeOldVersionEntities
		{
			public class UserSettings
			{
				[PrimaryKey]
				[AutoIncrement]
				public int Id { get; set; }

				public long UserServerId { get; set; }

				public bool WhatsNew { get; set; }

				public long UtcOffsetTicks { get; set; }
			}
		}

		#endregion
	}
}
