// Stand-in for the Fiscal library's CorrectionReasonType (own initiative or tax service order).
namespace Fiscal.Data
{
    public enum CorrectionReasonType
    {
        ANOTHER,
        TAX_SERVICE_ORDER,
    }
}
