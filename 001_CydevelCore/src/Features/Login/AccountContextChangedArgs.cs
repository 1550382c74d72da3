/*
 * Event payload for a switch of the current AccountContext: the previous and the next context,
 * each possibly empty.
 */
using System;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Login
{
	public sealed class AccountContextChangedArgs : EventArgs
	{
		public Maybe<AccountContext> Old { get; set; }
		public Maybe<AccountContext> New { get; set; }

		public AccountContextChangedArgs(Maybe<AccountContext> old, Maybe<AccountContext> @new)
		{
			Old = old;
			New = @new;
		}
	}
}
