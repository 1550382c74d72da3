/*
 * Stores favorite flags: all records can be read, and one product's flag is updated
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface IProductFavoriteRepository
    {
        ProductFavorite[] GetAll();

        Task Update(Guid productId, bool isFavorite);
    }
}
