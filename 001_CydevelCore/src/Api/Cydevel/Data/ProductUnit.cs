using System;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A unit a product is sold in, with its ratio to the product's accounting (base) unit.
    /// </summary>
    public sealed class ProductUnit
    {
        /// <summary>
        /// The criterion of the top level when products are grouped by unit.
        /// </summary>
        public static readonly Guid RootUnitId = new Guid("5d1c7c1e-7a43-4b9e-9f0e-2b1d7a3c6e51");

        /// <summary>
        /// The criterion that shows the products of all units.
        /// </summary>
        public static readonly Guid AllUnitsId = new Guid("b0e6f1a4-3c2d-4e8f-9a17-6d5c4b3a2f10");

        /// <summary>
        /// Stands in for a unit that a product does not have.
        /// </summary>
        public static readonly ProductUnit NullUnit = new ProductUnit
        {
            Id = Guid.Empty,
            Title = string.Empty,
            BaseToUnitRatio = 1
        };

        public Guid Id { get; set; }

        public string Title { get; set; }

        public decimal BaseToUnitRatio { get; set; }

        public ProductMeasureValue ProductMeasureValue { get; set; }

        /// <summary>
        /// The accounting unit itself, whose ratio is 1.
        /// </summary>
        public bool IsBaseUnit()
        {
            return BaseToUnitRatio == 1;
        }

        /// <summary>
        /// The title for a unit picker: a larger unit names its size in the accounting unit, as in
        /// "Box (12 pcs)", and the price follows when the product has one for this unit.
        /// </summary>
        public string GetLongestTitleWithAccountingUnitAndPrice(Product product)
        {
            if (product == null)
                throw new ArgumentNullException(nameof(product));

            var title = IsBaseUnit()
                ? Title
                : $"{Title} ({ValuesConverter.GetFormatCount(BaseToUnitRatio)} {product.AccountingUnit.Title})";
            var price = product.TryGetPriceForUnit(this);
            return price.HasValue
                ? $"{title} - {ValuesConverter.GetFormatPriceWithCurrency(price.Value, product.CurrencySymbol)}"
                : title;
        }
    }
}
