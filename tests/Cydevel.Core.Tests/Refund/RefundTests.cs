using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Xunit;

namespace Cydevel.Core.Tests.Refund
{
    public class RefundTests
    {
        /// <summary>Waits (bounded) until the condition holds, for the view models' own background work.</summary>
        internal static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        /// <summary>
        /// The refunds screen finds the sale (on the server by date, then locally by search); two
        /// yogurts are refunded to the card through the UCS pinpad; the rest of the sale is
        /// refunded in cash; money is returned to a card from the refunds screen. The server keeps both
        /// refunds with the amounts the client computed.
        /// </summary>
        [Fact]
        public async Task RefundOneItemByCardThenTheRestInCash()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                await SaleRingUp.Sell(account, 0m, ("Rye bread", 1m, null));
                var sold = await SaleRingUp.Sell(account, 50m, ("Rye bread", 2m, null), ("Yogurt strawberry", 3m, null));
                account.Resolve<IUserService>().ApplicationSettings.UcsPaymentOn = true;

                var screen = account.Resolve<RefundViewModel>();
                RefundOpenEventArgs opened = null;
                RefundAllDialogArgs? openedAll = null;
                screen.RefundDialogRequested.Subscribe(a => opened = a);
                screen.RefundAllDialogRequested.Subscribe(a => openedAll = a);
                screen.StartCommand();
                await Until(() => screen.Sales.Count == 2);
                screen.SearchQuery = "Yogurt";
                await Until(() => screen.Sales.Count == 1 && screen.ExplanatoryInfo == null);
                var sale = screen.Sales.First();
                Assert.Equal(sold.Id, sale.Id);

                var yogurt = Array.FindIndex(sale.Items, i => i.Title == "Yogurt strawberry");
                screen.ListItemClickedCommand(sale, yogurt);
                Assert.NotNull(opened);

                var item = account.Resolve<RefundItemViewModel>();
                Maybe<StatisticSale> closed = Maybe.None<StatisticSale>();
                var askedForRrn = false;
                item.WindowCloseRequested.Subscribe(s => closed = s);
                item.EnterUcsTransactionNumberRequested.Subscribe(_ => askedForRrn = true);
                // No receipt printer here: the cashier skips the bank slip, which still registers the refund.
                item.ConfirmDialogRequested.Subscribe(a => _ = item.ConfirmDialogResultCommand(a.Tag, ConfirmDialogButton.Cancel));
                item.Init(opened.Sale, opened.SaleItemIndex);
                item.StartCommand();
                item.PlusCommand();
                Assert.Equal(2m, decimal.Parse(item.RefundAmount));
                await item.RightButtonClickCommand();
                Assert.Equal(RefundItemPage.Payment, item.Page);

                // 2 of 3 yogurts earned 90 of the 245 paid; the card share (50 of 245) goes back to the card.
                var cash = ValuesConverter.RoundPrice(90m * 195m / 245m);
                Assert.Equal(cash, decimal.Parse(item.CashRefund));
                Assert.Equal(90m - cash, decimal.Parse(item.CashlessRefund));
                item.SetFullCashlessRefundCommand();
                await item.RightButtonClickCommand();
                Assert.True(askedForRrn);
                await item.UcsTransactionNumberEnteredCommand("000000000001");
                await Until(() => closed.HasValue);
                screen.RefundItemResultCommand(closed);

                var afterOne = closed.Value;
                Assert.Equal(0m, afterOne.RefundCash);
                Assert.Equal(90m, afterOne.RefundCashless);
                Assert.Equal(2m, afterOne.Items.Single(i => i.Title == "Yogurt strawberry" && i.IsRefunded).Amount);

                screen.RefundAllClickedCommand(screen.Sales.First());
                await Until(() => openedAll != null);
                var all = account.Resolve<RefundAllViewModel>();
                Maybe<StatisticSale> closedAll = Maybe.None<StatisticSale>();
                all.WindowCloseRequested.Subscribe(s => closedAll = s);
                all.ConfirmDialogRequested.Subscribe(a => all.ConfirmDialogResultCommand(a.Tag, ConfirmDialogButton.Confirm));
                all.InitNew(openedAll.Value.Sale, openedAll.Value.Refund);
                all.StartCommand();
                all.SetFullCashRefundCommand();
                Assert.Equal(155m, decimal.Parse(all.CashRefund));
                await all.RightButtonClickCommandAsync();
                await Until(() => closedAll.HasValue);

                // Money returned to a card without a receipt, from the refunds screen through the UCS pinpad.
                string returned = null;
                screen.ConfirmDialogRequested.Subscribe(a => returned = a.Tag);
                await screen.BackMoneyEnteredCommand(12.5m.ToString());
                Assert.Equal(nameof(RefundViewModel.UcsReturnMoneyCommand), returned);

                var refunded = (await account.Resolve<INetworkManager>().GetSale(sold.Id)).Value;
                Assert.All(refunded.Items, i => Assert.True(i.IsRefunded));
                Assert.Equal(155m, refunded.RefundCash);
                Assert.Equal(90m, refunded.RefundCashless);
            }
        }
    }
}
