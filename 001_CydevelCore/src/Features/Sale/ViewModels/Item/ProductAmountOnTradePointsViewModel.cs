/*
 * Loads, for one item, the amounts held at other outlets, and loads them again each time the price
 * list finishes synchronizing. InitItemId must run before CreateCommand, because the load reads
 * the stored id. CreateCommand subscribes and loads at once only if the price list is already
 * synchronized, and CloseCommand unsubscribes. IsSynchronized is read live from the price list, so
 * the handlers only announce that it changed.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public class ProductAmountOnTradePointsViewModel : NotifyObject
    {
        private readonly IProductAmountOnTradePointsService _productAmountService;
        private readonly IPriceList _priceList;

        private Guid _itemServerId;

        private Dictionary<Outlet, FillItemsAmountResult> _amountOnOtherTradePoints;


        public ProductAmountOnTradePointsViewModel(IProductAmountOnTradePointsService productAmountService, IPriceList priceList)
        {
            _productAmountService = productAmountService;
            _priceList = priceList;
        }

        public Dictionary<Outlet, FillItemsAmountResult> AmountOnOtherTradePoints
        {
            get => _amountOnOtherTradePoints;
            private set => Set(ref _amountOnOtherTradePoints, value);
        }

        public bool IsSynchronized => _priceList.IsSynchronized;

        public void InitItemId(Guid itemServerId)
        {
            _itemServerId = itemServerId;
        }

        public void CreateCommand()
        {
            _priceList.SynchronizeStarted += PriceListOnSynchronizeStarted;
            _priceList.SynchronizeFinished += PriceListOnSynchronizeFinished;

            if (IsSynchronized)
            {
                FillItemsAmount();
            }
        }

        private void PriceListOnSynchronizeStarted(object sender, EventArgs eventArgs)
        {
            OnPropertyChanged(nameof(IsSynchronized));
        }

        /// <summary>
        /// The reload starts before IsSynchronized is announced, though its result arrives later,
        /// when the awaited service call completes.
        /// </summary>
        private void PriceListOnSynchronizeFinished(object sender, ResultEventArgs resultEventArgs)
        {
            FillItemsAmount();
            OnPropertyChanged(nameof(IsSynchronized));
        }

        public void CloseCommand()
        {
            _priceList.SynchronizeStarted -= PriceListOnSynchronizeStarted;
            _priceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;
        }

        /// <summary>
        /// The dictionary is replaced as a whole when the service returns, which raises the change
        /// notification for the view.
        /// </summary>
        private async void FillItemsAmount()
        {
            AmountOnOtherTradePoints = await _productAmountService.FillItemsAmount(_itemServerId);
        }
    }
}
