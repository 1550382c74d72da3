/*
 * Stores the local category order as decimal positions, which can be read in full, updated per
 * category or reset.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface ICategoryOrderPositionRepository
    {
        CategoryOrderPosition[] GetAll();

        void ResetCategoriesOrder();

        Task Update(Guid categoryId, decimal position);
    }
}
