using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Helpers.DependencyInjection;
using Xunit;
using Domain = Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Tests.Refund
{
    /// <summary>
    /// Rings up a sale as the price list screen does: synchronise the catalogue, add products to
    /// the current sale, pay part in cash and part by card, register it and wait until the server
    /// has it.
    /// </summary>
    internal static class SaleRingUp
    {
        public static async Task<StatisticSale> Sell(IResolver account, decimal cashless, params (string Title, decimal Amount, string Unit)[] lines)
        {
            var sync = await account.Resolve<IFullSynchronizationService>().FullSynchronization();
            Assert.True(sync.Success, sync.Error);
            var priceList = account.Resolve<IPriceList>();
            var products = await priceList.GetReadyList();
            var sales = account.Resolve<ICurrentSaleService>();
            var sale = sales.CurrentSale;
            foreach (var (title, amount, unitTitle) in lines)
            {
                var product = products.Single(p => p.Title == title);
                var unit = unitTitle == null ? product.UnitForPriceListScreen : product.Units.Single(u => u.Title == unitTitle);
                var price = product.TryGetPriceForUnit(unit).Value;
                // A composite carries its components as the price list screen builds them.
                var components = (product.Components ?? new Component[0]).Select(c =>
                {
                    var part = products.Single(p => p.Id == c.ProductId);
                    var partUnit = part.Units.FirstOrDefault(u => u.Id == c.Unit.Id);
                    return new SaleItemComponent { ProductId = c.ProductId, Amount = c.Amount, SlotNumber = c.SlotNumber,
                        UnitTitle = partUnit?.Title ?? part.UnitTitle, BaseToUnitRatio = partUnit?.BaseToUnitRatio ?? 1 };
                }).ToArray();
                await sales.AddItemToSale(sale, new Domain.SaleItem(Guid.NewGuid(), product.Id, product.Title, price, price,
                    Domain.DiscountType.Absolute, 0m, amount, unit.Title, unit.BaseToUnitRatio, components,
                    product.Barcodes, product.Article, false));
            }

            // Store the sale with all its lines once more, as UpdateItemInSale does, before it is
            // paid and registered.
            await account.Resolve<ISaleRepository>().InsertOrUpdateSale(sale, true);
            await sales.SetCashlessPaymentForSale(sale, cashless);
            await sales.SetCashPaymentForSale(sale, sale.Payment.Total - cashless);
            await sales.RegisterSale(sale);

            var network = account.Resolve<INetworkManager>();
            for (var i = 0; i < 100; i++)
            {
                var sent = await network.GetSale(sale.Id);
                if (sent.Success)
                    return sent.Value;
                await Task.Delay(100);
            }

            throw new TimeoutException("The sale did not reach the server");
        }
    }
}
