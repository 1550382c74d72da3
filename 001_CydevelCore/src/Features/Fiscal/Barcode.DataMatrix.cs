using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Fiscal
{
    public abstract partial class Barcode
    {
        /// <summary>
        /// A marking code. Its goods are named by the GTIN: the 14 digits after the first "01"
        /// that has "21" 16 characters further on. Leading zeros are dropped, so
        /// "0104680123123124215..." denotes the EAN-13 goods "4680123123124".
        /// </summary>
        public sealed class DataMatrix : Barcode
        {
            private const int _gtinLength = 14;

            public DataMatrix(string barcodeValue) : base(barcodeValue)
            {
                SignificantBarcodeValue = FindGtin(barcodeValue).TrimStart('0');
            }

            public override string SignificantBarcodeValue { get; }

            public override bool AreSame(ProductBarcode productBarcode)
            {
                var value = productBarcode?.Value;
                return !string.IsNullOrEmpty(value)
                       && SignificantBarcodeValue.Length != 0
                       && value.TrimStart('0') == SignificantBarcodeValue;
            }

            private static string FindGtin(string code)
            {
                for (var i = 0; i + _gtinLength + 3 < code.Length; i++)
                {
                    if (code[i] == '0' && code[i + 1] == '1' && code[i + 16] == '2' && code[i + 17] == '1')
                        return code.Substring(i + 2, _gtinLength);
                }

                return string.Empty;
            }
        }
    }
}
