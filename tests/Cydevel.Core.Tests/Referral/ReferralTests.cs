/*
 * Tests the loyalty card screens against the test server. It covers finding a card by phone with a
 * confirmation code or by number, and editing the client and the card. It also covers issuing a
 * card to a new client, refusing bonus payments beyond the balance, and editing a card whose type
 * has been blocked. Find drives the lookup view models the way a view would: it relays their close
 * results to ReferralScreenViewModel, runs the confirmation screen when a session must be
 * confirmed, and gathers the outcome in a Lookup. Milk builds a sale line for the seeded milk
 * product, used by the bonus payment tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Tests.Sale;
using CydevelServer;
using Newtonsoft.Json.Linq;
using Xunit;
using static Cydevel.Core.Tests.Stocktake.StocktakeTests;

namespace Cydevel.Core.Tests.Referral
{
    public class ReferralTests
    {
        private const string Phone = "+79000000001";
        private const string CardNumber = "1000000001";

        /// <summary>
        /// Records what one Find call saw: the card handed back on close, the last message from a
        /// dialog or alert, and whether the confirmation screen closed.
        /// </summary>
        private sealed class Lookup
        {
            public Features.Sale.Domain.Referral Found;
            public string Error;
            public bool Confirmed;
        }

        /// <summary>
        /// Looks a card up from the loyalty screen by phone or number, answering the confirmation
        /// dialog with the code given, as the view does; the screen then asks for the card info.
        /// </summary>
        private static async Task<Lookup> Find(SignedInProgram program, ReferralScreenViewModel screen, bool byPhone, string key, string code)
        {
            var lookup = new Lookup();
            // Phone and number lookups share the ReferralGetCardViewModel base type, so the rest
            // of Find handles both the same way. Only the screen command and the close relay
            // differ.
            ReferralGetCardViewModel find = byPhone
                ? program.AccountResolver.Resolve<ReferralGetCardByPhoneViewModel>()
                : program.AccountResolver.Resolve<ReferralGetCardByNumberViewModel>();
            ReferralSession toConfirm = null;
            find.ConfirmSessionRequest.Subscribe(a => toConfirm = a.Session);
            find.ConfirmDialogRequest.Subscribe(a => lookup.Error = a.Message);
            // The close result is passed to the screen's matching command, as the view would do,
            // before the tests look for the card info request.
            find.CloseRequest.Subscribe(a =>
            {
                lookup.Found = a.Result;
                if (byPhone) screen.PhoneEnterDialogResultedCommand(a.Cancelled, a.Result);
                else screen.CardNumberRequestResultedCommand(a.Cancelled, a.Result);
            });
            if (byPhone) screen.GetBonusCardByPhoneCommand();
            else screen.GetBonusCardByNumberCommand();

            find.CardKey = key;
            await find.GetCardCommand();
            // The confirmation screen runs only when the lookup asked for a session to be
            // confirmed. Otherwise Confirmed stays false and only the close result counts.
            if (toConfirm != null)
            {
                var confirm = program.AccountResolver.Resolve<ReferralConfirmSessionViewModel>();
                confirm.Init(toConfirm);
                confirm.AlertDialogRequest.Subscribe(a => lookup.Error = a.Message);
                ReferralConfirmSessionArgs? closed = null;
                confirm.CloseRequest.Subscribe(a => closed = a);
                confirm.ConfirmationCode = code;
                await confirm.ConfirmCommand();
                // Confirmed depends only on whether the confirmation screen closed. If it did not,
                // the session result is never passed back and Found stays null.
                lookup.Confirmed = closed.HasValue;
                if (closed.HasValue)
                    await find.ConfirmSessionResultCommand(nameof(find.GetCardCommand), closed.Value.Cancelled, closed.Value.Session);
            }

            return lookup;
        }

        [Fact]
        public async Task CardIsFoundByPhoneConfirmedEditedAndPaysPartOfASale()
        {
            using (var program = await SignInAndSync())
            {
                var screen = program.AccountResolver.Resolve<ReferralScreenViewModel>();
                BonusCardInfoArgs? shown = null;
                screen.BonusCardInfoScreenRequested.Subscribe(a => shown = a);
                screen.StartCommand();

                var lookup = await Find(program, screen, true, Phone, "0001");
                Assert.True(lookup.Confirmed, lookup.Error);
                Assert.Equal(CardNumber, shown.Value.Referral.Card.Number);
                screen.BonusCardInfoScreenClosedCommand(false, null);

                var info = program.AccountResolver.Resolve<ReferralInfoViewModel>();
                info.Init(shown.Value.Referral, false, null);
                Assert.Equal("Ivan", shown.Value.Referral.Client.Profile.FirstName);
                var editClient = program.AccountResolver.Resolve<ReferralEditClientViewModel>();
                // Only the city is changed. The edited referral is handed to the info screen and
                // becomes the starting point for the card number edit.
                editClient.InitEditCard(shown.Value.Referral);
                editClient.City = "Kazan";
                Features.Sale.Domain.Referral edited = null;
                editClient.CloseRequest.Subscribe(a => edited = a.Result);
                await editClient.ApplyCommand();
                Assert.NotNull(edited);
                info.FillClientInfoScreenResult(false, edited);

                var editCard = program.AccountResolver.Resolve<ReferralEditCardViewModel>();
                editCard.InitEditCard(edited);
                editCard.CardNumber = "1000000009";
                editCard.CloseRequest.Subscribe(a => edited = a.Result);
                await editCard.ApplyCommand();
                info.EditCardResultCommand(false, edited);
                Assert.Equal("1000000009", info.CardNumber);

                // A number lookup with a null code finds the card under its new number and with
                // the edited city, so both edits were kept.
                var again = await Find(program, screen, false, "1000000009", null);
                Assert.Equal("Kazan", again.Found.Client.Profile.City);
                screen.StopCommand();

                var sales = program.AccountResolver.Resolve<ICurrentSaleService>();
                var sale = sales.CurrentSale;
                await sales.AddItemToSale(sale, Milk(program, 2));
                await sales.SetBonusCardForSale(sale, again.Found);
                await sales.SetBonusPaymentForSale(sale, 100);
                Assert.Equal(100m, sale.Payment.Bonus);
                // With a bonus payment of 100, 58 is left to pay, which means the two milk units
                // total 158.
                Assert.Equal(58m, sale.Payment.Total - sale.Payment.Bonus);
            }
        }

        [Fact]
        public async Task CardIsIssuedToANewClientWhoIsThenFoundByPhone()
        {
            using (var program = await SignInAndSync())
            {
                var screen = program.AccountResolver.Resolve<ReferralScreenViewModel>();
                var issue = program.AccountResolver.Resolve<ReferralIssueCardViewModel>();
                ReferralIssueCardClosedArgs? issued = null;
                issue.CloseRequest.Subscribe(a => issued = a);
                screen.IssueBonusCardCommand();
                await issue.StartCommand();
                issue.CardNumber = "2000000002";
                // Index 0 selects the first listed card type.
                issue.SelectedCardType = 0;
                await issue.IssueCommand();
                issue.StopCommand();
                Assert.False(issued.Value.Cancelled);
                // The issued card goes to the screen and then to the client edit screen, where the
                // new client's name and phone are filled in and saved.
                screen.IssueCardScreenResultCommand(false, issued.Value.Result);

                var fill = program.AccountResolver.Resolve<ReferralEditClientViewModel>();
                fill.InitEditCard(issued.Value.Result);
                fill.FirstName = "Maria";
                fill.LastName = "Orlova";
                fill.Phone = "+79000000005";
                await fill.ApplyCommand();
                screen.BonusCardInfoScreenClosedCommand(false, null);

                var found = (await Find(program, screen, true, "+79000000005", "0005")).Found;
                // The card found by the new phone must carry the issued number, the entered first
                // name and a starting balance of 100.
                Assert.Equal(("2000000002", "Maria", 100m), (found.Card.Number, found.Client.Profile.FirstName, found.Card.Balance));
            }
        }

        /// <summary>A wrong SMS code and an unknown phone find no card and say why.</summary>
        [Theory]
        [InlineData(Phone, "1234")]
        [InlineData("+79000000099", "0099")]
        public async Task NoCardWithoutTheRightCodeOrAKnownPhone(string phone, string code)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var screen = program.AccountResolver.Resolve<ReferralScreenViewModel>();
                var lookup = await Find(program, screen, true, phone, code);
                // Both cases must end with no card, no closed confirmation and a non-empty message
                // from a dialog or alert.
                Assert.Null(lookup.Found);
                Assert.False(lookup.Confirmed);
                Assert.False(string.IsNullOrEmpty(lookup.Error));
            }
        }

        [Fact]
        public async Task BonusesBeyondTheBalanceAreRefused()
        {
            using (var program = await SignInAndSync())
            {
                var screen = program.AccountResolver.Resolve<ReferralScreenViewModel>();
                var card = (await Find(program, screen, false, CardNumber, null)).Found;
                var sales = program.AccountResolver.Resolve<ICurrentSaleService>();
                var sale = sales.CurrentSale;
                await sales.AddItemToSale(sale, Milk(program, 4));
                await sales.SetBonusCardForSale(sale, card);

                // Asking for one more than the balance throws ArgumentOutOfRangeException and
                // leaves the bonus payment at 0.
                await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => sales.SetBonusPaymentForSale(sale, card.Card.Balance + 1));
                Assert.Equal(0m, sale.Payment.Bonus);
            }
        }

        /// <summary>
        /// A card of a type blocked since it was issued has no type chosen on the edit screen;
        /// applying asks for a type instead of failing.
        /// </summary>
        [Fact]
        public async Task EditingACardOfABlockedTypeAsksForAType()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var store = CydevelServerHost.Store(program.Server);
                // The server store is changed under its lock. The first card type is blocked, and
                // a copy with Id 2 and a new title is added, so an unblocked type still exists to
                // choose.
                lock (store.Lock)
                {
                    var gold = (JObject)store.ReferralCardStrategies[0].DeepClone();
                    gold["Id"] = 2;
                    gold["Title"] = "Gold card";
                    store.ReferralCardStrategies[0]["IsBlocked"] = true;
                    store.ReferralCardStrategies.Add(gold);
                }

                var screen = program.AccountResolver.Resolve<ReferralScreenViewModel>();
                var card = (await Find(program, screen, false, CardNumber, null)).Found;
                var editCard = program.AccountResolver.Resolve<ReferralEditCardViewModel>();
                var toasts = new List<string>();
                ReferralViewModelCloseArgs? closed = null;
                editCard.ToastRequested.Subscribe(toasts.Add);
                editCard.CloseRequest.Subscribe(a => closed = a);
                editCard.InitEditCard(card);
                Assert.Equal(-1, editCard.SelectedCardType);
                // ApplyCommand must stop at the validation toast: no close result and nothing in
                // the root's alert messages.
                await editCard.ApplyCommand();
                Assert.Equal(new[] { ReferralResources.IssueCardValidationError }, toasts);
                Assert.Null(closed);
                Assert.Empty(program.Root.Alerts.Messages);
            }
        }

        /// <summary>
        /// Builds a sale line for the milk product with its accounting-unit price used for both
        /// price values, a zero percent discount and a fresh line id. .Value throws if the product
        /// has no price for that unit.
        /// </summary>
        internal static SaleItem Milk(SignedInProgram program, decimal amount)
        {
            var milk = program.AccountResolver.Resolve<IPriceList>().GetPriceListItemByServerId(SaleTests.Milk);
            var price = milk.TryGetPriceForUnit(milk.AccountingUnit).Value;
            return new SaleItem(Guid.NewGuid(), milk.Id, milk.Title, price, price, DiscountType.Percent, 0, amount,
                milk.AccountingUnit.Title, 1, new SaleItemComponent[0], milk.Barcodes, milk.Article, false);
        }
    }
}
