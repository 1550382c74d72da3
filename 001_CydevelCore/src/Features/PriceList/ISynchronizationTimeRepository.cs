/*
 * Stores last synchronization times per supplier, per price list and per store, plus a general
 * time. It also checks for suppliers with no recorded time and whether the local base is empty.
 */
using System;

namespace Cydevel.Core.Features.PriceList
{
    public interface ISynchronizationTimeRepository
    {
        /// <summary>
        /// The getters return nullable times, so callers must handle a missing value.
        /// </summary>
        DateTime? GetSupplierLastSynchronizationTime(Guid supplierId);

        DateTime? GetLastSynchronizationTime();

        DateTime? GetLastSynchronizationPriceListPricesTime(Guid priceListId);

        DateTime? GetLastSynchronizationTradePointAmountsTime(Guid storeServerId);

        bool HasAnySuppliersWithoutLastSynchronizationTime();

        /// <summary>
        /// Saving a supplier time accepts null, while the two timestamp saves require a value.
        /// </summary>
        void SaveLastSynchronizationTime(Guid supplierId, DateTime? time);

        void SavePriceListItemPriceTimestamp(Guid priceListId, DateTime timeStamp);

        void SaveTradePointItemAmountTimestamp(Guid storeServerId, DateTime timeStamp);

        bool IsLocalBaseEmpty();

        void ResetSupplierLastSynchrnozationTime(Guid supplierId);

        void ClearAllSupplierSynchronizationResults();
    }
}
