/*
 * Gives access to a service of type T resolved from the current account's own resolver, so each
 * account context supplies its own instance. CurrentService is created lazily: the first read
 * subscribes to IAccountService.CurrentAccountContextChanged and seeds the property from the
 * current context. After that, every context switch pushes the new context's T, or an empty value,
 * into it. Dispose ends that subscription.
 */
using System;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DependencyInjection;
using Cydevel.Core.Helpers.Mvvm;
using Tools;

namespace Cydevel.Core.Features.Login
{
	public sealed class AccountContextService<T> : IAccountContextService<T>, IDisposable
		where T : class
	{
		private readonly IResolver _resolver;
		private readonly Lazy<ReactiveProperty<Maybe<T>>> _currentService;
		private readonly Disposable _disposable = new Disposable();

		public AccountContextService(IResolver resolver)
		{
			_resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
			_currentService = new Lazy<ReactiveProperty<Maybe<T>>>(() =>
			{
				_resolver.Resolve<IAccountService>().CurrentAccountContextChanged.Subscribe(args =>
				{
					CurrentService.OnNext(ResolveService(args.New));
				}).AttachTo(_disposable);

				var currentContext = _resolver.Resolve<IAccountService>().GetCurrentAccountContext();

				return new ReactiveProperty<Maybe<T>>(ResolveService(currentContext));
			});
		}

		public ReactiveProperty<Maybe<T>> CurrentService => _currentService.Value;

		public Maybe<T> GetCurrentService()
		{
			// Resolves afresh on each call and never touches CurrentService, so it does not start
			// the subscription.
			return ResolveService(_resolver.Resolve<IAccountService>().GetCurrentAccountContext());
		}

		public T GetService(AccountContext accountContext)
		{
			if (accountContext == null)
			{
				throw new ArgumentNullException(nameof(accountContext));
			}

			return accountContext.Resolver.Resolve<T>();
		}

		private Maybe<T> ResolveService(Maybe<AccountContext> accountContext)
		{
			return accountContext.Let(c =>
			{
				if (!c.HasValue)
				{
					return null;
				}
				return GetService(c.Value);
			});
		}

		public void Dispose()
		{
			_disposable.Dispose();
		}
	}
}
