// Stand-in for the Fiscal library's PrintReceiptMode.
namespace Fiscal
{
    /// <summary>
    /// Same numbers as the stored settings: Print = 0, OnlyElectronically = 1, ByRequest = 2.
    /// </summary>
    public enum PrintReceiptMode
    {
        Print = 0,
        Electronic = 1,
        PrintOnRequest = 2,
    }
}
