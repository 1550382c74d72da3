/*
 * Matches scanned barcodes to product barcodes by exact, case-sensitive equality of the whole
 * text, with no prefix or zero trimming.
 */
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Fiscal
{
    public abstract partial class Barcode
    {
        /// <summary>
        /// A barcode matched by its whole value.
        /// </summary>
        public sealed class Regular : Barcode
        {
            public Regular(string barcodeValue) : base(barcodeValue)
            {
            }

            public override string SignificantBarcodeValue => BarcodeValue.Value ?? string.Empty;

            public override bool AreSame(ProductBarcode productBarcode)
            {
                // A null product value never matches, so a Regular built from a null scan matches
                // no product at all.
                return productBarcode?.Value != null && productBarcode.Value == BarcodeValue.Value;
            }
        }
    }
}
