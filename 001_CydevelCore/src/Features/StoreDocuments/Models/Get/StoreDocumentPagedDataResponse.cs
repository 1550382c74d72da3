/*
 * A page of store documents from PagedData, plus a cost-of-sales total.
 */
using Cydevel.Core.Api;

namespace Cydevel.Core.Features.StoreDocuments.Models.Get
{
    public class StoreDocumentPagedDataResponse : PagedData<StoreDocumentGet>
    {
        public decimal TotalCostOfSales { get; set; }
    }
}
