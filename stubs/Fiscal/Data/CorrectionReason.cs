// Stand-in for the Fiscal library's CorrectionReason (why a registration is corrected).
namespace Fiscal.Data
{
    public enum CorrectionReason
    {
        Registration,
        ReplacementOfFiscalStorage,
        ChangeOfFiscalDataOperator,
        ChangeOfUserDetails,
        ChangeOfSettingsOfCashRegister,
    }
}
