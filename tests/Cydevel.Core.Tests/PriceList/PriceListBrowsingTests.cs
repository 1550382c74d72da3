/*
 * Holds the helpers that the other price list tests import statically, and one test that browses a
 * synchronised price list through its tabs. StartHub creates and starts the hub and waits until it
 * is ready. StartTab resolves, creates and starts one tab. Until polls a condition, and Titles
 * reads a tab's titles in list order. The test walks the all, store and favourites tabs and then
 * the stock lookup for other outlets.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.PriceList.ViewModels;
using Xunit;

namespace Cydevel.Core.Tests.PriceList
{
    public class PriceListBrowsingTests
    {
        private static readonly Guid Fruit = new Guid("7ffcfd59-4773-573e-ac83-fcbc7190ae4f");
        private static readonly Guid Bananas = new Guid("2a71793c-9c31-533e-a209-e6b105fadf71");
        private static readonly Guid Milk = new Guid("751b5f59-b019-5d7e-b2c4-cb73d88294c1");

        /// <summary>The hub, as the price list screen starts it, loads an empty base by itself.</summary>
        internal static async Task<IPriceListTabHubViewModel> StartHub(SignedInProgram program)
        {
            var hub = program.AccountResolver.Resolve<IPriceListTabHubViewModel>();
            hub.CreateCommand();
            hub.StartCommand();
            var byUser = program.TenantResolver.Resolve<IFullSynchronizationByUserService>();
            var priceList = program.TenantResolver.Resolve<IPriceList>();
            // All three conditions must hold at once, so a hub that shows its menu while a
            // user-started full synchronization is still running keeps the wait going.
            await Until(() => hub.ActionBarMenuVisible && priceList.IsSynchronized && !byUser.FullSynchronizationByUserInProgress);
            return hub;
        }

        internal static T StartTab<T>(SignedInProgram program) where T : class, IPriceListTabViewModel
        {
            var tab = program.AccountResolver.Resolve<T>();
            tab.CreateCommand();
            tab.StartCommand();
            return tab;
        }

        /// <summary>
        /// Polls every 20 ms and fails the test with "timed out" once 20 seconds pass with the
        /// condition still false. A condition that is already true returns without any delay.
        /// </summary>
        internal static async Task Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Titles keep the list's order, so callers that compare arrays also check the ordering.
        /// </summary>
        internal static string[] Titles(IPriceListTabViewModel tab) => tab.PriceListElements.GetList().Select(t => t.Title).ToArray();

        [Fact]
        public async Task TheTabsBrowseTheSynchronisedPriceList()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                await StartHub(program);
                var layout = program.AccountResolver.Resolve<PriceListViewModel>();
                layout.StartCommand();
                Assert.False(layout.CurrentSaleVisible);

                var all = StartTab<IPriceListAllTabViewModel>(program);
                // At its root, the all tab lists the three seeded categories followed by the
                // WithoutCategory folder.
                Assert.Equal(new[] { "Fruit", "Dairy", "Bakery", Category.WithoutCategory.Title }, Titles(all));
                all.CategorySelectedCommand(Fruit);
                // The fruit titles are sorted before comparing, so only the membership of the
                // folder is checked here, not its order.
                Assert.Equal(new[] { "Apple Golden", "Bananas", "Fruit basket" }, Titles(all).OrderBy(t => t));
                all.CategoryRootCommand(false);

                // Sold out at this outlet: the store tab drops it.
                var priceList = program.TenantResolver.Resolve<IPriceList>();
                var milk = priceList.GetPriceListItemByServerId(Milk);
                // Adding the negative of the current Amount(1) brings the milk stock at this
                // outlet to zero.
                milk.IncreaseAmount(-milk.Amount(1), null);
                var store = StartTab<IPriceListStoreTabViewModel>(program);
                store.SearchQuery = "milk";
                Assert.Empty(Titles(store));
                store.SearchQuery = "bread";
                Assert.Equal(new[] { "Rye bread" }, Titles(store));

                var favourites = StartTab<IPriceListFavoritesTabViewModel>(program);
                Assert.Empty(Titles(favourites));
                // Setting IsFavorite is enough for the already-started favourites tab to list the
                // product on the next read.
                priceList.GetPriceListItemByServerId(Bananas).IsFavorite = true;
                Assert.Equal(new[] { "Bananas" }, Titles(favourites));

                var otherOutlets = await program.AccountResolver.Resolve<IProductAmountOnTradePointsService>().FillItemsAmount(Bananas);
                // Exactly one other outlet is expected, holding 18, the same kiosk figure the
                // synchronization test checks.
                Assert.Equal(18m, Assert.Single(otherOutlets).Value.Amount);
            }
        }
    }
}
