/*
 * Declares the app events analytics can record: sync, sale and refund steps, the stocktake
 * lifecycle, login state, guides, errors and settings. Every method returns void, so callers fire
 * events without awaiting a result. Most sale events carry a sale Guid with the item, or an
 * IReadOnlySale plus whether a bonus card was used; each stocktake event carries the server id.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale.Domain;
using System;

namespace Cydevel.Core.Features.Analytics
{
    public interface IAnalyticsService
    {
        void BaseCleared();
        /// <summary>
        /// fatal defaults to false, so calls that omit it pass false.
        /// </summary>
        void Error(Exception exception, bool fatal = false);
        void IncorrectSale(string sale);

        // Событие логгируется после чтении штрихкода прайс листа при отсутвии этого товара на рабочем столе Электронном помощнике
        void ScanningPriceListItemBarcode(bool foundedInPriceList);
        void SynchronizationCompleted();

        void RefundCompleted(Guid saleId, StatisticItem saleItem);
        void SalesReportShowed(bool mySales, string salesParam);

        /// <summary>
        /// Подарочная упаковка
        /// </summary>
        void Gift();
        void ItemAdded(Guid saleId, SaleItem saleItem);
        void RegisterItemEdited(Guid saleId, SaleItem saleItem);
        void BeginTimedGuideShowed();
        void EndTimedGuideShowed();
        void StocktakeStarted(Guid stocktakeServerId);
        void StocktakeCanceled(Guid stocktakeServerId);
        void StocktakeFinished(Guid stocktakeServerId);
        void SaleRegistered(bool withBonusCard, IReadOnlySale sale);
        void RegisterItemRemovedFromReport(Guid saleId, Guid saleItemId);
        void Login();
        void Logout();
        void DemoModeEntered();
        void SaleRemoved(bool withBonusCard, IReadOnlySale sale);
        void ScannerAlertSettingChanged(bool newValue);
    }
}
