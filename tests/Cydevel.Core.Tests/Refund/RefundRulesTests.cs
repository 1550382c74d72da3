using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Newtonsoft.Json;
using Xunit;

namespace Cydevel.Core.Tests.Refund
{
    public class RefundRulesTests
    {
        /// <summary>
        /// More than the line sold can't be asked for on the screen nor from the service, and a
        /// sale refunded in full can't be refunded again (the server refuses the template).
        /// </summary>
        [Fact]
        public async Task RefundOfMoreThanWasSoldIsRefused()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                var sold = await SaleRingUp.Sell(account, 0m, ("Yogurt strawberry", 3m, null));
                var item = account.Resolve<RefundItemViewModel>();
                item.Init(sold, 0);
                Assert.False(item.ValidateAmountField("", "4"));
                Assert.True(item.ValidateAmountField("", "3"));
                for (var i = 0; i < 5; i++)
                    item.PlusCommand();
                Assert.Equal(3m, decimal.Parse(item.RefundAmount));
                Assert.Throws<ArgumentOutOfRangeException>(() => item.RefundAmount = "4");

                var refunds = account.Resolve<IRefundService>();
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => refunds.GetRefund(sold, sold.Items[0], 4m));
                var all = await refunds.GetRefundAll(sold);
                Assert.True((await refunds.SendRefundAll(sold, all.Value)).Success);
                Assert.True((await refunds.GetRefundAll(sold)).Failure);
            }
        }

        /// <summary>
        /// A part of a line is refunded with its share of what the line earned, split between cash
        /// and card as the sale was paid; the rest of the line is refunded later with the rest of
        /// the money. A weighed line starts from its whole weight, a counted one from one piece.
        /// </summary>
        [Fact]
        public async Task PartialRefundsPayBackTheLineShare()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                var sold = await SaleRingUp.Sell(account, 50m, ("Yogurt strawberry", 3m, null), ("Bananas", 1.25m, null));
                var refunds = account.Resolve<IRefundService>();
                var yogurt = sold.Items.Single(i => i.Title == "Yogurt strawberry");
                Assert.Equal(1m, refunds.GetInitialRefundAmound(sold, yogurt));
                Assert.Equal(1.25m, refunds.GetInitialRefundAmound(sold, sold.Items.Single(i => i.Title == "Bananas")));

                var paid = sold.PaymentCash + sold.PaymentCashless;
                var one = (await refunds.GetRefund(sold, yogurt, 1m)).Value;
                Assert.Equal(ValuesConverter.RoundPrice(45m * sold.PaymentCash / paid), one.Payment.Cash);
                Assert.Equal(45m, one.Payment.Cash + one.Payment.Cashless);
                Assert.Throws<ArgumentOutOfRangeException>(() => refunds.SetCashRefund(one, 45.01m));
                refunds.SetCashlessRefund(one, 45m);
                Assert.Equal(0m, one.Payment.Cash);
                var afterOne = (await refunds.SendRefund(sold, yogurt, one)).Value;

                var rest = afterOne.Items.Single(i => i.Title == "Yogurt strawberry" && !i.IsRefunded);
                Assert.Equal(2m, rest.Amount);
                var two = (await refunds.GetRefund(afterOne, rest, 2m)).Value;
                Assert.Equal(90m, two.Payment.Cash + two.Payment.Cashless);
                var after = (await refunds.SendRefund(afterOne, rest, two)).Value;
                Assert.Equal(new[] { 1m, 2m }, after.Items.Where(i => i.IsRefunded).Select(i => i.Amount).OrderBy(a => a));
                Assert.Equal(135m, after.RefundCash + after.RefundCashless);
            }
        }

        /// <summary>
        /// A full refund puts a box of twelve back into the local stock as twelve pieces, as the
        /// sale took them out.
        /// </summary>
        [Fact]
        public async Task FullRefundPutsBoxesBackInBaseUnits()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                await account.Resolve<IFullSynchronizationService>().FullSynchronization();
                var milk = (await account.Resolve<IPriceList>().GetReadyList()).Single(p => p.Title == "Milk 3.2% 1 l");
                var before = milk.Amount(1m);
                var sold = await SaleRingUp.Sell(account, 0m, ("Milk 3.2% 1 l", 1m, "box"));
                await RefundTests.Until(() => milk.Amount(1m) == before - 12m);

                var refunds = account.Resolve<IRefundService>();
                await refunds.SendRefundAll(sold, (await refunds.GetRefundAll(sold)).Value);
                Assert.Equal(before, milk.Amount(1m));
            }
        }

        /// <summary>
        /// A refund left unsent in the account database (the server could not be reached) is sent
        /// when the refunds screen next loads its sales, and leaves the local store.
        /// </summary>
        [Fact]
        public async Task UnsentRefundIsSentLater()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                var sold = await SaleRingUp.Sell(account, 0m, ("Rye bread", 2m, null));
                var refund = (await account.Resolve<IRefundService>().GetRefund(sold, sold.Items[0], 1m)).Value;
                refund.SurrogateId = Guid.NewGuid();
                refund.UserServerId = account.Resolve<IUserService>().User.Id;
                await account.Resolve<IRefundRepository>().InsertOrUpdateRefund(refund);

                var registration = account.Resolve<IRefundRegistrationService>();
                Assert.Equal(1, registration.UnsendedRefunds.Count);
                account.Resolve<RefundViewModel>().StartCommand();
                await RefundTests.Until(() => registration.UnsendedRefunds.Count == 0);
                var onServer = (await account.Resolve<INetworkManager>().GetSale(sold.Id)).Value;
                Assert.Equal(1m, onServer.Items.Single(i => i.IsRefunded).Amount);
                Assert.Empty(account.Resolve<IRefundRepository>().GetUnsendedRefunds(refund.UserServerId));
            }
        }

        /// <summary>
        /// A full refund kept while the Evotor payback screen is open comes back whole when the
        /// refunds screen restores it, and is sent once the payback screen returns. Nothing saved
        /// for the date range is no error: the screen keeps its default range.
        /// </summary>
        [Fact]
        public async Task FullRefundKeptForThePaybackScreenIsRestoredAndSent()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                var sold = await SaleRingUp.Sell(account, 0m, ("Rye bread", 2m, null));
                var all = (await account.Resolve<IRefundService>().GetRefundAll(sold)).Value;
                // As the screen keeps its refund in progress: the refund and the sale it is for.
                var kept = JsonConvert.SerializeObject(new { Refund = all, Sale = sold });

                var screen = account.Resolve<RefundViewModel>();
                string registered = null;
                screen.ConfirmDialogRequested.Subscribe(a => registered = a.Tag);
                screen.RestoreRefundDataCommand(null);
                screen.RestoreRefundAllDataCommand(kept);
                Assert.Equal(kept, screen.StoreRefundAllDataCommand());
                screen.StartCommand();
                await RefundTests.Until(() => screen.Sales.Count == 1);
                screen.OpenEvotorPaybackRequestResult(Result.Ok(), false);
                await RefundTests.Until(() => registered != null);
                Assert.All((await account.Resolve<INetworkManager>().GetSale(sold.Id)).Value.Items, i => Assert.True(i.IsRefunded));
            }
        }
    }
}
