using System;

namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// A folder of the price list built from one grouping criterion (a category or a unit), which
    /// it keeps as Source.
    /// </summary>
    public sealed class Folder<T> : IFolder
    {
        public Folder(in T source, in Guid id, in Guid parentId, string title, string pictureUrl, bool isSelected,
            FolderType folderType, bool isHidden)
        {
            Source = source;
            Id = id;
            ParentId = parentId;
            Title = title;
            PictureUrl = pictureUrl;
            IsSelected = isSelected;
            FolderType = folderType;
            IsHidden = isHidden;
        }

        public T Source { get; }

        public Guid Id { get; }

        public Guid ParentId { get; }

        public string Title { get; }

        public string PictureUrl { get; }

        public bool IsHidden { get; }

        public bool IsSelected { get; set; }

        public FolderType FolderType { get; }
    }
}
