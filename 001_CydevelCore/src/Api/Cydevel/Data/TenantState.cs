/*
 * Tenant states numbered 1 to 3; the default value 0 names no member.
 */
namespace Cydevel.Core.Api.Cydevel.Data
{
    public enum TenantState
    {
        // Используется
        Active = 1,

        // Приостановлен
        Suspended = 2,

        // Не используется
        NotUsed = 3
    }
}
