using System;

namespace Cydevel.Core.Features.User
{
	/// <summary>
	/// OldUser is null when no user was set before; NewUser is always set.
	/// </summary>
	public sealed class UserChangedArgs : EventArgs
	{
		public Api.Cydevel.Data.User OldUser { get; }
		public Api.Cydevel.Data.User NewUser { get; }

		public UserChangedArgs(Api.Cydevel.Data.User oldUser, Api.Cydevel.Data.User newUser)
		{
			OldUser = oldUser;
			NewUser = newUser ?? throw new ArgumentNullException(nameof(newUser));
		}
	}
}
