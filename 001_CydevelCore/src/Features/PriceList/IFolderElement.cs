/*
 * Common shape of price-list entries: title, picture, id, a hidden flag and a settable selection
 * flag.
 */
using System;

namespace Cydevel.Core.Features.PriceList
{
    public interface IFolderElement
    {
        string Title { get; }
        string PictureUrl { get; }
        Guid Id { get; }
        bool IsHidden { get; }
        bool IsSelected { get; set; }
    }
}
