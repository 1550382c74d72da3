/*
 * A list whose items are produced from another list, which is kept reachable as Source.
 */
namespace Cydevel.Core.Helpers.DataList
{
    public interface ITransformedListData<TSourceItem, TTransformedItem> : IListData<TTransformedItem>
    {
        IListData<TSourceItem> Source { get; }
    }
}
