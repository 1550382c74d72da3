/*
 * Event data carrying a fiscal Receipt to print; the constructor rejects null, so handlers can
 * read Receipt without checking.
 */
using System;

using Fiscal.Data;

namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
	public sealed class PrintFiscalCheckRequestedArgs : EventArgs
    {
        public PrintFiscalCheckRequestedArgs(Receipt receipt)
        {
            if (receipt == null)
            {
                throw new ArgumentNullException("receipt");
            }

            Receipt = receipt;
        }

        public Receipt Receipt { get; }
    }
}
