namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    /// <summary>
    /// Type filter for the document list: all, placements or retrievals.
    /// </summary>
    public enum DocumentTypeFilteringMode
    {
        All,
        Placement,
        Retrieval,
    }
}
