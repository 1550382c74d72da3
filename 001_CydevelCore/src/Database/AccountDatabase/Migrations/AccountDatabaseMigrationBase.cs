/*
 * Declares the entity shapes that migrations of a SQLite account store can use to map their
 * tables, inside an abstract SQLiteMigration base whose only constructor passes the previous
 * migration in the chain up to SQLiteMigration. Each nested static class groups the table classes
 * and enums of one numbered schema step. Where a type did not change, a step reuses it from an
 * earlier step, as with the V30 discount type, user role and referral, the V43 component and the
 * V45 barcode. Table classes keep nested objects out of the mapping with Ignore and store them
 * through a string property that serializes them with Newtonsoft.Json. Enums are stored by their
 * integer value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database.Mobile;
using Database.Mobile.Sqlite;
using Newtonsoft.Json;
using SQLite.Net;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace Cydevel.Core.Database.AccountDatabase.Migrations {
    /// <summary>
    /// Abstract, so it cannot be created on its own; concrete migrations derive from it to reach
    /// the protected version classes. Because later versions point at types declared in earlier
    /// ones, editing a shared type such as V30Entities.DiscountType or
    /// V43Entities.SaleItemComponent changes every version that uses it, not only its own step.
    /// </summary>
    internal abstract class AccountDatabaseMigrationBase : SQLiteMigration {
        /// <summary>
        /// Passes the previous migration straight to SQLiteMigration and adds no state of its own,
        /// so the order of the chain is decided entirely by what the caller passes here.
        /// </summary>
        protected AccountDatabaseMigrationBase(IMigration<SQLiteConnectionWithLock> prevMigration) : base(prevMigration) { }


        #region Entities

        /// <summary>
        /// The newest step in this class. Its Refund, RefundPayment and Sale repeat the V56 shapes
        /// column for column, and only its own OtherPaymentType differs. Keeping a separate enum
        /// per step means a later member can be renamed or added without touching the types that
        /// older steps map with.
        /// </summary>
        protected static class V58Entities {
            /// <summary>
            /// A refund row keyed by SurrogateId. SaleId links it to a sale. ItemId and Amount are
            /// nullable, so a row can hold no item or no amount. The payment split is stored only
            /// as the PaymentJson text column.
            /// </summary>
            public class Refund {
                public Guid SaleId { get; set; }
                public long? ItemId { get; set; }
                public decimal? Amount { get; set; }
                /// <summary>
                /// Ignore keeps the nested payment object out of the table. It is still written
                /// when a refund is serialized to JSON, because it carries no JsonIgnore, so the
                /// JSON form nests Payment as an object while the table holds it as text.
                /// </summary>
                [Ignore]
                public RefundPayment Payment { get; set; }
                /// <summary>
                /// JsonIgnore keeps this text column out of a refund's own JSON, so Payment is not
                /// written twice. SQLite.Net maps this property, so every write goes through the
                /// getter and every read goes through the setter.
                /// </summary>
                [JsonIgnore]
                public string PaymentJson {
                    // With Payment null, a fresh RefundPayment is serialized, giving all four
                    // amounts zero and OtherPaymentType 0, which is Regular. The stored column
                    // therefore always holds a JSON object, never a database null.
                    get { return JsonConvert.SerializeObject(Payment ?? new RefundPayment()); }
                    // Null, empty or whitespace text gives an empty payment rather than null. The
                    // text "null" is not blank, so it deserializes to a null Payment, and the next
                    // write still stores an empty payment. Text that is not valid JSON makes the
                    // setter throw.
                    set { Payment = string.IsNullOrWhiteSpace(value) ? new RefundPayment() : JsonConvert.DeserializeObject<RefundPayment>(value); }
                }

                /// <summary>
                /// Kept in the table but left out of JSON, as SurrogateId is, so a serialized
                /// refund carries only its sale, item, amount and payment.
                /// </summary>
                [JsonIgnore]
                public Guid UserServerId { get; set; }
                /// <summary>
                /// The only primary key, a Guid with no AutoIncrement. The caller must assign it
                /// before insert, or every new row shares the default empty Guid and collides on
                /// the key.
                /// </summary>
                [JsonIgnore]
                [PrimaryKey]
                public Guid SurrogateId { get; set; }
            }
            /// <summary>
            /// The split of one refund across payment kinds. It lives only inside PaymentJson and
            /// has no table or key of its own. OtherPaymentType tells what kind of payment the
            /// Other amount is.
            /// </summary>
            public class RefundPayment {
                public decimal Cash { get; set; }
                public decimal Cashless { get; set; }
                public decimal Bonus { get; set; }
                public decimal Other { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
            }
            /// <summary>
            /// The same sale columns as V56, typed with this step's enum. The four UserIndex
            /// attributes form a single composite index ordered UserServerId, IsCompleted,
            /// DepartmentServerId, IsDeferred, so a lookup by user, or by user and completion
            /// state, can use it from its leading column.
            /// </summary>
            public class Sale {
                public string EvotorReceiptUuid { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
                public string Comment { get; set; }
                public decimal OtherPayment { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                /// <summary>
                /// Third column of the UserIndex composite index. The number gives its position in
                /// the index, not the order of columns in the table.
                /// </summary>
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                /// <summary>
                /// Leading column of UserIndex. A query that does not filter on UserServerId cannot
                /// use this index through its prefix.
                /// </summary>
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                /// <summary>
                /// Second column of UserIndex, after the user, so a lookup by user and completion
                /// state can use the index without touching DepartmentServerId.
                /// </summary>
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                /// <summary>
                /// Unlike PaymentJson and the array columns, this column keeps a missing referral
                /// as a database null rather than as an empty object.
                /// </summary>
                public string ReferralJson {
                    get {
                        // Null when there is no referral. Otherwise the whole V30 Referral graph
                        // is written, except its JsonIgnore members CardStrategy and
                        // ActiveCardStrategies.
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        // Deserializing runs Referral's constructor, so stored text whose session
                        // or card is missing, or whose strategy list is missing or empty, makes
                        // the setter throw instead of yielding a partial referral. Blank text
                        // gives null.
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                /// <summary>
                /// Ignore keeps the object out of the table. ReferralJson is the only stored form,
                /// so changes to Referral are saved only when the row is written again.
                /// </summary>
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                /// <summary>
                /// Fourth and last column of UserIndex. It only helps lookups that also fix the
                /// three columns in front of it.
                /// </summary>
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
            /// <summary>
            /// Stored as its integer value. Regular through CardToCardTransfer take 0 to 3. Other
            /// starts a second range at 100, and each member after it takes the next number, so
            /// Megamarket is 106.
            /// </summary>
            public enum OtherPaymentType {
                Regular,
                Advance,
                Credit,
                CardToCardTransfer,

                Other = 100,
                YandexEda,
                DeliveryClub,
                /// <summary>
                /// Takes the value 103, the same number as the member at this position in V55 and
                /// V56 under a different name. Rows written earlier keep their meaning, because
                /// only the number is stored.
                /// </summary>
                OkoloCheremushki,
                DD,
                Foodport,
                Megamarket
            }
        }
        /// <summary>
        /// The newest SaleItem shape. It matches V50's SaleItem column for column and adds the
        /// IsExcisable flag.
        /// </summary>
        protected static class V57Entities {
            /// <summary>
            /// One line of a sale, linked to its Sale by the indexed SaleId. Barcodes and
            /// components are held as JSON text columns, and four Ignore properties exist only in
            /// memory and in JSON.
            /// </summary>
            public class SaleItem {
                public bool IsExcisable { get; set; }
                public bool IsPriceSetManually { get; set; }

                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public string Title { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public bool IsMarked { get; set; }

                public string MarkingCode { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public V45Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// JsonIgnore keeps the text form out of an item's JSON, which instead carries the
                /// Barcodes array. With Barcodes null, the getter stores "[]". Blank text reads
                /// back as an empty array, not as null.
                /// </summary>
                [JsonIgnore]
                public string BarcodesJson {
                    get { return JsonConvert.SerializeObject(Barcodes ?? new V45Entities.ProductBarcode[0]); }
                    set { Barcodes = string.IsNullOrWhiteSpace(value) ? new V45Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V45Entities.ProductBarcode[]>(value); }
                }

                public string Article { get; set; }
                [Ignore]
                public V43Entities.SaleItemComponent[] Components { get; set; }
                /// <summary>
                /// Stores the V43 component array as text. Null components are written as "[]", and
                /// blank text reads back as an empty array, so code that reads a loaded item can
                /// iterate Components without a null check.
                /// </summary>
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new V43Entities.SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new V43Entities.SaleItemComponent[0] : JsonConvert.DeserializeObject<V43Entities.SaleItemComponent[]>(value); }
                }

                /// <summary>
                /// This property and the three below are Ignore-only. They are never stored, so
                /// after a load from the table they hold their defaults (false and 0) until code
                /// sets them, though they still appear in the item's JSON.
                /// </summary>
                [Ignore]
                public bool IsReturnedItem { get; set; }
                [Ignore]
                public long ServerId { get; set; }
                [Ignore]
                public decimal GrossPrice { get; set; }
                [Ignore]
                public decimal NetPrice { get; set; }
            }
        }
        /// <summary>
        /// Refund, RefundPayment and Sale here match V55 column for column. Only the nested enum
        /// gains one member.
        /// </summary>
        protected static class V56Entities {
            public class Refund {
                public Guid SaleId { get; set; }
                public long? ItemId { get; set; }
                public decimal? Amount { get; set; }
                [Ignore]
                public RefundPayment Payment { get; set; }
                [JsonIgnore]
                public string PaymentJson {
                    get { return JsonConvert.SerializeObject(Payment ?? new RefundPayment()); }
                    set { Payment = string.IsNullOrWhiteSpace(value) ? new RefundPayment() : JsonConvert.DeserializeObject<RefundPayment>(value); }
                }

                [JsonIgnore]
                public Guid UserServerId { get; set; }
                [JsonIgnore]
                [PrimaryKey]
                public Guid SurrogateId { get; set; }
            }
            public class RefundPayment {
                public decimal Cash { get; set; }
                public decimal Cashless { get; set; }
                public decimal Bonus { get; set; }
                public decimal Other { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
            }
            public class Sale {
                public string EvotorReceiptUuid { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
                public string Comment { get; set; }
                public decimal OtherPayment { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
            /// <summary>
            /// Same numbering as V55 plus one member. After Other = 100 the values run 101, 102 and
            /// 103, and the member added here takes 104.
            /// </summary>
            public enum OtherPaymentType {
                Regular,
                Advance,
                Credit,
                CardToCardTransfer,

                Other = 100,
                YandexEda,
                DeliveryClub,
                Okolo,
                DD
            }
        }
        /// <summary>
        /// The first Sale shape in this set that uses a step-local OtherPaymentType. Refund and
        /// RefundPayment repeat V53 with this step's enum.
        /// </summary>
        protected static class V55Entities {
            public class Refund {
                public Guid SaleId { get; set; }
                public long? ItemId { get; set; }
                public decimal? Amount { get; set; }
                [Ignore]
                public RefundPayment Payment { get; set; }
                [JsonIgnore]
                public string PaymentJson {
                    get { return JsonConvert.SerializeObject(Payment ?? new RefundPayment()); }
                    set { Payment = string.IsNullOrWhiteSpace(value) ? new RefundPayment() : JsonConvert.DeserializeObject<RefundPayment>(value); }
                }

                [JsonIgnore]
                public Guid UserServerId { get; set; }
                [JsonIgnore]
                [PrimaryKey]
                public Guid SurrogateId { get; set; }
            }
            public class RefundPayment {
                public decimal Cash { get; set; }
                public decimal Cashless { get; set; }
                public decimal Bonus { get; set; }
                public decimal Other { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
            }
            public class Sale {
                public string EvotorReceiptUuid { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
                public string Comment { get; set; }
                public decimal OtherPayment { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
            /// <summary>
            /// Extends the V53 enum by one member, which follows Other = 100 and the two members
            /// after it, so it takes 103.
            /// </summary>
            public enum OtherPaymentType {
                Regular,
                Advance,
                Credit,
                CardToCardTransfer,

                Other = 100,
                YandexEda,
                DeliveryClub,
                Okolo

            }
        }
        /// <summary>
        /// Matches V52's UserSettings without the LeftHandedMode column.
        /// </summary>
        protected static class V54Entities {
            /// <summary>
            /// Settings keyed by user. SelectedPriceLists is stored as JSON text in
            /// SelectedPriceListsJson, so changing an entry in the dictionary is saved only when
            /// the row is written again.
            /// </summary>
            public sealed class UserSettings {
                [Ignore]
                public Dictionary<Guid?, Guid?> SelectedPriceLists { get; set; }
                [JsonIgnore]
                public string SelectedPriceListsJson {
                    // A null map is written as "{}", and blank text reads back as an empty map, so
                    // code that reads a loaded row gets a dictionary rather than null. Non-blank
                    // text that is not valid JSON makes the setter throw.
                    get { return JsonConvert.SerializeObject(SelectedPriceLists ?? new Dictionary<Guid?, Guid?>()); }
                    set { SelectedPriceLists = string.IsNullOrWhiteSpace(value) ? new Dictionary<Guid?, Guid?>() : JsonConvert.DeserializeObject<Dictionary<Guid?, Guid?>>(value); }
                }

                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public Guid? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
            }
        }
        /// <summary>
        /// Refund and its payment split in their first shape in this class. They are identical to
        /// the later copies except for which OtherPaymentType they reference.
        /// </summary>
        protected static class V53Entities {
            public class Refund {
                public Guid SaleId { get; set; }
                public long? ItemId { get; set; }
                public decimal? Amount { get; set; }
                [Ignore]
                public RefundPayment Payment { get; set; }
                [JsonIgnore]
                public string PaymentJson {
                    get { return JsonConvert.SerializeObject(Payment ?? new RefundPayment()); }
                    set { Payment = string.IsNullOrWhiteSpace(value) ? new RefundPayment() : JsonConvert.DeserializeObject<RefundPayment>(value); }
                }

                [JsonIgnore]
                public Guid UserServerId { get; set; }
                [JsonIgnore]
                [PrimaryKey]
                public Guid SurrogateId { get; set; }
            }
            public class RefundPayment {
                public decimal Cash { get; set; }
                public decimal Cashless { get; set; }
                public decimal Bonus { get; set; }
                public decimal Other { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
            }
            /// <summary>
            /// The same members and values as V50's enum: 0 to 3, then Other at 100 and two members
            /// at 101 and 102.
            /// </summary>
            public enum OtherPaymentType {
                Regular,
                Advance,
                Credit,
                CardToCardTransfer,

                Other = 100,
                YandexEda,
                DeliveryClub
            }
        }
        /// <summary>
        /// UserSettings as V42 had it, plus the price-list map held as JSON text.
        /// </summary>
        protected static class V52Entities {
            public sealed class UserSettings {
                [Ignore]
                public Dictionary<Guid?, Guid?> SelectedPriceLists { get; set; }
                [JsonIgnore]
                public string SelectedPriceListsJson {
                    get { return JsonConvert.SerializeObject(SelectedPriceLists ?? new Dictionary<Guid?, Guid?>()); }
                    set { SelectedPriceLists = string.IsNullOrWhiteSpace(value) ? new Dictionary<Guid?, Guid?>() : JsonConvert.DeserializeObject<Dictionary<Guid?, Guid?>>(value); }
                }

                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public Guid? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool LeftHandedMode { get; set; }
            }
        }
        /// <summary>
        /// The V50 sale with a receipt UUID string column added in front. It reuses V50's enum
        /// rather than declaring its own.
        /// </summary>
        protected static class V51Entities {
            public class Sale {
                public string EvotorReceiptUuid { get; set; }
                public V50Entities.OtherPaymentType OtherPaymentType { get; set; }
                public string Comment { get; set; }
                public decimal OtherPayment { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
        }
        /// <summary>
        /// Holds the first step-local OtherPaymentType with members past Other, plus the V49
        /// SaleItem with a manual-price flag added.
        /// </summary>
        protected static class V50Entities {
            /// <summary>
            /// The V48 sale columns, typed with this step's enum in place of V47's. Because the
            /// stored values 0 to 3 and 100 match, rows written under V47 and V48 read back
            /// unchanged.
            /// </summary>
            public class Sale {
                public OtherPaymentType OtherPaymentType { get; set; }
                public string Comment { get; set; }
                public decimal OtherPayment { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
            /// <summary>
            /// Adds IsPriceSetManually in front of the V49 columns. Everything else, including the
            /// JSON handling of barcodes and components, matches V49.
            /// </summary>
            public class SaleItem {
                public bool IsPriceSetManually { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public string Title { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public bool IsMarked { get; set; }

                public string MarkingCode { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public V45Entities.ProductBarcode[] Barcodes { get; set; }
                [JsonIgnore]
                public string BarcodesJson {
                    get { return JsonConvert.SerializeObject(Barcodes ?? new V45Entities.ProductBarcode[0]); }
                    set { Barcodes = string.IsNullOrWhiteSpace(value) ? new V45Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V45Entities.ProductBarcode[]>(value); }
                }

                public string Article { get; set; }
                [Ignore]
                public V43Entities.SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get {
                        return JsonConvert.SerializeObject(Components ?? new V43Entities.SaleItemComponent[0]);
                    }
                    set {
                        // Blank text gives an empty component array, not null. Valid JSON is read
                        // as V43 components, including the SlotNumber field.
                        Components = string.IsNullOrWhiteSpace(value)
                                         ? new V43Entities.SaleItemComponent[0]
                                         : JsonConvert.DeserializeObject<V43Entities.SaleItemComponent[]>(value);
                    }
                }

                [Ignore]
                public bool IsReturnedItem { get; set; }
                [Ignore]
                public long ServerId { get; set; }
                [Ignore]
                public decimal GrossPrice { get; set; }
                [Ignore]
                public decimal NetPrice { get; set; }
            }
            /// <summary>
            /// Values 0 to 3, then Other = 100 and two more members at 101 and 102.
            /// </summary>
            public enum OtherPaymentType {
                Regular,
                Advance,
                Credit,
                CardToCardTransfer,

                Other = 100,
                YandexEda,
                DeliveryClub
            }
        }
        /// <summary>
        /// SaleItem as V45 had it, with IsMarked and MarkingCode added.
        /// </summary>
        protected static class V49Entities {
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public string Title { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                /// <summary>
                /// A flag and a free-form code string stored side by side. The shape does not tie
                /// one to the other, so a row may hold either without the other.
                /// </summary>
                public bool IsMarked { get; set; }

                public string MarkingCode { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public V45Entities.ProductBarcode[] Barcodes { get; set; }
                [JsonIgnore]
                public string BarcodesJson {
                    get { return JsonConvert.SerializeObject(Barcodes ?? new V45Entities.ProductBarcode[0]); }
                    set { Barcodes = string.IsNullOrWhiteSpace(value) ? new V45Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V45Entities.ProductBarcode[]>(value); }
                }

                public string Article { get; set; }
                [Ignore]
                public V43Entities.SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new V43Entities.SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new V43Entities.SaleItemComponent[0] : JsonConvert.DeserializeObject<V43Entities.SaleItemComponent[]>(value); }
                }

                [Ignore]
                public bool IsReturnedItem { get; set; }
                [Ignore]
                public long ServerId { get; set; }
                [Ignore]
                public decimal GrossPrice { get; set; }
                [Ignore]
                public decimal NetPrice { get; set; }
            }
        }
        /// <summary>
        /// V47's sale with a Comment column. It reuses V47's enum, so it adds no new payment kinds.
        /// </summary>
        protected static class V48Entities {
            public class Sale {
                public string Comment { get; set; }
                public decimal OtherPayment { get; set; }
                public V47Entities.OtherPaymentType OtherPaymentType { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
        }
        /// <summary>
        /// The first sale shape here with an OtherPayment amount and a typed OtherPaymentType. Its
        /// enum holds only the first five values.
        /// </summary>
        protected static class V47Entities {
            public class Sale {
                public decimal OtherPayment { get; set; }
                public OtherPaymentType OtherPaymentType { get; set; }
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
            /// <summary>
            /// Regular through CardToCardTransfer take 0 to 3. Other is set to 100 explicitly,
            /// which leaves room for later steps to add members after it without moving any stored
            /// value.
            /// </summary>
            public enum OtherPaymentType {
                Regular,
                Advance,
                Credit,
                CardToCardTransfer,
                
                Other = 100,
            }
        }
        /// <summary>
        /// Stocktake as V35 had it, with IsPartial added. Items and State keep using the V35 types.
        /// </summary>
        protected static class V46Entities {
            public class Stocktake {
                [PrimaryKey]
                public Guid Id { get; set; }
                public V35Entities.StocktakingState State { get; set; }
                public Guid InspectorId { get; set; }
                public Guid StoreId { get; set; }
                [Ignore]
                public List<V35Entities.StocktakeItem> Items { get; set; }
                public string StoreTitle { get; set; }
                public Guid? TradePointServerId { get; set; }
                public bool IsPartial { get; set; }
            }
        }
        /// <summary>
        /// Introduces the structured barcode and the SaleItem that stores it. The item's other
        /// columns match V44.
        /// </summary>
        protected static class V45Entities {
            /// <summary>
            /// A barcode's text with an optional unit id. A null UnitId is allowed and is written
            /// to JSON as null.
            /// </summary>
            public sealed class ProductBarcode {
                public Guid? UnitId { get; set; }
                public string Title { get; set; }
            }
            /// <summary>
            /// The BarcodesJson column keeps V44's name, but its text now holds objects with UnitId
            /// and Title instead of plain strings.
            /// </summary>
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public string Title { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public ProductBarcode[] Barcodes { get; set; }
                [JsonIgnore]
                public string BarcodesJson {
                    get { return JsonConvert.SerializeObject(Barcodes ?? new ProductBarcode[0]); }
                    set { Barcodes = string.IsNullOrWhiteSpace(value) ? new ProductBarcode[0] : JsonConvert.DeserializeObject<ProductBarcode[]>(value); }
                }

                public string Article { get; set; }
                [Ignore]
                public V43Entities.SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new V43Entities.SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new V43Entities.SaleItemComponent[0] : JsonConvert.DeserializeObject<V43Entities.SaleItemComponent[]>(value); }
                }

                [Ignore]
                public bool IsReturnedItem { get; set; }
                [Ignore]
                public long ServerId { get; set; }
                [Ignore]
                public decimal GrossPrice { get; set; }
                [Ignore]
                public decimal NetPrice { get; set; }
            }
        }
        /// <summary>
        /// SaleItem as V43 had it, with a barcodes column, Article, and four Ignore properties that
        /// exist only in memory and in JSON.
        /// </summary>
        protected static class V44Entities {
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public string Title { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
                /// <summary>
                /// Plain string barcodes. A null array is stored as "[]" through BarcodesJson, and
                /// blank text reads back as an empty array.
                /// </summary>
                [Ignore]
                public string[] Barcodes { get; set; }
                [JsonIgnore]
                public string BarcodesJson {
                    get { return JsonConvert.SerializeObject(Barcodes ?? new string[0]); }
                    set { Barcodes = string.IsNullOrWhiteSpace(value) ? new string[0] : JsonConvert.DeserializeObject<string[]>(value); }
                }

                public string Article { get; set; }
                [Ignore]
                public V43Entities.SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new V43Entities.SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new V43Entities.SaleItemComponent[0] : JsonConvert.DeserializeObject<V43Entities.SaleItemComponent[]>(value); }
                }

                [Ignore]
                public bool IsReturnedItem { get; set; }
                [Ignore]
                public long ServerId { get; set; }
                [Ignore]
                public decimal GrossPrice { get; set; }
                [Ignore]
                public decimal NetPrice { get; set; }
            }
        }
        /// <summary>
        /// Declares the user shape with a surname and fiscal fields, the first SaleItem whose
        /// components carry SlotNumber, and that component type. V44 through V58 reuse this
        /// component.
        /// </summary>
        protected static class V43Entities {
            /// <summary>
            /// A user keyed by Id. Outlets is stored only as OutletsJson text, and the fiscal
            /// fields feed GetFiscalName.
            /// </summary>
            public class User {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Name { get; set; }
                public string Surname { get; set; }
                /// <summary>
                /// Surname first, then a space, then Name. For Surname "Doe" and Name "Jane" the
                /// result is "Doe Jane". A null part counts as empty, so a null Name gives "Doe ".
                /// The property is neither stored nor serialized.
                /// </summary>
                [Ignore]
                [JsonIgnore]
                public string FullName { get { return Surname + " " + Name; } }

                public V30Entities.UserRole Role { get; set; }
                public Guid PartnerId { get; set; }
                public bool IsBlocked { get; set; }
                [Ignore]
                public Guid[] Outlets { get; set; }
                public string AvatarUrl { get; set; }
                public TimeSpan TimeDifference { get; set; }
                public string FiscalName { get; set; }
                public string FiscalInn { get; set; }
                /// <summary>
                /// A null Outlets array is written as "[]", and blank text reads back as an empty
                /// array.
                /// </summary>
                [JsonIgnore]
                public string OutletsJson {
                    get { return JsonConvert.SerializeObject(Outlets ?? new Guid[0]); }
                    set { Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value); }
                }
                /// <summary>
                /// A newly created user starts with true, unlike the V30 and V31 users, whose flag
                /// defaults to false.
                /// </summary>
                public bool ChangePriceAbility { get; set; } = true;

                /// <summary>
                /// Returns FiscalName when it has any non-whitespace text. Otherwise it falls back
                /// to FullName. A FiscalName of "   " therefore yields FullName, and with all three
                /// names null the result is a single space.
                /// </summary>
                public string GetFiscalName() {
                    if (!string.IsNullOrWhiteSpace(this.FiscalName)) {
                        return this.FiscalName;
                    }
                    return this.FullName;
                }
            }
            /// <summary>
            /// The V39 columns, with components now of the V43 type, which adds SlotNumber.
            /// </summary>
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string Title { get; set; }
                public string UnitTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new SaleItemComponent[0] : JsonConvert.DeserializeObject<SaleItemComponent[]>(value); }
                }
            }
            /// <summary>
            /// One part of a composite sale item, serialized inside ComponentsJson. It has no key
            /// or table, so its identity is its position in the array.
            /// </summary>
            public sealed class SaleItemComponent {
                public Guid ProductId { get; set; }
                public decimal Amount { get; set; }
                public string UnitTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                /// <summary>
                /// Absent in the V31 component. Text stored with the V31 shape has no such field,
                /// so it reads back here as 0.
                /// </summary>
                public int SlotNumber { get; set; }
            }
        }
        /// <summary>
        /// UserSettings as V30 had it, plus LeftHandedMode. V54 drops that column again.
        /// </summary>
        protected static class V42Entities {
            public sealed class UserSettings {
                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public Guid? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool LeftHandedMode { get; set; }
            }
        }
        /// <summary>
        /// The V40 sale with its two prefixed transaction columns under plain names
        /// TransactionNumber and TransactionRef. All other columns and the index are the same.
        /// </summary>
        protected static class V41Entities {
            public class Sale {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string TransactionNumber { get; set; }
                public string TransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
        }
        /// <summary>
        /// V31's sale plus IsDeferred and DeferTimeUtc. IsDeferred joins UserIndex at position 4.
        /// </summary>
        protected static class V40Entities {
            public class Sale {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }
                public string GoSwiffTransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
                [Indexed("UserIndex", 4)]
                public bool IsDeferred { get; set; }
                public DateTime DeferTimeUtc { get; set; }
            }
        }
        /// <summary>
        /// The V31 SaleItem with a Title column. Components still use the V31 type, which has no
        /// SlotNumber.
        /// </summary>
        protected static class V39Entities {
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string Title { get; set; }
                public string UnitTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public V31Entities.SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new V31Entities.SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new V31Entities.SaleItemComponent[0] : JsonConvert.DeserializeObject<V31Entities.SaleItemComponent[]>(value); }
                }
            }
        }
        /// <summary>
        /// Introduces the Stocktake and StocktakeItem shapes and a user keyed by Id. The step-local
        /// User here uses V30's role enum.
        /// </summary>
        protected static class V35Entities {
            /// <summary>
            /// An item of one stocktake. The int key is filled by the database, and StocktakeId is
            /// indexed for loading all items of one stocktake.
            /// </summary>
            public class StocktakeItem {
                [PrimaryKey]
                [AutoIncrement]
                public int SurrogateId { get; set; }
                [Indexed]
                public Guid StocktakeId { get; set; }
                public Guid ProductId { get; set; }
                public decimal Amount { get; set; }

                /// <summary>
                /// Starts an item for a product with an amount of one, so the first scan of a
                /// product yields a quantity of 1 without further setup.
                /// </summary>
                public StocktakeItem(Guid productId) {
                    this.Amount = decimal.One;
                    this.ProductId = productId;
                }

                /// <summary>
                /// Declaring the productId constructor removes the compiler's implicit
                /// parameterless one. This explicit constructor keeps the type constructible with
                /// no arguments, which mapping code built on a new() constraint requires.
                /// </summary>
                public StocktakeItem() { }
            }
            /// <summary>
            /// Keyed by a Guid supplied by the caller. Items is Ignore, so saving a stocktake does
            /// not save its items, and loading one leaves Items null until the StocktakeItem rows
            /// with its Id are read separately.
            /// </summary>
            public class Stocktake {
                [PrimaryKey]
                public Guid Id { get; set; }
                public StocktakingState State { get; set; }
                public Guid InspectorId { get; set; }
                public Guid StoreId { get; set; }
                [Ignore]
                public List<StocktakeItem> Items { get; set; }
                public string StoreTitle { get; set; }
                public Guid? TradePointServerId { get; set; }
            }
            /// <summary>
            /// None is set to -1, so the rest count up from 0: InProgress 0, AwaitingAcceptance 1,
            /// Cancel 2. The default value 0 of a new Stocktake is InProgress, not None.
            /// </summary>
            public enum StocktakingState {
                None = -1,
                InProgress,
                AwaitingAcceptance,
                Cancel
            }

            /// <summary>
            /// Replaces V31's user key UserServerId with Id, and UtcOffsetTicks with a TimeSpan
            /// TimeDifference. Outlets is still stored only as JSON text.
            /// </summary>
            public class User {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Name { get; set; }
                public V30Entities.UserRole Role { get; set; }
                public Guid PartnerId { get; set; }
                public bool IsBlocked { get; set; }
                [Ignore]
                public Guid[] Outlets { get; set; }
                public string AvatarUrl { get; set; }
                public TimeSpan TimeDifference { get; set; }
                [JsonIgnore]
                public string OutletsJson {
                    get { return JsonConvert.SerializeObject(Outlets ?? new Guid[0]); }
                    set { Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value); }
                }
                public bool ChangePriceAbility { get; set; } = true;
            }
        }
        /// <summary>
        /// Public, as V30Entities is. The sale gains SendingError, and the sale item gains
        /// components stored as JSON.
        /// </summary>
        public static class V31Entities {
            public class User {
                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public string UserName { get; set; }
                public V30Entities.UserRole Role { get; set; }
                public Guid PartnerServerId { get; set; }
                public long UtcOffsetTicks { get; set; }
                public string AvatarURL { get; set; }
                public bool ChangePriceAbility { get; set; }
                [Ignore]
                public Guid[] Outlets { get; set; }
                public string OutletsJson {
                    get { return JsonConvert.SerializeObject(Outlets ?? new Guid[0]); }
                    set { Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value); }
                }
            }
            /// <summary>
            /// V30's sale with a SendingError column. It still has no deferral columns, so
            /// UserIndex here spans only its first three positions.
            /// </summary>
            public class Sale {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }
                public string GoSwiffTransactionRef { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    }
                    set {
                        Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V30Entities.Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public V30Entities.Referral Referral { get; set; }


                public string SendingError { get; set; }
            }
            /// <summary>
            /// V30's SaleItem with a ComponentsJson column. A null component array is written as
            /// "[]", and blank text reads back as an empty array.
            /// </summary>
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public V30Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
                [Ignore]
                public SaleItemComponent[] Components { get; set; }
                public string ComponentsJson {
                    get { return JsonConvert.SerializeObject(Components ?? new SaleItemComponent[0]); }
                    set { Components = string.IsNullOrWhiteSpace(value) ? new SaleItemComponent[0] : JsonConvert.DeserializeObject<SaleItemComponent[]>(value); }
                }
            }
            /// <summary>
            /// One part of a composite item, held only inside ComponentsJson. It lacks V43's
            /// SlotNumber.
            /// </summary>
            public sealed class SaleItemComponent {
                public Guid ProductId { get; set; }
                public decimal Amount { get; set; }
                public string UnitTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
            }
        }
        /// <summary>
        /// The base step. Its DiscountType, UserRole and the whole Referral family are reused
        /// unchanged by every later sale, sale item and user shape.
        /// </summary>
        public static class V30Entities {
            /// <summary>
            /// A settings row with an int auto-increment key, unlike the Guid keys of the other
            /// tables. It holds one on/off flag.
            /// </summary>
            public sealed class GoSwiffSettings {
                [PrimaryKey]
                [AutoIncrement]
                public int Id { get; set; }
                public bool SaleWithGoSwiffEnabled { get; set; }
            }
            /// <summary>
            /// One row of settings per user, keyed by UserServerId. The department is nullable, so
            /// a user may have none selected.
            /// </summary>
            public sealed class UserSettings {
                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public Guid? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
            }

            public class User {
                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public string UserName { get; set; }
                public UserRole Role { get; set; }
                public Guid PartnerServerId { get; set; }
                public long UtcOffsetTicks { get; set; }
                public string AvatarURL { get; set; }
                public bool ChangePriceAbility { get; set; }
                [Ignore]
                public Guid[] Outlets { get; set; }
                public string OutletsJson {
                    get { return JsonConvert.SerializeObject(Outlets ?? new Guid[0]); }
                    set { Outlets = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value); }
                }
            }
            /// <summary>
            /// No member has the value 0, so a role that was never assigned, or a stored 0, reads
            /// back as an unnamed value rather than as Partner or Seller.
            /// </summary>
            public enum UserRole {
                Partner = 2,
                Seller = 3
            }

            /// <summary>
            /// The first sale shape. UserIndex spans UserServerId, IsCompleted and
            /// DepartmentServerId at positions 1 to 3.
            /// </summary>
            public class Sale {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed("UserIndex", 3)]
                public Guid DepartmentServerId { get; set; }
                [Indexed("UserIndex", 1)]
                public Guid UserServerId { get; set; }
                [Indexed("UserIndex", 2)]
                public bool IsCompleted { get; set; }
                public DateTime SellTimeUtc { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }
                public string GoSwiffTransactionRef { get; set; }
                public DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson {
                    get {
                        return this.Referral == null ? null : JsonConvert.SerializeObject(this.Referral);
                    }
                    set {
                        this.Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<Referral>(value);
                    }
                }

                public string CustomerEmailOrPhone { get; set; }
                [Ignore]
                public Referral Referral { get; set; }
            }
            /// <summary>
            /// Absolute is 0 and Percent is 1, so a sale or item whose type is never set counts as
            /// Absolute.
            /// </summary>
            public enum DiscountType {
                Absolute,
                Percent
            }

            /// <summary>
            /// Nested inside a sale as ReferralJson. Every value is set once in the constructor and
            /// exposed through getter-only properties, so Newtonsoft.Json rebuilds it by calling
            /// this constructor with JSON fields matched to parameter names.
            /// </summary>
            public class Referral {
                /// <summary>
                /// Rejects a null or empty strategy list and a null session or card. The client may
                /// be null. These checks also run whenever stored JSON is read back, through
                /// ReferralJson or Copy.
                /// </summary>
                public Referral(ReferralSession session, ReferralCard card, ReferralCardStrategy[] cardStrategies, ReferralClient client) {
                    if (cardStrategies == null) {
                        throw new ArgumentNullException("cardStrategies");
                    }
                    if (cardStrategies.Length == 0) {
                        throw new ArgumentException("cardStrategies");
                    }

                    this.Session = session ?? throw new ArgumentNullException("session");
                    this.Card = card ?? throw new ArgumentNullException("card");
                    this.CardStrategies = cardStrategies;
                    this.Client = client;
                    // Computed once here. Changing IsBlocked on a strategy later does not update
                    // this array, while CardStrategies still holds every strategy, blocked or not.
                    this.ActiveCardStrategies = CardStrategies.Where(t => !t.IsBlocked).ToArray();
                }

                public ReferralSession Session { get; }
                public ReferralCard Card { get; }
                /// <summary>
                /// Looks up the card's strategy by Id among all strategies, including blocked ones.
                /// First throws InvalidOperationException when no strategy has the card's
                /// CardStrategyId.
                /// </summary>
                [JsonIgnore]
                public ReferralCardStrategy CardStrategy {
                    get {
                        return this.CardStrategies.First(t => t.Id == this.Card.CardStrategyId);
                    }
                }
                public ReferralCardStrategy[] CardStrategies { get; }
                [JsonIgnore]
                public ReferralCardStrategy[] ActiveCardStrategies { get; }
                public ReferralClient Client { get; }

                /// <summary>
                /// A deep copy through a JSON round trip. The new instance passes the constructor
                /// checks again and recomputes ActiveCardStrategies, and the two JsonIgnore members
                /// are not serialized.
                /// </summary>
                public Referral Copy() {
                    return JsonConvert.DeserializeObject<Referral>(JsonConvert.SerializeObject(this));
                }
            }
            /// <summary>
            /// Adds nothing to ReferralProfilePut, so the two serialize to the same JSON and differ
            /// only in type.
            /// </summary>
            public class ReferralProfile : ReferralProfilePut { }
            public class ReferralProfilePut {
                public string FirstName { get; set; }
                public string LastName { get; set; }
                public string Patronymic { get; set; }
                public ReferralSex? Sex { get; set; }
                public string Phone { get; set; }
                public string Email { get; set; }
                public DateTime? BirthDate { get; set; }
                public string City { get; set; }
            }
            public class ReferralClient {
                public ReferralProfile Profile { get; set; }
                public string ReferrerCardNumber { get; set; }
                public int Level { get; set; }
            }
            /// <summary>
            /// Male is 1 and Female is 0, so a non-nullable ReferralSex left unset would read as
            /// Female. Profile uses ReferralSex?, so a missing value stays null instead.
            /// </summary>
            public enum ReferralSex {
                Male = 1,
                Female = 0
            }
            public class ReferralCardStrategy {
                public long Id { get; set; }
                public string Title { get; set; }
                public decimal Discount { get; set; }
                public decimal WelcomeBonus { get; set; }
                public decimal InviteBonus { get; set; }
                public bool IsBlocked { get; set; }

                public ReferralCashbackPolicy[] ReferralCashbackPolicies { get; set; }

                /// <summary>
                /// Turns the percentage into a fraction, for example a Discount of 15 gives 0.15.
                /// It is not serialized, so it is always derived from Discount.
                /// </summary>
                [JsonIgnore]
                public decimal InternalDiscount { get { return this.Discount / 100; } }
                /// <summary>
                /// Takes the Cashback of the first policy with Level 0, or 0 when the policy list
                /// is null or has no Level 0 entry. With policies of level 1 at 2 and level 0 at 5,
                /// the result is 5.
                /// </summary>
                [JsonIgnore]
                public decimal Cashback { get { return this.ReferralCashbackPolicies?.FirstOrDefault(t => t.Level == 0)?.Cashback ?? 0; } }
            }
            public sealed class ReferralCashbackPolicy {
                public int Level { get; set; }
                public decimal Cashback { get; set; }
            }

            /// <summary>
            /// The session as read back, with its expiry time added to the fields of
            /// ReferralSessionPut.
            /// </summary>
            public class ReferralSession : ReferralSessionPut {
                public DateTimeOffset Expires { get; set; }
            }
            /// <summary>
            /// The card as read back, adding balance, cash flow and two optional dates to the
            /// number, strategy id and session id of ReferralCardPut.
            /// </summary>
            public class ReferralCard : ReferralCardPut {
                public decimal Balance { get; set; }
                public decimal Cashflow { get; set; }
                public DateTime? LastPurchaseDate { get; set; }
                public DateTime? IssueDate { get; set; }
            }
            public class ReferralCardPut {
                public string Number { get; set; }
                public long CardStrategyId { get; set; }
                public string SessionId { get; set; }
            }
            public class ReferralSessionPut {
                public string Id { get; set; }
                public ReferralSessionStatus Status { get; set; }
                public string ConfirmationCode { get; set; }
            }
            /// <summary>
            /// Active is 0, so a session whose status field is missing from the JSON reads back as
            /// Active.
            /// </summary>
            public enum ReferralSessionStatus {
                Active = 0,
                NotConfirmed = 1
            }

            /// <summary>
            /// The first sale item shape, linked to its sale by the indexed SaleId. It has no title
            /// and no components.
            /// </summary>
            public class SaleItem {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }
                [Indexed]
                public Guid SaleId { get; set; }
                public Guid ProductServerId { get; set; }
                public string UnitTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public decimal Discount { get; set; }
                public DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }
                public decimal InitialPricePerUnit { get; set; }
                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
            }

            /// <summary>
            /// A stocktaking keyed by ServerId. Items is Ignore and is not saved with the
            /// stocktaking. Its rows live in the StocktakeItem table, linked back through
            /// StocktakingServerId.
            /// </summary>
            public class Stocktaking {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string StoreTitle { get; set; }
                public Guid StoreServerId { get; set; }
                public Guid? TradePointServerId { get; set; }
                public Guid UserServerId { get; set; }
                [Ignore]
                public List<StocktakeItem> Items { get; set; }
            }
            /// <summary>
            /// An item with an int auto-increment key, linked to its stocktaking by the indexed
            /// StocktakingServerId. The V35 shape renames these columns to SurrogateId, StocktakeId
            /// and ProductId.
            /// </summary>
            public class StocktakeItem {
                [PrimaryKey]
                [AutoIncrement]
                public int Id { get; set; }
                [Indexed]
                public Guid StocktakingServerId { get; set; }
                public decimal Amount { get; set; }
                public Guid ProductServerId { get; set; }
            }
        }
        #endregion
    }
}
