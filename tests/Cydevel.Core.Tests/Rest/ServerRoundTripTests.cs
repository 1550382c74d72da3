/*
 * Checks the account-level REST client against a live server after the program's own sign-in. One
 * test pages through the catalogue and a price list and shows that passing back a page's sync
 * stamp returns no unchanged rows. The other posts a sale and reads it back through stock amounts,
 * the sales list, the single sale and two statistics calls. Each test gets its own signed-in
 * program, disposed when its using block ends, and resolves IRestApi from that program's account
 * container.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Api.Cydevel.Rest;
using Xunit;

namespace Cydevel.Core.Tests.Rest
{
    /// <summary>
    /// The REST client as the containers build it (RestSharpApplicationRestApi,
    /// RestSharpRestApi) against the server stand-in, after the program's own sign-in.
    /// </summary>
    public class ServerRoundTripTests
    {
        [Fact]
        public async Task CatalogueIsReadByPagesAndSinceTheLastSync()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // IRestApi is registered in the account container, so it can only be resolved
                // after sign-in has built that container.
                var api = program.AccountResolver.Resolve<IRestApi>();

                // Pages are numbered from 1. With a page size of 3 over 8 items, the pages hold 3,
                // 3 and 2 items.
                var first = (await api.GetItems(1, 3)).Response;
                var pages = new[] { first, (await api.GetItems(2, 3)).Response, (await api.GetItems(3, 3)).Response };
                Assert.Equal((8, 3), (first.Total, first.Data.Count));
                Assert.Equal(new[] { 3, 3, 2 }, pages.Select(p => p.Data.Count));
                // Eight distinct ids across the three pages shows the pages neither overlap nor
                // skip items.
                Assert.Equal(8, pages.SelectMany(p => p.Data).Select(p => p.Id).Distinct().Count());
                Assert.NotNull(first.SyncronizedAt);
                // Nothing changed after the first page's stamp, so asking for changes since that
                // stamp returns an empty page.
                Assert.Empty((await api.GetItems(1, 100, lastSync: first.SyncronizedAt)).Response.Data);

                var outlet = program.Account.Account.Partner.Outlets.First();
                var prices = await api.GetItemsPrices(outlet.PriceListId, 1, 100);
                Assert.Equal(DataPackageCode.Ok, prices.Code);
                Assert.NotEmpty(prices.Response.Data);
                // Every row returned carries the requested price list id, so the server filters by
                // price list.
                Assert.All(prices.Response.Data, p => Assert.Equal(outlet.PriceListId, p.PriceListId));
                // The same sync filtering is checked for prices, using the stamp of the price page
                // just read.
                Assert.Empty((await api.GetItemsPrices(outlet.PriceListId, 1, 100, prices.Response.SyncronizedAt)).Response.Data);
            }
        }

        [Fact]
        public async Task PostedSaleIsReadBackInTheSalesListAndTheStatistics()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var api = program.AccountResolver.Resolve<IRestApi>();
                var user = program.Account.Account.User;
                // The sale must come from an outlet the signed-in user is attached to, not just
                // any outlet of the partner.
                var outlet = program.Account.Account.Partner.Outlets.First(o => user.Outlets.Contains(o.Id));
                var price = (await api.GetItemsPrices(outlet.PriceListId, 1, 100)).Response.Data.First();
                // This stock snapshot is taken before the sale; its stamp later isolates the
                // change the sale makes.
                var stock = (await api.GetItemsAmount(outlet.StoreId, 1, 100)).Response;
                var sale = new global::Cydevel.Core.Api.Cydevel.Data.Sale
                {
                    Id = Guid.NewGuid(),
                    OutletId = outlet.Id,
                    SellerId = user.Id,
                    SoldOn = DateTime.UtcNow,
                    Payment = new PaymentData { Cash = price.Value * 2 - 5, Cashless = 5 },
                    Items = new[] { new global::Cydevel.Core.Api.Cydevel.Data.Item { ProductId = price.ProductId, Amount = 2, Price = price.Value, BaseToUnitRatio = 1, UnitTitle = "pcs" } }
                };

                var sent = await api.SendSale(sale);
                // The server answers Created and echoes the client-made sale id as its response.
                Assert.Equal((DataPackageCode.Created, sale.Id), (sent.Code, sent.Response));

                var changed = (await api.GetItemsAmount(outlet.StoreId, 1, 100, stock.SyncronizedAt)).Response.Data.Single();
                // Only the sold product changed since the snapshot, hence Single. Its amount is
                // the snapshot amount less the 2 sold.
                Assert.Equal((price.ProductId, stock.Data.Single(a => a.ProductId == price.ProductId).Amount - 2), (changed.ProductId, changed.Amount));

                // A window of one day either side of now is sure to contain SoldOn.
                var from = DateTime.UtcNow.AddDays(-1);
                var to = DateTime.UtcNow.AddDays(1);
                var listed = (await api.GetSales(1, 50, from, to)).Response.Data.Single(s => s.Id == sale.Id);
                Assert.Equal((outlet.Id, price.Value * 2 - 5, 5m), (listed.OutletId, listed.PaymentCash, listed.PaymentCashless));
                var read = (await api.GetSale(sale.Id)).Response;
                Assert.Equal((price.ProductId, 2m), (read.Items.Single().ProductId, read.Items.Single().Amount));

                var payments = (await api.GetMyPaymentTypes(from, to, user.Id, outlet.Id, null)).Response;
                Assert.Equal((price.Value * 2 - 5, 5m), (payments.Sales.Cash, payments.Sales.Cashless));
                var series = (await api.GetMyTimeSeries(from, to, user.Id, outlet.Id, null)).Response;
                // The statistics time series is summed across its buckets: one sale, two units,
                // and a price total of twice the unit price.
                Assert.Equal((1m, 2m, price.Value * 2), (series.Sum(s => s.Sales.Count), series.Sum(s => s.Sales.Amount), series.Sum(s => s.Sales.Price)));
            }
        }
    }
}
