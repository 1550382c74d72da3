namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
		/// <summary>
		/// Status filter for the document list: all, applied, draft or deleted.
		/// </summary>
		public enum DocumentStatusFilteringMode
    {
	    All,
		Applied,
		Draft,
        Deleted
		}
}
