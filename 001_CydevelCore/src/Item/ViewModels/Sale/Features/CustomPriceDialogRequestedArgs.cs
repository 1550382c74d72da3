/*
 * Immutable event arguments that carry a starting unit price, a current unit price, and whether
 * the starting price should be shown when a custom price dialog is requested.
 */
using System;
namespace Cydevel.Core.Item.ViewModels.Sale.Features {
    public class CustomPriceDialogRequestedArgs : EventArgs {

        public CustomPriceDialogRequestedArgs(decimal? initialUnitPrice, decimal? unitPrice,
            bool initialUnitPriceVisible)
        {
            InitialUnitPrice = initialUnitPrice;
            UnitPrice = unitPrice;
            InitialUnitPriceVisible = initialUnitPriceVisible;
        }

        public decimal? InitialUnitPrice { get; }
        public decimal? UnitPrice { get; }
        public bool InitialUnitPriceVisible { get; }
    }
}
