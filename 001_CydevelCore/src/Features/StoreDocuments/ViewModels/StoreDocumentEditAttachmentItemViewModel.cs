/*
 * Row for an attachment of a locally edited document: delete is always shown and goes straight to
 * the service against the current editing copy, the error button does nothing, and the size comes
 * from the file on disk.
 */
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using System;
using System.IO;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentEditAttachmentItemViewModel : StoreDocumentAttachmentItemViewModel
    {
        /// <summary>
        /// Getter supplied by the list owner, so the document is read at delete time rather than
        /// fixed at construction.
        /// </summary>
        private readonly Func<StoreDocument> _storeDocument;

        public StoreDocumentEditAttachmentItemViewModel(IStoreDocumentService storeDocumentService, Action<StoreDocumentAttachment> clickCommand, StoreDocumentAttachment data, Func<StoreDocument> storeDocument) : base(storeDocumentService, clickCommand, data)
        {
            _storeDocument = storeDocument;
        }

        public override bool DeleteButtonVisible => true;


        public override void DeleteCommand()
        {
            StoreDocumentService.RemoveFileFromEditingStoreDocument(_storeDocument(), Data.Id);
        }

        public override void ErrorButtonClickCommand()
        {
        }

        /// <summary>
        /// For local attachments DownloadUrl is read as a file path to get the byte count; other
        /// attachments show no size.
        /// </summary>
        public override string FileSize => Data.IsLocalFile ? GetSizeString(new FileInfo(Data.DownloadUrl).Length) : string.Empty;

        /// <summary>
        /// Picks the largest binary unit not above the length and rounds to two places, e.g. 1536
        /// gives 1.5 KB, 1048576 gives 1 MB and 500 stays 500 B.
        /// </summary>
        private string GetSizeString(long length)
        {
            var KB = 1024L;
            var MB = KB * 1024;
            var GB = MB * 1024;
            var TB = GB * 1024;
            var result = (double)length;
            var unit = "B";
            if (length >= TB)
            {
                result = Math.Round((double)length / TB, 2);
                unit = "TB";
            }
            else if (length >= GB)
            {
                result = Math.Round((double)length / GB, 2);
                unit = "GB";
            }
            else if (length >= MB)
            {
                result = Math.Round((double)length / MB, 2);
                unit = "MB";
            }
            else if (length >= KB)
            {
                result = Math.Round((double)length / KB, 2);
                unit = "KB";
            }
            return $"{result} {unit}";
        }
    }
}
