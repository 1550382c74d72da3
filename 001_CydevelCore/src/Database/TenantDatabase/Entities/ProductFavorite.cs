/*
 * A table row keyed by product id, so each product holds at most one favorite flag.
 */
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using System;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
	public class ProductFavorite
	{
		[PrimaryKey]
		public Guid ProductId
		{
			get;
			set;
		}

		public bool IsFavorite
		{
			get;
			set;
		}
	}
}
