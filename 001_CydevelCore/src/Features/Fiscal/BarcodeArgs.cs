using System;

namespace Cydevel.Core.Features.Fiscal
{
    /// <summary>
    /// A scanned barcode passed to the scan handlers in turn; a handler that acts on it sets
    /// Handled, so later handlers leave it alone.
    /// </summary>
    public sealed class BarcodeArgs : EventArgs
    {
        public BarcodeArgs(Barcode barcode, bool handled = false)
        {
            Barcode = barcode ?? throw new ArgumentNullException(nameof(barcode));
            Handled = handled;
        }

        public Barcode Barcode { get; }

        public bool Handled { get; set; }
    }
}
