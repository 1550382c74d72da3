/*
 * Order status codes 2, 4, 5 and 6 only, so 0, 1 or 3 name no member.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum OrderStatus
    {
        InWork = 2,
        CanceledByClient = 4,
        Ready = 5,
        Finished = 6,
    }
}
