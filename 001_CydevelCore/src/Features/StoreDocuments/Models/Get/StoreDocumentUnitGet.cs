/*
 * Unit option for a product on a store document: measure, ratio to the base unit, optional base
 * unit, and default and read-only flags.
 */
using System;

namespace Cydevel.Core.Features.StoreDocuments.Models.Get
{
    public class StoreDocumentUnitGet
    {
        public bool ReadOnly { get; set; }
        public bool IsDefault { get; set; }
        public decimal Measure { get; set; }
        public Guid ProductId { get; set; }
        public Guid Id { get; set; }
        public string Title { get; set; }
        public decimal BaseToUnitRatio { get; set; }
        public Guid? BaseUnitId { get; set; }
    }
}
