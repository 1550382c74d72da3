using System;

namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A product barcode; UnitId is the unit it sells, null for the accounting unit.
    /// </summary>
    public sealed class ProductBarcode
    {
        public Guid? UnitId { get; set; }

        public string Value { get; set; }
    }
}
