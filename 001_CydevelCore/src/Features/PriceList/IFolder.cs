/*
 * A folder element with a parent id and a folder kind.
 */
using System;

namespace Cydevel.Core.Features.PriceList
{
    public interface IFolder : IFolderElement
    {
        Guid ParentId { get; }

        FolderType FolderType { get; }
    }
}
