/*
 * Exercises sign-in through LoginViewModel. It covers a successful sign-in, renewing the token,
 * and restoring the stored account in a fresh composition root on the same folder, then signing
 * out. It also covers the messages shown for a wrong or empty password and for an unreachable
 * server, and a session whose renewal the server refuses, which ends in a forced logout. Results
 * are watched through the view models' request streams and through TestLoginHelper's list of
 * opened login screens. Work that finishes in the background is awaited with a time limit instead
 * of being assumed done when a call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Tests.Roots;
using Xunit;

namespace Cydevel.Core.Tests.Login
{
    public class LoginTests
    {
        [Fact]
        public async Task SignInKeepsAndRefreshesTheTokenAndSignsOut()
        {
            using (var program = SignedInProgram.Start())
            {
                var login = program.Application.Resolve<LoginViewModel>();
                AccountContext opened = null;
                login.OpenAppRequested.Subscribe(a => opened = a);
                login.CreateCommand(new LoginMode.Login.Start(true));
                await login.StartCommand();
                login.CustomUrlClickedCommand();
                // The tenant is set after CustomUrlClickedCommand, as in the failure test, and
                // EnterCommand then signs in with the tenant, email and password.
                login.Tenant = program.Tenant;
                login.Email = program.Email;
                login.Password = program.Password;
                await login.EnterCommand();

                Assert.NotNull(opened);
                Assert.Equal("Petrova Anna", opened.Resolver.Resolve<IUserService>().User.FullName);
                Assert.Equal(2, opened.Resolver.Resolve<IUserService>().Departments.Count);

                // The token has run out: the next call that needs it renews it with the refresh grant.
                var first = opened.Account.DeserializedToken;
                first.ExpirationDate = DateTime.Now.AddMinutes(-1);
                var reload = await opened.Resolver.Resolve<IUserService>().LoadUser(first.UserId, false);
                Assert.True(reload.Success, reload.Error);
                // The reload must succeed, and the access token must differ from the one captured
                // before the call; that difference is what shows a renewal took place.
                Assert.NotEqual(first.AccessToken, opened.Account.DeserializedToken.AccessToken);

                // A program started afresh on the same folder finds the account, its new token and the tenant.
                var again = new TestApplicationCompositionRoot(program.Root.Folder).CreateAndConfigureResolver();
                // Single() requires exactly one stored account, so the renewal must have updated
                // the stored account rather than adding a second one.
                var stored = again.Resolve<IAccountService>().GetAccounts().Single();
                Assert.Equal(new AccountId(program.Tenant, program.Email), stored.AccountId);
                Assert.Equal(opened.Account.DeserializedToken.AccessToken, stored.DeserializedToken.AccessToken);
                Assert.Contains(again.Resolve<ITenantService>().GetTenants(), t => t.Name == program.Tenant);
                var restarted = again.Resolve<LoginViewModel>();
                AccountContext reopened = null;
                restarted.OpenAppRequested.Subscribe(a => reopened = a);
                restarted.CreateCommand(new LoginMode.Login.Start(true));
                // The restarted screen gets no credentials, so the assertion that follows passes
                // only if Start(true) opens the stored account by itself.
                await restarted.StartCommand();
                Assert.Equal(stored.AccountId, reopened.Account.AccountId);

                var loggedOut = new TaskCompletionSource<bool>();
                opened.LoggedOut.Subscribe(_ => loggedOut.TrySetResult(true));
                // Logout is requested through the application's login helper. The test then waits
                // up to ten seconds on the context's LoggedOut stream instead of assuming the
                // sign-out had finished when Logout returned.
                program.Application.Resolve<ILoginHelper>().Logout(new LoginMode.Logout.SwitchToAnotherUserIfPossible(false, opened.Account), opened);
                await loggedOut.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.False(program.Application.Resolve<IAccountService>().GetAccounts().Single().IsLoggedIn());
                // The cast to TestLoginHelper exposes the login screens it was asked to open.
                // Exactly one is expected, with the mode that was passed to Logout.
                Assert.IsType<LoginMode.Logout.SwitchToAnotherUserIfPossible>(((TestLoginHelper)program.Application.Resolve<ILoginHelper>()).OpenedLoginScreens.Single());
            }
        }

        /// <summary>What the login screen shows when the sign-in cannot go on.</summary>
        [Theory]
        [InlineData("wrong password")]
        [InlineData("empty password")]
        [InlineData("no server")]
        public async Task TheLoginScreenShowsWhySignInFailed(string fault)
        {
            using (var program = SignedInProgram.Start())
            {
                var login = program.Application.Resolve<LoginViewModel>();
                var shown = new List<string>();
                AccountContext opened = null;
                login.ConfirmDialogRequested.Subscribe(a => shown.Add(a.Message));
                login.OpenAppRequested.Subscribe(a => opened = a);
                login.CreateCommand(new LoginMode.Login.Start(false));
                login.CustomUrlClickedCommand();
                // Port 1 on the loopback address serves as a tenant with no server behind it. The
                // other two faults keep the real tenant and change only the password.
                login.Tenant = fault == "no server" ? "http://127.0.0.1:1" : program.Tenant;
                login.Email = program.Email;
                login.Password = fault == "wrong password" ? "not-the-password" : fault == "empty password" ? "" : program.Password;
                await login.EnterCommand();

                Assert.Null(opened);
                Assert.Empty(program.Application.Resolve<IAccountService>().GetAccounts());
                // Without a server the transport's own words are shown, naming the address.
                var expected = fault == "wrong password" ? ApiResponseResources.user_does_not_exists
                    : fault == "empty password" ? CommonResources.common_fill_all_fields
                    : shown.FirstOrDefault(m => m.Contains("127.0.0.1:1"));
                // Exactly one message is expected. For the no-server case the expected value is
                // taken from the shown list itself, so the assertion checks that one message was
                // shown and that it names the address.
                Assert.Equal(new[] { expected }, shown);
            }
        }

        /// <summary>
        /// The server no longer knows the session: the renewal is refused, the call answers 401,
        /// and the login screen signs the account out with the server's reason.
        /// </summary>
        [Fact]
        public async Task ASessionTheServerNoLongerRenewsEndsOnTheLoginScreen()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // The token object is edited in place, so the next call finds an expired token
                // whose access and refresh values the server does not know.
                var token = program.Account.Account.DeserializedToken;
                token.AccessToken = "forgotten";
                token.RefreshToken = "forgotten";
                token.ExpirationDate = DateTime.Now.AddMinutes(-1);

                var reload = await program.AccountResolver.Resolve<IUserService>().LoadUser(token.UserId, false);

                Assert.True(reload.Failure);
                var screens = ((TestLoginHelper)program.Application.Resolve<ILoginHelper>()).OpenedLoginScreens;
                // The forced login screen appears in the background, so the list is polled every
                // 50 ms, up to 100 times (about five seconds), before Single() is checked.
                for (var i = 0; i < 100 && screens.Count == 0; i++)
                    await Task.Delay(50);
                var force = Assert.IsType<LoginMode.Logout.Force>(screens.Single());
                Assert.Equal(ApiResponseResources.unauthorized, force.Message);

                var login = program.Application.Resolve<LoginViewModel>();
                var shown = new List<string>();
                login.ConfirmDialogRequested.Subscribe(a => shown.Add(a.Message));
                // The Force mode taken from the helper is handed to the login screen. The screen
                // must show the server's reason once, keep the email filled in, and leave the
                // account logged out.
                login.CreateCommand(force);
                await login.StartCommand();

                Assert.Equal(new[] { ApiResponseResources.unauthorized }, shown);
                Assert.Equal(program.Email, login.Email);
                Assert.False(program.Application.Resolve<IAccountService>().GetAccounts().Single().IsLoggedIn());
            }
        }
    }
}
