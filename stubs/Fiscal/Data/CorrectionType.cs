// Stand-in for the Fiscal library's CorrectionType (kind of correction receipt).
namespace Fiscal.Data
{
    public enum CorrectionType
    {
        SELL_CORRECTION,
        SELL_REFUND_CORRECTION,
        BUY_CORRECTION,
        BUY_REFUND_CORRECTION,
    }
}
