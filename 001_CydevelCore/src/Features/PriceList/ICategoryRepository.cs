/*
 * Reads saved categories as read-only lists, synchronously or asynchronously, and saves a new set
 * asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface ICategoryRepository
    {
        IReadOnlyList<Category> GetCategories();

        Task SaveCategories(IEnumerable<Category> categories);

        Task<IReadOnlyList<Category>> GetCategoriesAsync();
    }
}
