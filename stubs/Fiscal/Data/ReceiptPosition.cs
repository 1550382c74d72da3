// Stand-in for the Fiscal library's ReceiptPosition (one line of a receipt).
namespace Fiscal.Data
{
    public sealed class ReceiptPosition
    {
        public ReceiptPosition(
            decimal amount,
            decimal price,
            decimal total,
            string name,
            decimal discount,
            TaxNumber taxNumber,
            string[] barcodes,
            string article,
            string markingCode,
            bool isExcisable,
            bool printBarcodes,
            int measureUnit)
        {
            Amount = amount;
            Price = price;
            Total = total;
            Name = name;
            Discount = discount;
            TaxNumber = taxNumber;
            Barcodes = barcodes ?? new string[0];
            Article = article;
            MarkingCode = markingCode;
            IsExcisable = isExcisable;
            PrintBarcodes = printBarcodes;
            MeasureUnit = measureUnit;
        }

        public decimal Amount { get; }
        public decimal Price { get; }
        public decimal Total { get; }
        public string Name { get; }
        public decimal Discount { get; }
        public TaxNumber TaxNumber { get; }
        public string[] Barcodes { get; }
        public string Article { get; }
        public string MarkingCode { get; }
        public bool IsExcisable { get; }
        public bool PrintBarcodes { get; }
        public int MeasureUnit { get; }
    }
}
