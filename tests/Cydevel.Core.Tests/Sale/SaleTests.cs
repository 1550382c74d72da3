/*
 * Drives the sale screens end to end against a started program and its test server. Each test
 * starts its own program with SaleProgram.Start and disposes it through the using block. It rings
 * items up through the item view models (tap, barcode, scale, marking-code scan, edit, composite
 * choice) and checks the current sale's lines and totals. Several tests then close the sale
 * through the sale view model and check what the server received. Results that arrive after a
 * command returns are awaited with SaleProgram.Until on a condition, so asserts do not race the
 * sale's own updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.ViewModels.Deferred;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.Sale.ViewModels.Unsent;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Features.User;
using Cydevel.Core.Resources.Strings;
using CydevelServer;
using Scale1CConnector;
using Xunit;
using DiscountType = Cydevel.Core.Features.Sale.Domain.DiscountType;

namespace Cydevel.Core.Tests.Sale
{
    public class SaleTests
    {
        internal static readonly Guid Apple = Guid.Parse("d73b0bb7-6021-5fbb-99cd-2cd3d2f310d1");
        internal static readonly Guid Milk = Guid.Parse("751b5f59-b019-5d7e-b2c4-cb73d88294c1");
        internal static readonly Guid Bananas = Guid.Parse("2a71793c-9c31-533e-a209-e6b105fadf71");
        internal static readonly Guid Bread = Guid.Parse("17fc1e10-ce32-5506-8ec9-5f5130918b0d");
        internal static readonly Guid Yogurt = Guid.Parse("15be00ee-0f7a-523f-91c8-1be3d815c53c");
        internal static readonly Guid Basket = Guid.Parse("c4cbf7c0-778e-54c5-982e-adac9931fd53");
        internal static readonly Guid Delivery = Guid.Parse("3213b219-8460-536f-a867-aa0ba65c6665");

        [Fact]
        public async Task CashSaleRungUpByTapIsClosedWithSuggestedCashAndSentToTheServer()
        {
            using (var program = await SaleProgram.Start())
            {
                // Three taps put one line of three apples, 3 × 19.50 = 58.50, into the current
                // sale.
                await program.AddByTap(Apple, 3);
                var sale = program.Sales.CurrentSale;
                Assert.Equal(58.5m, sale.Payment.Total);

                var vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                // For 58.50 the suggested cash sums are 60, 100 and 500; SuggestionClickCommand(1)
                // picks the second of them, 100.
                Assert.Equal(new decimal?[] { 60, 100, 500 }, new[] { program.Suggestions.Item1, program.Suggestions.Item2, program.Suggestions.Item3 });
                vm.SuggestionClickCommand(1);
                // Change is what is handed over less what is due: 100 − 58.50 = 41.50.
                Assert.Equal(41.5m, SaleProgram.Money(vm.Odd));
                var sent = await program.Close(vm);
                // The server records as cash only the 58.50 due, not the 100 handed over, and
                // after the close a different sale is current.
                Assert.Equal(58.5m, sent.PaymentCash);
                Assert.NotEqual(sale.Id, program.Sales.CurrentSale.Id);
            }
        }

        [Fact]
        public async Task ItemsComeByBarcodeByWeightBarcodeAndFromTheScale()
        {
            using (var program = await SaleProgram.Start())
            {
                // Prefix 22 is set for this program's tenant, so the scanned code below, which
                // starts with 22, is read as a weight for the open bananas item and not as a
                // product barcode.
                Config.WeightBarcodePrefixes[program.Program.Tenant] = new[] { 22 };
                program.Resolve<ICydevelFiscalService>().SetBarcodeScannerEnabled(true);

                // The factory gets unit, price 79, amount 1 and the barcode; creating the view
                // model and pressing the right button adds one milk at 79.
                var milk = program.Resolve<AddItemByBarcodeViewModelFactory>().Invoke("pcs", 79m, 1, "4600000000024", null);
                milk.CreateCommand(null);
                await milk.RightButtonClickedCommand();

                var bananas = program.OpenItem(Bananas);
                // The amount is cleared first so that the 1.5 asserted below comes from the scan
                // alone.
                bananas.Amount = 0;
                program.Resolve<ICydevelFiscalService>().USBScannerInput("2200001015005");
                Assert.Equal(1.5m, bananas.Amount);
                await bananas.RightButtonClickedCommand();
                bananas.StopCommand();

                // With the scale on and 0.75 put on it, a newly opened bananas item takes its
                // amount from the scale; the value arrives asynchronously, hence the wait before
                // confirming.
                program.Resolve<IUserService>().SetScaleOn(true);
                ScaleConnector.PutWeight(0.75);
                var weighed = program.OpenItem(Bananas);
                await SaleProgram.Until(() => weighed.Amount == 0.75m);
                await weighed.RightButtonClickedCommand();
                weighed.StopCommand();

                // The scanned 1.5 and the weighed 0.75 end up on a single bananas line of 2.25 kg,
                // so Single would throw if they stayed two lines.
                var items = program.Sales.CurrentSale.Items;
                Assert.Equal(1m, items.Single(i => i.ServerProductId == Milk).Amount);
                Assert.Equal(2.25m, items.Single(i => i.ServerProductId == Bananas).Amount);
                Assert.Equal(79m + 202.28m, program.Sales.CurrentSale.Payment.Total);
            }
        }

        [Fact]
        public async Task EditedQuantityPriceAndDiscountAndReceiptDiscountMakeTheTotal()
        {
            using (var program = await SaleProgram.Start())
            {
                // Two apples and one bread; clicking the apple line makes the sale view raise
                // EditSaleItemRequested, whose args build the edit view model as the sale screen
                // would.
                await program.AddByTap(Apple, 2);
                await program.AddByTap(Bread, 1);
                var vm = program.OpenSale();
                EditSaleItemRequestedArgs request = null;
                vm.EditSaleItemRequested.Subscribe(e => request = e);
                vm.SaleItemClickedCommand(program.Sales.CurrentSale.Items.Single(i => i.ServerProductId == Apple).Id);

                var edit = program.Resolve<EditItemViewModelFactory>().Invoke(request.UnitTitle, request.BaseToUnitRatio, request.SaleItemId, Guid.Empty, request.Components);
                edit.CreateCommand(null);
                // Four at a custom price of 20 less 10 % gives 80 − 8 = 72 for the line.
                edit.Amount = 4;
                edit.CustomPriceDialogResulted("20");
                edit.DiscountType = DiscountType.Percent;
                edit.Discount = 10;
                await edit.RightButtonClickedCommand();
                vm.EditSaleItemRequestComplete();

                var apple = program.Sales.CurrentSale.Items.Single(i => i.ServerProductId == Apple);
                Assert.Equal((4m, 20m, 72m), (apple.Amount, apple.SellPricePerUnit, apple.NetPrice));

                // The receipt discount is typed as text and the total changes asynchronously, so
                // the test waits for the expected sum instead of asserting at once.
                vm.DiscountType = DiscountType.Percent;
                vm.Discount = "15";
                // 72 - 10.80 and 55 - 8.25: the receipt discount is rounded per line.
                await SaleProgram.Until(() => program.Sales.CurrentSale.Payment.Total == 61.2m + 46.75m);
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                var sent = await program.Close(vm);
                // The cash sent is the discounted total, 61.20 + 46.75 = 107.95.
                Assert.Equal(107.95m, sent.PaymentCash);
            }
        }

        [Fact]
        public async Task CustomPriceTextThatIsNoPriceLeavesThePriceAsItWas()
        {
            using (var program = await SaleProgram.Start())
            {
                var apple = program.OpenItem(Apple);
                // The text "1 000" is passed where a price would be typed; the assert below shows
                // the apple keeps its list price of 19.50.
                apple.CustomPriceDialogResulted("1 000");
                await apple.RightButtonClickedCommand();

                Assert.Equal(19.5m, program.Sales.CurrentSale.Items.Single().SellPricePerUnit);
            }
        }

        [Fact]
        public async Task CompositeItemTakesItsComponentsFromStockAndAChosenComponentIntoTheSale()
        {
            using (var program = await SaleProgram.Start())
            {
                // Bananas left for adding, counting what the current sale already holds; it is
                // read before the baskets go in.
                var bananasBefore = program.PriceList.GetPriceListItemByServerId(Bananas).AmountForAddingToSale(1, program.Sales.CurrentSale);
                await program.AddByTap(Basket, 2);

                var basket = program.Sales.CurrentSale.Items.Single();
                // Two baskets make one line whose components carry per-basket amounts in slot
                // order: 2 apples in slot 1 and 0.5 kg of bananas in the next slot.
                Assert.Equal(new[] { (Apple, 2m), (Bananas, 0.5m) }, basket.Components.OrderBy(c => c.SlotNumber).Select(c => (c.ProductId, c.Amount)));
                // Two baskets take 2 × 0.5 = 1 kg from the bananas left for adding.
                Assert.Equal(bananasBefore - 1m, program.PriceList.GetPriceListItemByServerId(Bananas).AmountForAddingToSale(1, program.Sales.CurrentSale));

                // The seed's basket has one product a slot; here its first slot also offers yogurt.
                var product = program.PriceList.GetPriceListItemByServerId(Basket);
                product.Components = product.Components.Append(new Component
                {
                    CompositeProductId = Basket, ProductId = Yogurt, Amount = 2, SlotNumber = 1,
                    Unit = new ComponentUnit { Id = Guid.Parse("1f2e3d69-1662-503a-b863-f5ba4c8c1489"), Title = "pcs", BaseToUnitRatio = 1 }
                }).ToArray();
                var creation = program.Resolve<CompositeCreationViewModel>();
                List<SaleItemComponent> chosen = null;
                // The chosen set is the two lists CloseRequested hands back, joined; it is passed
                // on to the item factory below.
                creation.CloseRequested.Subscribe(r => chosen = r.components.Concat(r.singleComponents).ToList());
                creation.CreateCommand(product.Components, Basket);
                // Slot 1 now offers apple and yogurt; ordering by "is yogurt" puts false first, so
                // the check is apple then yogurt whatever order the view model lists them in.
                Assert.Equal(new[] { Apple, Yogurt }, creation.CompositeItems.Select(c => c.ProductId).OrderBy(id => id == Yogurt));
                creation.ItemClickedCommand(creation.CompositeItems.Single(c => c.ProductId == Yogurt));
                creation.CloseCommand();

                // The chosen components go both to the factory and through SetCompositeComponents
                // before the right button adds the line.
                var item = program.Resolve<AddItemByProductIdViewModelFactory>().Invoke("pcs", 149m, 1, Basket, chosen);
                item.CreateCommand(1);
                item.SetCompositeComponents(chosen);
                await item.RightButtonClickedCommand();

                var withYogurt = program.Sales.CurrentSale.Items.Single(i => i.Components.Any(c => c.ProductId == Yogurt));
                // The new line has yogurt in slot 1 instead of apple, while the bananas slot, with
                // only one product, stays as it was.
                Assert.Equal(new[] { (Yogurt, 2m), (Bananas, 0.5m) }, withYogurt.Components.OrderBy(c => c.SlotNumber).Select(c => (c.ProductId, c.Amount)));
            }
        }

        [Fact]
        public async Task MarkedItemIsAddedWithTheScannedMarkingCode()
        {
            using (var program = await SaleProgram.Start())
            {
                // The scanner is enabled so that USBScannerInput below reaches the marking-code
                // view model.
                program.Resolve<ICydevelFiscalService>().SetBarcodeScannerEnabled(true);
                // Marking milk in the price list makes its item ask for a code instead of adding a
                // line.
                program.PriceList.GetPriceListItemByServerId(Milk).IsMarked = true;
                var item = program.OpenItem(Milk);
                string scanFor = null;
                item.ShowMarkedCodeScanningDialogRequest.Subscribe(t => scanFor = t);
                // Confirming a marked item adds nothing yet; it raises the scan request with the
                // text for the dialog.
                await item.RightButtonClickedCommand();
                Assert.NotNull(scanFor);
                Assert.Empty(program.Sales.CurrentSale.Items);

                var scan = program.Resolve<ScanMarkingCodeViewModel>();
                string code = null;
                scan.CloseRequest.Subscribe(c => code = c);
                scan.CreateCommand(scanFor);
                scan.StartCommand();
                // A plain product barcode does not close the dialog; only the marking code does,
                // and CloseRequest hands it back as scanned.
                program.Resolve<ICydevelFiscalService>().USBScannerInput("4600000000024");
                Assert.Null(code);
                program.Resolve<ICydevelFiscalService>().USBScannerInput("0104680123123124215681661917151231029634");
                scan.StopCommand();
                // The code goes back to the item view model, which adds the line asynchronously,
                // hence the wait for the count.
                item.MarkingCodeScannedCommand(code);
                await SaleProgram.Until(() => program.Sales.CurrentSale.Items.Count == 1);

                Assert.Equal("0104680123123124215681661917151231029634", program.Sales.CurrentSale.Items.Single().MarkingCode);
            }
        }

        /// <summary>
        /// With two lines of a marked product, deleting one asks for its code; the code of another
        /// marked product's line is refused, and that line stays in the sale.
        /// </summary>
        [Fact]
        public async Task DeletingAMarkedLineTakesOnlyACodeOfTheSameProduct()
        {
            using (var program = await SaleProgram.Start())
            {
                program.PriceList.GetPriceListItemByServerId(Milk).IsMarked = true;
                program.PriceList.GetPriceListItemByServerId(Bread).IsMarked = true;
                var lines = new[]
                {
                    (Milk, "0104680123123124215681661917151231029634"),
                    (Milk, "0104680123123124215681661917151231029635"),
                    (Bread, "0104680123123125215681661917151231029636"),
                };
                // Each line is added by passing its code straight to the item, and the count is
                // awaited so that each line is in the sale before the next is added.
                foreach (var (product, markingCode) in lines)
                {
                    var count = program.Sales.CurrentSale.Items.Count;
                    program.OpenItem(product).MarkingCodeScannedCommand(markingCode);
                    await SaleProgram.Until(() => program.Sales.CurrentSale.Items.Count == count + 1);
                }

                var vm = program.OpenSale();
                EditSaleItemRequestedArgs request = null;
                vm.EditSaleItemRequested.Subscribe(e => request = e);
                vm.SaleItemClickedCommand(program.Sales.CurrentSale.Items.First(i => i.ServerProductId == Milk).Id);
                var edit = program.Resolve<EditItemViewModelFactory>().Invoke(request.UnitTitle, request.BaseToUnitRatio, request.SaleItemId, Guid.Empty, request.Components);
                edit.CreateCommand(null);
                string scanFor = null;
                edit.ShowMarkedCodeScanningDialogRequest.Subscribe(t => scanFor = t);
                // The left button deletes the line; for a marked line it raises the code scan
                // request first and removes nothing yet.
                await edit.LeftButtonClickedCommand();
                Assert.NotNull(scanFor);

                // Bread's code is refused; milk's second code is taken, and the line removed is
                // the one carrying that code, so the codes left are the first milk's and bread's.
                edit.MarkingCodeScannedCommand(lines[2].Item2);
                edit.MarkingCodeScannedCommand(lines[1].Item2);
                await SaleProgram.Until(() => program.Sales.CurrentSale.Items.Count == 2);

                Assert.Equal(new[] { lines[0].Item2, lines[2].Item2 }, program.Sales.CurrentSale.Items.Select(i => i.MarkingCode).OrderBy(c => c));
            }
        }

        [Fact]
        public async Task MixedOtherAndBonusPaymentsReachTheServer()
        {
            using (var program = await SaleProgram.Start())
            {
                var settings = program.Resolve<IApplicationSettingsService>();
                // Credit is turned on as an additional payment type; the second sale below is paid
                // with it.
                settings.SetAdditionalPaymentTypes(new[] { AdditionalPaymentType.Credit });

                await program.AddByTap(Apple, 4);
                var vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToMixedPaymentCommand();
                // Four apples cost 78; 30 cashless leaves 48 for cash, so 50 handed over gives 2
                // change and the server gets 48 cash and 30 cashless.
                vm.MixedCashless = "30";
                await SaleProgram.Until(() => program.Sales.CurrentSale.Payment.Cashless == 30);
                vm.MixedCash = "50";
                Assert.Equal(2m, SaleProgram.Money(vm.Odd));
                var mixed = await program.Close(vm);
                Assert.Equal((48m, 30m), (mixed.PaymentCash, mixed.PaymentCashless));

                await program.AddByTap(Apple, 2);
                vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToAdditionalPaymentCommand();
                // Two apples, 39, paid wholly with the additional type arrive as the other
                // payment.
                var credit = await program.Close(vm);
                Assert.Equal(39m, credit.PaymentOther);

                await program.AddByTap(Bread, 1);
                vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                // The referral card is looked up by number, and its close result is passed to the
                // sale view so that bonus can be spent.
                var card = program.Resolve<ReferralGetCardByNumberViewModel>();
                ReferralViewModelCloseArgs closed = default;
                card.CloseRequest.Subscribe(a => closed = a);
                card.Init("1000000001");
                await card.GetCardCommand();
                Assert.False(closed.Cancelled);
                await vm.ReferralGetCardByNumberResultCommand(false, closed.Result);
                // Bread at 55 less 20 bonus leaves 35 to pay in cash.
                vm.Bonus = "20";
                vm.ToCashOnlyPaymentCommand();
                Assert.Equal(35m, SaleProgram.Money(vm.ToPayment));
                var bonus = await program.Close(vm);
                Assert.Equal((35m, 20m), (bonus.PaymentCash, bonus.PaymentBonus));
            }
        }

        [Fact]
        public async Task SaleClosedWhileTheServerIsDownWaitsInUnsentAndIsSentLater()
        {
            using (var program = await SaleProgram.Start())
            {
                // The server's store is taken before the stop, so the server started later on it
                // holds the same data.
                var store = CydevelServerHost.Store(program.Program.Server);
                await program.Program.Server.StopAsync();
                await program.AddByTap(Apple, 1);
                var vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                var saleId = program.Sales.CurrentSale.Id;
                program.Settle();
                // With the server down, the closed sale goes to the unsent list.
                vm.SendSaleCommand();

                var unsent = program.Resolve<UnsentViewModel>();
                unsent.StartCommand();
                await SaleProgram.Until(() => unsent.UnsentSales.Count == 1);
                Assert.Equal(saleId, unsent.UnsentSales.Single().Id);

                await using (var back = CydevelServerHost.Start(program.Program.Tenant, store))
                {
                    // Each poll sends again until the list is empty, so the wait does not hang on
                    // a send tried before the restarted server accepts it.
                    await SaleProgram.Until(() =>
                    {
                        unsent.SendCommand();
                        return unsent.UnsentSales.Count == 0;
                    });
                    // The sale must also be found on the server, not just gone from the unsent
                    // list.
                    await program.WaitForServerSale(saleId);
                    await back.StopAsync();
                }
            }
        }

        [Fact]
        public async Task DeferredSaleIsStoredAndReopenedAsTheCurrentOne()
        {
            using (var program = await SaleProgram.Start())
            {
                await program.AddByTap(Apple, 2);
                var deferredId = program.Sales.CurrentSale.Id;
                // The clock button defers the current sale and leaves a new sale with no items
                // current.
                program.OpenSale().ClockClickedCommand();

                var deferred = program.Resolve<DeferredViewModel>();
                deferred.StartCommand();
                Assert.Empty(program.Sales.CurrentSale.Items);
                var listed = deferred.DeferredSales.Single();
                Assert.Equal(deferredId, listed.Id);
                var user = program.Resolve<IUserService>();
                // The repository stores the deferred sale asynchronously; the wait ensures it is
                // stored before the sale is reopened.
                await SaleProgram.Until(() => program.Resolve<ISaleRepository>().GetDeferredSales(user.CurrentDepartment.Id, user.User.Id).Count == 1);

                var shown = Guid.Empty;
                deferred.ShowSaleRequested.Subscribe(id => shown = id);
                deferred.ShowSaleCommand(listed, false);
                // The clock button on a sale opened by its id makes it current again and takes it
                // off the deferred list.
                program.OpenSale(shown).ClockClickedCommand();

                Assert.Equal(deferredId, program.Sales.CurrentSale.Id);
                Assert.Equal(2m, program.Sales.CurrentSale.Items.Single().Amount);
                Assert.Empty(deferred.DeferredSales);
                // Waits until the reopened current sale is stored before the program is disposed.
                await program.CurrentSaleStored();
            }
        }

        /// <summary>
        /// Edits still waiting for the sale lock when a deferred sale is made current are made in
        /// their order, not overtaken by the move.
        /// </summary>
        [Fact]
        public async Task EditsQueuedOnADeferredSaleSurviveItsMoveToCurrent()
        {
            using (var program = await SaleProgram.Start())
            {
                await program.AddByTap(Apple, 2);
                var sales = program.Sales;
                // The deferred sale is read back from the store and converted to a domain sale for
                // the edits that follow.
                sales.DeferCurrentSale();
                var deferred = EntityConverter.ToDomain(sales.Sales.GetList().Single());
                // Both edits are started without awaiting, so they are still waiting when
                // MoveDeferSaleToCurrent runs.
                var first = sales.SetCustomerEmailOrPhone(deferred, "first@shop.example");
                var second = sales.SetCustomerEmailOrPhone(deferred, "second@shop.example");
                sales.MoveDeferSaleToCurrent(deferred.Id);
                await Task.WhenAll(first, second);
                await SaleProgram.Until(() => sales.CurrentSale.Id == deferred.Id);

                // The second value remains: both edits ran in call order on the sale that became
                // current.
                Assert.Equal("second@shop.example", sales.CurrentSale.CustomerEmailOrPhone);
            }
        }

        /// <summary>
        /// A deferred sale paid from the deferred list leaves it: the list screen is refreshed
        /// and, with no deferred sale left, shows the empty-list hint. The sale holds a service,
        /// which changes no stock, so no price-list change refreshes the list instead.
        /// </summary>
        [Fact]
        public async Task DeferredSalePaidFromTheDeferredListLeavesIt()
        {
            using (var program = await SaleProgram.Start())
            {
                await program.AddByTap(Delivery, 1);
                var deferredId = program.Sales.CurrentSale.Id;
                program.OpenSale().ClockClickedCommand();

                var deferred = program.Resolve<DeferredViewModel>();
                var refreshed = false;
                // The handler is attached before StartCommand so that the first refresh is caught;
                // with the sale still listed, ExplanatoryInfo is null.
                deferred.RefreshListRequested.Subscribe(_ => refreshed = true);
                deferred.StartCommand();
                await SaleProgram.Until(() => refreshed);
                Assert.Null(deferred.ExplanatoryInfo);
                var shown = Guid.Empty;
                deferred.ShowSaleRequested.Subscribe(id => shown = id);
                deferred.ShowSaleCommand(deferred.DeferredSales.Single(), false);

                var vm = program.OpenSale(shown);
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                program.Settle();
                vm.SendSaleCommand();
                // Waiting for the server to have the sale also gives the deferred view model time
                // to drop it and refresh.
                await program.WaitForServerSale(deferredId);

                Assert.Empty(deferred.DeferredSales);
                Assert.Equal(CommonResources.explanatory_no_deferred_title, deferred.ExplanatoryInfo?.Title);
            }
        }

        [Fact]
        public async Task EmptySaleCannotBeClosed()
        {
            using (var program = await SaleProgram.Start())
            {
                var sale = program.Sales.CurrentSale;
                var vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                // Sending a sale with no lines does nothing: the same sale stays current and
                // uncompleted, and nothing lands in the unsent list.
                vm.SendSaleCommand();
                program.Settle();

                Assert.False(sale.IsCompleted);
                Assert.Same(sale, program.Sales.CurrentSale);
                Assert.Empty(program.Resolve<UnsentViewModel>().UnsentSales);
            }
        }

        [Fact]
        public async Task QuantityBeyondStockIsRefusedWhereSubzeroSalesAreNotAllowed()
        {
            using (var program = await SaleProgram.Start())
            {
                var bread = program.OpenItem(Bread);
                // With 20 bread in stock and subzero sales off, the setter itself refuses 21.
                Assert.Throws<ArgumentOutOfRangeException>(() => bread.Amount = 21);
                bread.Amount = 20;
                await bread.RightButtonClickedCommand();

                var more = program.OpenItem(Bread);
                // With all 20 in the sale, a new bread item shows the no-amount notice and blocks
                // its button; pressing it anyway adds nothing, so the line stays at 20.
                Assert.True(more.NoProductAmountVisible && more.RightButtonBlocked);
                Assert.Throws<ArgumentOutOfRangeException>(() => more.Amount = 1);
                await more.RightButtonClickedCommand();

                Assert.Equal(20m, program.Sales.CurrentSale.Items.Single().Amount);
            }
        }

        [Fact]
        public async Task AFractionalAmountIsCheckedAgainstTheStockAsItIs()
        {
            using (var program = await SaleProgram.Start())
            {
                // 25.5 kg of bananas are in stock.
                var bananas = program.OpenItem(Bananas);

                // The check is made on the fractional amount itself: 25.4 fits in 25.5, 25.6 does
                // not.
                Assert.True(bananas.AmountValidate(25.4m));
                Assert.False(bananas.AmountValidate(25.6m));
            }
        }
    }
}
