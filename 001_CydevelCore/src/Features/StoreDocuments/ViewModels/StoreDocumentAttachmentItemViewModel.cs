/*
 * Shared base for one row in an attachment list: it holds the document service, the attachment
 * record and the action run when the row is tapped, and exposes a bindable name plus progress and
 * error flags. Subclasses decide whether delete is shown, what delete and the error button do and
 * how the size text is built, and they set the flags here, which raise change notifications
 * through Set.
 */
using CSharpVitamins;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using System;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public abstract class StoreDocumentAttachmentItemViewModel : NotifyObject
    {
        protected readonly IStoreDocumentService StoreDocumentService;
        private readonly Action<StoreDocumentAttachment> _clickCommand;
        protected readonly StoreDocumentAttachment Data;

        /// <summary>
        /// All three arguments are required; a null one throws ArgumentNullException before any
        /// field is used.
        /// </summary>
        protected StoreDocumentAttachmentItemViewModel(IStoreDocumentService storeDocumentService, Action<StoreDocumentAttachment> clickCommand, StoreDocumentAttachment data)
        {
            StoreDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _clickCommand = clickCommand ?? throw new ArgumentNullException(nameof(clickCommand));
            Data = data ?? throw new ArgumentNullException(nameof(data));

            // The displayed name starts as the attachment title; later changes go through the
            // setter so the view is notified.
            FileName = Data.Title;
        }

        public abstract bool DeleteButtonVisible { get; }
        public abstract void DeleteCommand();
        public abstract void ErrorButtonClickCommand();
        public abstract string FileSize { get; }

        public bool ProgressVisible
        {
            get => _progressVisible;
            set => Set(ref _progressVisible, value);
        }

        private bool _progressVisible;


        public bool ErrorVisible
        {
            get => _errorVisible;
            set => Set(ref _errorVisible, value);
        }

        private bool _errorVisible;

        public void ClickCommand()
        {
            _clickCommand?.Invoke(Data);
        }

        public string FileName
        {
            get => _fileName;
            set
            {
                Set(ref _fileName, value);
            }
        }

        private string _fileName;
    }
}
