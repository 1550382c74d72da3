/*
 * Describes an error as a numeric code plus a readable message.
 */
namespace Cydevel.Core.Helpers.DataList
{
    public interface IError
    {
        int ErrorCode { get; }
        string ErrorMessage { get; }
    }
}
