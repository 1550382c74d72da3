// Stand-in for the Fiscal library's PrintBankReceiptMode.
namespace Fiscal
{
    /// <summary>
    /// Same numbers as the stored settings: Print = 0, NotPrint = 1.
    /// </summary>
    public enum PrintBankReceiptMode
    {
        PrintTwice = 0,
        OnlyAcquiring = 1,
    }
}
