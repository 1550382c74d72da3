namespace Cydevel.Core.Helpers.DataList
{
    /// <summary>
    /// List data whose content is replaced by its owner, for example by reloading it.
    /// </summary>
    public interface IMutableListData<out T> : IListData<T>
    {
    }
}
