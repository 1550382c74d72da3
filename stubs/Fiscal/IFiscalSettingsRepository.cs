// Stand-in for the Fiscal library's IFiscalSettingsRepository: where the drivers read their settings.
using Fiscal.Data;

namespace Fiscal
{
    public interface IFiscalSettingsRepository
    {
        string Atol10ConnectSettings { get; set; }
        string ShtrihConnectSettings { get; set; }
        string VikiPrintConnectSettings { get; set; }
        TaxNumber TaxNumber { get; set; }
        PrintReceiptMode PrintReceiptMode { get; set; }
        PrintBankReceiptMode PrintBankReceiptMode { get; set; }
        bool PrintDocumentOnOpenSession { get; set; }
        Cliche Cliche { get; set; }
        PrinterDriver PrinterDriver { get; set; }
    }
}
