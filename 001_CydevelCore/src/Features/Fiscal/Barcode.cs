using System;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// A scanned barcode: a DataMatrix marking code, a Weight barcode from scales carrying the
    /// weighed amount, or a Regular one matched by its whole value.
    /// </summary>
    public abstract partial class Barcode
    {
        protected Barcode(string barcodeValue)
        {
            BarcodeValue = new Lazy<string>(() => barcodeValue);
        }

        /// <summary>
        /// The text as scanned.
        /// </summary>
        public Lazy<string> BarcodeValue { get; }

        /// <summary>
        /// The part of the barcode that identifies the goods.
        /// </summary>
        public abstract string SignificantBarcodeValue { get; }

        /// <summary>
        /// Tells whether a product's barcode denotes the same goods as this scan.
        /// </summary>
        public abstract bool AreSame(ProductBarcode productBarcode);

        /// <summary>
        /// A marking code is read as DataMatrix. A 13-digit code whose first two digits are one of
        /// weightPrefixes is read as a weight barcode. Anything else, or any other code when
        /// weightPrefixes is null, is a regular one.
        /// </summary>
        public static Barcode Parse(string barcode, int[] weightPrefixes)
        {
            if (barcode != null && BarcodeParser.IsDataMatrixCode(barcode))
            {
                return new DataMatrix(barcode);
            }

            if (weightPrefixes != null
                && barcode != null
                && barcode.Length == Weight.Length
                && barcode.All(char.IsDigit)
                && weightPrefixes.Contains(int.Parse(barcode.Substring(0, 2))))
            {
                return new Weight(barcode);
            }

            return new Regular(barcode);
        }
    }
}
