/*
 * Declares authorization error codes numbered 0 to 4, with None as 0.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum AuthorizationError
    {
        None = 0,
        UserNotFound = 1,
        UserBlocked = 2,
        MoldyApi = 3,
        InvalidApikey = 4,
    }
}
