/*
 * Checks BarcodeParser.IsDataMatrixCode on a marking code, the same code behind extra leading
 * characters, a plain barcode, and short or altered codes.
 */
using Xunit;

namespace Cydevel.Core.Tests
{
    public class BarcodeParserTests
    {
        /// <summary>
        /// The last two rows differ from the true row before them: one drops its final digit and
        /// one changes it.
        /// </summary>
        [Theory]
        [InlineData("0104680123123124215681661917151231029634", true)]
        [InlineData("xx0104680123123124215681661917151231029634", true)]
        [InlineData("4680123123124", false)]
        [InlineData("010468012312312421", true)]
        [InlineData("01046801231231242", false)]
        [InlineData("010468012312312422", false)]
        public void IsDataMatrixCode_TellsMarkingCodesFromPlainBarcodes(string barcode, bool expected)
        {
            Assert.Equal(expected, BarcodeParser.IsDataMatrixCode(barcode));
        }
    }
}
