using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Wpf.Features.Statistics
{
    /// <summary>
    /// Lets a product's statistics row be shown by the rows made for sale items: the total amount
    /// sold, at the average price that gives the total money.
    /// </summary>
    public static class StatisticProductExtensions
    {
        public static StatisticItem ToStatisticItem(this StatisticProduct product)
        {
            var amount = product.Amount?.Total ?? decimal.Zero;
            var money = product.Money?.Total ?? decimal.Zero;
            return new StatisticItem
            {
                ProductId = product.Data?.Id ?? default,
                Title = product.Data?.Title,
                Article = product.Data?.Article,
                UnitTitle = product.Amount?.UnitTitle,
                BaseToUnitRatio = decimal.One,
                Amount = amount,
                PricePerUnit = amount == decimal.Zero ? money : money / amount,
            };
        }
    }
}
