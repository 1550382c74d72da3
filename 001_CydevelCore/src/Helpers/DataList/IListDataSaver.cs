/*
 * Saves a list through one asynchronous call, with events raised around the save.
 */
using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Helpers.DataList
{
    public interface IListDataSaver<T>
    {
        IListData<T> DataForSaving { get; }
        Task Save();
        event EventHandler Saving;
        event EventHandler Saved;
    }
}
