using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.PriceList.ViewModels;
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
        [InlineData(PriceListSortMode.ByName, "Apple Golden", "Bananas", "Fruit basket")]
        [InlineData(PriceListSortMode.ByNameDesc, "Fruit basket", "Bananas", "Apple Golden")]
        [InlineData(PriceListSortMode.ByPrice, "Apple Golden", "Bananas", "Fruit basket")]
        [InlineData(PriceListSortMode.ByPriceDesc, "Fruit basket", "Bananas", "Apple Golden")]
        [InlineData(PriceListSortMode.ByCount, "Bananas", "Fruit basket", "Apple Golden")]
        [InlineData(PriceListSortMode.ByCountDesc, "Apple Golden", "Fruit basket", "Bananas")]
        public async Task TheChosenSortOrdersTheProducts(PriceListSortMode mode, params string[] expected)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var hub = await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);
                all.CategorySelectedCommand(Fruit);
                SingleChoiseRequestedArgs asked = null;
                hub.SingleChoiseRequested.Subscribe(a => asked = a);

                hub.OnSortClick();
                hub.OnSingleChoiseResult(asked.Tag, PriceListSortModeExtensions.PriceListSortModeRadioItems.FindIndex(t => t.Item == mode));

                await Until(() => Titles(all).SequenceEqual(expected));
                await Until(() => program.AccountResolver.Resolve<IApplicationSettingsService>().ApplicationSettings.PriceListSortMode == mode);
            }
        }

        [Fact]
        public async Task HiddenElementsLeaveTheListUntilShownAgain()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);
                all.SearchQuery = "a"; // products and categories alike
                all.SelectionModeEnabledCommand(true);
                all.ProductItemLongClickCommand(Bananas);
                all.SearchQuery = "";
                all.CategorySelectedCommand(Dairy);
                all.SetSelectedItemsHiddenCommand(true);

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
                await StartHub(program);
                var all = StartTab<IPriceListAllTabViewModel>(program);
                all.CategoriesOrderModeEnabledCommand(true);

                all.DownCategoryCommand(Fruit);
                all.CategoriesOrderModeEnabledCommand(false);

                Assert.Equal(new[] { "Dairy", "Fruit", "Bakery" }, Titles(all).Take(3));
            }
        }

        [Theory]
        [InlineData("4600000099999")]
        [InlineData("0104680123123124215681661917151231029634")]
        public async Task AnUnknownBarcodeIsReportedNotFound(string code)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var hub = await StartHub(program);
                string toast = null;
                hub.ToastRequested.Subscribe(t => toast = t.Message);
                var fiscal = program.AccountResolver.Resolve<ICydevelFiscalService>();
                fiscal.SetBarcodeScannerEnabled(true);
                await Until(() => toast != null);
                toast = null;

                fiscal.USBScannerInput(code);

                Assert.Equal(FiscalResources.ScannerProductNotFount, toast);
            }
        }
    }
}
