/*
 * Builds the display strings and visibility flags for one row in a sale view, from either a sold
 * SaleItem or a SaleItemComponent of a composite item. Each constructor stores the price list,
 * keeps the source object and calls the matching Init overload. That overload looks up the product
 * by server id and fills the public properties. A product missing from the price list gives the
 * deleted-item title, an empty article and image, and false product flags. Only one of SaleItem or
 * Component is set, depending on the constructor used. ClickedCommand raises Clicked with the
 * element itself as the argument.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Item.ViewModels.Sale.Features;

public class SaleItemElement
    {
        private readonly IPriceList _priceList;
        /// <summary>
        /// Read only by the SaleItem overload of Init; the component constructor fixes it to false.
        /// </summary>
        private readonly bool _noProductAlertVisible;

        public SaleItemElement(IPriceList priceList, SaleItem saleItem, bool noProductAlertVisible)
        {
            _priceList = priceList;
            _noProductAlertVisible = noProductAlertVisible;
            // Only sale-item rows turn the bottom separator on; component rows keep the default
            // false.
            IsBottomSeparatorVisible = true;

            SaleItem = saleItem;
            // Init reads _priceList and _noProductAlertVisible, so both must be assigned before
            // this call.
            Init(saleItem);
        }

        public SaleItemElement(IPriceList priceList, SaleItemComponent component)
        {
            _priceList = priceList;
            _noProductAlertVisible = false;

            Component = component;
            Init(component);
        }

        public string CountWithPricePerUnit { get; set; }
        public string AvailableAmountString { get; set; }
        public bool CanBeReturned { get; set; }

        public SaleItem SaleItem { get; set; }
        public SaleItemComponent Component { get; set; }

        public string ImageUrl { get; set; }

        public bool IsComposite { get; set; }
        public bool IsService { get; set; }
        public bool IsArchived { get; set; }
        public string CountUnits { get; set; }
        public string PriceCurrency { get; set; }

        public bool DiscountVisibility { get; set; }
        public bool DiscountCurrencyVisibility { get; set; }
        public string Discount { get; set; }
        public string Article { get; set; }

        public bool OverlayVisibility { get; set; }

        public bool NoProductAlertVisible { get; set; }
        public string ItemName { get; set; }
        public string Price { get; set; }

        public bool IsBottomCheckVisible { get; set; }
        public bool IsBottomSeparatorVisible { get; set; }

        public string SaleItemCountAndUnitsCount { get; set; }
        public event EventHandler<SaleItemElement> Clicked;

        private void Init(SaleItem saleItem)
        {
            // The lookup may return null when the product is gone from the price list, so every
            // later use of product is null-checked.
            Product product = _priceList.GetPriceListItemByServerId(saleItem.ProductServerId);
            ItemName = product != null
                ? product.Title
                : FromAndroidResources.item_deleted;

            OverlayVisibility = saleItem.IsReturnedItem;

            Article = product == null ? string.Empty : product.Article;
            SaleItemCountAndUnitsCount = string.Format("{0} x {1}",
                ValuesConverter.GetFormatCount(saleItem.Amount, false),
                ValuesConverter.GetFormatPriceWithCurrency(saleItem.SellPricePerUnit, _priceList.PartnerService.Tenant.GetCurrencySymbol()));
            CountWithPricePerUnit = string.Format("{0} x {1}",
                ValuesConverter.GetFormatCount(saleItem.Amount, false),
                ValuesConverter.GetFormatPriceWithCurrency(saleItem.SellPricePerUnit,
                    _priceList.PartnerService.Tenant.GetCurrencySymbol()));

            // Math.Abs lets a negative discount show too, and the 0.00001 tolerance treats tiny
            // leftovers as no discount.
            if (Math.Abs(saleItem.GetAbsoluteDiscount()) > 0.00001m)
            {
                Discount = "-" + ValuesConverter.GetFormatPrice(saleItem.GetAbsoluteDiscount(), false) + " " +
                           _priceList.PartnerService.Tenant.GetCurrencySymbol();
                DiscountVisibility = true;
                // The currency symbol is already part of the Discount text, so the separate
                // currency label stays hidden.
                DiscountCurrencyVisibility = false;
            }
            else
            {
                DiscountVisibility = DiscountCurrencyVisibility = false;
            }

            Price = ValuesConverter.GetFormatPrice(saleItem.NetPrice, false);
            PriceCurrency = _priceList.PartnerService.Tenant.GetCurrencySymbol();
            CountUnits = saleItem.UnitTitle;

            // The alert needs the caller's flag, an existing product that is neither a service nor
            // composite, and either no prices or no stock at this line's unit ratio; for example,
            // stock 0 with the flag on shows the alert.
            if (product != null &&
                !product.IsService &&
                !product.IsComposite &&
                ((product.Prices.Count == 0 && _noProductAlertVisible) ||
                 (_noProductAlertVisible && product.Amount(saleItem.BaseToUnitRatio) <= 0)))
            {
                NoProductAlertVisible = true;
            }
            else
            {
                NoProductAlertVisible = false;
            }

            // A line already marked as returned cannot be returned again.
            CanBeReturned = !saleItem.IsReturnedItem;
            ImageUrl = product != null ? product.PictureUrlWithSmallSize() : string.Empty;
            IsComposite = product?.IsComposite ?? false;
            IsService = product?.IsService ?? false;
            IsArchived = product?.IsArchived ?? false;
        }

        private void Init(SaleItemComponent component)
        {
            Product product = _priceList.GetPriceListItemByServerId(component.ProductId);
            ItemName = product != null
                ? product.Title
                : FromAndroidResources.item_deleted;

            OverlayVisibility = false;

            Article = product == null ? string.Empty : product.Article;
            SaleItemCountAndUnitsCount = ValuesConverter.GetFormatAmountWithUnit(component.Amount, component.UnitTitle ?? string.Empty);

            // Stock is measured in the product's accounting unit; a missing product counts as 0.
            var amount = product?.Amount(product.AccountingUnit.BaseToUnitRatio) ?? 0;
            // Enough stock, or a service product, takes this branch: stock 5 with a component
            // amount of 3 lands here, while stock 2 with 3 goes to the alert branch. Here the
            // availability text is shown in the Discount slot and the price fields are cleared.
            if (amount >= component.Amount || (product != null && product.IsService))
            {
                Discount = string.Format(CommonResources.on_trade_point,
                    ValuesConverter.GetFormatCount(amount, false)) + " " + product?.AccountingUnit.Title;
                DiscountVisibility = DiscountCurrencyVisibility = true;
                NoProductAlertVisible = false;
                Price = string.Empty;
                PriceCurrency = string.Empty;
            }
            else
            {
                // When stock is short, the availability text moves into Price and the unit into
                // PriceCurrency, beside the alert.
                NoProductAlertVisible = true;
                DiscountVisibility = DiscountCurrencyVisibility = false;

                Price = string.Format(CommonResources.on_trade_point,
                    ValuesConverter.GetFormatCount(amount, false));
                PriceCurrency = product?.AccountingUnit.Title ?? component.UnitTitle;
            }

            // Set in both branches, so it is available whichever layout the row uses.
            AvailableAmountString = string.Format(CommonResources.on_trade_point,
                ValuesConverter.GetFormatCount(amount, false)) + " " + product?.AccountingUnit.Title;

            CountUnits = product?.AccountingUnit.Title ?? component.UnitTitle;

            // Components are always returnable, and IsArchived is never set for them, so it stays
            // false.
            CanBeReturned = true;
            ImageUrl = product != null ? product.PictureUrlWithSmallSize() : string.Empty;

            IsComposite = product?.IsComposite ?? false;
            IsService = product?.IsService ?? false;
        }

        public void ClickedCommand()
        {
            // The element is both the sender and the event argument, so handlers receive the row
            // directly.
            Clicked?.Invoke(this, this);
        }
    }
