/*
 * One row in a saved document's attachment list that calls the service itself: a local attachment
 * is uploaded as soon as the row is built, and delete removes it through the service and hands the
 * result to the owning list. Progress is shown during both calls, and a failed upload turns on the
 * error flag, whose button retries.
 */
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using System;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentShowAttachmentItemViewModel : StoreDocumentAttachmentItemViewModel
    {
        /// <summary>
        /// Kept apart from the base Data because a successful upload replaces it with the record
        /// the service returns, so later deletes use that id while the name and click keep the
        /// original.
        /// </summary>
        private StoreDocumentAttachment _data;
        private readonly IStoreDocumentService _storeDocumentService;
        private readonly Action<(StoreDocumentShowAttachmentItemViewModel model, Result result)> _deleteAttachmentHandler;
        private readonly Action<(StoreDocumentShowAttachmentItemViewModel model, Result result, string downloadUrl)> _uploadAttachmentHandler;
        private readonly Guid _storeDocumentId;

        public StoreDocumentShowAttachmentItemViewModel(IStoreDocumentService storeDocumentService, Action<StoreDocumentAttachment> clickCommand, Action<(StoreDocumentShowAttachmentItemViewModel model, Result result)> deleteAttachmentHandler, Action<(StoreDocumentShowAttachmentItemViewModel model, Result result, string downloadUrl)> uploadAttachmentHandler, Guid storeDocumentId, StoreDocumentAttachment data) : base(storeDocumentService, clickCommand, data)
        {
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _deleteAttachmentHandler = deleteAttachmentHandler ?? throw new ArgumentNullException(nameof(deleteAttachmentHandler));
            // May be null, as for rows built from already stored attachments; the delete handler
            // is required.
            _uploadAttachmentHandler = uploadAttachmentHandler;
            _storeDocumentId = storeDocumentId;
            _data = data ?? throw new ArgumentNullException(nameof(data));

            if (data.IsLocalFile)
            {
                UploadFile();
            }
        }

        private async void UploadFile()
        {
            using (new Block(() => { ProgressVisible = true; }, () => { ProgressVisible = false; }))
            {
                var uploadResult = await _storeDocumentService
                    .AttachFilesToStoreDocument(_storeDocumentId, new[] { (_data.Title, _data.DownloadUrl) })
                    .ConfigureAwait(false);

                // The handler hears every outcome, success or not, along with the local path that
                // was sent.
                _uploadAttachmentHandler?.Invoke((this, uploadResult, _data.DownloadUrl));

                if (uploadResult.Success)
                {
                    // One file was sent, so the first returned attachment is taken as this row's
                    // record.
                    _data = uploadResult.Value[0];
                }
                else
                {
                    ErrorVisible = true;
                }
            }
        }

        public override bool DeleteButtonVisible => true;

        public override async void DeleteCommand()
        {
            using (new Block(() => ProgressVisible = true, () => ProgressVisible = false))
            {
                var result = await _storeDocumentService
                    .RemoveFileFromStoreDocument(_storeDocumentId, _data.Id)
                    .ConfigureAwait(false);

                // The row does not remove itself; the owner decides from the result.
                _deleteAttachmentHandler?.Invoke((this, result));
            }
        }

        public override void ErrorButtonClickCommand()
        {
            // Retries with the same record; after a failed upload it still refers to the local
            // file.
            ErrorVisible = false;
            UploadFile();
        }

        public override string FileSize => string.Empty;
    }
}
