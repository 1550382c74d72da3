/*
 * Outcome of a login attempt: Ok or one of five failure reasons.
 */
namespace Cydevel.Core.Features.Login
{
    public enum LoginStatus
    {
        Ok,
        UserNotFound,
        UserBlocked,
        MoldyApi,
        InvalidApikey,
        NoDepartments,
    }
}
