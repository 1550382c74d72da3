// Stand-in for the Fiscal library's ResultCode (outcome of a fiscal device call).
namespace Fiscal
{
    public enum ResultCode
    {
        Ok,
        /// <summary>
        /// The call went through but the device reports an expired shift.
        /// </summary>
        Warning,
        Error
    }
}
