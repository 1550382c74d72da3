/*
 * Starts DrawerViewModel on a signed-in program backed by the test server and checks what it shows
 * and what it does in the background. That covers the user name and outlets, switching outlet, the
 * heartbeat the server records in its store, the version check and the what's-new offer.
 * Background results are awaited with short polling loops, and server state is read under the
 * store's lock through HasBeaten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.User;
using Cydevel.Core.Features.WhatsNew;
using Cydevel.Core.Helpers.ViewModel;
using CydevelServer;
using Xunit;

namespace Cydevel.Core.Tests.Infrastructure
{
    public class DrawerTests
    {
        [Fact]
        public async Task TheDrawerShowsTheUserSwitchesOutletBeatsChecksTheVersionAndOffersWhatsNew()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var drawer = program.Application.Resolve<DrawerViewModel>();
                var dialogs = new List<ConfirmDialogRequestedArgs>();
                var whatsNew = new List<AccountContext>();
                var goToNewVersion = false;
                // Every dialog is recorded under a lock and answered with the positive button at
                // once, so flows waiting on a reply can carry on.
                drawer.ConfirmDialogRequested.Subscribe(a =>
                {
                    lock (dialogs) dialogs.Add(a);
                    drawer.ConfirmDialogResultCommand(a.Tag, ConfirmDialogButton.Positive);
                });
                // Setting the what's-new flag from the handler marks the offer as seen, which the
                // second drawer start relies on.
                drawer.ShowWhatsNewRequested.Subscribe(a =>
                {
                    whatsNew.Add(a);
                    a.Resolver.Resolve<IWhatsNewService>().SetWhatsNewFlag();
                });
                drawer.GoToNewVersionRequested.Subscribe(_ => goToNewVersion = true);
                drawer.CreateCommand(null);
                drawer.StartCommand();

                // These hold right after StartCommand returns, so the user, the outlets and the
                // what's-new offer are filled synchronously.
                Assert.Equal("Petrova Anna", drawer.UserName);
                Assert.Equal(new[] { "Shop on Main street", "Station kiosk" }, drawer.TradePoints.Select(t => t.Title));
                Assert.Equal(0, drawer.SelectedTradePoint);
                Assert.Equal(new[] { program.Account }, whatsNew);

                drawer.SelectOutletCommand(1);
                var user = program.AccountResolver.Resolve<IUserService>();
                var store = CydevelServerHost.Store(program.Server);
                var userId = program.Account.Account.DeserializedToken.UserId;
                // Waits up to about five seconds for all three background effects: the new
                // selection, the go-to-new-version request and the user's heartbeat in the server
                // store.
                for (var i = 0; i < 100 && (drawer.SelectedTradePoint != 1 || !goToNewVersion || !HasBeaten(store, userId)); i++)
                    await Task.Delay(50);

                // Switching outlet changes the user service's current department, not only the
                // drawer's selection.
                Assert.Equal(drawer.TradePoints[1].Id, user.CurrentDepartment.Id);
                Assert.StartsWith("Station kiosk, ", drawer.CurrentTradePoint);
                Assert.True(HasBeaten(store, userId));
                // The running version 1.0.0 is older than the server's, which lets it live until a date.
                Assert.Contains(dialogs, d => d.Message == string.Format(Resources.Strings.CommonResources.common_version_expires,
                    program.AccountResolver.Resolve<ITimeConverter>().ToLocalTime(new DateTime(2027, 6, 30, 0, 0, 0, DateTimeKind.Utc)).ToShortDateString() + " - " +
                    program.AccountResolver.Resolve<ITimeConverter>().ToLocalTime(new DateTime(2027, 6, 30, 0, 0, 0, DateTimeKind.Utc)).ToLongTimeString()));
                Assert.True(goToNewVersion);

                // What's new was seen: the next start of the drawer does not offer it again.
                for (var i = 0; i < 100 && program.AccountResolver.Resolve<IWhatsNewService>().NeedShowWhatsNew; i++)
                    await Task.Delay(50);
                // The first drawer is stopped before a second instance starts, so only the new
                // one's subscription can add to whatsNew; a single entry means the offer was not
                // repeated.
                drawer.StopCommand();
                var next = program.Application.Resolve<DrawerViewModel>();
                next.ShowWhatsNewRequested.Subscribe(a => whatsNew.Add(a));
                next.CreateCommand(null);
                next.StartCommand();
                Assert.Single(whatsNew);
            }
        }

        /// <summary>
        /// A server tenant without a currency is kept as a rouble tenant; starting the drawer finds
        /// nothing changed and asks for no restart.
        /// </summary>
        [Fact]
        public async Task ATenantWithoutCurrencyAsksForNoRestart()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var store = CydevelServerHost.Store(program.Server);
                // Currency is cleared under the store lock, before the drawer starts, so the
                // tenant answer the drawer receives carries no currency.
                lock (store.Lock)
                    store.Tenant["Currency"] = null;
                var drawer = program.Application.Resolve<DrawerViewModel>();
                var restart = false;
                // The |= keeps restart true once any dialog with the restart tag has appeared.
                drawer.ConfirmDialogRequested.Subscribe(a => restart |= a.Tag == "tag_for_restart_app_dialog");
                drawer.CreateCommand(null);
                drawer.StartCommand();

                // The tenant is asked for before the first heartbeat; give its answer a moment more.
                var userId = program.Account.Account.DeserializedToken.UserId;
                for (var i = 0; i < 100 && !HasBeaten(store, userId); i++)
                    await Task.Delay(50);
                for (var i = 0; i < 10 && !restart; i++)
                    await Task.Delay(50);
                Assert.True(HasBeaten(store, userId));
                Assert.False(restart);
            }
        }

        /// <summary>
        /// True once the server has recorded a last-seen entry for the user, meaning at least one
        /// heartbeat; the entry is read under the store lock.
        /// </summary>
        private static bool HasBeaten(ServerStore store, Guid userId)
        {
            lock (store.Lock)
                return store.LastSeen.ContainsKey(userId);
        }
    }
}
