/*
 * Mutable event data carrying a clicked folder element and its position.
 */
using System;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
    public class PriceElementClickedEventArgs : EventArgs
    {
        public IFolderElement FolderElement { get; set; }

        public int Position { get; set; }
    }
}
