using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Partner
{
	/// <summary>
	/// The supplier lists before and after a change; callers compare them by Id.
	/// </summary>
	public sealed class SuppliersChangedArgs : EventArgs
	{
		public IReadOnlyList<Supplier> PrevSuppliers { get; }
		public IReadOnlyList<Supplier> NewSuppliers { get; }

		public SuppliersChangedArgs(IReadOnlyList<Supplier> prevSuppliers, IReadOnlyList<Supplier> newSuppliers)
		{
			PrevSuppliers = prevSuppliers ?? throw new ArgumentNullException(nameof(prevSuppliers));
			NewSuppliers = newSuppliers ?? throw new ArgumentNullException(nameof(newSuppliers));
		}
	}
}
