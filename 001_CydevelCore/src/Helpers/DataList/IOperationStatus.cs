/*
 * Outcome of an operation: an error flag with error details, plus a status value.
 */
namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// The out variance lets a status of a derived type be used where a base status type is
    /// expected.
    /// </summary>
    public interface IOperationStatus<out TStatus>
    {
        bool IsError { get; }
        IError Error { get; }
        TStatus Status { get; }
    }
}
