/*
 * Event data naming the server id of the item whose amounts at trade points should be opened.
 */
using System;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public class OpenItemAmountOnTradePointRequestedArgs : EventArgs
    {
        public OpenItemAmountOnTradePointRequestedArgs(Guid itemServerId)
        {
            ItemServerId = itemServerId;
        }

        public Guid ItemServerId { get; }
    }
}
