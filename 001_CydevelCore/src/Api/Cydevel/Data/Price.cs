/*
 * One price row in SQLite, giving the value of a product in a given unit within a price list, with
 * a deletion flag. The DepPriceId composite index orders its columns price list first, then
 * product, then unit.
 */
using System;
using SQLite.Net.Attributes;

namespace Cydevel.Core.Api.Cydevel.Data
{
    public class Price
    {
        /// <summary>
        /// for sqlite
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int SurrogateId { get; set; }
        [Indexed(Name = "DepPriceId", Order = 2)]
        public Guid ProductId { get; set; }
        [Indexed(Name = "DepPriceId", Order = 1)]
        public Guid PriceListId { get; set; }
        [Indexed(Name = "DepPriceId", Order = 3)]
        public Guid UnitId { get; set; }
        public decimal Value { get; set; }
        public bool IsDeleted { get; set; }
    }
}
