/*
 * A table row with an auto-incremented key that stores a price list id and an optional last
 * synchronization time.
 */
using SQLite.Net.Attributes;
using SQLite.Net.Interop;
using System;

namespace Cydevel.Core.Database.TenantDatabase.Entities
{
	public sealed class PriceListPricesSynchronizationResult
	{
		[PrimaryKey, AutoIncrement]
		public int Id
		{
			get;
			set;
		}

		public Guid PriceListId
		{
			get;
			set;
		}

		public DateTime? LastSynchronizationDateTime
		{
			get;
			set;
		}
	}
}
