/*
 * Plain data holder for a file attached to a store document: author details, attach time, title,
 * download URL and whether the file is local.
 */
using System;

namespace Cydevel.Core.Features.StoreDocuments.Models.Attachments
{
    public sealed class StoreDocumentAttachment
    {
        public Guid Id { get; set; }
        public Guid AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string AuthorAvatarUrl { get; set; }
        public DateTime AttachedDateTime { get; set; }
        public string Title { get; set; }
        public string DownloadUrl { get; set; }
        public bool IsLocalFile { get; set; }
    }
}
