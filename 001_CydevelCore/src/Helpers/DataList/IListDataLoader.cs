/*
 * Adds reload and unload operations, with events around them, to a mutable list.
 */
using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers.DataList
{
    public interface IListDataLoader<T, TStatus> : IMutableListData<T>
    {
        bool IsDataUnloaded { get; }
        /// <summary>
        /// Reload ends with a status object rather than an exception; DataReloaded carries the same
        /// status type.
        /// </summary>
        Task<IOperationStatus<TStatus>> ReloadDataAsync();
        void UnloadData();
        event EventHandler DataReloading;
        event EventHandler<OperationStatusArgs<TStatus>> DataReloaded;
        event EventHandler DataUnloaded;
    }
}
