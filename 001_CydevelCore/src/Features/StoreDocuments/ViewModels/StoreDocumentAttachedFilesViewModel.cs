/*
 * Abstract base for the screens that list and add files attached to a store document. It holds the
 * shared services, the attachment list and the progress and explanatory state, and exposes
 * ViewRequest signals that the view reacts to: open a file picker, open a file, show a toast,
 * close, and report that an external file operation has finished. Loading, starting, stopping and
 * handling picked files are left to subclasses. The view reports the picker result back through
 * SelectFilesResultCommand.
 */
using MimeKit;
using System;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public abstract class StoreDocumentAttachedFilesViewModel : NotifyObject
    {
        private readonly IAppDeviceService _appDeviceService;
        private Maybe<ExplanatoryInfo> _explanatory;
        private Maybe<ProgressBarInfo> _progressBar;
        /// <summary>
        /// Its value is its own name, through nameof. It is protected so that subclasses can use it
        /// as a tag, such as the one passed to ExplanatoryButtonClickedCommand.
        /// </summary>
        protected const string _getAttachmentsErrorTag = nameof(_getAttachmentsErrorTag);

        public ViewRequest<string> WorkingWithExternalFileCompletedRequest { get; } = new ViewRequest<string>();
        public ViewRequest OpenFileSelectionRequest { get; } = new ViewRequest();
        public ViewRequest CloseRequest { get; } = new ViewRequest();
        public ViewRequest<StoreDocumentAttachment> OpenFileRequest { get; } = new ViewRequest<StoreDocumentAttachment>();
        public ViewRequest<ToastRequestedArgs> ToastRequest { get; } = new ViewRequest<ToastRequestedArgs>();

        protected StoreDocumentAttachedFilesViewModel(IStoreDocumentService storeDocumentService,
            IAppFileSystemService appFileSystemService,
            IAppDeviceService appDeviceService)
        {
            StoreDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            AppFileSystemService = appFileSystemService ?? throw new ArgumentNullException(nameof(appFileSystemService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
        }

        /// <summary>
        /// Subclasses fill this wrapper. The view reads the same object through the read-only
        /// Attachments property.
        /// </summary>
        protected readonly ListDataWrapper<StoreDocumentAttachmentItemViewModel> AttachmentsWrapper =
            new ListDataWrapper<StoreDocumentAttachmentItemViewModel>();
        /// <summary>
        /// Unlike the other services, this one is publicly settable after construction, so the null
        /// check in the constructor does not hold for later assignments.
        /// </summary>
        public IAppFileSystemService AppFileSystemService { get; set; }
        public IListData<StoreDocumentAttachmentItemViewModel> Attachments => AttachmentsWrapper;

        public abstract void Init(Guid storeDocumentId);

        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        public abstract bool SelectFilesBlockVisible {get; }

        /// <summary>
        /// Each entry pairs a display name with a path. What is done with the files is left to the
        /// subclass.
        /// </summary>
        public abstract void SelectFilesResultCommand((string fileName, string filePath)[] files);

        /// <summary>
        /// This only asks the view to show the picker. The chosen files come back through
        /// SelectFilesResultCommand.
        /// </summary>
        public void SelectFilesCommand()
        {
            OpenFileSelectionRequest.OnNext();
        }

        protected readonly IStoreDocumentService StoreDocumentService;

        public abstract void StartCommand();

        public abstract void StopCommand();

        public void CloseCommand()
        {
            CloseRequest.OnNext();
        }

        /// <summary>
        /// Setting this through Set raises a change notification.
        /// </summary>
        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => this.Set(ref _progressBar, value);
        }

        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            set => this.Set(ref _explanatory, value);
        }

        public abstract void ExplanatoryButtonClickedCommand(string tag);

        public string Title => CommonResources.document_attached_files;
        public string Description => $"{CommonResources.document_attachments_description}:";
        /// <summary>
        /// The label is uppercased at every read.
        /// </summary>
        public string AddFilesButtonTitle => CommonResources.document_attach_select_files.ToUpper();
    }
}
