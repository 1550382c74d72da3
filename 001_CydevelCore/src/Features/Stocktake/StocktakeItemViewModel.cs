/*
 * Shows one counted stocktake item as a list row. Assigning StocktakeItem looks its product up in
 * the injected price list and refreshes the name, amount, unit and picture that the row binds to.
 * All of these read the two cached fields, so they always describe the item most recently
 * assigned. ClickCommand hands the current item to whoever listens on OpenStocktakeItemRequested.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers.Mvvm;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.Stocktake
{
    /// <summary>
    /// Row view model for an item counted in the current stocktake; the product is looked up in the
    /// price list. A click asks to open the item.
    /// </summary>
    public sealed class StocktakeItemViewModel : NotifyObject
    {
        private readonly IPriceList _priceList;
        /// <summary>
        /// Holds the product resolved for _stocktakeItem; it is replaced only in the StocktakeItem
        /// setter, so the two stay paired.
        /// </summary>
        private StocktakeItem _stocktakeItem;
        private Product _product;

        public StocktakeItemViewModel(IPriceList priceList)
        {
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
        }

        public event EventHandler<StocktakeItem> OpenStocktakeItemRequested;

        public StocktakeItem StocktakeItem
        {
            get => _stocktakeItem;
            set
            {
                // The product is resolved before Set and the notifications below, so a listener
                // reading ItemName or PictureUrl already sees the new item's product; assigning
                // null clears it.
                _product = value == null ? null : _priceList.GetPriceListItemByServerId(value.ProductId);
                Set(ref _stocktakeItem, value);
                // These four properties are computed, so each needs its own notification; a new
                // derived property must be raised here too.
                OnPropertyChanged(nameof(ItemName));
                OnPropertyChanged(nameof(Amount));
                OnPropertyChanged(nameof(UnitTitle));
                OnPropertyChanged(nameof(PictureUrl));
            }
        }

        public string ItemName => _product?.Title;

        /// <summary>
        /// Zero, not null, when no item has been assigned.
        /// </summary>
        public decimal Amount => _stocktakeItem?.Amount ?? decimal.Zero;

        public string UnitTitle => _product?.AccountingUnit?.Title;

        public string PictureUrl => _product?.PictureURL;

        [UsedImplicitly]
        public void ClickCommand()
        {
            // A click before any item is assigned raises nothing.
            if (_stocktakeItem != null)
            {
                OpenStocktakeItemRequested?.Invoke(this, _stocktakeItem);
            }
        }
    }
}
