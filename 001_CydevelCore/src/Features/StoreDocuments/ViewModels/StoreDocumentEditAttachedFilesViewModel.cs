/*
 * Backs the attached-files screen while a document is being edited locally: Init records the
 * document id, StartCommand loads the editing copy and binds the list to its attachments, and
 * StopCommand drops the change subscription. Picked files are copied into the cache folder and
 * handed to the service as attachments of the editing copy. The service's change stream then
 * carries the new document state back to this model and to its list.
 */
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using System;
using System.IO;
using System.Linq;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentEditAttachedFilesViewModel : StoreDocumentAttachedFilesViewModel
    {
        private Guid _storeDocumentId;

        public StoreDocumentEditAttachedFilesViewModel(IStoreDocumentService storeDocumentService, IAppFileSystemService appFileSystemService, IAppDeviceService appDeviceService) : base(storeDocumentService, appFileSystemService, appDeviceService)
        {
        }

        public override void Init(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
        }

        public override bool SelectFilesBlockVisible => true;

        public override void SelectFilesResultCommand((string fileName, string filePath)[] files)
        {
            // ToArray runs every copy before the service call, so each file is already in the
            // cache under a fresh ShortGuid name; a failing copy throws before anything is
            // attached.
            StoreDocumentService.AttachFilesToEditingStoreDocument(_storeDocument, files.Select(x =>
            {
                var newPath = Path.Combine(AppFileSystemService.CacheFolder.FullName, CSharpVitamins.ShortGuid.NewGuid());
                File.Copy(x.filePath, newPath);
                // Reports the caller's original path as no longer needed once its copy exists.
                WorkingWithExternalFileCompletedRequest.OnNext(x.filePath);
                return (x.fileName, newPath);
            }).ToArray());
        }

        private StoreDocument _storeDocument;

        private readonly Disposable _startDisposable = new Disposable();

        public override void StartCommand()
        {
            // Subscribing before the first read keeps _storeDocument on the latest local version;
            // changes for other ids or of other kinds are ignored.
            StoreDocumentService.StoreDocumentChanged.Subscribe(e =>
                {
                    if (e.DocumentId == _storeDocumentId && e is StoreDocumentChangedArgs.LocalDocumentChanged local)
                    {
                        _storeDocument = local.Document;
                    }
                })
                .AttachTo(_startDisposable);

            _storeDocument = StoreDocumentService.GetEditingStoreDocument(_storeDocumentId);

            lock (AttachmentsWrapper)
            {
                // The factory reads _storeDocument each time it is invoked, and each row gets a
                // getter rather than the document itself, so deletes act on the newest copy.
                var listDataProxy = new ListDataProxy<StoreDocumentEditAttachmentItemViewModel>(() => _storeDocument.AttachedFiles.Select(t =>
                        new StoreDocumentEditAttachmentItemViewModel(StoreDocumentService, x =>
                        {
                            OpenFileRequest?.OnNext(x);
                        }, t, () => _storeDocument))
                    .ToList(), StoreDocumentService.StoreDocumentChanged);

                AttachmentsWrapper.SetWrappedList(listDataProxy);
            }
        }

        public override void ExplanatoryButtonClickedCommand(string tag)
        {
        }

        public override void StopCommand()
        {
            _startDisposable.Dispose();
        }
    }
}
