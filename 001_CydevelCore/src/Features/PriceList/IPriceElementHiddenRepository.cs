/*
 * Stores which price elements are hidden, read in full and updated asynchronously per element id.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface IPriceElementHiddenRepository
    {
        PriceElementHidden[] GetAll();

        Task Update(Guid priceElementId, bool isHidden);
    }
}
