/*
 * Event data pairing a product's server id with an amount. Both values are set only through the
 * constructor.
 */
using System;

namespace Cydevel.Core.Features.Stocktake
{
    public class StocktakeItemEventArgs : EventArgs
    {
        public long ProductServerId { get; private set; }
        public int Amount { get; private set; }

        public StocktakeItemEventArgs(long productServerId, int amount)
        {
            ProductServerId = productServerId;
            Amount = amount;
        }
    }
}
