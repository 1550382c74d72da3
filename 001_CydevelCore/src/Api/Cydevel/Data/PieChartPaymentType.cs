/*
 * Pie chart payment categories numbered 1 to 4; the default value 0 names no member.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum PieChartPaymentType
    {
        Cash = 1,
        Cashless = 2,
        Bonus = 3,
        Other = 4,
    }
}
