using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Fiscal
{
    public abstract partial class Barcode
    {
        /// <summary>
        /// An EAN-13 barcode printed by scales: 2 prefix digits and 5 goods-code digits, then the
        /// weight in grams in 5 digits and a check digit. "2212345012348" is goods "2212345" with
        /// 1.234 kg.
        /// </summary>
        public sealed class Weight : Barcode
        {
            internal const int Length = 13;
            private const int _significantLength = 7;

            public Weight(string barcodeValue) : base(barcodeValue)
            {
                SignificantBarcodeValue = barcodeValue.Substring(0, _significantLength);
                Amount = decimal.Parse(barcodeValue.Substring(_significantLength, 5)) / 1000m;
            }

            public override string SignificantBarcodeValue { get; }

            /// <summary>
            /// Weighed amount in kilograms.
            /// </summary>
            public decimal Amount { get; }

            /// <summary>
            /// A product barcode matches when it is the goods code itself, or a full weight
            /// barcode that starts with it.
            /// </summary>
            public override bool AreSame(ProductBarcode productBarcode)
            {
                var value = productBarcode?.Value;
                if (value == null) return false;

                return value == SignificantBarcodeValue
                       || value.Length == Length && value.StartsWith(SignificantBarcodeValue);
            }
        }
    }
}
