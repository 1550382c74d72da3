/*
 * Keeps store documents being edited on this device in a local repository and syncs them to the
 * server through the network manager. Local edits (create, open for edit, change properties, add
 * or remove items and attachments) save the document to the repository and then raise a
 * StoreDocumentChanged event describing the change. The save, apply and delete operations send the
 * document to the server, remove the local copy on success and raise a remote-change event. A
 * single AsyncLock serializes the repository writes and event raising of the creating and edit
 * methods and of save, apply and delete. Attachment changes made while editing are queued on the
 * document and sent to the server by a later save or apply.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.StoreDocuments.Repositories;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Core.Features.StoreDocuments.Services
{
    /// <summary>
    /// Local-editing methods take the lock with the blocking Lock(), while save, apply and delete
    /// take it with LockAsync() and hold it across their network calls, so a local edit made during
    /// a save waits until that save finishes.
    /// </summary>
    internal sealed class StoreDocumentService : IStoreDocumentService
    {
        private readonly INetworkManager _networkManager;

        private readonly IStoreDocumentRepository _storeDocumentRepository;

        private readonly IUserService _userService;

        private readonly TenantContext _tenantContext;

        private readonly ITimeConverter _timeConverter;

        /// <summary>
        /// Subscribers can tell edits to the local copy (LocalDocumentChanged subtypes) from
        /// completed server operations (RemoteDocumentChanged subtypes) by the type of the args.
        /// </summary>
        public Event<StoreDocumentChangedArgs> StoreDocumentChanged { get; } = new Event<StoreDocumentChangedArgs>();

        /// <summary>
        /// Nito's AsyncLock is not reentrant, so code holding it must not call another method of
        /// this class that takes it, or it will deadlock.
        /// </summary>
        private readonly AsyncLock _cacheLock = new AsyncLock();

        public StoreDocumentService
        (
            INetworkManager networkManager,
            IStoreDocumentRepository storeDocumentRepository,
            IUserService userService,
            ITimeConverter timeConverter,
            TenantContext tenantContext
        )
        {
            // All five dependencies are required; a null one fails construction with
            // ArgumentNullException.
            _networkManager = networkManager
                ?? throw new ArgumentNullException(nameof(networkManager));

            _storeDocumentRepository = storeDocumentRepository
                ?? throw new ArgumentNullException(nameof(storeDocumentRepository));

            _userService = userService ?? throw new ArgumentNullException(nameof(userService));

            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));

            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        #region Local
        /// <summary>
        /// Reads the answer from the repository each time; nothing is cached in the service.
        /// </summary>
        public bool HasEditingStoreDocuments
        {
            get
            {
                return _storeDocumentRepository
                    .HasEditingDocuments();
            }
        }

        public Task<List<StoreDocument>> GetEditingStoreDocuments()
        {
            return _storeDocumentRepository
                .GetStoreDocuments();
        }

        public StoreDocument GetEditingStoreDocument(Guid id)
        {
            return _storeDocumentRepository
                .GetStoreDocument(id);
        }

        /// <summary>
        /// Drops the local copy first and only then notifies, so a subscriber that queries the
        /// repository no longer finds the document.
        /// </summary>
        public void DeleteEditingStoreDocument(StoreDocument storeDocument)
        {
            _storeDocumentRepository
                .RemoveStoreDocument(storeDocument.Id);

            StoreDocumentChanged
                .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.EditingCanceled.Deleted { Document = storeDocument });
        }

        /// <summary>
        /// Only raises the event; the repository is untouched, so the document can still be fetched
        /// with GetEditingStoreDocument afterwards.
        /// </summary>
        public void HideEditingStoreDocument(StoreDocument storeDocument)
        {
            StoreDocumentChanged
                .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.EditingCanceled.Hided { Document = storeDocument });
        }
        #endregion

        #region Remote
        /// <summary>
        /// Remote paged query. The page number defaults to 1 and the page size defaults to 100.
        /// </summary>
        public Task<Result<StoreDocumentPagedDataResponse>> GetStoreDocuments
        (
            DateTime startDate,
            DateTime endDate,
            Guid storeId,
            StoreDocumentType? type,
            StoreDocumentStatus? status,
            Guid? createdBy = null,
            int page = 1,
            int pageSize = 100
        )
        {
            // Only negative values are rejected; zero passes both checks and goes to the server as
            // is.
            if (page < 0)
                throw new ArgumentException(nameof(page));

            if (pageSize < 0)
                throw new ArgumentException(nameof(pageSize));

            return _networkManager.GetStoreDocuments(startDate, endDate, storeId, type, status, createdBy, page, pageSize);
        }

        /// <summary>
        /// Makes three sequential requests (header, items, attachments) and stops at the first
        /// failure, re-typing that failure into the tuple result with all three values null.
        /// </summary>
        public async Task<Result<(StoreDocumentGet Document, List<StoreDocumentItemFullGet> Items, List<StoreDocumentAttachment> Attachments)>>
            GetStoreDocument(Guid id)
        {
            var document = await _networkManager
                .GetStoreDocument(id)
                .ConfigureAwait(false);

            // ChangeValue keeps the failure of this request but gives the result the tuple type
            // this method returns.
            if (document.Failure)
                return document
                    .ChangeValue<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<StoreDocumentAttachment>)>((null, null, null));

            // The header gets the tenant of the current context before the items are fetched, so
            // the returned document always carries it.
            document.Value.Tenant = _tenantContext.Tenant;

            var items = await _networkManager
                .GetStoreDocumentItems(id)
                .ConfigureAwait(false);

            if (items.Failure)
                return items
                    .ChangeValue<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<StoreDocumentAttachment>)>((null, null, null));

            var files = await _networkManager
                .GetStoreDocumentFiles(id)
                .ConfigureAwait(false);

            if (files.Failure)
                return files
                    .ChangeValue<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<StoreDocumentAttachment>)>((null, null, null));

            return Result.Ok((document.Value, items.Value, files.Value));
        }

        /// <summary>
        /// Plain pass-through to the network manager; its result is returned unchanged.
        /// </summary>
        public async Task<Result<List<StoreDocumentVersion>>> GetStoreDocumentVersions(Guid id)
        {
            return await _networkManager
              .GetStoreDocumentVersions(id)
              .ConfigureAwait(false);
        }

        /// <summary>
        /// Same three-step, stop-at-first-failure flow as GetStoreDocument, but the header and
        /// items come from the given snapshot.
        /// </summary>
        public async Task<Result<(StoreDocumentGet Document, List<StoreDocumentItemFullGet> Items, List<StoreDocumentAttachment> Attachments)>>
            GetStoreDocumentWithSnapshot(Guid id, Guid snapshotId)
        {
            var document = await _networkManager
                .GetStoreDocumentWithSnapshot(id, snapshotId)
                .ConfigureAwait(false);

            if (document.Failure)
                return document
                    .ChangeValue<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<StoreDocumentAttachment>)>((null, null, null));

            var items = await _networkManager
                .GetStoreDocumentItemsWithSnapshot(id, snapshotId)
                .ConfigureAwait(false);

            if (items.Failure)
                return items
                    .ChangeValue<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<StoreDocumentAttachment>)>((null, null, null));

            // Attachments are requested by document id alone, so they are the document's current
            // files, not the files of the snapshot.
            var files = await _networkManager
                .GetStoreDocumentFiles(id)
                .ConfigureAwait(false);

            if (files.Failure)
                return files
                    .ChangeValue<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<StoreDocumentAttachment>)>((null, null, null));

            return Result.Ok((document.Value, items.Value, files.Value));
        }

        /// <summary>
        /// Turns a fetched server document into a local editable copy and saves it. The tuple is
        /// the one GetStoreDocument or GetStoreDocumentWithSnapshot returns, and a failed fetch
        /// yields nulls, which this method rejects.
        /// </summary>
        public StoreDocument EditStoreDocument((StoreDocumentGet Document, List<StoreDocumentItemFullGet> Items, List<StoreDocumentAttachment> Files) storeDocument)
        {
            var (document, items, files) = storeDocument;

            // Only the header and items are checked; a null Files value is copied into
            // AttachedFiles unchanged.
            if (document == null || items == null)
                throw new ArgumentException(nameof(storeDocument));

            // The server's To/From store ids map to Destination/Source, and AppliedOn starts as
            // null. Every item gets the header's id as its StoreDocumentId.
            var result = new StoreDocument
            {
                Comment = document.Comment,
                DestinationStoreId = document.ToStoreId,
                SourceStoreId = document.FromStoreId,
                Id = document.Id,
                Number = document.Number,
                AppliedOn = null,
                Status = document.Status,
                Type = document.DocumentType,
                ItemsList = items.Select(t => new StoreDocumentItem
                {
                    Amount = t.Amount,
                    BaseToUnitRatio = t.BaseToUnitRatio,
                    Id = t.Id,
                    PricePerBaseUnit = t.PricePerBaseUnit,
                    PricePerUnit = t.PricePerUnit,
                    ProductId = t.ProductId,
                    StoreDocumentId = document.Id,
                    Total = t.Total,
                    UnitTitle = t.UnitTitle
                }).ToList(),
                AttachedFiles = files
            };

            // Saving and notifying under the same lock keeps subscribers from seeing events out of
            // order with the repository writes of other edits.
            using (_cacheLock.Lock())
            {
                _storeDocumentRepository
                    .SaveStoreDocument(result, true);

                StoreDocumentChanged
                .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.Created.ForEdit { Document = result });
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Builds a new local-only document with Status Creating and a fresh Guid. It exists only
        /// in the repository until SaveStoreDocument sends it to the server.
        /// </summary>
        public StoreDocument CreateStoreDocument(StoreDocumentType type)
        {
            var result = new StoreDocument
            {
                Status = StoreDocumentStatus.Creating,
            };

            // The store that a new document moves goods from or to follows from its type. For
            // Placement the current department's store is the destination and the source is null;
            // for any other type it is the source and the destination is null.
            result.DestinationStoreId = type == StoreDocumentType.Placement ? (Guid?)_userService.CurrentDepartment.StoreId : null;
            result.Id = Guid.NewGuid();
            result.Type = type;
            result.ItemsList = new List<StoreDocumentItem>();
            result.Number = string.Empty;
            result.AppliedOn = null;
            result.SourceStoreId = type == StoreDocumentType.Placement ? null : (Guid?)_userService.CurrentDepartment.StoreId;

            // Saved with true as its second argument, as in EditStoreDocument; every other save in
            // this class passes false.
            using (_cacheLock.Lock())
            {
                _storeDocumentRepository
                    .SaveStoreDocument(result, true);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.Created.ForNew { Document = result });
            }

            return result;
        }

        #region Local Editing
        /// <summary>
        /// Меняет свойства документа
        /// </summary>
        public void UpdateEditingStoreDocument(StoreDocument storeDocument)
        {
            // Persists the caller's already-modified document and raises PropertiesChanged; the
            // service itself changes no field here.
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            using (_cacheLock.Lock())
            {
                _storeDocumentRepository
                    .SaveStoreDocument(storeDocument, false);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.PropertiesChanged { Document = storeDocument });
            }
        }

        /// <summary>
        /// Adds an item through the repository and reports the position the repository placed it
        /// at.
        /// </summary>
        public void AddItemToEditingStoreDocument(StoreDocument storeDocument, StoreDocumentItem storeDocumentItem)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            if (storeDocumentItem == null)
                throw new ArgumentNullException(nameof(storeDocumentItem));

            using (_cacheLock.Lock())
            {
                // The repository returns a pair of indexes; only the second one, the item's new
                // position, goes into the ItemAdded event.
                var (_, index) = _storeDocumentRepository
                    .SaveStoreDocumentItem(storeDocument, storeDocumentItem);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.ItemAdded { Document = storeDocument, Item = storeDocumentItem, Index = index });
            }
        }

        /// <summary>
        /// The removed item and its former index both come from the repository, so the event
        /// carries the item as it was stored.
        /// </summary>
        public void RemoveItemFromEditingStoreDocument(StoreDocument storeDocument, Guid storeDocumentItemId)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            using (_cacheLock.Lock())
            {
                var (index, item) = _storeDocumentRepository
                    .RemoveStoreDocumentItem(storeDocument, storeDocumentItemId);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.ItemRemoved { Document = storeDocument, Item = item, Index = index });
            }
        }

        /// <summary>
        /// Uses the same repository call as AddItem, so the item is matched and placed by the
        /// repository. Both the old and new index go into the event, which lets a list view move
        /// the row.
        /// </summary>
        public void ReplaceItemInEditingStoreDocument(StoreDocument storeDocument, StoreDocumentItem storeDocumentItem)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            if (storeDocumentItem == null)
                throw new ArgumentNullException(nameof(storeDocumentItem));

            using (_cacheLock.Lock())
            {
                var (oldIndex, newIndex) = _storeDocumentRepository
                    .SaveStoreDocumentItem(storeDocument, storeDocumentItem);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.ItemReplaced { Document = storeDocument, Item = storeDocumentItem, OldIndex = oldIndex, NewIndex = newIndex });
            }
        }
        #endregion

        /// <summary>
        /// Sends the document to the server as not applied, then syncs its attachment changes and
        /// finally drops the local copy. Every failure returns early and leaves the local copy in
        /// the repository with the progress saved so far, so calling again redoes only the steps
        /// still outstanding.
        /// </summary>
        public async Task<Result> SaveStoreDocument(StoreDocument storeDocument)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            //исключаем двойной запуск операций
            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                // Apply false sends the document as saved rather than applied; ApplyStoreDocument
                // uses the same send with true.
                storeDocument.Apply = false;

                var sendResult = await _networkManager
                    .SendStoreDocument(storeDocument)
                    .ConfigureAwait(false);

                if (sendResult.Failure)
                    return sendResult;

                // After the first send the document exists on the server as a draft; if a file
                // step below fails, a later delete takes the Draft path for it.
                if (storeDocument.Status == StoreDocumentStatus.Creating)
                {
                    storeDocument.Status = StoreDocumentStatus.Draft;
                    _storeDocumentRepository
                        .SaveStoreDocument(storeDocument, false);

                    StoreDocumentChanged
                        .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.PropertiesChanged { DocumentId = storeDocument.Id, Document = storeDocument });
                }

                // ToList takes a copy because the loop removes ids from DeletedAttachedFiles, and
                // changing a List while enumerating it throws InvalidOperationException.
                foreach (var deletedAttachId in storeDocument.DeletedAttachedFiles.ToList())
                {
                    var deleteResult = await _networkManager
                        .DeleteStoreDocumentFiles(storeDocument.Id, deletedAttachId);

                    if (deleteResult.Failure)
                        return deleteResult;

                    // Each deletion is dropped from the queue and persisted at once, so after a
                    // failure on the third of five ids, a retry only sends the last three.
                    storeDocument.DeletedAttachedFiles.Remove(deletedAttachId);
                    _storeDocumentRepository
                        .SaveStoreDocument(storeDocument, false);
                }

                // Only attachments still flagged as local are uploaded, one request per file, with
                // the title and path taken from the attachment.
                foreach (var attach in storeDocument.AttachedFiles.Where(t => t.IsLocalFile))
                {
                    var uploadFileResult = await _networkManager
                        .PostStoreDocumentFiles(storeDocument.Id, new[] { (attach.Title, attach.DownloadUrl) });

                    if (uploadFileResult.Failure)
                        return uploadFileResult;

                    // Clearing the flag and persisting right after each upload keeps a retry from
                    // uploading the same file twice.
                    attach.IsLocalFile = false;

                    _storeDocumentRepository
                        .SaveStoreDocument(storeDocument, false);
                }

                //обновляем локальное состояние
                _storeDocumentRepository
                    .RemoveStoreDocument(storeDocument.Id);

                // The event carries only the id because the local document no longer exists in the
                // repository.
                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.RemoteDocumentChanged.EditingCompleted.StatusSaved { DocumentId = storeDocument.Id });

                // The result of the first send is returned; the file steps only decide whether the
                // method gets this far.
                return sendResult;
            }
        }

        /// <summary>
        /// Applies the document on the server. When the document has any attachments or queued
        /// deletions, it is first saved as a draft and its files are synced, because the file
        /// requests need the document to exist on the server. After that a second send with Apply
        /// set to true finishes the job.
        /// </summary>
        public async Task<Result> ApplyStoreDocument(StoreDocument storeDocument)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                // Any attachment counts, including ones already uploaded, so the two-send path
                // runs whenever the list is non-empty, not only when there are pending changes.
                if (storeDocument.DeletedAttachedFiles.Count > 0 || storeDocument.AttachedFiles.Count > 0)
                {
                    storeDocument.Apply = false;

                    var sendResult = await _networkManager
                        .SendStoreDocument(storeDocument)
                        .ConfigureAwait(false);

                    if (sendResult.Failure)
                        return sendResult;

                    // Set to Draft without checking the previous status, unlike SaveStoreDocument,
                    // which only moves Creating to Draft.
                    storeDocument.Status = StoreDocumentStatus.Draft;
                    _storeDocumentRepository
                        .SaveStoreDocument(storeDocument, false);

                    StoreDocumentChanged
                        .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.PropertiesChanged { DocumentId = storeDocument.Id, Document = storeDocument });

                    foreach (var deletedAttachId in storeDocument.DeletedAttachedFiles.ToList())
                    {
                        var deleteResult = await _networkManager
                            .DeleteStoreDocumentFiles(storeDocument.Id, deletedAttachId);

                        if (deleteResult.Failure)
                            return deleteResult;

                        storeDocument.DeletedAttachedFiles.Remove(deletedAttachId);
                        _storeDocumentRepository
                            .SaveStoreDocument(storeDocument, false);
                    }

                    foreach (var attach in storeDocument.AttachedFiles.Where(t => t.IsLocalFile))
                    {
                        var uploadFileResult = await _networkManager
                            .PostStoreDocumentFiles(storeDocument.Id, new[] { (attach.Title, attach.DownloadUrl) });

                        if (uploadFileResult.Failure)
                            return uploadFileResult;

                        attach.IsLocalFile = false;

                        _storeDocumentRepository
                            .SaveStoreDocument(storeDocument, false);
                    }
                }

                // With no attachments at all this is the only send, and it creates and applies the
                // document in one request.
                storeDocument.Apply = true;

                var applyResult = await _networkManager
                        .SendStoreDocument(storeDocument)
                        .ConfigureAwait(false);

                if (applyResult.Failure)
                {
                    // Resetting the flag leaves the local copy as it was before the apply attempt,
                    // still in the repository, so it can be saved or applied again.
                    storeDocument.Apply = false;

                    return applyResult;
                }

                //заканчиваем редактировать локально
                _storeDocumentRepository
                    .RemoveStoreDocument(storeDocument.Id);

                // The local copy is removed before this event, as in SaveStoreDocument, so
                // subscribers should use the id and not look the document up locally.
                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.RemoteDocumentChanged.EditingCompleted.StatusApplied { DocumentId = storeDocument.Id });

                return applyResult;
            }
        }

        /// <summary>
        /// Chooses how to delete based on the local status: a Draft is removed from the server, and
        /// any other status, Creating included, is changed to Deleted on the server with
        /// PutDocumentStatus. In both cases the local copy is removed and StatusDeleted is raised
        /// only when the server call succeeds.
        /// </summary>
        public async Task<Result> DeleteStoreDocument(StoreDocument storeDocument)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            using (await _cacheLock.LockAsync().ConfigureAwait(false))
            {
                //если черновик, удаляем нормально
                if (storeDocument.Status == StoreDocumentStatus.Draft)
                {
                    // The document type is sent together with the id.
                    var deleteResult = await _networkManager
                        .DeleteStoreDocument(storeDocument.Id, storeDocument.Type)
                        .ConfigureAwait(false);

                    if (deleteResult.Failure)
                        return deleteResult;

                    //заканчиваем редактировать локально
                    _storeDocumentRepository
                        .RemoveStoreDocument(storeDocument.Id);

                    StoreDocumentChanged
                            .OnNext(new StoreDocumentChangedArgs.RemoteDocumentChanged.EditingCompleted.StatusDeleted { DocumentId = storeDocument.Id });

                    return deleteResult;
                }
                //иначе ставим статус удаленный
                else
                {
                    // The document is kept on the server and only its status changes, so a
                    // non-draft document stays on record with status Deleted.
                    var deleteResult = await _networkManager
                        .PutDocumentStatus(storeDocument.Id, storeDocument.Type, StoreDocumentStatus.Deleted)
                        .ConfigureAwait(false);

                    if (deleteResult.Failure)
                        return deleteResult;

                    //заканчиваем редактировать локально
                    _storeDocumentRepository
                        .RemoveStoreDocument(storeDocument.Id);

                    StoreDocumentChanged
                            .OnNext(new StoreDocumentChangedArgs.RemoteDocumentChanged.EditingCompleted.StatusDeleted { DocumentId = storeDocument.Id });

                    return deleteResult;
                }
            }
        }

        /// <summary>
        /// The pair is (title, path): Item1 becomes Title and Item2 becomes DownloadUrl. The author
        /// comes from the current user, and the time is DateTime.Now converted with ToUtc.
        /// IsLocalFile true marks the attachment for upload by the next save or apply.
        /// </summary>
        public StoreDocumentAttachment CreateLocalAttachmentInstance((string, string) file)
        {
            return new StoreDocumentAttachment
            {
                AttachedDateTime = _timeConverter.ToUtc(DateTime.Now),
                AuthorAvatarUrl = _userService.User.AvatarUrl,
                AuthorId = _userService.User.Id,
                AuthorName = _userService.User.FullName,
                DownloadUrl = file.Item2,
                Id = Guid.NewGuid(),
                IsLocalFile = true,
                Title = file.Item1,
            };
        }

        /// <summary>
        /// Adds local attachments to the editing copy only; nothing goes to the server until
        /// SaveStoreDocument or ApplyStoreDocument.
        /// </summary>
        public void AttachFilesToEditingStoreDocument(StoreDocument storeDocument, (string, string)[] filePaths)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            // Attachments are built outside the lock; CreateLocalAttachmentInstance takes no lock,
            // so calling it inside would also be safe.
            var newAttachments = filePaths
                .Select(CreateLocalAttachmentInstance)
                .ToList();

            using (_cacheLock.Lock())
            {
                // The union compares attachments by DownloadUrl only, and existing ones come
                // first. For example, existing URLs a and b plus new b and c give a, b, c, where b
                // keeps the old attachment with its Id and IsLocalFile value. The list is replaced
                // by a new instance.
                storeDocument.AttachedFiles = storeDocument.AttachedFiles
                    .Union(newAttachments, new FuncEqualityComparer<StoreDocumentAttachment>((a, b) => a.DownloadUrl == b.DownloadUrl, x => x.DownloadUrl.GetHashCode()))
                    .ToList();

                _storeDocumentRepository
                    .SaveStoreDocument(storeDocument, false);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.PropertiesChanged { Document = storeDocument });
            }
        }

        /// <summary>
        /// Uploads straight to a server document, bypassing the local copy and the lock.
        /// AttachmentsChanged is raised only when the upload succeeds.
        /// </summary>
        public async Task<Result<List<StoreDocumentAttachment>>> AttachFilesToStoreDocument(Guid storeDocumentId, (string, string)[] files)
        {
            var result = await _networkManager
                .PostStoreDocumentFiles(storeDocumentId, files)
                .ConfigureAwait(false);

            if (result.Success)
                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.RemoteDocumentChanged.AttachmentsChanged { DocumentId = storeDocumentId });

            return result;
        }

        /// <summary>
        /// Removes an attachment from the editing copy. An attachment that is already on the server
        /// is also queued in DeletedAttachedFiles, so the next save or apply deletes it there.
        /// </summary>
        public void RemoveFileFromEditingStoreDocument(StoreDocument storeDocument, Guid attachmentId)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            using (_cacheLock.Lock())
            {
                var attach = storeDocument.AttachedFiles
                    .FirstOrDefault(t => t.Id == attachmentId);

                // An unknown id is ignored: nothing is saved and no event is raised.
                if (attach == null)
                    return;

                // A file that exists only locally was never uploaded, so dropping it from the list
                // is enough.
                if (!attach.IsLocalFile)
                    storeDocument.DeletedAttachedFiles.Add(attachmentId);

                // RemoveAll drops every entry with this id, not just the one found above.
                storeDocument.AttachedFiles.RemoveAll(t => t.Id == attachmentId);

                _storeDocumentRepository
                    .SaveStoreDocument(storeDocument, false);

                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.LocalDocumentChanged.PropertiesChanged { Document = storeDocument });
            }
        }

        /// <summary>
        /// Direct server deletion, like AttachFilesToStoreDocument: no local state changes, and the
        /// event is raised only on success.
        /// </summary>
        public async Task<Result> RemoveFileFromStoreDocument(Guid storeDocumentId, Guid attachmentId)
        {
            var result = await _networkManager
                .DeleteStoreDocumentFiles(storeDocumentId, attachmentId)
                .ConfigureAwait(false);

            if (result.Success)
                StoreDocumentChanged
                    .OnNext(new StoreDocumentChangedArgs.RemoteDocumentChanged.AttachmentsChanged { DocumentId = storeDocumentId });

            return result;
        }
    }
}
