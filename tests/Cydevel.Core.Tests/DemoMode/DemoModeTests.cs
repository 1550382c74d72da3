/*
 * Drives the login view model into demo mode with no server behind it, then checks the account it
 * opens. Subscriptions record any dialog and the opened account, and they answer the demo
 * confirmation by entering demo mode, so one click runs the whole flow. The opened account's
 * resolver must then serve departments, a full synchronisation and a priced catalogue that all
 * match the built-in demo data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Cydevel.Core.Tests.Roots;
using Xunit;

namespace Cydevel.Core.Tests.DemoMode
{
    public class DemoModeTests
    {
        [Fact]
        public async Task DemoModeOpensWithoutAServerAndShowsTheDemoShop()
        {
            using (var folder = new TempFolder())
            {
                var application = new TestApplicationCompositionRoot(folder.Path).CreateAndConfigureResolver();
                var login = application.Resolve<LoginViewModel>();
                var shown = new System.Collections.Generic.List<string>();
                AccountContext opened = null;
                login.ConfirmDialogRequested.Subscribe(a => shown.Add(a.Message));
                login.OpenAppRequested.Subscribe(a => opened = a);
                // Answering the demo-mode request here is what lets DemoModeClicked reach
                // OpenAppRequested without anyone confirming.
                login.DemoModeDialogRequested.Subscribe(async _ => await login.EnterDemoModeCommand());
                login.CreateCommand(new LoginMode.Login.Start(false));

                login.DemoModeClicked();
                // Polls at most 100 times 50 ms, about five seconds, and stops early once an
                // account is opened or once any dialog appears, which would mean failure.
                for (var i = 0; i < 100 && opened == null && shown.Count == 0; i++)
                    await Task.Delay(50);

                Assert.Empty(shown);
                Assert.True(opened.IsDemoMode);
                var user = opened.Resolver.Resolve<IUserService>();
                Assert.Equal(DemoData.Outlets.Get.Select(o => o.Id), user.Departments.Select(d => d.Id));
                var sync = await opened.Resolver.Resolve<IFullSynchronizationByUserService>().FullSynchronizationByUser();
                Assert.True(sync.Success, sync.Error);
                var products = await opened.Resolver.Resolve<IPriceList>().GetReadyList();
                Assert.Equal(DemoData.Products.Get.Select(p => p.Title).OrderBy(t => t), products.Select(p => p.Title).OrderBy(t => t));
                Assert.All(products, p => Assert.True(p.PriceExists, p.Title));
                Assert.NotEmpty(products);
            }
        }
    }
}
