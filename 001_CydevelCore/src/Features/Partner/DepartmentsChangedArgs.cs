/*
 * Carries the outlet lists from before and after a change, with the account context and user they
 * were loaded for. The two lists and the context are required.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Features.Partner
{
	/// <summary>
	/// The outlets before and after a change, with the account and user they were loaded for.
	/// </summary>
	public sealed class DepartmentsChangedArgs : EventArgs
	{
		public IReadOnlyList<Outlet> PrevDepartments { get; }
		public IReadOnlyList<Outlet> NewDepartments { get; }
		public AccountContext AccountContext { get; }
		public Api.Cydevel.Data.User User { get; }

		public DepartmentsChangedArgs(IReadOnlyList<Outlet> prevDepartments, IReadOnlyList<Outlet> newDepartments,
			AccountContext accountContext, Api.Cydevel.Data.User user)
		{
			PrevDepartments = prevDepartments ?? throw new ArgumentNullException(nameof(prevDepartments));
			NewDepartments = newDepartments ?? throw new ArgumentNullException(nameof(newDepartments));
			AccountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			// The user is the only argument taken without a null check, so handlers must allow it
			// to be null.
			User = user;
		}
	}
}
