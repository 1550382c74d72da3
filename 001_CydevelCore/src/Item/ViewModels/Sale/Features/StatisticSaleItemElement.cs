using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Item.ViewModels.Sale.Features;

/// <summary>
/// Row for one item of a sale loaded from the server's statistics. It shows the same fields as
/// SaleItemElement; the item's discount is an absolute amount.
/// </summary>
public class StatisticSaleItemElement
    {
        /// <summary>
        /// Products are looked up in the tenant's price list, for the picture, the article and the
        /// stock alert; noProductAlertVisible decides whether stock shortages are flagged at all.
        /// </summary>
        public StatisticSaleItemElement(StatisticItem saleItem, bool noProductAlertVisible, TenantContext tenantContext)
        {
            SaleItem = saleItem ?? throw new ArgumentNullException(nameof(saleItem));
            if (tenantContext == null) throw new ArgumentNullException(nameof(tenantContext));

            IsBottomSeparatorVisible = true;
            Init(tenantContext.Resolver.Resolve<IPriceList>(), tenantContext.Tenant.GetCurrencySymbol(), noProductAlertVisible);
        }

        public StatisticItem SaleItem { get; }

        public string CountWithPricePerUnit { get; set; }
        public bool CanBeReturned { get; set; }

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
        public event EventHandler<StatisticSaleItemElement> Clicked;

        private void Init(IPriceList priceList, string currencySymbol, bool noProductAlertVisible)
        {
            var product = priceList.GetPriceListItemByServerId(SaleItem.ProductId);

            // The sale keeps its own title, so a product removed from the price list still shows
            // under the name it was sold with.
            ItemName = !string.IsNullOrEmpty(SaleItem.Title)
                ? SaleItem.Title
                : product?.Title ?? FromAndroidResources.item_deleted;
            Article = SaleItem.Article ?? product?.Article ?? string.Empty;

            // Refunded items get the overlay and cannot be returned again.
            OverlayVisibility = SaleItem.IsRefunded;
            CanBeReturned = !SaleItem.IsRefunded;

            SaleItemCountAndUnitsCount = CountWithPricePerUnit = string.Format("{0} x {1}",
                ValuesConverter.GetFormatCount(SaleItem.Amount, false),
                ValuesConverter.GetFormatPriceWithCurrency(SaleItem.PricePerUnit, currencySymbol));

            // A discount smaller than 0.00001 in absolute value counts as none.
            if (Math.Abs(SaleItem.Discount) > 0.00001m)
            {
                Discount = "-" + ValuesConverter.GetFormatPrice(SaleItem.Discount, false) + " " + currencySymbol;
                DiscountVisibility = true;
                DiscountCurrencyVisibility = false;
            }
            else
            {
                DiscountVisibility = DiscountCurrencyVisibility = false;
            }

            Price = ValuesConverter.GetFormatPrice(SaleItem.PricePerUnit * SaleItem.Amount - SaleItem.Discount, false);
            PriceCurrency = currencySymbol;
            CountUnits = SaleItem.UnitTitle;

            // Same rule as for items of the current sale: only goods, and only when asked for.
            NoProductAlertVisible = noProductAlertVisible &&
                                    product != null &&
                                    !product.IsService &&
                                    !product.IsComposite &&
                                    (product.Prices.Count == 0 || product.Amount(SaleItem.BaseToUnitRatio) <= 0);

            ImageUrl = !string.IsNullOrEmpty(SaleItem.PictureUrl)
                ? SaleItem.PictureUrlWithBigSize()
                : product?.PictureUrlWithSmallSize() ?? string.Empty;
            IsComposite = SaleItem.IsComposite;
            IsService = product?.IsService ?? false;
            IsArchived = product?.IsArchived ?? false;
        }

        public void ClickedCommand()
        {
            // The element passes itself as both sender and argument.
            Clicked?.Invoke(this, this);
        }
    }
