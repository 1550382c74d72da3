/*
 * Storage contract for sales, scoped by user server id and optionally by department server id.
 * Completed sales come in sync and async overloads, deferred sales need both ids, and the current
 * sale is fetched or created for a department and user. Writes go per item or per whole sale.
 * InsertOrUpdateSale's flags rewriteSaleItems and isDeferred both default to false.
 */
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Features.Sale.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Sale
{
    public interface ISaleRepository
    {
        Task<IReadOnlyCollection<Domain.Sale>> GetCompletedSalesAsync(Guid userServerId);
        Task<IReadOnlyCollection<Domain.Sale>> GetCompletedSalesAsync(Guid departmentServerId, Guid userServerId);
        IReadOnlyCollection<Domain.Sale> GetCompletedSales(Guid userServerId);
        IReadOnlyCollection<Domain.Sale> GetCompletedSales(Guid departmentServerId, Guid userServerId);
        IReadOnlyCollection<Domain.Sale> GetDeferredSales(Guid departmentServerId, Guid userServerId);
        Task DeleteSale(Domain.Sale sale);

        Domain.Sale CreateSale(Guid departmentServerId, Guid userServerId);
        Domain.Sale GetOrCreateCurrentSale(Guid departmentServerId, Guid userServerId);
        Task<Domain.Sale> GetOrCreateCurrentSaleAsync(Guid departmentServerId, Guid userServerId);
        Task InsertOrUpdateSaleItem(Domain.Sale sale, Domain.SaleItem saleItem);
        Task DeleteSaleItem(Domain.Sale sale, Guid saleItemId);
        Task InsertOrUpdateSale(Domain.Sale sale, bool rewriteSaleItems = false, bool isDeferred = false);

        Task Clean();
    }
}
