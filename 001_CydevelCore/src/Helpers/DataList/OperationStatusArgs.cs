/*
 * Carries the status of a finished reload to DataReloaded listeners; a null status is refused.
 */
using System;

namespace Cydevel.Core.Helpers.DataList
{
    public sealed class OperationStatusArgs<TStatus> : EventArgs
    {
        public OperationStatusArgs(IOperationStatus<TStatus> status)
        {
            Status = status ?? throw new ArgumentNullException(nameof(status));
        }

        public IOperationStatus<TStatus> Status { get; }
    }
}
