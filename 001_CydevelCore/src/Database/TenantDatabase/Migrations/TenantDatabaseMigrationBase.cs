/*
 * Holds the abstract base for the tenant database's SQLite migrations, plus frozen snapshots of
 * the row shapes that the tenant tables had at each schema version from V10 to V56. The only
 * behaviour of its own is a constructor that passes the preceding migration to SQLiteMigration.
 * Each nested VNNEntities class is protected and static, so only migration subclasses can reach
 * it. Snapshot classes with the same name, such as every Product, describe one sqlite-net table at
 * different points in time, so a migration can read rows with the older class and write them with
 * the newer one. Arrays and lists live in JSON text columns through paired *Json properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite.Net.Attributes;
using Newtonsoft.Json;
using Database.Mobile;
using Database.Mobile.Sqlite;
using SQLite.Net;


namespace Cydevel.Core.Database.TenantDatabase.Migrations
{
    /// <summary>
    /// Concrete migrations subclass this type to reach the nested snapshot groups. The groups
    /// cross-reference each other: V56Entities.Product takes its units from V55Entities, its
    /// barcodes from V48Entities, its ProductType from V50Entities and its components from
    /// V52Entities. Deleting or editing an older group can therefore change a newer snapshot and
    /// the JSON it reads. None of the classes carries a Table attribute, so sqlite-net names each
    /// table after the class, for example Product or Sale, whichever version group the class sits
    /// in.
    /// </summary>
    internal abstract class TenantDatabaseMigrationBase : SQLiteMigration
    {
        /// <summary>
        /// Only forwards prevMigration to the SQLiteMigration base. The class keeps no instance
        /// state of its own; everything else it declares is a nested type.
        /// </summary>
        protected TenantDatabaseMigrationBase(IMigration<SQLiteConnectionWithLock> prevMigration) : base(prevMigration)
        {
        }

        /// <summary>
        /// Snapshot of the Product table at V56. It is the newest group, and its Product borrows
        /// member types from V55, V52, V50 and V48 rather than redeclaring them.
        /// </summary>
        protected static class V56Entities
        {
            /// <summary>
            /// Has the same columns as V55Entities.Product plus IsExcisable. Because a V55 row has
            /// no IsExcisable column, moving rows from one shape to the other involves an added
            /// column, not a changed one.
            /// </summary>
            public sealed class Product
            {
                /// <summary>
                /// The new column at V56. sqlite-net stores a bool as an integer, 0 or 1, and a new
                /// instance starts at false.
                /// </summary>
                public bool IsExcisable { get; set; }

                /// <summary>
                /// Stored as the enum's integer. A freshly constructed product holds Normal, the
                /// member whose value is 0.
                /// </summary>
                public V55Entities.ProductMarkedType ProductMarkedType { get; set; }

                /// <summary>
                /// Marked Ignore, so sqlite-net makes no column for this array. The data reaches
                /// the table only through UnitsJson, which shares the same backing value.
                /// </summary>
                [Ignore]
                public V55Entities.ProductUnit[] Units { get; set; }

                /// <summary>
                /// Not a column. It is persisted through BarcodesJson, and each element can bind a
                /// barcode value to one of the product's units by UnitId.
                /// </summary>
                [Ignore]
                public V48Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// Spelled IsWeighted from V51 onward; V50 and V48 name the same flag Weighted, so
                /// a copy between those shapes must map the names by hand.
                /// </summary>
                public bool IsWeighted { get; set; }

                /// <summary>
                /// The actual TEXT column for Units. JsonIgnore stops Json.NET from emitting it
                /// when a Product is serialised as JSON, so the units don't appear twice, while
                /// sqlite-net still maps it as a column.
                /// </summary>
                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as the text [] and never as a SQL NULL, so
                    // every row saved from this class has a parseable value.
                    get => JsonConvert.SerializeObject(Units ?? new V55Entities.ProductUnit[0]);
                    // A null, empty or whitespace column becomes a zero-length array. Any other
                    // text goes to Json.NET, which throws on malformed JSON and so fails loading
                    // of the whole row. The literal text null passes the whitespace test and
                    // leaves Units null.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new V55Entities.ProductUnit[0] : JsonConvert.DeserializeObject<V55Entities.ProductUnit[]>(value);
                }

                /// <summary>
                /// The TEXT column that backs Barcodes, kept out of Json.NET output by JsonIgnore
                /// in the same way as UnitsJson.
                /// </summary>
                [JsonIgnore]
                public string BarcodesJson
                {
                    // Serialises each ProductBarcode as an object with UnitId and Value. For
                    // example, a unit-less barcode becomes {"UnitId":null,"Value":"..."} inside a
                    // JSON array.
                    get => JsonConvert.SerializeObject(Barcodes ?? new V48Entities.ProductBarcode[0]);
                    // The same empty-to-empty-array rule as UnitsJson, so code that reads Barcodes
                    // after a load does not have to test for a missing column value.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V48Entities.ProductBarcode[]>(value);
                }
                /// <summary>
                /// Uses the enum declared in V50Entities, whose members start at 1. A zero in this
                /// column therefore matches no named member.
                /// </summary>
                public V50Entities.ProductType ProductType { get; set; }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                /// <summary>
                /// The table key. sqlite-net creates Id as the primary key, so inserting a second
                /// row with an Id that already exists fails rather than adding a duplicate.
                /// </summary>
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                /// <summary>
                /// Holds category ids. It is not a column and is persisted through CategoriesJson.
                /// </summary>
                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }
                public bool IsMarked { get; set; }

                /// <summary>
                /// Uses the V52 component shape, in which each component carries its whole unit
                /// object rather than only a unit id.
                /// </summary>
                [Ignore]
                public V52Entities.Component[] Components { get; set; }

                /// <summary>
                /// The TEXT column for Categories. Json.NET writes each Guid as a quoted string, so
                /// two categories produce a two-element JSON array of strings.
                /// </summary>
                [JsonIgnore]
                public string CategoriesJson
                {
                    // A product with no Categories array is saved as [] rather than NULL.
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Reading a blank column gives an empty Guid array. A string inside the array
                    // that Json.NET cannot parse as a Guid throws during the load.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                /// <summary>
                /// The TEXT column for Components, excluded from Json.NET output like the other
                /// *Json properties.
                /// </summary>
                [JsonIgnore]
                public string ComponentsJson
                {
                    // Each component is written with its nested Unit object, so the stored JSON
                    // for one component holds two levels.
                    get => JsonConvert.SerializeObject(Components ?? new V52Entities.Component[0]);
                    // Deserialises into V52Entities.Component. Text written from the older V45 or
                    // V31 component shape has no Unit object, and Json.NET leaves Unit null for
                    // such elements.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V52Entities.Component[0] : JsonConvert.DeserializeObject<V52Entities.Component[]>(value);
                }

                /// <summary>
                /// A soft-delete flag stored as a column, which means a row can stay in the table
                /// while being marked deleted.
                /// </summary>
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V55. It adds measure information to product units and introduces the
        /// ProductMarkedType enum, which V56 reuses.
        /// </summary>
        protected static class V55Entities
        {
            /// <summary>
            /// Lives only inside Product.UnitsJson, which is why it has no primary key attribute.
            /// Compared with V48Entities.ProductUnit it adds ProductMeasureValue, so JSON written
            /// from the V48 shape reads back here with the default measure, Pcs.
            /// </summary>
            public sealed class ProductUnit
            {
                public Guid Id { get; set; }

                public string Title { get; set; }

                /// <summary>
                /// Json.NET writes this decimal as a plain JSON number and reads it back as a
                /// decimal. It is kept per unit inside the product's JSON, not in a separate table.
                /// </summary>
                public decimal BaseToUnitRatio { get; set; }

                /// <summary>
                /// With no enum converter attached, Json.NET writes this enum as its integer. For
                /// example, Kilogram is written as 11 because its declared value is 0x0B.
                /// </summary>
                public ProductMeasureValue ProductMeasureValue { get; set; }
            }

            /// <summary>
            /// Every member has an explicit value with gaps between the groups. Stored JSON holds
            /// these integers, so changing any value would change what existing rows mean, while
            /// adding a member in a gap leaves existing rows as they are.
            /// </summary>
            public enum ProductMeasureValue
            {
                /// <summary>
                /// Zero is the default, so a unit read from JSON that lacks the field, or a newly
                /// constructed unit, is counted in Pcs.
                /// </summary>
                Pcs = 0x00,
                Gram = 0x0A,
                Kilogram = 0x0B,
                Ton = 0x0C,
                Centimeter = 0x14,
                Decimeter = 0x15,
                Meter = 0x16,
                SquareCentimeter = 0x1E,
                SquareDecimeter = 0x1F,
                SquareMeter = 0x20,
                Milliliter = 0x28,
                Liter = 0x29,
                CubicMeter = 0x2A,
                KilowattHour = 0x32,
                GigaCalorie = 0x33,
                Day = 0x46,
                Hour = 0x47,
                Minute = 0x48,
                Second = 0x49,
                KiloByte = 0x50,
                MegaByte = 0x51,
                GigaByte = 0x52,
                TeraByte = 0x53,
                /// <summary>
                /// Declared as 0xFF, which is 255. It sits well above the other values, so new
                /// members can be added below it without clashing.
                /// </summary>
                Other = 0xFF,
            }
            /// <summary>
            /// The V55 Product row. Compared with V53Entities.Product it adds ProductMarkedType and
            /// switches Units to the V55 ProductUnit, which includes a measure. The column set is
            /// the same as V56 minus IsExcisable.
            /// </summary>
            public sealed class Product
            {
                /// <summary>
                /// The enum column that is new at V55. It is declared in this same group.
                /// </summary>
                public ProductMarkedType ProductMarkedType { get; set; }

                /// <summary>
                /// Not a column; it round-trips through UnitsJson as the V55 unit shape, which
                /// includes the measure.
                /// </summary>
                [Ignore]
                public ProductUnit[] Units { get; set; }

                [Ignore]
                public V48Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// The weighted flag under its newer name. V50 and earlier snapshots call it
                /// Weighted.
                /// </summary>
                public bool IsWeighted { get; set; }

                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as [], which keeps the column non-null.
                    get => JsonConvert.SerializeObject(Units ?? new ProductUnit[0]);
                    // Blank text gives an empty array. Malformed JSON throws from Json.NET and
                    // aborts the row load.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new ProductUnit[0] : JsonConvert.DeserializeObject<ProductUnit[]>(value);
                }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // Writes the V48 barcode objects, so a barcode's JSON keeps the same shape at
                    // V48 and at V55.
                    get => JsonConvert.SerializeObject(Barcodes ?? new V48Entities.ProductBarcode[0]);
                    // Reads JSON barcodes back into V48 objects, giving an empty array for a blank
                    // column.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V48Entities.ProductBarcode[]>(value);
                }
                public V50Entities.ProductType ProductType { get; set; }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }
                public bool IsMarked { get; set; }

                [Ignore]
                public V52Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array becomes [] in the stored column.
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array, and non-Guid strings inside the array
                    // throw.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // Writes V52 components, each of which includes its embedded unit.
                    get => JsonConvert.SerializeObject(Components ?? new V52Entities.Component[0]);
                    // Blank text yields no components. Malformed text throws during the load.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V52Entities.Component[0] : JsonConvert.DeserializeObject<V52Entities.Component[]>(value);
                }

                public bool IsDeleted { get; set; }
            }

            /// <summary>
            /// No member has an explicit value, so they count up from Normal = 0 to JewelryMarked =
            /// 15 in declaration order. Inserting or reordering a member would shift every later
            /// value and reinterpret stored integers, so new members can only go at the end.
            /// </summary>
            public enum ProductMarkedType
            {
                Normal,
                AlcoholMarked,
                AlcoholNotMarked,
                Service,
                TobaccoMarked,
                ShoesMarked,
                MedicineMarked,
                TyresMarked,
                PerfumeMarked,
                PhotosMarked,
                LightIndustryMarked,
                TobaccoProductsMarked,
                DairyMarked,
                WaterMarked,
                BikeMarked,
                JewelryMarked
            }
        }

        /// <summary>
        /// Snapshot group for V54, holding only the outlet price-list table.
        /// </summary>
        protected static class V54Entities
        {
            /// <summary>
            /// A standalone table keyed by Id, with Title, an ExternalId text and a Readonly flag.
            /// </summary>
            public class OutletPricesList
            {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Title { get; set; }
                public string ExternalId { get; set; }
                /// <summary>
                /// A bool column stored as 0 or 1, defaulting to false on new instances.
                /// </summary>
                public bool Readonly { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V53, which holds a Product shape only.
        /// </summary>
        protected static class V53Entities
        {
            /// <summary>
            /// Compared with V52Entities.Product this row adds IsMarked and takes its components
            /// from V52Entities by reference. Units are still the V48 shape, without a measure.
            /// </summary>
            public sealed class Product
            {
                [Ignore]
                public V48Entities.ProductUnit[] Units { get; set; }

                [Ignore]
                public V48Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// The IsWeighted name is used here, matching V51 and later.
                /// </summary>
                public bool IsWeighted { get; set; }

                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as [], with each element in the V48 unit
                    // shape: Id, Title and BaseToUnitRatio.
                    get => JsonConvert.SerializeObject(Units ?? new V48Entities.ProductUnit[0]);
                    // Blank text yields an empty array of V48 units. A measure field in the text,
                    // as the V55 shape writes it, is not read into these objects.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductUnit[0] : JsonConvert.DeserializeObject<V48Entities.ProductUnit[]>(value);
                }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new V48Entities.ProductBarcode[0]);
                    // Blank text yields an empty array; malformed JSON throws.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V48Entities.ProductBarcode[]>(value);
                }
                public V50Entities.ProductType ProductType { get; set; }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }
                /// <summary>
                /// The column that is new at V53. A migration moving data into this shape has to
                /// decide its value, because older rows have no such column.
                /// </summary>
                public bool IsMarked { get; set; }

                /// <summary>
                /// Refers to the V52 component type, so component JSON stays the same from V52
                /// through V56.
                /// </summary>
                [Ignore]
                public V52Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V52Entities.Component[0]);
                    // Blank text yields an empty array of V52 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V52Entities.Component[0] : JsonConvert.DeserializeObject<V52Entities.Component[]>(value);
                }

                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V52. It changes the component shape so that a component carries its
        /// whole unit object.
        /// </summary>
        protected static class V52Entities
        {
            /// <summary>
            /// Lives only inside Product.ComponentsJson, so it has no key attribute.
            /// CompositeProductId and ProductId are plain Guids: the enclosing product and the
            /// ingredient product.
            /// </summary>
            public sealed class Component
            {
                public Guid CompositeProductId { get; set; }
                public Guid ProductId { get; set; }
                /// <summary>
                /// A nested object rather than the Guid UnitId that V45Entities.Component uses.
                /// Json.NET serialises it inline as an object with Id, Title and BaseToUnitRatio.
                /// </summary>
                public ComponentUnit Unit { get; set; }
                /// <summary>
                /// A decimal quantity written as a JSON number.
                /// </summary>
                public decimal Amount { get; set; }
                /// <summary>
                /// An integer position, carried over unchanged from the V45 component shape.
                /// </summary>
                public int SlotNumber { get; set; }
            }

            /// <summary>
            /// Used only inside the Component JSON. It has the same three fields as
            /// V48Entities.ProductUnit but is a separate type, so the two cannot be assigned to
            /// each other without copying the fields one by one.
            /// </summary>
            public class ComponentUnit
            {
                public Guid Id { get; set; }

                public string Title { get; set; }

                public decimal BaseToUnitRatio { get; set; }
            }

            /// <summary>
            /// The V52 Product row. Compared with V51Entities.Product it changes only the
            /// Components element type, from V45Entities.Component to this group's Component.
            /// </summary>
            public sealed class Product
            {
                [Ignore]
                public V48Entities.ProductUnit[] Units { get; set; }

                [Ignore]
                public V48Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// The flag as IsWeighted, the name used from V51 on.
                /// </summary>
                public bool IsWeighted { get; set; }

                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as [].
                    get => JsonConvert.SerializeObject(Units ?? new V48Entities.ProductUnit[0]);
                    // Blank text yields an empty array of V48 units.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductUnit[0] : JsonConvert.DeserializeObject<V48Entities.ProductUnit[]>(value);
                }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new V48Entities.ProductBarcode[0]);
                    // Blank text yields an empty barcode array.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V48Entities.ProductBarcode[]>(value);
                }
                public V50Entities.ProductType ProductType { get; set; }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                /// <summary>
                /// Unqualified, this refers to V52Entities.Component, the one with the embedded
                /// unit.
                /// </summary>
                [Ignore]
                public Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [], with each component carrying its
                    // nested unit.
                    get => JsonConvert.SerializeObject(Components ?? new Component[0]);
                    // Text written in the V45 shape still parses, but its elements end up with a
                    // null Unit, because that JSON has UnitId instead of a Unit object.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new Component[0] : JsonConvert.DeserializeObject<Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V51. It adds file attachments to store documents and renames the
        /// product weighted flag.
        /// </summary>
        protected static class V51Entities
        {
            /// <summary>
            /// No key attribute: attachments exist only as JSON inside
            /// StoreDocument.AttachedFilesJson and have no table of their own.
            /// </summary>
            public sealed class StoreDocumentAttachment
            {
                public Guid Id { get; set; }
                public Guid AuthorId { get; set; }
                public string AuthorName { get; set; }
                public string AuthorAvatarUrl { get; set; }
                /// <summary>
                /// With Json.NET's default settings this DateTime is written as an ISO 8601 string
                /// and parsed back from it.
                /// </summary>
                public DateTime AttachedDateTime { get; set; }
                public string Title { get; set; }
                public string DownloadUrl { get; set; }
                /// <summary>
                /// A bool flag carried inside the attachment JSON.
                /// </summary>
                public bool IsLocalFile { get; set; }
            }

            /// <summary>
            /// The V51 store document row. It has the V49 columns plus two JSON-backed lists, one
            /// of attachments and one of deleted attachment ids.
            /// </summary>
            public sealed class StoreDocument
            {
                [PrimaryKey]
                public Guid Id { get; set; }

                /// <summary>
                /// A List rather than an array, unlike the Product snapshots. It is not a column
                /// and is persisted through AttachedFilesJson.
                /// </summary>
                [Ignore]
                public List<StoreDocumentAttachment> AttachedFiles { get; set; }

                [JsonIgnore]
                public string AttachedFilesJson
                {
                    // A null list is written as [], so the column always holds parseable JSON
                    // after a save.
                    get => JsonConvert.SerializeObject(AttachedFiles ?? new List<StoreDocumentAttachment>());
                    // Blank text yields a new empty list. Malformed JSON throws and fails the row
                    // load.
                    set => AttachedFiles = string.IsNullOrWhiteSpace(value) ? new List<StoreDocumentAttachment>() : JsonConvert.DeserializeObject<List<StoreDocumentAttachment>>(value);
                }

                /// <summary>
                /// Ids of attachments, kept as a JSON list of Guid strings through
                /// DeletedAttachedFilesJson.
                /// </summary>
                [Ignore]
                public List<Guid> DeletedAttachedFiles { get; set; }


                [JsonIgnore]
                public string DeletedAttachedFilesJson
                {
                    // A null list is written as [].
                    get => JsonConvert.SerializeObject(DeletedAttachedFiles ?? new List<Guid>());
                    // Blank text yields a new empty List of Guid.
                    set => DeletedAttachedFiles = string.IsNullOrWhiteSpace(value) ? new List<Guid>() : JsonConvert.DeserializeObject<List<Guid>>(value);
                }

                /// <summary>
                /// JsonIgnore affects only Json.NET. sqlite-net still stores Status as an integer
                /// column, but the status is left out when a document is serialised to JSON.
                /// </summary>
                [JsonIgnore]
                public V49Entities.StoreDocumentStatus Status { get; set; }

                /// <summary>
                /// Stored as the V49 enum's integer; values start at 1.
                /// </summary>
                public V49Entities.StoreDocumentType Type { get; set; }

                /// <summary>
                /// A column, but left out of Json.NET output for the same reason as Status.
                /// </summary>
                [JsonIgnore]
                public string Number { get; set; }

                public bool Apply { get; set; }

                /// <summary>
                /// Nullable, so the column accepts SQL NULL when the document has no source store.
                /// The V49 shape declares the same column after DestinationStoreId.
                /// </summary>
                public Guid? SourceStoreId { get; set; }

                public Guid? DestinationStoreId { get; set; }

                public string Comment { get; set; }

                /// <summary>
                /// Nullable, so a document that has not been applied can keep NULL here.
                /// </summary>
                public DateTime? AppliedOn { get; set; }

                /// <summary>
                /// Ignored and without a JSON twin, so items are not stored in this table. They are
                /// rows of the StoreDocumentItem table, linked back by StoreDocumentId.
                /// </summary>
                [Ignore]
                public List<V49Entities.StoreDocumentItem> ItemsList { get; set; }
            }

            /// <summary>
            /// The V51 Product row. Compared with V50Entities.Product it renames Weighted to
            /// IsWeighted, so a row copy between the two shapes has to map that column explicitly.
            /// </summary>
            public sealed class Product
            {
                [Ignore]
                public V48Entities.ProductUnit[] Units { get; set; }

                [Ignore]
                public V48Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// The renamed flag. V50 and V48 rows hold the same value under Weighted.
                /// </summary>
                public bool IsWeighted { get; set; }

                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as [].
                    get => JsonConvert.SerializeObject(Units ?? new V48Entities.ProductUnit[0]);
                    // Blank text yields an empty array of V48 units.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductUnit[0] : JsonConvert.DeserializeObject<V48Entities.ProductUnit[]>(value);
                }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new V48Entities.ProductBarcode[0]);
                    // Blank text yields an empty barcode array.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V48Entities.ProductBarcode[]>(value);
                }
                /// <summary>
                /// Stored as the V50 enum integer, whose values run from 1 to 3.
                /// </summary>
                public V50Entities.ProductType ProductType { get; set; }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                /// <summary>
                /// Still the V45 component shape with a plain UnitId. The switch to embedded units
                /// comes at V52.
                /// </summary>
                [Ignore]
                public V45Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V45Entities.Component[0]);
                    // Blank text yields an empty array of V45 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V45Entities.Component[0] : JsonConvert.DeserializeObject<V45Entities.Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V50. It introduces the ProductType enum and a Product row that uses
        /// it.
        /// </summary>
        protected static class V50Entities
        {
            /// <summary>
            /// Compared with V48Entities.Product this row adds ProductType; the flag is still named
            /// Weighted.
            /// </summary>
            public sealed class Product
            {
                [Ignore]
                public V48Entities.ProductUnit[] Units { get; set; }

                [Ignore]
                public V48Entities.ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// The older name of the weighted flag, renamed IsWeighted in V51.
                /// </summary>
                public bool Weighted { get; set; }

                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as [].
                    get => JsonConvert.SerializeObject(Units ?? new V48Entities.ProductUnit[0]);
                    // Blank text yields an empty array of V48 units.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductUnit[0] : JsonConvert.DeserializeObject<V48Entities.ProductUnit[]>(value);
                }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new V48Entities.ProductBarcode[0]);
                    // Blank text yields an empty barcode array.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new V48Entities.ProductBarcode[0] : JsonConvert.DeserializeObject<V48Entities.ProductBarcode[]>(value);
                }
                /// <summary>
                /// The enum starts at 1, so default(ProductType) is 0 and not a named member. A V50
                /// row whose column holds 0 reads back as an unnamed value.
                /// </summary>
                public ProductType ProductType { get; set; }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                [Ignore]
                public V45Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V45Entities.Component[0]);
                    // Blank text yields an empty array of V45 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V45Entities.Component[0] : JsonConvert.DeserializeObject<V45Entities.Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }

            /// <summary>
            /// Explicit values from 1 to 3 are what the Product column holds. V51 through V56 reuse
            /// this enum, so changing a value affects every later Product snapshot.
            /// </summary>
            public enum ProductType
            {
                Product = 1,
                Composite = 2,
                Service = 3
            }
        }

        /// <summary>
        /// Snapshot group for V49. It introduces store documents, their item rows, and the type and
        /// status enums that V51 reuses.
        /// </summary>
        protected static class V49Entities
        {
            /// <summary>
            /// The base store-document row. Its items are kept in StoreDocumentItem rows, not in
            /// this table.
            /// </summary>
            public sealed class StoreDocument
            {
                [PrimaryKey]
                public Guid Id { get; set; }

                /// <summary>
                /// Persisted as an integer column but left out of Json.NET output.
                /// </summary>
                [JsonIgnore]
                public StoreDocumentStatus Status { get; set; }

                public StoreDocumentType Type { get; set; }

                /// <summary>
                /// Persisted as a text column but left out of Json.NET output.
                /// </summary>
                [JsonIgnore]
                public string Number { get; set; }

                public bool Apply { get; set; }

                /// <summary>
                /// Nullable store id; NULL when the document has no destination store.
                /// </summary>
                public Guid? DestinationStoreId { get; set; }

                /// <summary>
                /// Nullable store id; NULL when the document has no source store.
                /// </summary>
                public Guid? SourceStoreId { get; set; }

                public string Comment { get; set; }

                /// <summary>
                /// Nullable, so it stays NULL until a value is assigned.
                /// </summary>
                public DateTime? AppliedOn { get; set; }

                /// <summary>
                /// Not a column and has no JSON twin. The rows live in the StoreDocumentItem table.
                /// </summary>
                [Ignore]
                public List<StoreDocumentItem> ItemsList { get; set; }
            }

            /// <summary>
            /// A table row with its own Guid key, tied to its document only by StoreDocumentId.
            /// Nothing here enforces that the parent document exists.
            /// </summary>
            public sealed class StoreDocumentItem
            {
                [PrimaryKey]
                public Guid Id { get; set; }

                public Guid StoreDocumentId { get; set; }

                public Guid ProductId { get; set; }

                /// <summary>
                /// A copy of the unit's title kept as text, so the item row does not refer to a
                /// unit record.
                /// </summary>
                public string UnitTitle { get; set; }

                public decimal Amount { get; set; }

                /// <summary>
                /// A decimal ratio stored per item line next to the unit title.
                /// </summary>
                public decimal BaseToUnitRatio { get; set; }

                public decimal PricePerUnit { get; set; }

                public decimal PricePerBaseUnit { get; set; }

                public decimal Total { get; set; }
            }

            /// <summary>
            /// Values 1 to 5 are stored as integers. Zero is not a member, so
            /// default(StoreDocumentType) has no name.
            /// </summary>
            public enum StoreDocumentType
            {
                Movement = 1,
                Retrieval = 2,
                Placement = 3,
                Sale = 4,
                Return = 5
            }

            /// <summary>
            /// Creating = -99 is far below the other values, so a range test on the stored integer
            /// keeps it apart from Draft, Applied and Deleted, which are 1 to 3.
            /// </summary>
            public enum StoreDocumentStatus
            {
                Creating = -99,
                Draft = 1,
                Applied = 2,
                Deleted = 3
            }
        }

        /// <summary>
        /// Snapshot group for V48. It introduces structured product units and barcodes, which later
        /// Product snapshots keep reusing.
        /// </summary>
        protected static class V48Entities
        {
            /// <summary>
            /// Used only inside Product.UnitsJson, so it has no key. It has no measure field;
            /// V55Entities.ProductUnit adds one.
            /// </summary>
            public sealed class ProductUnit
            {
                public Guid Id { get; set; }

                public string Title { get; set; }

                public decimal BaseToUnitRatio { get; set; }
            }

            /// <summary>
            /// Replaces the plain string barcodes of V45. A null UnitId lets a barcode stand
            /// without being tied to any unit.
            /// </summary>
            public sealed class ProductBarcode
            {
                public Guid? UnitId { get; set; }
                public string Value { get; set; }
            }
            /// <summary>
            /// The V48 Product row. Compared with V45Entities.Product it adds Units and Weighted,
            /// and turns Barcodes from strings into ProductBarcode objects.
            /// </summary>
            public sealed class Product
            {
                [Ignore]
                public ProductUnit[] Units { get; set; }

                [Ignore]
                public ProductBarcode[] Barcodes { get; set; }
                /// <summary>
                /// The flag's first name; V51 renames it IsWeighted.
                /// </summary>
                public bool Weighted { get; set; }

                [JsonIgnore]
                public string UnitsJson
                {
                    // A null Units array is written as [].
                    get => JsonConvert.SerializeObject(Units ?? new ProductUnit[0]);
                    // Blank text yields an empty unit array. Malformed JSON throws.
                    set => Units = string.IsNullOrWhiteSpace(value) ? new ProductUnit[0] : JsonConvert.DeserializeObject<ProductUnit[]>(value);
                }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new ProductBarcode[0]);
                    // JSON written in the V45 shape, an array of plain strings, cannot be read
                    // into ProductBarcode objects, so that text has to be converted before it is
                    // read with this class.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new ProductBarcode[0] : JsonConvert.DeserializeObject<ProductBarcode[]>(value);
                }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                [Ignore]
                public V45Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V45Entities.Component[0]);
                    // Blank text yields an empty array of V45 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V45Entities.Component[0] : JsonConvert.DeserializeObject<V45Entities.Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V47. Category positions become decimal, and a separate position table
        /// is added.
        /// </summary>
        protected static class V47Entities
        {
            /// <summary>
            /// Keyed by CategoryId, so the table can hold at most one position row per category.
            /// </summary>
            public class CategoryOrderPosition
            {
                [PrimaryKey]
                public Guid CategoryId { get; set; }
                /// <summary>
                /// A decimal position, matching the decimal Category.Position of this version.
                /// </summary>
                public decimal Position { get; set; }
            }

            /// <summary>
            /// Compared with V46Entities.Category, Position changes from int to decimal, and the
            /// other columns are the same.
            /// </summary>
            public class Category
            {
                /// <summary>
                /// Static readonly fields are not mapped by sqlite-net, so these three ids are
                /// never columns. They hold the same three Guid values as V46, V43 and V27
                /// Category.
                /// </summary>
                public static readonly Guid AllCategoriesId = new Guid("0926b689-6a72-4563-a4ac-d32699de57e0");
                public static readonly Guid WithoutCategoryId = new Guid("844bae73-725f-45d2-8c2c-5d966faa3043");
                public static readonly Guid RootCategoryId = new Guid("8344e58a-51a4-4077-9765-8a9c08c49065");

                [PrimaryKey]
                public Guid Id { get; set; }
                /// <summary>
                /// A non-nullable Guid, so a category with no parent still stores some Guid value
                /// here.
                /// </summary>
                public Guid ParentId { get; set; }
                /// <summary>
                /// A decimal replaces the earlier int, which allows fractional positions.
                /// </summary>
                public decimal Position { get; set; }
                public string Title { get; set; }
                public string PictureUrl { get; set; }
            }

        }

        /// <summary>
        /// Snapshot group for V46, holding the price-element visibility table and a Category with a
        /// parent and a position.
        /// </summary>
        protected static class V46Entities
        {
            /// <summary>
            /// Keyed by PriceElementId, so there is one hidden-state row per price element and
            /// inserting a duplicate id fails.
            /// </summary>
            public class PriceElementHidden
            {
                [PrimaryKey]
                public Guid PriceElementId { get; set; }
                public bool IsHidden { get; set; }
            }
            /// <summary>
            /// Compared with V43Entities.Category this adds ParentId and an int Position. V47 later
            /// changes Position to decimal.
            /// </summary>
            public class Category
            {
                /// <summary>
                /// Not mapped as columns, being static fields. The values match the V47, V43 and
                /// V27 Category ids.
                /// </summary>
                public static readonly Guid AllCategoriesId = new Guid("0926b689-6a72-4563-a4ac-d32699de57e0");
                public static readonly Guid WithoutCategoryId = new Guid("844bae73-725f-45d2-8c2c-5d966faa3043");
                public static readonly Guid RootCategoryId = new Guid("8344e58a-51a4-4077-9765-8a9c08c49065");

                [PrimaryKey]
                public Guid Id { get; set; }
                public Guid ParentId { get; set; }
                /// <summary>
                /// An integer position, which becomes decimal in V47.
                /// </summary>
                public int Position { get; set; }
                public string Title { get; set; }
                public string PictureUrl { get; set; }
            }

        }

        /// <summary>
        /// Snapshot group for V45. The Product here has a barcode array and a component shape with
        /// SlotNumber.
        /// </summary>
        protected static class V45Entities
        {
            /// <summary>
            /// Compared with V42Entities.Product this uses the V45 Component, which adds
            /// SlotNumber. Barcodes are still plain strings.
            /// </summary>
            public sealed class Product
            {
                /// <summary>
                /// Plain barcode strings, stored through BarcodesJson.
                /// </summary>
                [Ignore]
                public string[] Barcodes { get; set; }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new string[0]);
                    // Blank text yields an empty string array.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new string[0] : JsonConvert.DeserializeObject<string[]>(value);
                }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                /// <summary>
                /// Refers to V45Entities.Component in this same group.
                /// </summary>
                [Ignore]
                public Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new Component[0]);
                    // Blank text yields an empty component array. V31-shaped JSON parses too, with
                    // SlotNumber left at 0.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new Component[0] : JsonConvert.DeserializeObject<Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }

            /// <summary>
            /// Lives in Product.ComponentsJson and is reused by V48, V50 and V51 Product. Compared
            /// with V31Entities.Component it adds SlotNumber.
            /// </summary>
            public sealed class Component
            {
                public Guid CompositeProductId { get; set; }
                public Guid ProductId { get; set; }
                /// <summary>
                /// A bare unit id. V52 swaps it for the embedded ComponentUnit object.
                /// </summary>
                public Guid UnitId { get; set; }
                public decimal Amount { get; set; }
                public int SlotNumber { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V44, holding the Outlet table with an address column.
        /// </summary>
        protected static class V44Entities
        {
            /// <summary>
            /// Compared with V35Entities.Outlet it adds Address, and every other column keeps its
            /// name and type.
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
                /// <summary>
                /// A bool column, stored as 0 or 1.
                /// </summary>
                public bool AllowSubzeroSales { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V43, holding a Category table with a picture url.
        /// </summary>
        protected static class V43Entities
        {
            /// <summary>
            /// Compared with V27Entities.Category it adds PictureUrl. ParentId and Position arrive
            /// in V46.
            /// </summary>
            public class Category
            {
                /// <summary>
                /// Static, so not columns. They are the same Guid values as the V27 Category
                /// constants.
                /// </summary>
                public static readonly Guid AllCategoriesId = new Guid("0926b689-6a72-4563-a4ac-d32699de57e0");
                public static readonly Guid WithoutCategoryId = new Guid("844bae73-725f-45d2-8c2c-5d966faa3043");
                public static readonly Guid RootCategoryId = new Guid("8344e58a-51a4-4077-9765-8a9c08c49065");

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Title { get; set; }
                public string PictureUrl { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V42, whose Product keeps several barcodes.
        /// </summary>
        protected static class V42Entities
        {
            /// <summary>
            /// Compared with V41Entities.Product the single Barcode string becomes a string array
            /// stored as JSON.
            /// </summary>
            public sealed class Product
            {
                /// <summary>
                /// Stored through BarcodesJson. Before V42 a product had a single Barcode text
                /// column.
                /// </summary>
                [Ignore]
                public string[] Barcodes { get; set; }

                [JsonIgnore]
                public string BarcodesJson
                {
                    // A null Barcodes array is written as [].
                    get => JsonConvert.SerializeObject(Barcodes ?? new string[0]);
                    // Blank text yields an empty string array.
                    set => Barcodes = string.IsNullOrWhiteSpace(value) ? new string[0] : JsonConvert.DeserializeObject<string[]>(value);
                }
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                /// <summary>
                /// Uses the V31 component shape, which has no SlotNumber.
                /// </summary>
                [Ignore]
                public V31Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V31Entities.Component[0]);
                    // Blank text yields an empty array of V31 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V31Entities.Component[0] : JsonConvert.DeserializeObject<V31Entities.Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V41, holding a Product with a single barcode.
        /// </summary>
        protected static class V41Entities
        {
            /// <summary>
            /// Compared with V38Entities.Product, CanBeSold takes the place of InSale as the
            /// saleability column.
            /// </summary>
            public sealed class Product
            {
                public bool CanBeSold { get; set; }
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                /// <summary>
                /// A single barcode as a plain text column, turned into a JSON array in V42.
                /// </summary>
                public string Barcode { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                [Ignore]
                public V31Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V31Entities.Component[0]);
                    // Blank text yields an empty array of V31 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V31Entities.Component[0] : JsonConvert.DeserializeObject<V31Entities.Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V40, whose Unit gains a measure kind.
        /// </summary>
        protected static class V40Entities
        {
            /// <summary>
            /// Compared with V31Entities.Unit it adds Measure, and the other columns are unchanged.
            /// </summary>
            public sealed class Unit
            {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Title { get; set; }
                public string FullTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                /// <summary>
                /// Stored as an integer from 0 to 3, and Amount, the value 0, is the default for
                /// new rows.
                /// </summary>
                public UnitMeasure Measure { get; set; }
                public bool AllowInSale { get; set; }
                public bool AllowInOrder { get; set; }
                public Guid? BaseUnitId { get; set; }

                /// <summary>
                /// Picks which of the two titles to show. The result depends only on the two title
                /// properties.
                /// </summary>
                public string GetLongestTitle()
                {
                    // A FullTitle that is null, empty or only spaces falls through, so a FullTitle
                    // of a single space returns Title instead.
                    if (!string.IsNullOrWhiteSpace(FullTitle))
                        return FullTitle;

                    // May itself be null, since Title is not checked.
                    return Title;
                }
            }

            /// <summary>
            /// The explicit values 0 to 3 are what the Measure column holds. Changing them would
            /// reinterpret stored rows.
            /// </summary>
            public enum UnitMeasure
            {
                Amount = 0x00,
                Weight = 0x01,
                Length = 0x02,
                Volume = 0x03
            }
        }

        /// <summary>
        /// Snapshot group for V39, whose partner settings gain group-by-unit choices.
        /// </summary>
        protected static class V39Entities
        {
            /// <summary>
            /// Compared with V30Entities.PartnerSettings it adds one group-by-unit id per tab and a
            /// ProductsGroupByMode. It is keyed by PartnerId, so there is one row per partner.
            /// </summary>
            public sealed class PartnerSettings
            {
                [PrimaryKey]
                public Guid PartnerId { get; set; }
                public Guid PriceListAllTabCategoryId { get; set; }
                public Guid PriceListFavoritesTabCategoryId { get; set; }
                public Guid PriceListStoreTabCategoryId { get; set; }
                public Guid StocktakeCategoryId { get; set; }
                public Guid PriceListAllTabGroupByUnitId { get; set; }
                public Guid PriceListFavoritesTabGroupByUnitId { get; set; }
                public Guid PriceListStoreTabGroupByUnitId { get; set; }
                public Guid StocktakeGroupByUnitId { get; set; }
                /// <summary>
                /// Stored as 0 for ByCategory or 1 for ByUnit. New instances start at ByCategory.
                /// </summary>
                public ProductsGroupByMode ProductsGroupByMode { get; set; }

                /// <summary>
                /// MemberwiseClone makes a shallow copy, but each property here is a Guid or an
                /// enum, so the copy shares nothing with the source and can be changed on its own.
                /// </summary>
                public PartnerSettings Copy()
                {
                    return (PartnerSettings)MemberwiseClone();
                }
            }

            /// <summary>
            /// Explicit values 0 and 1 back the ProductsGroupByMode column.
            /// </summary>
            public enum ProductsGroupByMode
            {
                ByCategory = 0,
                ByUnit = 1
            }
        }

        /// <summary>
        /// Snapshot group for V38, whose Product gains IsArchived.
        /// </summary>
        protected static class V38Entities
        {
            /// <summary>
            /// Compared with V35Entities.Product it adds IsArchived, and everything else is the
            /// same.
            /// </summary>
            public sealed class Product
            {
                public bool IsArchived { get; set; }

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string Barcode { get; set; }
                /// <summary>
                /// The saleability column of this shape. V41 replaces it with CanBeSold.
                /// </summary>
                public bool InSale { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                [Ignore]
                public V31Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V31Entities.Component[0]);
                    // Blank text yields an empty array of V31 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V31Entities.Component[0] : JsonConvert.DeserializeObject<V31Entities.Component[]>(value);
                }
                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V35. Departments become Outlets nested in the Partner row, and
        /// Product takes Id as its key.
        /// </summary>
        protected static class V35Entities
        {
            /// <summary>
            /// Keyed by Id where V33Entities.Department used ServerId, and it adds PictureUrl. It
            /// is also written as JSON inside Partner.OutletsJson.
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
            /// A partner row whose outlets and suppliers are stored as JSON text columns rather
            /// than as separate rows.
            /// </summary>
            public class Partner
            {
                [JsonIgnore]
                public string OutletsJson
                {
                    // A null Outlets array is written as [], and each outlet is written with all
                    // of its fields.
                    get => JsonConvert.SerializeObject(Outlets ?? new Outlet[0]);
                    // Blank text yields an empty outlet array. Malformed JSON throws during the
                    // load.
                    set => Outlets = string.IsNullOrWhiteSpace(value) ? new Outlet[0] : JsonConvert.DeserializeObject<Outlet[]>(value);
                }

                [JsonIgnore]
                public string SuppliersJson
                {
                    // Each supplier is written as a small object holding only its Id.
                    get => JsonConvert.SerializeObject(Suppliers ?? new V28Entities.Supplier[0]);
                    // Blank text yields an empty supplier array.
                    set => Suppliers = string.IsNullOrWhiteSpace(value) ? new V28Entities.Supplier[0] : JsonConvert.DeserializeObject<V28Entities.Supplier[]>(value);
                }

                [PrimaryKey]
                public Guid Id { get; set; }
                public bool InternetFranchiseAllowed { get; set; }
                public bool IsBlocked { get; set; }
                public Guid ReserveStoreId { get; set; }
                public bool ReferralEnabled { get; set; }
                /// <summary>
                /// The price list id column under a new name; V31Entities.Partner calls it
                /// PriceListId.
                /// </summary>
                public Guid SalePriceListId { get; set; }

                [Ignore]
                public Outlet[] Outlets { get; set; }

                [Ignore]
                public V28Entities.Supplier[] Suppliers { get; set; }
            }

            /// <summary>
            /// Compared with V34Entities.Product, the key is Id instead of ServerId, PictureURL and
            /// AccountingUnitId are spelled differently, the Component JSON column is
            /// ComponentsJson and CanBeSold is replaced by InSale. Column names differ, so rows
            /// cannot be copied by name alone.
            /// </summary>
            public sealed class Product
            {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Article { get; set; }
                public string Title { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }
                public string Barcode { get; set; }
                public bool InSale { get; set; }
                public string PictureURL { get; set; }
                public Guid SupplierId { get; set; }
                public Guid AccountingUnitId { get; set; }
                public bool IsComposite { get; set; }

                [Ignore]
                public V31Entities.Component[] Components { get; set; }

                [JsonIgnore]
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                [JsonIgnore]
                public string ComponentsJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V31Entities.Component[0]);
                    // Blank text yields an empty array of V31 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V31Entities.Component[0] : JsonConvert.DeserializeObject<V31Entities.Component[]>(value);
                }

                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V34, holding a Product with composite components and a delete flag.
        /// </summary>
        protected static class V34Entities
        {
            /// <summary>
            /// Compared with V31Entities.Product it drops RecommendedPrice and SaleUnits and adds
            /// IsDeleted. It is still keyed by ServerId.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }
                public Guid SupplierId { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }

                /// <summary>
                /// Unlike later snapshots this lacks JsonIgnore, so Json.NET output of this object
                /// contains both Categories and CategoriesJson.
                /// </summary>
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                /// <summary>Идентификатор основной единицы учёта остатков (уникального сочетания Аналитики учета номенклатуры)</summary>
                public Guid AccouningUnitId { get; set; }

                public bool IsComposite { get; set; }

                [Ignore]
                public V31Entities.Component[] Components { get; set; }

                /// <summary>
                /// The column is named ComponentJson, in the singular. From V35 the column is
                /// ComponentsJson, so the value has to be moved between the two names.
                /// </summary>
                public string ComponentJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new V31Entities.Component[0]);
                    // Blank text yields an empty array of V31 components.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new V31Entities.Component[0] : JsonConvert.DeserializeObject<V31Entities.Component[]>(value);
                }

                public bool IsDeleted { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V33, whose Department gains AllowSubzeroSales.
        /// </summary>
        protected static class V33Entities
        {
            /// <summary>
            /// Compared with V31Entities.Department it adds AllowSubzeroSales, and the rest is
            /// unchanged.
            /// </summary>
            public class Department
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public Guid StoreId { get; set; }
                public string Country { get; set; }
                public string City { get; set; }
                public string Title { get; set; }
                public bool IsPickupPoint { get; set; }
                public Guid PriceListId { get; set; }
                public bool AllowSubzeroSales { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V31, which brings prices per price list and unit, partner and
        /// department price list ids, and composite products.
        /// </summary>
        protected static class V31Entities
        {
            /// <summary>
            /// Keyed by an auto-incremented integer, so nothing in the key stops two rows with the
            /// same price list, product and unit. Uniqueness of that combination is not enforced by
            /// this schema.
            /// </summary>
            public class Price
            {
                /// <summary>
                /// On insert sqlite-net lets SQLite assign this value and writes it back to the
                /// object.
                /// </summary>
                [PrimaryKey, AutoIncrement]
                public int SurrogateId { get; set; }

                /// <summary>
                /// Columns sharing the DepPriceId name form one composite index, ordered by Order:
                /// PriceListId, then ProductId, then UnitId. A lookup by PriceListId alone, or by
                /// PriceListId and ProductId together, can use the index.
                /// </summary>
                [Indexed(Name = "DepPriceId", Order = 2)]
                public Guid ProductId { get; set; }

                /// <summary>
                /// The first column of DepPriceId, which is why queries filtered only by price list
                /// can still use the index.
                /// </summary>
                [Indexed(Name = "DepPriceId", Order = 1)]
                public Guid PriceListId { get; set; }

                /// <summary>
                /// The last column of DepPriceId, so it helps only when PriceListId and ProductId
                /// are also filtered.
                /// </summary>
                [Indexed(Name = "DepPriceId", Order = 3)]
                public Guid UnitId { get; set; }

                public decimal Value { get; set; }

                /// <summary>
                /// A soft-delete flag, so a removed price can stay as a row.
                /// </summary>
                public bool IsDeleted { get; set; }

            }

            /// <summary>
            /// Tracks the last sync per price list. With an auto-increment key, more than one row
            /// can carry the same PriceListId.
            /// </summary>
            public sealed class PriceListPricesSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public Guid PriceListId { get; set; }

                /// <summary>
                /// Nullable, so NULL can stand for a price list with no recorded sync.
                /// </summary>
                public DateTime? LastSynchronizationDateTime { get; set; }
            }
            /// <summary>
            /// Compared with V27Entities.Department it adds PriceListId.
            /// </summary>
            public class Department
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public Guid StoreId { get; set; }
                public string Country { get; set; }
                public string City { get; set; }
                public string Title { get; set; }
                public bool IsPickupPoint { get; set; }
                public Guid PriceListId { get; set; }
            }

            /// <summary>
            /// Compared with V27Entities.Partner it adds PriceListId.
            /// </summary>
            public sealed class Partner
            {
                [PrimaryKey]
                public Guid PartnerServerId { get; set; }
                public bool InternetFranchiseAllowed { get; set; }
                public bool IsBlocked { get; set; }
                public Guid ReserveStoreId { get; set; }
                public bool ReferralEnabled { get; set; }
                public Guid PriceListId { get; set; }
            }

            /// <summary>
            /// Compared with V28Entities.Unit it adds BaseUnitId.
            /// </summary>
            public sealed class Unit
            {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Title { get; set; }
                public string FullTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public bool AllowInSale { get; set; }
                public bool AllowInOrder { get; set; }
                /// <summary>
                /// Nullable, so a unit with no base unit stores NULL.
                /// </summary>
                public Guid? BaseUnitId { get; set; }

                /// <summary>
                /// Returns FullTitle unless it is null, empty or whitespace, and otherwise Title.
                /// </summary>
                public string GetLongestTitle()
                {
                    // For example, FullTitle "" returns Title, and FullTitle "Kilogram" returns
                    // "Kilogram".
                    if (!string.IsNullOrWhiteSpace(FullTitle))
                        return FullTitle;

                    return Title;
                }
            }

            /// <summary>
            /// Compared with V29Entities.Product it adds IsComposite and the components column,
            /// which is named ComponentJson here.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                /// <summary>
                /// A decimal column kept in this shape; it disappears from Product in V34.
                /// </summary>
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }
                public Guid SupplierId { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }

                /// <summary>
                /// No JsonIgnore, so serialising this object with Json.NET emits both Categories
                /// and CategoriesJson.
                /// </summary>
                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                /// <summary>Идентификатор основной единицы учёта остатков (уникального сочетания Аналитики учета номенклатуры)</summary>
                public Guid AccouningUnitId { get; set; }

                /// <summary>
                /// Not a column; stored through SaleUnitsJson as a JSON array of Guid strings.
                /// </summary>
                [Ignore]
                public Guid[] SaleUnits { get; set; }

                /// <summary>
                /// The column name here is SaleUnitsJson, while V28 calls the same kind of column
                /// SecondaryUnitsJson.
                /// </summary>
                public string SaleUnitsJson
                {
                    // A null SaleUnits array is written as [].
                    get => JsonConvert.SerializeObject(SaleUnits ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => SaleUnits = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                public bool IsComposite { get; set; }

                /// <summary>
                /// Refers to V31Entities.Component in this group, which has no SlotNumber.
                /// </summary>
                [Ignore]
                public Component[] Components { get; set; }

                /// <summary>
                /// The singular column name that V34 keeps and V35 renames to ComponentsJson.
                /// </summary>
                public string ComponentJson
                {
                    // A null Components array is written as [].
                    get => JsonConvert.SerializeObject(Components ?? new Component[0]);
                    // Blank text yields an empty component array.
                    set => Components = string.IsNullOrWhiteSpace(value) ? new Component[0] : JsonConvert.DeserializeObject<Component[]>(value);
                }
            }

            /// <summary>
            /// Lives only inside the component JSON. V45 adds SlotNumber and V52 embeds the unit
            /// object in place of UnitId.
            /// </summary>
            public sealed class Component
            {
                public Guid CompositeProductId { get; set; }

                public Guid ProductId { get; set; }

                public Guid UnitId { get; set; }

                public decimal Amount { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V30, holding per-partner category selections.
        /// </summary>
        protected static class V30Entities
        {
            /// <summary>
            /// Keyed by PartnerId, so there is one settings row per partner. It holds the same four
            /// category id columns as V27Entities.UserSettings, which keys them by user.
            /// </summary>
            public sealed class PartnerSettings
            {
                [PrimaryKey]
                public Guid PartnerId { get; set; }
                public Guid PriceListAllTabCategoryId { get; set; }
                public Guid PriceListFavoritesTabCategoryId { get; set; }
                public Guid PriceListStoreTabCategoryId { get; set; }
                public Guid StocktakeCategoryId { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V29, whose Product renames the secondary-units column.
        /// </summary>
        protected static class V29Entities
        {
            /// <summary>
            /// Compared with V28Entities.Product, SecondaryUnits and SecondaryUnitsJson become
            /// SaleUnits and SaleUnitsJson, so the values move between differently named columns.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }
                public Guid SupplierId { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }

                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                /// <summary>Идентификатор основной единицы учёта остатков (уникального сочетания Аналитики учета номенклатуры)</summary>
                public Guid AccouningUnitId { get; set; }

                /// <summary>
                /// Not a column; stored through SaleUnitsJson.
                /// </summary>
                [Ignore]
                public Guid[] SaleUnits { get; set; }

                public string SaleUnitsJson
                {
                    // A null SaleUnits array is written as [].
                    get => JsonConvert.SerializeObject(SaleUnits ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => SaleUnits = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }
            }
        }

        /// <summary>
        /// Snapshot group for V28, adding suppliers, units and unit-aware sale items.
        /// </summary>
        protected static class V28Entities
        {
            /// <summary>
            /// Keyed by SupplierId, so there is at most one sync row per supplier. Unlike the other
            /// sync tables, its timestamp is not nullable.
            /// </summary>
            public class SupplierSynchronizationResult
            {
                [PrimaryKey]
                public Guid SupplierId { get; set; }
                /// <summary>
                /// A non-nullable DateTime, so a new instance holds DateTime.MinValue rather than
                /// NULL.
                /// </summary>
                public DateTime LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// A table with only its key. It is also embedded as JSON in V35 Partner.SuppliersJson.
            /// </summary>
            public sealed class Supplier
            {
                [PrimaryKey]
                public Guid Id { get; set; }
            }

            /// <summary>
            /// The first Unit table shape here. V31 adds BaseUnitId and V40 adds Measure.
            /// </summary>
            public sealed class Unit
            {
                [PrimaryKey]
                public Guid Id { get; set; }
                public string Title { get; set; }
                public string FullTitle { get; set; }
                public decimal BaseToUnitRatio { get; set; }
                public bool AllowInSale { get; set; }
                public bool AllowInOrder { get; set; }
            }

            /// <summary>
            /// Compared with V27Entities.SaleItem it adds UnitTitle and BaseToUnitRatio, copied
            /// onto the line rather than referenced through a unit id.
            /// </summary>
            public class SaleItem
            {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }

                /// <summary>
                /// A single-column index on SaleId, so loading the lines of one sale does not scan
                /// the table.
                /// </summary>
                [Indexed]
                public Guid SaleId { get; set; }

                public Guid ProductServerId { get; set; }

                public string UnitTitle { get; set; }

                public decimal BaseToUnitRatio { get; set; }

                public decimal Discount { get; set; }

                /// <summary>
                /// Reuses the V16 DiscountType, where Absolute is 0 and Percent is 1.
                /// </summary>
                public V16Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }

                public decimal InitialPricePerUnit { get; set; }

                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
            }

            /// <summary>
            /// Compared with V27Entities.Product it adds SupplierId, AccouningUnitId and
            /// SecondaryUnits.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }
                public Guid SupplierId { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }

                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }

                /// <summary>Идентификатор основной единицы учёта остатков (уникального сочетания Аналитики учета номенклатуры)</summary>
                public Guid AccouningUnitId { get; set; }

                /// <summary>
                /// Not a column; stored through SecondaryUnitsJson.
                /// </summary>
                [Ignore]
                public Guid[] SecondaryUnits { get; set; }

                public string SecondaryUnitsJson
                {
                    // A null SecondaryUnits array is written as [].
                    get => JsonConvert.SerializeObject(SecondaryUnits ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => SecondaryUnits = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }
            }
        }

        /// <summary>
        /// Snapshot group for V27, in which the server ids that were long in V26 and earlier become
        /// Guid across the tables.
        /// </summary>
        protected static class V27Entities
        {
            /// <summary>
            /// The same table as the V26 shape, but TradePointServerId is a Guid instead of a long,
            /// so existing values cannot be carried over as they are.
            /// </summary>
            public sealed class DepartmentPricesSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>
                /// A Guid, replacing the long id of V26.
                /// </summary>
                public Guid TradePointServerId { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// Same shape as the V26 table, with StoreServerId as a Guid.
            /// </summary>
            public sealed class StoreAmountsSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public Guid StoreServerId { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// Compared with V23Entities.Product, ServerId and Categories become Guids. Favourites
            /// are not part of this row.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }

                [Ignore]
                public Guid[] Categories { get; set; }

                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new Guid[0]);
                    // Blank text yields an empty Guid array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new Guid[0] : JsonConvert.DeserializeObject<Guid[]>(value);
                }
            }

            /// <summary>
            /// The composite index DepPriceId orders DepartmentServerId first, then
            /// ProductServerId, so a lookup by department alone can use it.
            /// </summary>
            public class DepartmentProductPrice
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed(Name = "DepPriceId", Order = 2)]
                public Guid ProductServerId { get; set; }

                [Indexed(Name = "DepPriceId", Order = 1)]
                public Guid DepartmentServerId { get; set; }

                public decimal Price { get; set; }
            }

            /// <summary>
            /// The composite index DepAmountId orders StoreServerId first, then ProductServerId.
            /// </summary>
            public class StoreProductAmount
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed(Name = "DepAmountId", Order = 2)]
                public Guid ProductServerId { get; set; }

                [Indexed(Name = "DepAmountId", Order = 1)]
                public Guid StoreServerId { get; set; }

                /// <summary>
                /// A decimal amount, as it has been since V21; V16 stored an int.
                /// </summary>
                public decimal Amount { get; set; }
            }

            /// <summary>
            /// Keyed by ProductId, so a product has at most one favourite row.
            /// </summary>
            public class ProductFavorite
            {
                [PrimaryKey]
                public Guid ProductId { get; set; }

                public bool IsFavorite { get; set; }
            }

            /// <summary>
            /// StocktakingServerId is indexed on its own, which speeds up reading the items of one
            /// stocktaking.
            /// </summary>
            public class StocktakeItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed]
                public Guid StocktakingServerId { get; set; }

                public decimal Amount { get; set; }

                public Guid ProductServerId { get; set; }
            }

            /// <summary>
            /// Compared with V26Entities.SaleItem, ProductServerId becomes a Guid.
            /// </summary>
            public class SaleItem
            {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }

                [Indexed]
                public Guid SaleId { get; set; }

                public Guid ProductServerId { get; set; }

                public decimal Discount { get; set; }

                public V16Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }

                public decimal InitialPricePerUnit { get; set; }

                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
            }

            /// <summary>
            /// Keyed by UserServerId, now a Guid.
            /// </summary>
            public class User
            {
                [PrimaryKey]
                public Guid UserServerId { get; set; }
                public string UserName { get; set; }
                public V16Entities.UserRole Role { get; set; }
                public Guid PartnerServerId { get; set; }
                /// <summary>
                /// Holds a tick count. With .NET's 100-nanosecond ticks, an offset of three hours
                /// is 108,000,000,000.
                /// </summary>
                public long UtcOffsetTicks { get; set; }
                public string AvatarURL { get; set; }
                /// <summary>
                /// A per-user bool permission column, stored as 0 or 1.
                /// </summary>
                public bool ChangePriceAbility { get; set; }
            }

            /// <summary>
            /// Keyed by ServerId, now a Guid.
            /// </summary>
            public class Department
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public Guid StoreId { get; set; }
                public string Country { get; set; }
                public string City { get; set; }
                public string Title { get; set; }
                public bool IsPickupPoint { get; set; }
            }

            /// <summary>
            /// Compared with V25Entities.Sale, the department and user ids become Guids.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                /// <summary>
                /// The third column of UserIndex, after UserServerId and IsCompleted.
                /// </summary>
                [Indexed(Name = "UserIndex", Order = 3)]
                public Guid DepartmentServerId { get; set; }

                /// <summary>
                /// The first column of UserIndex, so queries by user, or by user and completion
                /// state, can use it.
                /// </summary>
                [Indexed(Name = "UserIndex", Order = 1)]
                public Guid UserServerId { get; set; }

                /// <summary>
                /// The second column of UserIndex. A bool is stored as 0 or 1, so an index entry
                /// separates a user's open sales from completed ones.
                /// </summary>
                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }


                public V16Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                /// <summary>
                /// Unlike the array-backed columns this stays NULL when there is no referral, so a
                /// NULL column and a missing referral mean the same thing.
                /// </summary>
                public string ReferralJson
                {
                    // A null Referral is written as SQL NULL, not as the text null.
                    get => Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    // Blank text yields a null Referral. Other text goes through the Referral
                    // constructor, which throws if the session, the card or the strategies are
                    // missing or do not match.
                    set => Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V23Entities.Referral>(value);
                }

                public string CustomerEmailOrPhone { get; set; }

                /// <summary>
                /// Not a column; stored through ReferralJson.
                /// </summary>
                [Ignore]
                public V23Entities.Referral Referral { get; set; }
            }

            public sealed class UserSettings
            {
                [PrimaryKey]
                public Guid UserServerId { get; set; }
                /// <summary>
                /// Nullable, so NULL means no current department has been picked.
                /// </summary>
                public Guid? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool ScannerAlertOn { get; set; }
                public bool ItemAddedAlertOn { get; set; }
                public bool FastPhoneItemAdding { get; set; }
                public int LastPriceWindowTabNumber { get; set; }
                /// <summary>
                /// Stored as the V20 TabletMode integer, 0 to 2.
                /// </summary>
                public V20Entities.TabletMode TabletMode { get; set; }
                public V20Entities.PriceListView PhoneModePriceListView { get; set; }
                public V20Entities.PriceListView TabletModePriceListView { get; set; }
                public Guid PriceListAllTabCategoryId { get; set; }
                public Guid PriceListFavoritesTabCategoryId { get; set; }
                public Guid PriceListStoreTabCategoryId { get; set; }
                public Guid StocktakeCategoryId { get; set; }
                public bool KeepScreenOn { get; set; }
            }

            /// <summary>
            /// Keyed by ServerId. The optional trade point is nullable.
            /// </summary>
            public class Stocktaking
            {
                [PrimaryKey]
                public Guid ServerId { get; set; }
                public string StoreTitle { get; set; }
                public Guid StoreServerId { get; set; }
                public Guid? TradePointServerId { get; set; }
                public Guid UserServerId { get; set; }
            }

            /// <summary>
            /// Keyed by PartnerServerId, now a Guid.
            /// </summary>
            public sealed class Partner
            {
                [PrimaryKey]
                public Guid PartnerServerId { get; set; }
                public bool InternetFranchiseAllowed { get; set; }
                public bool IsBlocked { get; set; }
                public Guid ReserveStoreId { get; set; }
                public bool ReferralEnabled { get; set; }
            }

            /// <summary>
            /// A minimal category with Id and Title. The three Guid constants here are static
            /// fields, not columns.
            /// </summary>
            public class Category
            {
                /// <summary>
                /// The same three values appear in V43, V46 and V47 Category, so ids written under
                /// one version still match in the others.
                /// </summary>
                public static readonly Guid AllCategoriesId = new Guid("0926b689-6a72-4563-a4ac-d32699de57e0");
                public static readonly Guid WithoutCategoryId = new Guid("844bae73-725f-45d2-8c2c-5d966faa3043");
                public static readonly Guid RootCategoryId = new Guid("8344e58a-51a4-4077-9765-8a9c08c49065");

                [PrimaryKey]
                public Guid Id { get; set; }
                public string Title { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V26, the last version in which server ids are long.
        /// </summary>
        protected static class V26Entities
        {
            public sealed class DepartmentPricesSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>
                /// Still a long, which V27 turns into a Guid.
                /// </summary>
                public long TradePointServerId { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            public sealed class StoreAmountsSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public long StoreServerId { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// Compared with V21Entities.SaleItem it adds InitialPricePerUnit next to
            /// SellPricePerUnit.
            /// </summary>
            public class SaleItem
            {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }

                [Indexed]
                public Guid SaleId { get; set; }

                public long ProductServerId { get; set; }

                public decimal Discount { get; set; }

                public V16Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }

                public decimal InitialPricePerUnit { get; set; }

                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
            }

            /// <summary>
            /// Compared with V16Entities.User it adds ChangePriceAbility.
            /// </summary>
            public class User
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public string UserName { get; set; }
                public V16Entities.UserRole Role { get; set; }
                public long PartnerServerId { get; set; }
                public long UtcOffsetTicks { get; set; }
                public string AvatarURL { get; set; }
                public bool ChangePriceAbility { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V25, holding one Sale shape.
        /// </summary>
        protected static class V25Entities
        {
            /// <summary>
            /// Compared with V24Entities.Sale, ReferralDiscountEnabled is replaced by DiscountType
            /// and Discount.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                [Indexed(Name = "UserIndex", Order = 3)]
                public long DepartmentServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 1)]
                public long UserServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }


                public V16Entities.DiscountType DiscountType { get; set; }
                public decimal Discount { get; set; }

                public string ReferralJson
                {
                    // A null Referral is written as SQL NULL.
                    get => Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    // Blank text yields a null Referral; other text is rebuilt through the
                    // Referral constructor.
                    set => Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V23Entities.Referral>(value);
                }

                public string CustomerEmailOrPhone { get; set; }

                [Ignore]
                public V23Entities.Referral Referral { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V24, adding the customer contact to Sale and KeepScreenOn to
        /// UserSettings.
        /// </summary>
        protected static class V24Entities
        {
            /// <summary>
            /// Compared with V23Entities.Sale it adds CustomerEmailOrPhone.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                [Indexed(Name = "UserIndex", Order = 3)]
                public long DepartmentServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 1)]
                public long UserServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }

                public bool ReferralDiscountEnabled { get; set; }

                public string ReferralJson
                {
                    // A null Referral is written as SQL NULL.
                    get => Referral == null ? null : JsonConvert.SerializeObject(Referral);
                    // Blank text yields a null Referral.
                    set => Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<V23Entities.Referral>(value);
                }

                public string CustomerEmailOrPhone { get; set; }

                [Ignore]
                public V23Entities.Referral Referral { get; set; }
            }

            /// <summary>
            /// Compared with V22Entities.UserSettings it adds KeepScreenOn.
            /// </summary>
            public sealed class UserSettings
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public long? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool ScannerAlertOn { get; set; }
                public bool ItemAddedAlertOn { get; set; }
                public bool FastPhoneItemAdding { get; set; }
                public int LastPriceWindowTabNumber { get; set; }
                public V20Entities.TabletMode TabletMode { get; set; }
                public V20Entities.PriceListView PhoneModePriceListView { get; set; }
                public V20Entities.PriceListView TabletModePriceListView { get; set; }
                public long PriceListAllTabCategoryId { get; set; }
                public long PriceListFavoritesTabCategoryId { get; set; }
                public long PriceListStoreTabCategoryId { get; set; }
                public long StocktakeCategoryId { get; set; }
                public bool KeepScreenOn { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V23, which introduces the referral model stored as JSON on sales and
        /// moves favourites into their own table.
        /// </summary>
        protected static class V23Entities
        {
            /// <summary>
            /// Compared with V20Entities.Product, IsFavorite is gone; favourites live in the
            /// ProductFavorite table.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public long ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }

                [Ignore]
                public long[] Categories { get; set; }

                public string CategoriesJson
                {
                    // A null Categories array is written as [], with long ids as JSON numbers.
                    get => JsonConvert.SerializeObject(Categories ?? new long[0]);
                    // Blank text yields an empty long array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new long[0] : JsonConvert.DeserializeObject<long[]>(value);
                }
            }

            /// <summary>
            /// Keyed by ProductId, a long here and a Guid from V27, so there is one flag row per
            /// product.
            /// </summary>
            public class ProductFavorite
            {
                [PrimaryKey]
                public long ProductId { get; set; }
                public bool IsFavorite { get; set; }
            }

            /// <summary>
            /// Compared with V18Entities.Partner, the ReferralEndpoint text becomes a
            /// ReferralEnabled flag.
            /// </summary>
            public sealed class Partner
            {
                [PrimaryKey]
                public long PartnerServerId { get; set; }
                public bool InternetFranchiseAllowed { get; set; }
                public bool IsBlocked { get; set; }
                public long ReserveStoreId { get; set; }
                public bool ReferralEnabled { get; set; }
            }

            /// <summary>
            /// Not a table; it is held as JSON in Sale.ReferralJson. Its only constructor takes
            /// parameters, so Json.NET goes through it when deserialising, matching parameters to
            /// JSON property names.
            /// </summary>
            public class Referral
            {
                /// <summary>
                /// Checks the inputs, stores them, then works out the chosen strategy and the
                /// non-blocked ones. The last two are JsonIgnore, so they are rebuilt on every
                /// deserialisation rather than stored.
                /// </summary>
                public Referral(ReferralSession session, ReferralCard card, ReferralCardStrategy[] cardStrategies, ReferralClient client)
                {
                    // A null strategy array is rejected before anything is assigned.
                    if (cardStrategies == null)
                        throw new ArgumentNullException(nameof(cardStrategies));

                    // An empty array is rejected too, since the lookup below would have nothing to
                    // search.
                    if (cardStrategies.Length == 0)
                        throw new ArgumentException(nameof(cardStrategies));

                    // The session and the card are required, while Client may be null.
                    Session = session ?? throw new ArgumentNullException(nameof(session));
                    Card = card ?? throw new ArgumentNullException(nameof(card));
                    CardStrategies = cardStrategies;
                    Client = client;

                    // First throws InvalidOperationException when no strategy has the card's
                    // CardStrategyId. For example, a card with CardStrategyId 7 and strategies
                    // with ids 1 and 2 cannot be constructed.
                    CardStrategy = CardStrategies.First(t => t.Id == card.CardStrategyId);
                    // Keeps the strategies whose IsBlocked is false, in their original order. The
                    // result can be empty even though CardStrategies is not.
                    ActiveCardStrategies = cardStrategies.Where(t => !t.IsBlocked).ToArray();
                }

                public ReferralSession Session { get; }
                public ReferralCard Card { get; }

                /// <summary>
                /// Left out of the JSON because the constructor derives it again from Card and
                /// CardStrategies.
                /// </summary>
                [JsonIgnore]
                public ReferralCardStrategy CardStrategy { get; }

                public ReferralCardStrategy[] CardStrategies { get; }

                /// <summary>
                /// Derived in the constructor and not written to JSON.
                /// </summary>
                [JsonIgnore]
                public ReferralCardStrategy[] ActiveCardStrategies { get; }

                public ReferralClient Client { get; }
            }

            /// <summary>
            /// Nested in Referral JSON. Profile may be null.
            /// </summary>
            public class ReferralClient
            {
                public ReferralProfile Profile { get; set; }
                public string ReferrerCardNumber { get; set; }
                public int Level { get; set; }
            }

            /// <summary>
            /// Adds balance and dates to the Number and CardStrategyId it inherits from
            /// ReferralCardPut.
            /// </summary>
            public class ReferralCard : ReferralCardPut
            {
                public decimal Balance { get; set; }

                public decimal Cashflow { get; set; }

                public DateTime? LastPurchaseDate { get; set; }

                public DateTime? IssueDate { get; set; }
            }

            /// <summary>
            /// Adds a referrer card number and a department id to the inherited card fields.
            /// </summary>
            public class ReferralCardPost : ReferralCardPut
            {
                public string ReferrerCardNumber { get; set; }
                public long DepartmentId { get; set; }
            }

            /// <summary>
            /// The base card shape. CardStrategyId is what the Referral constructor matches against
            /// the strategies.
            /// </summary>
            public class ReferralCardPut
            {
                public string Number { get; set; }
                public long CardStrategyId { get; set; }
            }

            /// <summary>
            /// A referral strategy as held in JSON. The two computed properties below are
            /// JsonIgnore, so they are not written out.
            /// </summary>
            public class ReferralCardStrategy
            {
                public long Id { get; set; }
                public string Title { get; set; }
                public decimal Discount { get; set; }
                public decimal WelcomeBonus { get; set; }
                public decimal InviteBonus { get; set; }
                public bool IsBlocked { get; set; }
                public ReferralCashbackPolicy[] ReferralCashbackPolicies { get; set; }

                /// <summary>
                /// Turns the stored percentage into a fraction, so a Discount of 15 gives 0.15.
                /// </summary>
                [JsonIgnore]
                public decimal InternalDiscount => Discount / 100m;

                /// <summary>
                /// Takes the Cashback of the first policy whose Level is 0. A null policy array or
                /// no level-0 policy gives 0. For example, policies at level 1 with 3 and level 0
                /// with 5 give 5.
                /// </summary>
                [JsonIgnore]
                public decimal Cashback => (ReferralCashbackPolicies?.FirstOrDefault(t => t.Level == 0)?.Cashback).GetValueOrDefault();
            }

            /// <summary>
            /// Nested in strategy JSON; Level 0 is the one Cashback reads.
            /// </summary>
            public sealed class ReferralCashbackPolicy
            {
                public int Level { get; set; }
                public decimal Cashback { get; set; }
            }

            /// <summary>
            /// Adds nothing to ReferralProfilePut; it exists as a separate type name for the
            /// client's profile.
            /// </summary>
            public class ReferralProfile : ReferralProfilePut
            {
            }

            /// <summary>
            /// Adds a card number to the profile fields.
            /// </summary>
            public class ReferralProfilePost : ReferralProfilePut
            {
                public string CardNumber { get; set; }
            }

            public class ReferralProfilePut
            {
                public string FirstName { get; set; }
                public string LastName { get; set; }
                public string Patronymic { get; set; }
                /// <summary>
                /// Nullable, so JSON can leave the sex out.
                /// </summary>
                public ReferralSex? Sex { get; set; }
                public string Phone { get; set; }
                public string Email { get; set; }
                public DateTime? BirthDate { get; set; }
                public string City { get; set; }
            }

            /// <summary>
            /// Explicit values 0 and 1, written as integers by Json.NET's default settings.
            /// </summary>
            public enum ReferralSex
            {
                Male = 0,
                Female = 1
            }

            /// <summary>
            /// Adds an expiry, as a DateTimeOffset, to the session fields.
            /// </summary>
            public class ReferralSession : ReferralSessionPut
            {
                public DateTimeOffset Expires { get; set; }
            }

            public class ReferralSessionPost
            {
                public string Key { get; set; }
                public ReferralKeyType Type { get; set; }
            }

            public class ReferralSessionPut
            {
                public string Id { get; set; }
                public ReferralSessionStatus Status { get; set; }
                public string ConfirmationCode { get; set; }
            }

            /// <summary>
            /// Active is 0, so a session without a status in its JSON reads as Active.
            /// </summary>
            public enum ReferralSessionStatus
            {
                Active = 0,
                NotConfirmed = 1
            }

            /// <summary>
            /// Values don't follow declaration order: Phone is 0 and is the default, while
            /// CardNumber is 1.
            /// </summary>
            public enum ReferralKeyType
            {
                CardNumber = 1,
                Phone = 0
            }
            /// <summary>
            /// Compared with V19Entities.Sale, the bonus-card columns and confirmation fields give
            /// way to ReferralDiscountEnabled and ReferralJson.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                [Indexed(Name = "UserIndex", Order = 3)]
                public long DepartmentServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 1)]
                public long UserServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }
                public bool ReferralDiscountEnabled { get; set; }

                public string ReferralJson
                {
                    // A null Referral is written as SQL NULL.
                    get => this.Referral == null ? null : JsonConvert.SerializeObject(this.Referral);
                    // Blank text yields a null Referral. Other text is rebuilt through the
                    // Referral constructor, which can throw.
                    set => this.Referral = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<Referral>(value);
                }

                [Ignore]
                public Referral Referral { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V22, holding one UserSettings shape.
        /// </summary>
        protected static class V22Entities
        {
            /// <summary>
            /// Compared with V21Entities.UserSettings it adds FastPhoneItemAdding.
            /// </summary>
            public sealed class UserSettings
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public long? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool ScannerAlertOn { get; set; }
                public bool ItemAddedAlertOn { get; set; }
                public bool FastPhoneItemAdding { get; set; }
                public int LastPriceWindowTabNumber { get; set; }
                public V20Entities.TabletMode TabletMode { get; set; }
                public V20Entities.PriceListView PhoneModePriceListView { get; set; }
                public V20Entities.PriceListView TabletModePriceListView { get; set; }
                public long PriceListAllTabCategoryId { get; set; }
                public long PriceListFavoritesTabCategoryId { get; set; }
                public long PriceListStoreTabCategoryId { get; set; }
                public long StocktakeCategoryId { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V21, where stock amounts become decimal and StocktakeCategoryId is
        /// added.
        /// </summary>
        protected static class V21Entities
        {
            /// <summary>
            /// Compared with V20Entities.UserSettings it adds StocktakeCategoryId.
            /// </summary>
            public sealed class UserSettings
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public long? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool ScannerAlertOn { get; set; }
                public bool ItemAddedAlertOn { get; set; }
                public int LastPriceWindowTabNumber { get; set; }
                public V20Entities.TabletMode TabletMode { get; set; }
                public V20Entities.PriceListView PhoneModePriceListView { get; set; }
                public V20Entities.PriceListView TabletModePriceListView { get; set; }
                public long PriceListAllTabCategoryId { get; set; }
                public long PriceListFavoritesTabCategoryId { get; set; }
                public long PriceListStoreTabCategoryId { get; set; }
                public long StocktakeCategoryId { get; set; }
            }

            /// <summary>
            /// Compared with V16Entities.StoreProductAmount, Amount changes from int to decimal.
            /// </summary>
            public class StoreProductAmount
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed(Name = "DepAmountId", Order = 2)]
                public long ProductServerId { get; set; }

                [Indexed(Name = "DepAmountId", Order = 1)]
                public long StoreServerId { get; set; }

                public decimal Amount { get; set; }
            }

            /// <summary>
            /// Compared with the V16 shape, Amount changes from int to decimal.
            /// </summary>
            public class StocktakeItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed]
                public long StocktakingServerId { get; set; }

                public decimal Amount { get; set; }

                public long ProductServerId { get; set; }
            }

            /// <summary>
            /// Compared with the V16 shape, Amount changes from int to decimal.
            /// </summary>
            public class SaleItem
            {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }

                [Indexed]
                public Guid SaleId { get; set; }

                public long ProductServerId { get; set; }

                public decimal Discount { get; set; }

                public V16Entities.DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }

                public bool IsGift { get; set; }

                public decimal Amount { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V20, which adds product categories with long ids and tablet display
        /// settings.
        /// </summary>
        protected static class V20Entities
        {
            /// <summary>
            /// Compared with V16Entities.Product it adds Categories as a JSON array of long ids.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public long ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }
                public bool IsFavorite { get; set; }

                [Ignore]
                public long[] Categories { get; set; }

                public string CategoriesJson
                {
                    // A null Categories array is written as [].
                    get => JsonConvert.SerializeObject(Categories ?? new long[0]);
                    // Blank text yields an empty long array.
                    set => Categories = string.IsNullOrWhiteSpace(value) ? new long[0] : JsonConvert.DeserializeObject<long[]>(value);
                }
            }

            /// <summary>
            /// A Category keyed by long. From V27 the id becomes a Guid.
            /// </summary>
            public class Category
            {
                /// <summary>
                /// Being const, these values are compiled into any code that uses them and are
                /// never columns. V27 replaces them with Guid values.
                /// </summary>
                public const long AllCategoriesId = -1;
                public const long WithoutCategoryId = -2;
                public const long RootCategoryId = -3;

                [PrimaryKey]
                public long Id { get; set; }
                public string Title { get; set; }
            }

            /// <summary>
            /// Compared with V16Entities.UserSettings it adds ItemAddedAlertOn, the display modes
            /// and three category ids.
            /// </summary>
            public sealed class UserSettings
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public long? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool ScannerAlertOn { get; set; }
                public bool ItemAddedAlertOn { get; set; }
                public int LastPriceWindowTabNumber { get; set; }
                public TabletMode TabletMode { get; set; }
                public PriceListView PhoneModePriceListView { get; set; }
                public PriceListView TabletModePriceListView { get; set; }
                public long PriceListAllTabCategoryId { get; set; }
                public long PriceListFavoritesTabCategoryId { get; set; }
                public long PriceListStoreTabCategoryId { get; set; }
            }

            /// <summary>
            /// Implicit values: List is 0 and Thumbnail is 1, so inserting a member ahead of them
            /// would change stored values.
            /// </summary>
            public enum PriceListView
            {
                List,
                Thumbnail
            }

            /// <summary>
            /// Explicit values 0 to 2, with Auto as the default.
            /// </summary>
            public enum TabletMode
            {
                Auto = 0,
                ForceOn = 1,
                ForceOff = 2,
            }
        }

        /// <summary>
        /// Snapshot group for V19, with bonus-card JSON and referral confirmation on Sale.
        /// </summary>
        protected static class V19Entities
        {
            /// <summary>
            /// Compared with V18Entities.Sale, BonusCardJson becomes a typed BonusCard, and
            /// confirmation columns are added.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                [Indexed(Name = "UserIndex", Order = 3)]
                public long DepartmentServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 1)]
                public long UserServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }

                /// <summary>
                /// Nullable, so it is NULL when no referral operation id is set.
                /// </summary>
                public long? ReferralOperationId { get; set; }

                /// <summary>
                /// A null BonusCard is written as SQL NULL rather than text.
                /// </summary>
                public string BonusCardJson
                {
                    get => BonusCard == null ? null : JsonConvert.SerializeObject(BonusCard);
                    // Blank text yields a null card. Other text is built through BonusCard's only
                    // constructor, which Json.NET calls with values taken from matching JSON
                    // names.
                    set => BonusCard = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<BonusCard>(value);
                }

                [Ignore]
                public BonusCard BonusCard { get; set; }

                public bool BonusCardDiscountEnabled { get; set; }

                /// <summary>
                /// Stored as 0 for None or 1 for Sms.
                /// </summary>
                public ConfirmationType ReferralConfirmationType { get; set; }
                public bool ReferralOperationConfirmed { get; set; }
            }

            public enum ConfirmationType
            {
                None = 0,
                Sms = 1
            }

            /// <summary>
            /// An immutable client value. Json.NET rebuilds it through the constructor, whose
            /// parameter names match the property names, patronimyc included.
            /// </summary>
            public sealed class Client
            {
                /// <summary>
                /// Assigns every argument to its matching get-only property without any checks.
                /// </summary>
                public Client(string firstName, string lastName, string patronimyc, string phone, string email, DateTime birthDate,
                    DateTime registrationDate, bool isActive, string city, long referrerCardId)
                {
                    FirstName = firstName;
                    LastName = lastName;
                    Patronimyc = patronimyc;
                    Phone = phone;
                    Email = email;
                    // A non-nullable DateTime, so missing JSON gives DateTime.MinValue.
                    BirthDate = birthDate;
                    RegistrationDate = registrationDate;
                    IsActive = isActive;
                    City = city;
                    ReferrerCardId = referrerCardId;
                }

                public string FirstName { get; }

                public string LastName { get; }

                public string Patronimyc { get; }

                public string Phone { get; }

                public string Email { get; }

                public DateTime BirthDate { get; }

                public DateTime RegistrationDate { get; }

                public bool IsActive { get; }

                public string City { get; }
                public long ReferrerCardId { get; }
            }

            /// <summary>
            /// Mostly immutable; only Balance and ClientIdType have setters. Json.NET sets those
            /// after calling the constructor.
            /// </summary>
            public sealed class BonusCard
            {
                /// <summary>
                /// Copies each argument into its property without checks, so Client may be null.
                /// </summary>
                public BonusCard(long id, string cardNumber, string ownerName, decimal discount, decimal balance, decimal cashflow, Client client)
                {
                    Id = id;
                    CardNumber = cardNumber;
                    OwnerName = ownerName;
                    Discount = discount;
                    Cashflow = cashflow;
                    Client = client;
                    Balance = balance;
                }

                /// <summary>
                /// Settable after construction, and not a constructor parameter.
                /// </summary>
                public ClientIdType ClientIdType { get; set; }

                /// <summary>
                /// The id sent for the client depends on ClientIdType.
                /// </summary>
                public string ClientId
                {
                    get
                    {
                        // CardNumber returns the card number. Every other value, including ones
                        // outside the enum, falls to the Phone branch.
                        switch (ClientIdType)
                        {
                            case ClientIdType.CardNumber:
                                return CardNumber;
                            default:
                            case ClientIdType.Phone:
                                // Reads Client.Phone, so a card with a null Client throws
                                // NullReferenceException here.
                                return Client.Phone;
                        }
                    }
                }


                public long Id { get; }

                public string CardNumber { get; }

                public string OwnerName { get; }

                public decimal Discount { get; }

                /// <summary>
                /// The only mutable amount on the card.
                /// </summary>
                public decimal Balance { get; set; }

                public decimal Cashflow { get; }

                public Client Client { get; }

                /// <summary>
                /// A percentage turned into a fraction: a Discount of 7.5 gives 0.075.
                /// </summary>
                [JsonIgnore]
                public decimal InternalDiscount => Discount / 100m;
            }

            /// <summary>
            /// Explicit values 0 and 1, with CardNumber as the default.
            /// </summary>
            public enum ClientIdType
            {
                CardNumber = 0,
                Phone = 1,
            }
        }

        /// <summary>
        /// Snapshot group for V18, adding bonus-card JSON, referral tokens and partner referral
        /// endpoints.
        /// </summary>
        protected static class V18Entities
        {
            /// <summary>
            /// Compared with V16Entities.Sale it adds BonusPayment, ReferralOperationId and raw
            /// BonusCardJson text with no typed object.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                [Indexed(Name = "UserIndex", Order = 3)]
                public long DepartmentServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 1)]
                public long UserServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public decimal BonusPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }

                public long? ReferralOperationId { get; set; }

                public string BonusCardJson { get; set; }

                public bool BonusCardDiscountEnabled { get; set; }
            }

            /// <summary>
            /// Compared with V16Entities.Partner it adds ReferralEndpoint as text.
            /// </summary>
            public sealed class Partner
            {
                [PrimaryKey]
                public long PartnerServerId { get; set; }
                public bool InternetFranchiseAllowed { get; set; }
                public bool IsBlocked { get; set; }
                public long ReserveStoreId { get; set; }
                public string ReferralEndpoint { get; set; }
            }

            /// <summary>
            /// Keyed by PartnerServerId, so there is one token row per partner.
            /// </summary>
            public class ReferralToken
            {
                [PrimaryKey]
                public long PartnerServerId { get; set; }
                public string Username { get; set; }
                public string AccessToken { get; set; }
                public string TokenType { get; set; }
            }

            /// <summary>
            /// The same values as V19Entities.ClientIdType but a separate type, so converting
            /// between them needs a cast.
            /// </summary>
            public enum ClientIdType
            {
                CardNumber = 0,
                Phone = 1,
            }
        }

        /// <summary>
        /// Snapshot group for V16, whose tables are keyed by long server ids and hold integer
        /// amounts.
        /// </summary>
        protected static class V16Entities
        {
            /// <summary>
            /// Keyed by an auto-increment int, so StoreServerId is not unique by construction.
            /// </summary>
            public sealed class StoreAmountsSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public long StoreServerId { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// The DepAmountId composite index orders StoreServerId first, then ProductServerId.
            /// Amount is an int here.
            /// </summary>
            public class StoreProductAmount
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed(Name = "DepAmountId", Order = 2)]
                public long ProductServerId { get; set; }

                [Indexed(Name = "DepAmountId", Order = 1)]
                public long StoreServerId { get; set; }

                public int Amount { get; set; }
            }

            /// <summary>
            /// The first UserSettings shape here. V20 adds the display and category fields.
            /// </summary>
            public sealed class UserSettings
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public long? CurrentDepartmentServerId { get; set; }
                public bool WhatsNew { get; set; }
                public bool ScannerAlertOn { get; set; }
                public int LastPriceWindowTabNumber { get; set; }
            }

            /// <summary>
            /// Keyed by PartnerServerId, a long.
            /// </summary>
            public sealed class Partner
            {
                [PrimaryKey]
                public long PartnerServerId { get; set; }
                public bool InternetFranchiseAllowed { get; set; }
                public bool IsBlocked { get; set; }
                public long ReserveStoreId { get; set; }
            }

            /// <summary>
            /// Holds Role as the V16 UserRole integer, 2 or 3.
            /// </summary>
            public class User
            {
                [PrimaryKey]
                public long UserServerId { get; set; }
                public string UserName { get; set; }
                public UserRole Role { get; set; }
                public long PartnerServerId { get; set; }
                public long UtcOffsetTicks { get; set; }
                public string AvatarURL { get; set; }
            }

            /// <summary>
            /// Compared with V15Entities.StocktakeItem, items point at ProductServerId instead of
            /// an Article, and StocktakingServerId gets an index.
            /// </summary>
            public class StocktakeItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed]
                public long StocktakingServerId { get; set; }

                public int Amount { get; set; }

                public long ProductServerId { get; set; }
            }

            /// <summary>
            /// Compared with the V15 report item, lines move to a SaleItem table keyed by Guid with
            /// a DiscountType.
            /// </summary>
            public class SaleItem
            {
                [PrimaryKey]
                [AutoIncrement]
                public Guid Id { get; set; }

                [Indexed]
                public Guid SaleId { get; set; }

                public long ProductServerId { get; set; }

                public decimal Discount { get; set; }

                public DiscountType DiscountType { get; set; }

                public decimal SellPricePerUnit { get; set; }

                public bool IsGift { get; set; }

                public int Amount { get; set; }
            }

            /// <summary>
            /// The DepPriceId composite index orders DepartmentServerId first, then
            /// ProductServerId.
            /// </summary>
            public class DepartmentProductPrice
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                [Indexed(Name = "DepPriceId", Order = 2)]
                public long ProductServerId { get; set; }

                [Indexed(Name = "DepPriceId", Order = 1)]
                public long DepartmentServerId { get; set; }

                public decimal Price { get; set; }
            }

            /// <summary>
            /// Compared with V15Entities.Sale, ids and the close flag are renamed and a UserIndex
            /// composite index is added.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                [Indexed(Name = "UserIndex", Order = 3)]
                public long DepartmentServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 1)]
                public long UserServerId { get; set; }

                [Indexed(Name = "UserIndex", Order = 2)]
                public bool IsCompleted { get; set; }

                public DateTime SellTimeUtc { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }
            }

            /// <summary>
            /// Keyed by ServerId itself, unlike the V15 table, which used a separate auto-increment
            /// Id.
            /// </summary>
            public class Stocktaking
            {
                [PrimaryKey]
                public long ServerId { get; set; }
                public string StoreTitle { get; set; }
                public long StoreServerId { get; set; }
                public long? TradePointServerId { get; set; }
                public long UserServerId { get; set; }
            }

            /// <summary>
            /// Keyed by ServerId, with the per-user and stocktaking columns of V15 removed.
            /// </summary>
            public class Department
            {
                [PrimaryKey]
                public long ServerId { get; set; }
                public long StoreId { get; set; }
                public string Country { get; set; }
                public string City { get; set; }
                public string Title { get; set; }
                public bool IsPickupPoint { get; set; }
            }

            /// <summary>
            /// Keyed by ServerId, where the V12 Product used an auto-increment Id alongside
            /// ServerId.
            /// </summary>
            public class Product
            {
                [PrimaryKey]
                public long ServerId { get; set; }
                public string Article { get; set; }
                public string Barcode { get; set; }
                public string Title { get; set; }
                public decimal RecommendedPrice { get; set; }
                public bool CanBeSold { get; set; }
                public string PictureUrl { get; set; }
                public bool IsFavorite { get; set; }
            }

            /// <summary>
            /// Implicit values: Absolute is 0 and Percent is 1. Later SaleItem and Sale shapes
            /// reuse this enum, so reordering it would change stored rows.
            /// </summary>
            public enum DiscountType
            {
                Absolute,
                Percent,
            }

            /// <summary>
            /// Values 2 and 3 only, so a zero in the Role column matches no named role.
            /// </summary>
            public enum UserRole
            {
                Partner = 2,
                Seller = 3
            }
        }

        /// <summary>
        /// Snapshot group for V15, whose tables hold trade point ids and integer amounts.
        /// </summary>
        protected static class V15Entities
        {
            /// <summary>
            /// Items are matched by Article text, not by a product id.
            /// </summary>
            public class StocktakeItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public long StocktakingServerId { get; set; }

                public int Amount { get; set; }

                public string Article { get; set; }
            }

            /// <summary>
            /// Compared with V14Entities.ReportItem the shape is the same, with SaleId as a Guid.
            /// </summary>
            public class ReportItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public Guid SaleId { get; set; }
                public long ServerItemId { get; set; }
                public decimal Discount { get; set; }
                public decimal SellPrice { get; set; }
                public bool IsGift { get; set; }
                public int Amount { get; set; }
            }

            /// <summary>
            /// Keyed by an auto-increment int, with no index on the item and trade point ids.
            /// </summary>
            public class DepartmentProductPrice
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public long ItemServerId { get; set; }
                public long TradePointServerId { get; set; }
                public decimal Price { get; set; }
            }

            /// <summary>
            /// Keyed by a Guid Id with AutoIncrement, the same columns as V14.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }
                public string GoSwiffTransactionNumber { get; set; }
                public string GoSwiffTransactionRef { get; set; }
                public long TradePointServerId { get; set; }
                public long UserServerId { get; set; }
                public DateTime SellTimeUTC { get; set; }
                public decimal CashPayment { get; set; }
                public decimal CashlessPayment { get; set; }
                public bool IsClosed { get; set; }
            }

            /// <summary>
            /// A separate auto-increment Id with ServerId as a plain column.
            /// </summary>
            public class Stocktaking
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public string StoreTitle { get; set; }
                public long ServerId { get; set; }
                public long StoreServerId { get; set; }
                public long? TradePointServerId { get; set; }
                public long UserServerId { get; set; }
            }

            /// <summary>
            /// Compared with V16Entities.Department, rows are per user, with a loyalty flag and a
            /// stocktaking state.
            /// </summary>
            public class Department
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public long UserServerId { get; set; }
                public long ServerId { get; set; }
                public string Country { get; set; }
                public string City { get; set; }
                public string Title { get; set; }
                public bool IsLoyaltyProgramAllowed { get; set; }
                public bool IsPickupPoint { get; set; }
                /// <summary>
                /// Stored as an integer from 0 to 2.
                /// </summary>
                public StocktakingState StocktakingState { get; set; }
            }

            /// <summary>
            /// Tracks the last amounts sync per trade point; nullable when none has been recorded.
            /// </summary>
            public sealed class DepartmentAmountsSynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public long TradePointServerId { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// Integer amounts keyed by an auto-increment int.
            /// </summary>
            public class DepartmentProductAmount
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public long ItemServerId { get; set; }
                public long TradePointServerId { get; set; }
                public int Amount { get; set; }
            }

            /// <summary>
            /// Explicit values 0 to 2, with None as the default.
            /// </summary>
            public enum StocktakingState
            {
                None = 0,
                InProgress = 1,
                AwaitingAcceptance = 2
            }
        }

        /// <summary>
        /// Snapshot group for V14, where the Sale key becomes a Guid.
        /// </summary>
        protected static class V14Entities
        {
            /// <summary>
            /// Compared with V13Entities.Sale, Id changes from an auto-increment int to a Guid.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public Guid Id { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }

                public long TradePointServerId { get; set; }

                public long UserServerId { get; set; }

                public DateTime SellTimeUTC { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public bool IsClosed { get; set; }
            }

            /// <summary>
            /// The same shape as V13Entities.ReportItem, with SaleId as a Guid to match the new
            /// Sale key.
            /// </summary>
            public class ReportItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public Guid SaleId { get; set; }
                public long ServerItemId { get; set; }
                public decimal Discount { get; set; }
                public decimal SellPrice { get; set; }
                public bool IsGift { get; set; }
                public int Amount { get; set; }
            }

            /// <summary>The bonus card.</summary>
            public class BonusCard
            {
                /// <summary>Gets or sets the unique identifier.</summary>
                /// <value>The identifier.</value>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>Gets or sets the sale.</summary>
                /// <value>The sale.</value>
                public Guid SaleId { get; set; }

                /// <summary>Gets or sets the code.</summary>
                /// <value>The code.</value>
                public string Code { get; set; }

                /// <summary>Gets or sets the bonus count.</summary>
                /// <value>The bonus count.</value>
                public double BonusCount { get; set; }

                /// <summary>Gets or sets the bonus for last operation.</summary>
                /// <value>The bonus for last operation.</value>
                public double BonusForLastOperation { get; set; }

                /// <summary>Gets or sets the is card registered.</summary>
                /// <value>The is card registered.</value>
                public bool IsCardRegistered { get; set; }

                /// <summary>Gets or sets the purchase total.</summary>
                /// <value>The purchase total.</value>
                public double PurcasheTotal { get; set; }

                /// <summary>Gets or sets the purchase count.</summary>
                /// <value>The purchase count.</value>
                public int PurcasheCount { get; set; }

                /// <summary>Gets or sets the last sale date time.</summary>
                /// <value>The last sale date time.</value>
                public DateTime LastSaleDateTime { get; set; }

            }
        }

        /// <summary>
        /// Snapshot group for V13, adding GoSwiff transaction columns and settings.
        /// </summary>
        protected static class V13Entities
        {
            /// <summary>
            /// Compared with V11Entities.Sale it adds the two GoSwiff transaction text columns.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public string GoSwiffTransactionNumber { get; set; }

                public string GoSwiffTransactionRef { get; set; }

                public long TradePointServerId { get; set; }

                public long UserServerId { get; set; }

                public DateTime SellTimeUTC { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public bool IsClosed { get; set; }
            }

            /// <summary>
            /// The same columns as V11Entities.ReportItem, but without its constructors or SetInfo.
            /// </summary>
            public class ReportItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public int SaleId { get; set; }
                public long ServerItemId { get; set; }
                public decimal Discount { get; set; }
                public decimal SellPrice { get; set; }
                public bool IsGift { get; set; }
                public int Amount { get; set; }
            }

            /// <summary>The bonus card.</summary>
            public class BonusCard
            {
                /// <summary>Gets or sets the unique identifier.</summary>
                /// <value>The identifier.</value>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>Gets or sets the sale.</summary>
                /// <value>The sale.</value>
                public int SaleId { get; set; }

                /// <summary>Gets or sets the code.</summary>
                /// <value>The code.</value>
                public string Code { get; set; }

                /// <summary>Gets or sets the bonus count.</summary>
                /// <value>The bonus count.</value>
                public double BonusCount { get; set; }

                /// <summary>Gets or sets the bonus for last operation.</summary>
                /// <value>The bonus for last operation.</value>
                public double BonusForLastOperation { get; set; }

                /// <summary>Gets or sets the is card registered.</summary>
                /// <value>The is card registered.</value>
                public bool IsCardRegistered { get; set; }

                /// <summary>Gets or sets the purchase total.</summary>
                /// <value>The purchase total.</value>
                public double PurcasheTotal { get; set; }

                /// <summary>Gets or sets the purchase count.</summary>
                /// <value>The purchase count.</value>
                public int PurcasheCount { get; set; }

                /// <summary>Gets or sets the last sale date time.</summary>
                /// <value>The last sale date time.</value>
                public DateTime LastSaleDateTime { get; set; }
            }

            /// <summary>
            /// An auto-increment key, with a single flag column.
            /// </summary>
            public sealed class GoSwiffSettings
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public bool SaleWithGoSwiffEnabled { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V12, holding one Product shape.
        /// </summary>
        protected static class V12Entities
        {
            /// <summary>
            /// Compared with V11Entities.Item this adds IsFavorite, and the table is named Product
            /// after the class.
            /// </summary>
            public class Product
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public string Article { get; set; }

                /// <summary>
                /// A plain server id column, separate from the auto-increment Id key.
                /// </summary>
                public long ServerId { get; set; }

                public string BarcodeValue { get; set; }

                public string ItemName { get; set; }

                public decimal RecommendedPrice { get; set; }

                /// <summary>Gets or sets - can the item be sold at the moment. Warning! This value depend on balance!</summary>
                public bool CanBeSold { get; set; }

                public string PictureUrl { get; set; }

                public bool IsFavorite { get; set; }
            }
        }

        /// <summary>
        /// Snapshot group for V11, with decimal money fields and helpers to copy V10 rows.
        /// </summary>
        protected static class V11Entities
        {
            /// <summary>
            /// One timestamp per row with an auto-increment key; nullable when no sync has
            /// happened.
            /// </summary>
            public class SynchronizationResult
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public DateTime? LastSynchronizationDateTime { get; set; }
            }

            /// <summary>
            /// Prices per item and trade point, keyed by an auto-increment int.
            /// </summary>
            public class TradePointItemPrice
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }
                public long ItemServerId { get; set; }
                public long TradePointServerId { get; set; }
                public decimal Price { get; set; }
            }

            /// <summary>The Bonus Card V11.</summary>
            public class BonusCard
            {
                /// <summary>Gets or sets the unique identifier.</summary>
                /// <value>The identifier.</value>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>Gets or sets the sale.</summary>
                /// <value>The sale.</value>
                public int SaleId { get; set; }

                /// <summary>Gets or sets the code.</summary>
                /// <value>The code.</value>
                public string Code { get; set; }

                /// <summary>Gets or sets the bonus count.</summary>
                /// <value>The bonus count.</value>
                public double BonusCount { get; set; }

                /// <summary>Gets or sets the bonus for last operation.</summary>
                /// <value>The bonus for last operation.</value>
                public double BonusForLastOperation { get; set; }

                /// <summary>Gets or sets the is card registered.</summary>
                /// <value>The is card registered.</value>
                public bool IsCardRegistered { get; set; }

                /// <summary>Gets or sets the purchase total.</summary>
                /// <value>The purchase total.</value>
                public double PurcasheTotal { get; set; }

                /// <summary>Gets or sets the purchase count.</summary>
                /// <value>The purchase count.</value>
                public int PurcasheCount { get; set; }

                /// <summary>Gets or sets the last sale date time.</summary>
                /// <value>The last sale date time.</value>
                public DateTime LastSaleDateTime { get; set; }

                /// <summary>
                /// A parameterless constructor, so sqlite-net can create instances when reading
                /// rows.
                /// </summary>
                public BonusCard()
                {
                }

                /// <summary>Initializes a new instance of the <see cref="T:TenantDatabaseMigrationBase.V11Entities.BonusCard" /> class.</summary>
                /// <param name="card"></param>
                public BonusCard(BonusCard card)
                {
                    // Copies Id, Code, the bonus and purchase figures and LastSaleDateTime from
                    // card. A null card throws NullReferenceException.
                    Id = card.Id;
                    Code = card.Code;
                    BonusCount = card.BonusCount;
                    BonusForLastOperation = card.BonusForLastOperation;
                    IsCardRegistered = card.IsCardRegistered;
                    PurcasheTotal = card.PurcasheTotal;
                    PurcasheCount = card.PurcasheCount;
                    LastSaleDateTime = card.LastSaleDateTime;
                }
            }

            /// <summary>
            /// A sale line with decimal money, unlike the double fields of the V10 shape.
            /// </summary>
            public class ReportItem
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public int SaleId { get; set; }

                public long ServerItemId { get; set; }

                public decimal Discount { get; set; }

                public decimal SellPrice { get; set; }

                /// <summary>Gets or sets a value that indicating if gift. Excluded from total price calculation.</summary>
                public bool IsGift { get; set; }

                public int Amount { get; set; }

                /// <summary>
                /// Parameterless, so sqlite-net can create rows on read.
                /// </summary>
                public ReportItem()
                {
                }

                /// <summary>
                /// Delegates to SetInfo, so the constructor and SetInfo copy the same fields.
                /// </summary>
                public ReportItem(ReportItem item)
                {
                    SetInfo(item);
                }

                /// <summary>
                /// Overwrites Id, ServerItemId, Amount, Discount, SellPrice, SaleId and IsGift from
                /// item, in that order. A null item throws NullReferenceException.
                /// </summary>
                public void SetInfo(ReportItem item)
                {
                    Id = item.Id;
                    ServerItemId = item.ServerItemId;
                    Amount = item.Amount;
                    Discount = item.Discount;
                    SellPrice = item.SellPrice;
                    SaleId = item.SaleId;
                    IsGift = item.IsGift;
                }

            }

            /// <summary>
            /// Compared with V10Entities.Sale, the payment columns change from double to decimal.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public long TradePointServerId { get; set; }

                public long UserServerId { get; set; }

                public DateTime SellTimeUTC { get; set; }

                public decimal CashPayment { get; set; }

                public decimal CashlessPayment { get; set; }

                public bool IsClosed { get; set; }

                /// <summary>
                /// Parameterless, so sqlite-net can create rows on read.
                /// </summary>
                public Sale()
                {
                }

                /// <summary>
                /// Builds a V11 sale from a V10 row by copying each field, converting the payments
                /// from double to decimal.
                /// </summary>
                public Sale(V10Entities.Sale record) : this()
                {
                    Id = record.Id;
                    TradePointServerId = record.TradePointServerId;
                    UserServerId = record.UserServerId;
                    SellTimeUTC = record.SellTimeUTC;
                    // The explicit double-to-decimal cast keeps a value like 12.5 as 12.5m, but
                    // throws OverflowException for NaN, infinity or a magnitude beyond decimal's
                    // range.
                    CashPayment = (decimal)record.CashPayment;
                    CashlessPayment = (decimal)record.CashlessPayment;
                    IsClosed = record.IsClosed;
                }
            }

            /// <summary>
            /// Compared with V10Entities.Item it uses a decimal RecommendedPrice and PictureUrl,
            /// and drops Description, TimeStamp, State and ImageLoaded.
            /// </summary>
            public class Item
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public string Article { get; set; }

                public long ServerId { get; set; }

                public string BarcodeValue { get; set; }

                public string ItemName { get; set; }

                public decimal RecommendedPrice { get; set; }

                /// <summary>Gets or sets - can the item be sold at the moment. Warning! This value depend on balance!</summary>
                public bool CanBeSold { get; set; }

                public string PictureUrl { get; set; }

                /// <summary>
                /// Sums SellPrice times Amount over items. For example, 2 × 10.50 plus 1 × 3 gives
                /// 24.00. An empty sequence gives 0, and a null sequence throws
                /// ArgumentNullException.
                /// </summary>
                public static decimal GetItemsPrice(IEnumerable<ReportItem> items)
                {
                    // The int Amount is widened to decimal before the multiplication, so the sum
                    // stays in decimal.
                    return items.Sum(item => item.SellPrice * item.Amount);
                }
            }
        }

        /// <summary>
        /// Snapshot group for V10, the oldest here, with double money fields and auto-increment
        /// keys.
        /// </summary>
        protected static class V10Entities
        {
            /// <summary>The stocktaking.</summary>
            public class Stocktaking
            {
                /// <summary>
                /// A separate auto-increment Id, with ServerId kept as a plain column.
                /// </summary>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public string StoreTitle { get; set; }

                public long ServerId { get; set; }

                public long StoreServerId { get; set; }

                public long? TradePointServerId { get; set; }

                public long UserServerId { get; set; }
            }

            /// <summary>
            /// Money is double here, and V11Entities.Sale's constructor converts it to decimal.
            /// </summary>
            public class Sale
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public long TradePointServerId { get; set; }

                public long UserServerId { get; set; }

                public DateTime SellTimeUTC { get; set; }

                /// <summary>
                /// A double amount, turned into a decimal by V11Entities.Sale's copy constructor.
                /// </summary>
                public double CashPayment { get; set; }

                public double CashlessPayment { get; set; }

                public bool IsClosed { get; set; }
            }

            public class ReportItem
            {
                /// <summary>Gets or sets the identifier.</summary>
                /// <value>The identifier.</value>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>Gets or sets the server identifier.</summary>
                /// <value>The server identifier.</value>
                public int SaleId { get; set; }

                /// <summary>
                /// The item's server id as a long column.
                /// </summary>
                public long ServerItemId { get; set; }

                /// <summary>
                /// A double discount. The V11 shape moves it to decimal.
                /// </summary>
                public double Discount { get; set; }

                /// <summary>
                /// A double price. The V11 shape moves it to decimal.
                /// </summary>
                public double SellPrice { get; set; }

                /// <summary>Gets or sets a value that indicating if gift. Excluded from total price calculation.</summary>
                public bool IsGift { get; set; }

                /// <summary>
                /// An integer quantity.
                /// </summary>
                public int Amount { get; set; }

                /// <summary>
                /// Parameterless, so sqlite-net can create rows on read.
                /// </summary>
                public ReportItem()
                {
                }

                /// <summary>
                /// Delegates to SetInfo, so the constructor and SetInfo copy the same fields.
                /// </summary>
                public ReportItem(ReportItem item)
                {
                    SetInfo(item);
                }

                /// <summary>
                /// Overwrites Id, ServerItemId, Amount, Discount, SellPrice, SaleId and IsGift from
                /// item. A null item throws NullReferenceException.
                /// </summary>
                public void SetInfo(ReportItem item)
                {
                    Id = item.Id;
                    ServerItemId = item.ServerItemId;
                    Amount = item.Amount;
                    Discount = item.Discount;
                    SellPrice = item.SellPrice;
                    SaleId = item.SaleId;
                    IsGift = item.IsGift;
                }

            }

            /// <summary>
            /// The V10 item table, with a double price, a description, a timestamp and a block
            /// state.
            /// </summary>
            public class Item
            {
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                public string Article { get; set; }

                public long ServerId { get; set; }

                public string BarcodeValue { get; set; }

                public string ItemName { get; set; }

                public double RecommendedPrice { get; set; }

                public string Description { get; set; }

                /// <summary>
                /// A non-nullable DateTime column, so new instances hold DateTime.MinValue.
                /// </summary>
                public DateTime TimeStamp { get; set; }

                /// <summary>
                /// Stored as 0 for Active or 1 for Blocked.
                /// </summary>
                public BlockState State { get; set; }

                /// <summary>
                /// A bool stored as 0 or 1.
                /// </summary>
                public bool CanBeSold { get; set; }

                /// <summary>
                /// A bool stored as 0 or 1; new instances start at false.
                /// </summary>
                public bool ImageLoaded { get; set; }
            }
            /// <summary>The block state.</summary>
            public enum BlockState
            {

                /// <summary>
                /// Implicit values, Active 0 and Blocked 1, which are what the State column holds.
                /// </summary>
                Active,
                Blocked

            }

            /// <summary>The bonus card.</summary>
            public class BonusCard
            {
                /// <summary>Gets or sets the unique identifier.</summary>
                /// <value>The identifier.</value>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>Gets or sets the sale.</summary>
                /// <value>The sale.</value>
                public int SaleId { get; set; }

                /// <summary>Gets or sets the code.</summary>
                /// <value>The code.</value>
                public string Code { get; set; }

                /// <summary>Gets or sets the bonus count.</summary>
                /// <value>The bonus count.</value>
                public double BonusCount { get; set; }

                /// <summary>Gets or sets the bonus for last operation.</summary>
                /// <value>The bonus for last operation.</value>
                public double BonusForLastOperation { get; set; }

                /// <summary>Gets or sets the is card registered.</summary>
                /// <value>The is card registered.</value>
                public bool IsCardRegistered { get; set; }

                /// <summary>Gets or sets the purchase total.</summary>
                /// <value>The purchase total.</value>
                public double PurcasheTotal { get; set; }

                /// <summary>Gets or sets the purchase count.</summary>
                /// <value>The purchase count.</value>
                public int PurcasheCount { get; set; }

                /// <summary>Gets or sets the last sale date time.</summary>
                /// <value>The last sale date time.</value>
                public DateTime LastSaleDateTime { get; set; }

                /// <summary>
                /// Parameterless, so sqlite-net can create rows on read.
                /// </summary>
                public BonusCard()
                {
                }

                /// <summary>Initializes a new instance of the <see cref="T:TenantDatabaseMigrationBase.V10Entities.BonusCard" /> class.</summary>
                /// <param name="card"></param>
                public BonusCard(BonusCard card)
                {
                    // Copies Id, Code, the bonus and purchase figures and LastSaleDateTime from
                    // card. A null card throws NullReferenceException.
                    Id = card.Id;
                    Code = card.Code;
                    BonusCount = card.BonusCount;
                    BonusForLastOperation = card.BonusForLastOperation;
                    IsCardRegistered = card.IsCardRegistered;
                    PurcasheTotal = card.PurcasheTotal;
                    PurcasheCount = card.PurcasheCount;
                    LastSaleDateTime = card.LastSaleDateTime;
                }
            }

            /// <summary>
            /// Per trade point item data keyed by an auto-increment int, with a double price and a
            /// timestamp.
            /// </summary>
            public class TradePointData
            {

                /// <summary>Gets or sets the unique identifier.</summary>
                /// <value>The identifier.</value>
                [PrimaryKey, AutoIncrement]
                public int Id { get; set; }

                /// <summary>Gets or sets the item.</summary>
                /// <value>The item.</value>
                public long ServerId { get; set; }

                /// <summary>Gets or sets the item.</summary>
                /// <value>The item.</value>
                public long TradePointServerId { get; set; }

                /// <summary>Gets or sets the article.</summary>
                /// <value>The article.</value>
                public string Article { get; set; }

                /// <summary>Gets or sets the price.</summary>
                /// <value>The price.</value>
                public double Price { get; set; }

                /// <summary>Gets or sets the time stamp.</summary>
                /// <value>The time stamp.</value>
                public DateTime TimeStamp { get; set; }

            }
        }
    }
}
