using System;
using Cydevel.Core.Api.Cydevel.Data;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Database.AccountDatabase.Entities
{
    /// <summary>
    /// One line of a stored sale, in the layout of AccountDatabaseMigrationBase.V57Entities.SaleItem.
    /// Barcodes and Components are stored as JSON text; the properties marked [Ignore] at the end
    /// are not columns and hold their defaults after a row is read.
    /// </summary>
    public class SaleItem
    {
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

        public DiscountType DiscountType { get; set; }

        public decimal SellPricePerUnit { get; set; }

        public decimal InitialPricePerUnit { get; set; }

        public bool IsGift { get; set; }

        public bool IsMarked { get; set; }

        public string MarkingCode { get; set; }

        public decimal Amount { get; set; }

        [Ignore]
        public ProductBarcode[] Barcodes { get; set; }

        /// <summary>
        /// A null array is written as "[]"; blank text reads back as an empty array.
        /// </summary>
        [JsonIgnore]
        public string BarcodesJson
        {
            get { return JsonConvert.SerializeObject(Barcodes ?? new ProductBarcode[0]); }
            set { Barcodes = string.IsNullOrWhiteSpace(value) ? new ProductBarcode[0] : JsonConvert.DeserializeObject<ProductBarcode[]>(value); }
        }

        public string Article { get; set; }

        [Ignore]
        public SaleItemComponent[] Components { get; set; }

        public string ComponentsJson
        {
            get { return JsonConvert.SerializeObject(Components ?? new SaleItemComponent[0]); }
            set { Components = string.IsNullOrWhiteSpace(value) ? new SaleItemComponent[0] : JsonConvert.DeserializeObject<SaleItemComponent[]>(value); }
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
