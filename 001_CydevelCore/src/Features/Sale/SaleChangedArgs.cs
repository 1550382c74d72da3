using System;

namespace Cydevel.Core.Features.Sale
{
    /// <summary>
    /// The sale that changed. IsRemoved flags a sale left without items; IsDeferred flags a change
    /// made by deferring the current sale, in which case Sale is the new empty current sale.
    /// </summary>
    public sealed class SaleChangedArgs : EventArgs
    {
        public Domain.Sale Sale { get; }
        public bool IsRemoved { get; }
        public bool IsDeferred { get; }

        public SaleChangedArgs(Domain.Sale sale, bool isRemoved = false, bool isDeferred = false)
        {
            Sale = sale ?? throw new ArgumentNullException(nameof(sale));
            IsRemoved = isRemoved;
            IsDeferred = isDeferred;
        }
    }
}
