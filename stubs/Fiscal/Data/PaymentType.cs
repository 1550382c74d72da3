// Stand-in for the Fiscal library's PaymentType (how a receipt is paid).
namespace Fiscal.Data
{
    public enum PaymentType
    {
        Cash = 0,
        Cashless = 1,
        FullRaschet = 2,
        FullPrepayment = 3,
        Credit = 4,
        /// <summary>
        /// Names the correction receipt uses for the same two kinds of payment.
        /// </summary>
        CASH = Cash,
        ELECTRONIC = Cashless,
    }
}
