/*
 * Backs the attached-files screen of a saved document: StartCommand fetches the document from the
 * service and fills the list with rows for its attachments, showing a full-screen loader meanwhile
 * and a retryable error panel on failure. Newly picked files become rows that upload themselves,
 * and deletes report back here so the list can be rebuilt without the row or a toast shown. Every
 * change replaces the wrapped list with a new snapshot under a lock on AttachmentsWrapper, since
 * row callbacks can arrive after awaits that continue off the calling context.
 */
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using System;
using System.Linq;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentShowAttachedFilesViewModel : StoreDocumentAttachedFilesViewModel
    {
        private Guid _storeDocumentId;

        public StoreDocumentShowAttachedFilesViewModel(IStoreDocumentService storeDocumentService, IAppFileSystemService appFileSystemService, IAppDeviceService appDeviceService) : base(storeDocumentService, appFileSystemService, appDeviceService)
        {
        }

        public override void Init(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
        }

        public override bool SelectFilesBlockVisible => true;

        public override void SelectFilesResultCommand((string fileName, string filePath)[] files)
        {
            lock (AttachmentsWrapper)
            {
                // Creating a row for a local attachment starts its upload; the chain is lazy, so
                // this happens at ToList inside the lock.
                var mappedFiles = files.Select(t => StoreDocumentService.CreateLocalAttachmentInstance(t))
                    .Select<StoreDocumentAttachment, StoreDocumentShowAttachmentItemViewModel>(t => new StoreDocumentShowAttachmentItemViewModel(StoreDocumentService,
                        x =>
                        {
                            OpenFileRequest?.OnNext(x);
                        }, DeleteItemHandler, (x) =>
                        {
                            // Only a successful upload releases the picked file's path.
                            if (x.result.Success)
                                WorkingWithExternalFileCompletedRequest.OnNext(x.downloadUrl);
                        }, _storeDocumentId, t));

                // New rows come first, followed by the rows already shown; the combined list is
                // captured once and returned by the proxy.
                var all = mappedFiles.Concat<StoreDocumentAttachmentItemViewModel>(AttachmentsWrapper).ToList();

                AttachmentsWrapper.SetWrappedList(new ListDataProxy<StoreDocumentAttachmentItemViewModel>(() => all));
            }
        }

        /// <summary>
        /// Success removes exactly that row instance from the current snapshot; failure keeps the
        /// row and shows the error as a toast.
        /// </summary>
        private void DeleteItemHandler((StoreDocumentShowAttachmentItemViewModel model, Result result) x)
        {
            if (x.result.Success)
            {
                lock (AttachmentsWrapper)
                {
                    var remainingItems = AttachmentsWrapper.Where(t => t != x.model).ToList();

                    AttachmentsWrapper.SetWrappedList(new ListDataProxy<StoreDocumentAttachmentItemViewModel>(() => remainingItems));
                }
            }
            else
            {
                ToastRequest.OnNext(new ToastRequestedArgs(x.result.Error));
            }
        }

        public override void StartCommand()
        {
            LoadAttachments();
        }


        private readonly Disposable _startDisposable = new Disposable();

        private async void LoadAttachments()
        {
            using (new Block(() =>
            {
                ProgressBar = new ProgressBarInfo(CommonResources.common_loading, ProgressBarInfo.ProgressBarType.FullScreen, null);
            },
            () =>
            {
                ProgressBar = null;
            }))
            {
                // ConfigureAwait(false) means the code below may run on another thread, hence the
                // lock when swapping the list.
                var storeDocumentResult = await StoreDocumentService.GetStoreDocument(_storeDocumentId).ConfigureAwait(false);

                if (storeDocumentResult.Failure)
                {
                    // The tag lets ExplanatoryButtonClickedCommand recognise the retry button and
                    // call this method again.
                    Explanatory = new ExplanatoryInfo(CommonResources.request_error,
                        storeDocumentResult.Error,
                        CommonResources.common_repeat, null, _getAttachmentsErrorTag,
                        ExplanatoryMessageType.BadConnection);

                    return;
                }

                Explanatory = null;

                lock (AttachmentsWrapper)
                {
                    // Item3 of the result holds the attachments; these rows get no upload handler.
                    var items = storeDocumentResult.Value.Item3.Select(t =>
                            new StoreDocumentShowAttachmentItemViewModel(StoreDocumentService, x =>

                            {
                                OpenFileRequest?.OnNext(x);
                            }, DeleteItemHandler, null, _storeDocumentId, t))
                        .ToList();

                    var listDataProxy = new ListDataProxy<StoreDocumentShowAttachmentItemViewModel>(() => items);

                    AttachmentsWrapper.SetWrappedList(listDataProxy);
                }
            }
        }

        public override void ExplanatoryButtonClickedCommand(string tag)
        {
            // Other tags are ignored.
            if (tag == _getAttachmentsErrorTag)
            {
                LoadAttachments();
            }
        }

        public override void StopCommand()
        {
            _startDisposable.Dispose();
        }
    }
}
