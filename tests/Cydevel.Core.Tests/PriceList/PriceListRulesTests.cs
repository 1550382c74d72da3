/*
 * Tests price list rules through the hub and the all tab after a sign-in. It covers sorting chosen
 * through the hub's single-choice dialog, search by article, title and barcode, grouping by unit,
 * the WithoutCategory folder, and a failed first load. It also covers hiding selected elements,
 * reordering categories and barcode scans. Helpers come from PriceListBrowsingTests through the
 * static using. HandOn wires the hub's toolbar requests to a tab. Effects that settle in the
 * background are awaited with Until before asserting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Xunit;
using static Cydevel.Core.Tests.PriceList.PriceListBrowsingTests;

namespace Cydevel.Core.Tests.PriceList
{
    public class PriceListRulesTests
    {
        private static readonly Guid Fruit = new Guid("7ffcfd59-4773-573e-ac83-fcbc7190ae4f");
        private static readonly Guid Dairy = new Guid("578ca6cb-a9c2-5ff8-a9ad-0341980e4d01");
        private static readonly Guid Bananas = new Guid("2a71793c-9c31-533e-a209-e6b105fadf71");

        [Theory]
        [InlineData(PriceListSortMode.ByName, PriceListSortMode.ByNameDesc, "Apple Golden", "Bananas", "Fruit basket")]
        [InlineData(PriceListSortMode.ByPrice, PriceListSortMode.ByPriceDesc, "Apple Golden", "Bananas", "Fruit basket")]
        [InlineData(PriceListSortMode.ByCount, PriceListSortMode.ByCountDesc, "Bananas", "Fruit basket", "Apple Golden")]
        public async Task TheChosenSortOrdersTheProducts(PriceListSortMode mode, PriceListSortMode reverse, params string[] expected)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var hub = await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);
                all.CategorySelectedCommand(Fruit);
                SingleChoiseRequestedArgs asked = null;
                // The latest single-choice request is kept, so its tag can be passed back with the
                // answer.
                hub.SingleChoiseRequested.Subscribe(a => asked = a);

                // The reverse mode is applied first and the mode itself last, so the final choice
                // is the mode that the settings check below expects. The first pass waits for the
                // titles in reversed order, the second in the expected order.
                foreach (var (chosen, order) in new[] { (reverse, expected.Reverse()), (mode, expected) })
                {
                    hub.OnSortClick();
                    // The answer is the index of the chosen mode in PriceListSortModeRadioItems,
                    // matched by its Item.
                    hub.OnSingleChoiseResult(asked.Tag, PriceListSortModeExtensions.PriceListSortModeRadioItems.FindIndex(t => t.Item == chosen));

                    await Until(() => Titles(all).SequenceEqual(order));
                }

                // The chosen mode must also end up in the saved application settings, which are
                // polled instead of read once.
                await Until(() => program.AccountResolver.Resolve<IApplicationSettingsService>().ApplicationSettings.PriceListSortMode == mode);
            }
        }

        [Theory]
        [InlineData("FR-00", "Bananas", "Apple Golden")] // by article
        [InlineData("4600000000031", "Milk 3.2% 1 l")] // by the box's barcode
        [InlineData("bread", "Rye bread")]
        [InlineData("zzz")] // nothing found: the tab says so
        public async Task SearchFindsByArticleTitleAndBarcode(string query, params string[] expected)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);

                all.SearchQuery = query;

                Assert.Equal(expected, Titles(all));
                // Explanatory must have a value exactly when nothing was found, as with "zzz".
                Assert.Equal(expected.Length == 0, all.Explanatory.HasValue);
            }
        }

        [Fact]
        public async Task GroupingByUnitListsTheUnitsThenTheirProducts()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                await StartHub(program);
                // Grouping by unit is set before StartTab, and the tab is then expected to list
                // unit folders such as "kg".
                await program.AccountResolver.Resolve<IPartnerService>().SetProductsGroupByMode(ProductsGroupByMode.ByUnit);
                var all = StartTab<IPriceListAllTabViewModel>(program);

                Assert.Contains("kg", Titles(all));
                // The folder id is taken from the listed "kg" element rather than from a constant.
                all.CategorySelectedCommand(all.PriceListElements.GetList().First(t => t.Title == "kg").Id);

                Assert.Equal(new[] { "Bananas" }, Titles(all));
                await Until(() => all.CategoryTitle == "kg");
            }
        }

        [Fact]
        public async Task TheWithoutCategoryFolderOpensAsATopLevelFolder()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);

                // The WithoutCategory folder is opened by its fixed Id, like any other category
                // id.
                all.CategorySelectedCommand(Category.WithoutCategory.Id);

                Assert.Equal(new[] { "Home delivery" }, Titles(all));
                await Until(() => all.CategoryTitle == Category.WithoutCategory.Title);
            }
        }

        [Fact]
        public async Task AFailedFirstLoadOffersARetryOverTheEmptyBasePrompt()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // The server is stopped before the hub starts, so the first load cannot reach it.
                // The test expects a retry dialog, an explanation, a hidden menu and an empty
                // price list.
                await program.Server.StopAsync();
                var hub = program.AccountResolver.Resolve<IPriceListTabHubViewModel>();
                RepeatActionDialogRequestedArgs retry = null;
                hub.RepeatActionDialogRequested.Subscribe(r => retry = r);

                hub.StartCommand();

                await Until(() => retry != null);
                Assert.True(hub.Explanatory.HasValue);
                Assert.False(hub.ActionBarMenuVisible);
                Assert.Equal(0, program.TenantResolver.Resolve<IPriceList>().Count);
            }
        }

        /// <summary>The hub's toolbar asks the open tab, as the WPF page hands its requests on.</summary>
        private static void HandOn(IPriceListTabHubViewModel hub, IPriceListTabViewModel tab)
        {
            // The tab's own commands are subscribed directly to the hub's requests, so each hub
            // click below reaches the tab as soon as it is raised.
            hub.SelectionModeEnabledRequest.Subscribe(tab.SelectionModeEnabledCommand);
            hub.HideSelectedElementsRequest.Subscribe(_ => tab.SetSelectedItemsHiddenCommand(true));
            hub.CategoriesOrderModeEnabledRequest.Subscribe(tab.CategoriesOrderModeEnabledCommand);
        }

        [Fact]
        public async Task HiddenElementsLeaveTheListUntilShownAgain()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var hub = await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);
                HandOn(hub, all);
                all.SearchQuery = "a"; // products and categories alike
                // Selection mode is switched on through the hub. A long click then selects
                // Bananas, and after the search is cleared, selecting Dairy marks the category;
                // both are selected before HideSelectedElementsCommand runs.
                hub.OnSelectionModeClick();
                all.ProductItemLongClickCommand(Bananas);
                all.SearchQuery = "";
                all.CategorySelectedCommand(Dairy);
                hub.HideSelectedElementsCommand();

                // Both hidden elements must stay out of search results and folder listings until
                // SetShowHiddenPriceElementsEnabled(true) brings them back. That setting affects
                // the tab that is already running.
                all.SearchQuery = "banan";
                Assert.Empty(Titles(all));
                all.SearchQuery = "";
                Assert.DoesNotContain("Dairy", Titles(all));

                program.AccountResolver.Resolve<IApplicationSettingsService>().SetShowHiddenPriceElementsEnabled(true);
                Assert.Contains("Dairy", Titles(all));
                all.SearchQuery = "banan";
                Assert.Equal(new[] { "Bananas" }, Titles(all));
            }
        }

        [Fact]
        public async Task MovingACategoryDownSwapsItWithTheNext()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var hub = await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);
                HandOn(hub, all);
                // Order mode is turned on through the hub. DownCategoryCommand moves Fruit one
                // place down, and cancelling the mode keeps the new order, with Dairy before
                // Fruit.
                hub.OnCategoriesOrderModeClick();

                all.DownCategoryCommand(Fruit);
                hub.CancelCategoriesOrderModeCommand();

                Assert.Equal(new[] { "Dairy", "Fruit", "Bakery" }, Titles(all).Take(3));
            }
        }

        [Theory]
        [InlineData("4600000099999", false)]
        [InlineData("0104680123123124215681661917151231029634", false)]
        [InlineData("2200001012346", false)] // a scales' code while the tenant has no weight prefixes
        [InlineData("2200001012346", true)]
        public async Task AScanFindsOnlyKnownGoods(string code, bool weightPrefix22)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // Config.WeightBarcodePrefixes is keyed by tenant. The 22 prefix is set only in
                // the last case, and before the hub starts.
                if (weightPrefix22)
                    Config.WeightBarcodePrefixes[program.Account.Account.AccountId.Tenant] = new[] { 22 };
                var hub = await StartHub(program);
                ShowItemRequestedArgs card = null;
                hub.ShowItemRequested.Subscribe(c => card = c);
                string toast = null;
                hub.ToastRequested.Subscribe(t => toast = t.Message);
                var fiscal = program.AccountResolver.Resolve<ICydevelFiscalService>();
                fiscal.SetBarcodeScannerEnabled(true);
                // Enabling the scanner raises a toast first. It is awaited and cleared so that the
                // later check sees only the scan's toast.
                await Until(() => toast != null);
                toast = null;

                fiscal.USBScannerInput(code);

                if (weightPrefix22)
                {
                    await Until(() => card != null);
                    // With prefix 22 the scan must open the Bananas card with an amount of 1.234.
                    Assert.Equal((Bananas, 1.234m), (card.ProductServerId, card.Amount.Value));
                }
                else
                    Assert.Equal(FiscalResources.ScannerProductNotFount, toast);
            }
        }
    }
}
