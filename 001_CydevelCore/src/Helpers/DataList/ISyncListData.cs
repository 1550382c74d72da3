/*
 * Extends a list with synchronization against a remote source, progress reporting and clearing of
 * the local copy.
 */
using System.Threading.Tasks;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Helpers.DataList
{
    public interface ISyncListData<T> : IListData<T>
    {
        bool IsSynchronized { get; }
        (bool state, int percents) Synchronization { get; }
        Event SynchronizationChanged { get; }

        Task<Result> SynchronizeAsync();
        Task CleanLocalBaseAsync();

        /// <summary>
        /// One sync raises SynchronizeStarted, PartSynchronized per finished part, and
        /// SynchronizeFinished with a result.
        /// </summary>
        event System.EventHandler SynchronizeStarted;
        event System.EventHandler<ResultEventArgs> PartSynchronized;
        event System.EventHandler<ResultEventArgs> SynchronizeFinished;
    }
}
