/*
 * Order states 0 to 3, numbered differently from the API OrderStatus values 2, 4, 5 and 6.
 */
namespace Cydevel.Core.Database.AccountDatabase.Entities.InternetFranchise
{
    public enum OrderStatus
    {
        InWork = 0,
        Ready = 1,
        Canceled = 2,
        Done = 3
    }
}
