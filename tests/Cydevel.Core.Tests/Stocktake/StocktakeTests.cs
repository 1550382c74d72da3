/*
 * Integration tests for the stocktake flow. Each test signs in, runs a full synchronization and
 * opens a new stocktake from the store list, then drives the stocktake view models and checks the
 * result through IStocktakeService. Dialogs are answered by subscribing to each request stream and
 * calling the matching command with a fixed button. Asynchronous loads and sends are awaited by
 * polling with Until. View models are started before use and stopped afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Tests.Sale;
using Xunit;

namespace Cydevel.Core.Tests.Stocktake
{
    public class StocktakeTests
    {
        /// <summary>
        /// A barcode the synchronized catalog must resolve to a countable product; the scanner
        /// theory uses it as its counted case.
        /// </summary>
        private const string MilkBarcode = "4600000000024";

        /// <summary>
        /// A failed synchronization fails the test here with its error message, so later asserts
        /// never run against an empty catalog.
        /// </summary>
        internal static async Task<SignedInProgram> SignInAndSync()
        {
            var program = await SignedInProgram.SignIn();
            var sync = await program.AccountResolver.Resolve<IFullSynchronizationService>().FullSynchronization();
            Assert.True(sync.Success, sync.Error);
            return program;
        }

        /// <summary>
        /// Polls at most 200 times with 25 ms pauses, about 5 seconds, and stops as soon as the
        /// condition holds. The final assert checks again, so a timeout fails the test instead of
        /// letting it continue.
        /// </summary>
        internal static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(25);
            Assert.True(condition());
        }

        /// <summary>Opens a full stocktake of the first outlet's store through the store list, answering its dialogs.</summary>
        private static async Task<Api.Cydevel.Data.Stocktake> OpenStocktake(SignedInProgram program)
        {
            var list = program.AccountResolver.Resolve<StocktakeViewModel>();
            Guid? started = null;
            // Every dialog the list raises is answered with the affirmative flag and its own tag
            // and data, so the start question cannot halt the flow.
            list.ShowDialogRequested.Subscribe(a => list.OnDialogButtonClickedCommand(a.Tag, true, a.Data, false));
            list.StartStocktakeRequested.Subscribe(id => started = id);
            list.GetTradePoints();
            // Stores load asynchronously; a non-empty list with no progress bar means loading has
            // finished.
            await Until(() => list.Stores.Count > 0 && list.ProgressBar == null);
            var store = list.Stores.First();
            // The store must have no stocktake yet, otherwise clicking it would continue an
            // existing count rather than start a new one.
            Assert.Equal(StocktakingState.None, store.State);

            list.StocktakeStoreListOnItemClickedCommand(store);
            await Until(() => started.HasValue);
            // For a new count the list reports an empty id, whereas continuing reports the store
            // id, as the continue test checks.
            Assert.Equal(Guid.Empty, started);
            return store;
        }

        [Fact]
        public async Task StocktakeIsOpenedCountedByBarcodeAndCategoryAndSent()
        {
            using (var program = await SignInAndSync())
            {
                var store = await OpenStocktake(program);
                var screen = program.AccountResolver.Resolve<StocktakingScreenViewModel>();
                var storeView = program.AccountResolver.Resolve<StocktakeStoreViewModel>();
                // Both screens are started before any scan so that their subscriptions are live.
                screen.StartCommand();
                storeView.StartCommand();
                Assert.False(screen.IsClosed);
                Assert.StartsWith(store.StoreTitle, screen.Title);

                var service = program.AccountResolver.Resolve<IStocktakeService>();
                var item = program.AccountResolver.Resolve<StocktakeItemInfoViewModel>();
                // Each item request is confirmed in Add mode with the amount it carries, then
                // closed, which stands in for the user accepting the item card.
                storeView.ShowItemRequested.Subscribe(a =>
                {
                    item.Init(StocktakeItemInfoViewModel.Mode.Add, a.ProductServerId, a.Amount);
                    item.ConfirmButtonClickedCommand();
                    storeView.ItemClosedCommand();
                });
                screen.UsbScannerInputCommand(MilkBarcode);
                screen.UsbScannerInputCommand(MilkBarcode);
                // Two scans of the same barcode must produce a single line with amount 2, not two
                // lines.
                var milk = service.CurrentStocktakeItems.GetList().Single();
                Assert.Equal(2m, milk.Amount);

                item.Init(StocktakeItemInfoViewModel.Mode.Edit, milk.ProductId, milk.Amount);
                Assert.True(item.ValidateAmountTextField("0.", "0.5")); // the box's text now, and as it will be
                // Edit mode replaces the amount, so the line becomes 5 rather than 2 + 5 = 7.
                item.Amount = "5";
                item.ConfirmButtonClickedCommand();
                Assert.Equal(5m, service.CurrentStocktakeItems.GetList().Single().Amount);

                var categories = program.AccountResolver.Resolve<CurrentStocktakeCategoriesViewModel>();
                // The category list holds only the categories of counted items; milk alone gives
                // just Dairy.
                Assert.Equal("Dairy", categories.StocktakeCategories.GetList().Single().Title);
                // The right button confirms sending the count.
                categories.ConfirmDialogRequested.Subscribe(a => categories.DialogConfirmClickedCommand(a.Tag, ConfirmDialogButton.Right));
                categories.ConfirmButtonClickedCommand();
                // Sending closes the category view asynchronously and closes the stocktaking
                // screen as well.
                await Until(() => categories.IsClosed);
                Assert.True(screen.IsClosed);
                storeView.StopCommand();
                screen.StopCommand();

                var list = program.AccountResolver.Resolve<StocktakeViewModel>();
                list.GetTradePoints();
                await Until(() => list.Stores.Count > 0 && list.ProgressBar == null);
                // After a successful send, the store's stocktake waits for acceptance.
                Assert.Equal(StocktakingState.AwaitingAcceptance, list.Stores.Single(s => s.StoreId == store.StoreId).State);
            }
        }

        /// <summary>The camera scanner counts a known barcode and refuses an unknown one and a composite item's.</summary>
        [Theory]
        [InlineData(MilkBarcode, true)]
        [InlineData("4600000000999", false)]
        [InlineData("4600000000079", false)]
        public async Task ScannerCountsOnlyKnownCountableBarcodes(string barcode, bool counted)
        {
            using (var program = await SignInAndSync())
            {
                await OpenStocktake(program);
                var scanner = program.AccountResolver.Resolve<StocktakeScannerViewModel>();
                var notFound = false;
                StocktakeItem shown = null;
                // Any toast is taken as the not-found message.
                scanner.ToastRequested.Subscribe(_ => notFound = true);
                scanner.ShowStocktakeItemRequested.Subscribe(i => shown = i);
                scanner.StartCommand();

                await scanner.ItemScannedCommand(barcode);
                scanner.StopCommand();

                // Exactly one outcome must occur: either the item is shown, or the toast appears
                // and nothing is counted.
                Assert.Equal(counted, shown != null);
                Assert.Equal(!counted, notFound);
                Assert.Equal(counted ? 1 : 0, program.AccountResolver.Resolve<IStocktakeService>().CurrentStocktakeItems.Count);
            }
        }

        /// <summary>Leaving a count with items keeps it; the store list then offers to continue it with what was counted.</summary>
        [Fact]
        public async Task LeftStocktakeIsContinuedWithItsItems()
        {
            using (var program = await SignInAndSync())
            {
                var store = await OpenStocktake(program);
                var service = program.AccountResolver.Resolve<IStocktakeService>();
                var milk = SaleTests.Milk;
                // Adds 3 units straight through the service, bypassing the scanner.
                service.AddStocktakeItem(milk, 3);
                var storeView = program.AccountResolver.Resolve<StocktakeStoreViewModel>();
                // The negative answer to the leave question keeps the count and closes the store
                // view.
                storeView.ConfirmDialogRequested.Subscribe(a => storeView.ConfirmDialogResultCommand(a.Tag, ConfirmDialogButton.Negative, false));
                storeView.CancelStocktakeCommand();
                Assert.True(storeView.IsClosed);

                var list = program.AccountResolver.Resolve<StocktakeViewModel>();
                Guid? continued = null;
                // Dialogs are again answered affirmatively, so the list's question about the
                // unfinished count is accepted.
                list.ShowDialogRequested.Subscribe(a => list.OnDialogButtonClickedCommand(a.Tag, true, a.Data, false));
                list.StartStocktakeRequested.Subscribe(id => continued = id);
                list.GetTradePoints();
                await Until(() => list.Stores.Count > 0 && list.ProgressBar == null);
                var again = list.Stores.Single(s => s.StoreId == store.StoreId);
                Assert.Equal(StocktakingState.InProgress, again.State);
                list.StocktakeStoreListOnItemClickedCommand(again);
                // No polling is needed here: the continue request carries the store id at once.
                Assert.Equal(store.StoreId, continued);

                var screen = program.AccountResolver.Resolve<StocktakingScreenViewModel>();
                // The screen must be initialized with the continued id before it is started.
                screen.InitWithStocktaking(continued.Value);
                screen.StartCommand();
                Assert.False(screen.IsClosed);
                // The continued count still holds exactly the milk line with its 3 units.
                Assert.Equal((milk, 3m), service.CurrentStocktakeItems.GetList().Select(t => (t.ProductId, t.Amount)).Single());
                screen.StopCommand();
            }
        }

        /// <summary>The remove button of the leave question cancels a count that has items.</summary>
        [Fact]
        public async Task RemoveAnswerCancelsStocktake()
        {
            using (var program = await SignInAndSync())
            {
                await OpenStocktake(program);
                var service = program.AccountResolver.Resolve<IStocktakeService>();
                service.AddStocktakeItem(SaleTests.Milk, 3);
                var rootCategorySet = false; // the cancel's last step
                program.AccountResolver.Resolve<IPartnerService>().StocktakeCategoryIdChanged += (_, _) => rootCategorySet = true;
                var storeView = program.AccountResolver.Resolve<StocktakeStoreViewModel>();
                // The positive button is the remove choice, which cancels the count.
                storeView.ConfirmDialogRequested.Subscribe(a => storeView.ConfirmDialogResultCommand(a.Tag, ConfirmDialogButton.Positive, false));
                storeView.CancelStocktakeCommand();
                // Cancelling finishes asynchronously, so the test waits for the category change
                // that ends it before checking that nothing unfinished remains.
                await Until(() => rootCategorySet);
                Assert.False(service.HasUnfinishedStocktaking());
            }
        }
    }
}
