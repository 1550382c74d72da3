/*
 * Analytics service in which every method does nothing. Callers can raise any IAnalyticsService
 * event without a check, and no data such as the current login, sale contents or timings is
 * gathered or sent.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Features.Analytics
{
    /// <summary>
    /// Unlike the reporting implementation, it keeps no stopwatch or login, so
    /// BeginTimedGuideShowed and EndTimedGuideShowed need no pairing.
    /// </summary>
    internal sealed class NullAnalyticsService : IAnalyticsService
    {
        public void BaseCleared()
        {
        }

        public void Error(Exception exception, bool fatal)
        {
        }

        public void IncorrectSale(string sale)
        {
        }

        public void ScanningPriceListItemBarcode(bool foundedInPriceList)
        {
        }

        public void SynchronizationCompleted()
        {
        }

        public void RefundCompleted(Guid saleId, StatisticItem saleItem)
        {
        }

        public void SalesReportShowed(bool mySales, string salesParam)
        {
        }

        public void Gift()
        {
        }

        public void ItemAdded(Guid saleId, SaleItem saleItem)
        {
        }

        public void RegisterItemEdited(Guid saleId, SaleItem saleItem)
        {
        }

        public void BeginTimedGuideShowed()
        {
        }

        public void EndTimedGuideShowed()
        {
        }

        public void StocktakeStarted(Guid stocktakeServerId)
        {

        }

        public void StocktakeCanceled(Guid stocktakeServerId)
        {

        }

        public void StocktakeFinished(Guid stocktakeServerId)
        {

        }

        /// <summary>
        /// Sale events take the sale but never read it, so no entity conversion or JSON
        /// serialization happens.
        /// </summary>
        public void SaleRegistered(bool withBonusCard, IReadOnlySale sale)
        {
        }

        public void RegisterItemRemovedFromReport(Guid saleId, Guid saleItemId)
        {
        }

        public void Login()
        {
        }

        public void Logout()
        {
        }

        public void DemoModeEntered()
        {
        }

        public void SaleRemoved(bool withBonusCard, IReadOnlySale sale)
        {
        }

        public void ScannerAlertSettingChanged(bool newValue)
        {
        }
    }
}
