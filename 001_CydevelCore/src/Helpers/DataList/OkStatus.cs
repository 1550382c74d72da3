namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// Status of an operation that succeeded; it carries no error.
    /// </summary>
    public sealed class OkStatus<TStatus> : IOperationStatus<TStatus>
    {
        public OkStatus(TStatus status = default(TStatus))
        {
            Status = status;
        }

        public bool IsError => false;
        public IError Error => null;
        public TStatus Status { get; }
    }
}
