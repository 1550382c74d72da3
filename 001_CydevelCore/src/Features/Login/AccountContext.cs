/*
 * Holds the signed-in Account with its own dependency resolver and runs the session life cycle.
 * Login swaps in an account and raises LoggedIn. Logout clears and saves the token, wipes demo
 * data when the user is the demo user, then raises LoggedOut. Saves go through IAccountRepository
 * from the same resolver.
 */
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Login
{
	public class AccountContext
	{
		public Event LoggedIn { get; } = new Event();
		public Event LoggedOut { get; } = new Event();
		public object Cache { get; } = new ExpandoObject();

		public AccountContext(Account account, IResolver resolver)
		{
			Account = account ?? throw new ArgumentNullException(nameof(account));
			Resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
		}

		public bool IsDemoMode => Account.User.Id == DemoData.User.Id;

		public Account Account { get; private set; }
		public IResolver Resolver { get; }

		public void Login(Account account)
		{
			// The account is replaced before analytics and LoggedIn run, so both already see the
			// new account.
			Account = account ?? throw new ArgumentNullException(nameof(account));
			Resolver.Resolve<IAnalyticsService>().Login();
			LoggedIn.OnNext();
		}

		public async Task CleanBaseForDemoUser()
		{
			try
			{
				await Resolver.Resolve<IPriceList>().CleanLocalBaseAsync();
				// Clean is synchronous, so it is wrapped in Task.Factory.StartNew to make it
				// awaitable.
				await Task.Factory.StartNew(() => Resolver.Resolve<ISaleRepository>().Clean());
			}
			catch (Exception e)
			{
			}
		}

		public async Task SaveAccount()
		{
			await Resolver.Resolve<IAccountRepository>().UpdateAccount(Account).ConfigureAwait(false);
		}

		public void DeleteDemoUser()
		{
			Resolver.Resolve<IAccountRepository>().DeleteDemoUser();
		}

		public async Task UpdateToken(Token token)
		{
			Account.DeserializedToken = token ?? throw new ArgumentNullException(nameof(token));
			await Resolver.Resolve<IAccountRepository>().UpdateAccount(Account).ConfigureAwait(false);
		}

		public async Task<bool> Logout()
		{
			// Logging out an account that is not logged in does nothing: nothing is saved, no
			// event fires and false is returned.
			if (!Account.IsLoggedIn())
			{
				return false;
			}

			Account.Token = null;
			await Resolver.Resolve<IAccountRepository>().UpdateAccount(Account).ConfigureAwait(false);
			Resolver.Resolve<IAnalyticsService>().Logout();

			if (IsDemoMode)
			{
				try
				{
					// Demo cleanup runs price list, then sales, then the demo user; if any step
					// throws, the rest are skipped, the exception is dropped and LoggedOut still
					// fires.
					await Resolver.Resolve<IPriceList>().CleanLocalBaseAsync().ConfigureAwait(false);
					await Task.Factory.StartNew(() => Resolver.Resolve<ISaleRepository>().Clean()).ConfigureAwait(false);
					DeleteDemoUser();
				}
				catch (Exception e)
				{
				}
			}

			LoggedOut.OnNext();
			return true;
		}

		public string GetAccountDatabasePath()
		{
			// When IsTenantCustomUrl holds, slashes and colons are stripped so the id text is
			// usable in a file name, e.g. tenant "t:/x" and login "bob" give "t:/xbob", then
			// "txbob" and newAccountBasetxbob.db.
			var accountIdString = Account.AccountId.ToString().IsTenantCustomUrl()
				? Account.AccountId.ToString().Replace("/", string.Empty).Replace(":", string.Empty)
				: Account.AccountId.ToString();
			var databaseFileName = string.Format("newAccountBase{0}.db", accountIdString);
			return Config.GetDatabasePath(Resolver.Resolve<IAppFileSystemService>().DatabaseFolder.FullName, databaseFileName);
		}
	}
}
