/*
 * Declares two groups of store-document operations. The async group returns Result values: paged
 * listing filtered by dates, store, optional type, status and creator; fetching a document with
 * its items and attachments, its versions or a snapshot; attaching and removing files; and saving,
 * applying or deleting. The synchronous group works on editing copies: create or open one, change
 * its files and items, hide or delete it, and query the editing set. StoreDocumentChanged is the
 * change notification.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.StoreDocuments.Services
{
    public interface IStoreDocumentService
    {
        /// <summary>
        /// page defaults to 1 and pageSize defaults to 100. createdBy defaults to null.
        /// </summary>
        Task<Result<Models.Get.StoreDocumentPagedDataResponse>> GetStoreDocuments(
            DateTime startDate,
            DateTime endDate,
            Guid storeId,
            StoreDocumentType? type,
            StoreDocumentStatus? status,
            Guid? createdBy = null,
            int page = 1,
            int pageSize = 100);

        Task<Result<(Models.Get.StoreDocumentGet Document, List<Models.Get.StoreDocumentItemFullGet> Items, List<StoreDocumentAttachment> Attachments)>> GetStoreDocument(
            Guid id);

        Task<Result<List<Models.Get.StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id);

        Task<Result<(Models.Get.StoreDocumentGet Document, List<Models.Get.StoreDocumentItemFullGet> Items, List<StoreDocumentAttachment> Attachments)>> GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId);

        /// <summary>
        /// Files are passed as pairs of strings, and the returned list holds attachment records.
        /// The editing variant below names the pair fileName and fileFullName.
        /// </summary>
        Task<Result<List<StoreDocumentAttachment>>> AttachFilesToStoreDocument(Guid storeDocumentId, (string, string)[] files);

        Task<Result> RemoveFileFromStoreDocument(Guid storeDocumentId, Guid attachmentId);

        Task<Result> SaveStoreDocument(StoreDocument storeDocument);

        Task<Result> ApplyStoreDocument(StoreDocument storeDocument);

        Task<Result> DeleteStoreDocument(StoreDocument storeDocument);

        StoreDocument CreateStoreDocument(StoreDocumentType type);

        /// <summary>
        /// Takes the same document, items and attachments tuple that GetStoreDocument returns, so a
        /// fetched document can be passed straight in to start editing.
        /// </summary>
        StoreDocument EditStoreDocument((Models.Get.StoreDocumentGet Document, List<Models.Get.StoreDocumentItemFullGet> Items, List<StoreDocumentAttachment> Files) storeDocument);

        void AttachFilesToEditingStoreDocument(StoreDocument storeDocument, (string fileName, string fileFullName)[] filePaths);

        void RemoveFileFromEditingStoreDocument(StoreDocument storeDocument, Guid attachmentId);

        void DeleteEditingStoreDocument(StoreDocument storeDocument);

        void HideEditingStoreDocument(StoreDocument storeDocument);

        void UpdateEditingStoreDocument(StoreDocument storeDocument);

        bool HasEditingStoreDocuments { get; }

        StoreDocument GetEditingStoreDocument(Guid id);

        Task<List<StoreDocument>> GetEditingStoreDocuments();

        void AddItemToEditingStoreDocument(StoreDocument storeDocument, StoreDocumentItem storeDocumentItem);

        void RemoveItemFromEditingStoreDocument(StoreDocument storeDocument, Guid storeDocumentItemId);

        void ReplaceItemInEditingStoreDocument(StoreDocument storeDocument, StoreDocumentItem storeDocumentItem);

        Event<StoreDocumentChangedArgs> StoreDocumentChanged { get; }

        StoreDocumentAttachment CreateLocalAttachmentInstance((string fileName, string filePath) file);
    }
}
