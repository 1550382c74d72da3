// Stand-in for the Fiscal library's BarcodeScannedArgs (a scan from the register's scanner).
using System;

namespace Fiscal
{
    public sealed class BarcodeScannedArgs : EventArgs
    {
        public BarcodeScannedArgs(string barcode, bool handled = false)
        {
            Barcode = barcode;
            Handled = handled;
        }

        public string Barcode { get; }

        public bool Handled { get; set; }
    }
}
