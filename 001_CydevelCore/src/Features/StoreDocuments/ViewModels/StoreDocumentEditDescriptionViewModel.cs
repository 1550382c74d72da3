/*
 * Edits the description fields of the store document that the service holds as its editing copy.
 * Init reads that copy and fills the title, status, date, store rows, comment and attached-files
 * title. Each later user command or department choice changes the copy and hands it back through
 * UpdateEditingStoreDocument. The store pickers use positions in _departments, which lists the
 * user's departments followed by one reserve store entry and is rebuilt on every read. Between
 * StartCommand and StopCommand, LocalDocumentChanged events for the same document replace the copy
 * and refresh the comment and the attachment count.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using System;
using System.Linq;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentEditDescriptionViewModel : NotifyObject
    {
        #region services

        private readonly IStoreDocumentService
        _storeDocumentService;

        private readonly IUserService
        _userService;

        private readonly IPartnerService
        _partnerService;

        #endregion

        #region data

        /// <summary>
        /// This is the editing copy from the service. The commands and the department setters
        /// change it in place and then pass it back to the service, and change events replace it.
        /// </summary>
        private Models.Post.StoreDocument
        _storeDocument;

        #endregion

        #region bindables

        private string _title;
        private string _statusText;
        private Models.StoreDocumentStatus _status;
        private string _comment;

        private bool _fromStoreVisible;
        private bool _toStoreVisible;

        private int _selectedSourceDepartment;
        private int _selectedDestinationDepartment;
        private DateTime? _dateTime;
        private string _attachedFilesTitle;

        #endregion

        #region constants

        private const string
        _getStoreDocumentErrorTag = "_getStoreDocumentErrorTag";

        #endregion

        #region interactions

        public ViewRequest<ToastRequestedArgs>
        ToastRequested { get; }
            = new ViewRequest<ToastRequestedArgs>();

        public ViewRequest
        AttachedFilesDialogRequested
        { get; } = new ViewRequest();

        #endregion

        #region Ctor

        public StoreDocumentEditDescriptionViewModel(
            IStoreDocumentService storeDocumentService,
            IUserService userService,
            IPartnerService partnerService)
        {
            _storeDocumentService
                = storeDocumentService
                ?? throw new ArgumentNullException(nameof(storeDocumentService));

            _userService
                = userService
                ?? throw new ArgumentNullException(nameof(userService));

            _partnerService
                = partnerService
                ?? throw new ArgumentNullException(nameof(partnerService));
        }

        #endregion

        /// <summary>
        /// Must run before StartCommand, because the subscription compares event ids with this
        /// document's id.
        /// </summary>
        public void Init(Guid storeDocumentId)
        {
            _storeDocument
                = _storeDocumentService
                .GetEditingStoreDocument(storeDocumentId);

            // A blank number gives just the type name, otherwise the title is the type name, the
            // number symbol and the number.
            Title = string.IsNullOrWhiteSpace(_storeDocument.Number)
                ? _storeDocument.Type.GetTypeName() ?? ""
                : _storeDocument.Type.GetTypeName()
                + " " + CommonResources.common_number_symbol + _storeDocument.Number;
            Status = _storeDocument.Status;

            // Applied, Deleted and Draft each get their own text, and any other status is shown as
            // "-".
            StatusText
                = _storeDocument.Status is Models.StoreDocumentStatus.Applied
                ? CommonResources.document_applied
                : _storeDocument.Status is Models.StoreDocumentStatus.Deleted
                ? CommonResources.document_deleted
                : _storeDocument.Status is Models.StoreDocumentStatus.Draft
                ? CommonResources.document_draft
                : "-";

            // Starts with no chosen date, so Date shows today's date until DateSelectedCommand
            // sets one.
            DateTime = default(DateTime?);

            FromStoreVisible = _storeDocument.SourceStoreId != null;
            ToStoreVisible = _storeDocument.DestinationStoreId != null;

            // The index of the document's current store in _departments, or -1 when it is not
            // listed, is written to the field directly, so the store id is not overwritten.
            if (FromStoreVisible)
            {
                _selectedSourceDepartment = Array.FindIndex(_departments, x => x.StoreId == _storeDocument.SourceStoreId);
                OnPropertyChanged(nameof(SelectedSourceDepartment));
            }

            if (ToStoreVisible)
            {
                _selectedDestinationDepartment = Array.FindIndex(_departments, x => x.StoreId == _storeDocument.DestinationStoreId);
                OnPropertyChanged(nameof(SelectedDestinationDepartment));
            }

            if (_userService.User.Role == UserRole.Partner
                || _userService.User.Role == UserRole.SeniorSeller)
            {
                var partner = _partnerService.Partner;
                _ = new Outlet()
                {
                    StoreId = partner.ReserveStoreId,
                    Title = CommonResources.stocktake_reserve,
                };
            }

            // A blank comment is shown as empty text rather than a placeholder, so the edit field
            // starts empty.
            Comment
                = string.IsNullOrWhiteSpace(_storeDocument.Comment)
                ? string.Empty
                : _storeDocument.Comment;

            // Shows the attachment count in brackets, so three files give the label followed by
            // (3).
            AttachedFilesTitle = $"{CommonResources.document_attached_files} ({_storeDocument.AttachedFiles.Count})";
        }

        /// <summary>
        /// Handles only LocalDocumentChanged events for this document. The new document replaces
        /// the copy, but only the comment and the attachments title are refreshed, so the title,
        /// status, date and stores keep their values.
        /// </summary>
        public void StartCommand()
        {
            _storeDocumentService
                .StoreDocumentChanged
                .Subscribe(e =>
                {
                    if (_storeDocument.Id != e.DocumentId)
                        return;
                    if (!(e is StoreDocumentChangedArgs.LocalDocumentChanged change))
                        return;

                    _storeDocument = change.Document;
                    Comment
                        = string.IsNullOrWhiteSpace(_storeDocument.Comment)
                        ? string.Empty
                        : _storeDocument.Comment;
                    AttachedFilesTitle = $"{CommonResources.document_attached_files} ({_storeDocument.AttachedFiles.Count})";
                })
                .AttachTo(_startCommandDisposable);
        }

        private readonly Disposable _startCommandDisposable
            = new Disposable();

        public void StopCommand()
        {
            _startCommandDisposable.Dispose();
        }

        /// <summary>
        /// The document is updated and sent to the service first, and the shown date then mirrors
        /// the stored AppliedOn value.
        /// </summary>
        public void DateSelectedCommand(DateTime datetime)
        {
            _storeDocument.AppliedOn = datetime;
            _storeDocumentService
                .UpdateEditingStoreDocument(_storeDocument);
            DateTime = _storeDocument.AppliedOn;
        }

        /// <summary>
        /// Follows the same order as DateSelectedCommand: the document, then the service, then the
        /// bound Comment.
        /// </summary>
        public void CommentEnteredCommand(string comment)
        {
            _storeDocument.Comment = comment;
            _storeDocumentService
                .UpdateEditingStoreDocument(_storeDocument);
            Comment = comment;
        }

        /// <summary>
        /// Only raises the request, and the view opens the attached-files dialog.
        /// </summary>
        public void AttachedFilesClickedCommand()
        {
            AttachedFilesDialogRequested.OnNext();
        }

        public string DateTitle
            => CommonResources.document_applied_date;
        public string FromStoreTitle
            => CommonResources.document_from_store;
        public string ToStoreTitle
            => CommonResources.document_to_store;
        public string CommentTitle
            => CommonResources.document_comment;

        /// <summary>
        /// Each read builds a new array with the user's departments in their order and then one
        /// reserve entry whose store id is the partner's reserve store. With two departments,
        /// indices 0 and 1 are those departments and index 2 is the reserve.
        /// </summary>
        private Outlet[] _departments
        {
            get
            {
                var outlets = _userService.Departments;

                var reserveOutlet = new Outlet[]
                {
                    new Outlet()
                    {
                        StoreId = _partnerService.Partner.ReserveStoreId,
                        Title = CommonResources.stocktake_reserve,
                    }
                };

                return outlets.Concat(reserveOutlet).ToArray();
            }
        }

        /// <summary>
        /// Lists the titles of all entries of _departments, so positions here match positions in
        /// _departments.
        /// </summary>
        public string[] Departments
            => _departments
            .Select(t => t.Title)
            .ToArray();

        /// <summary>
        /// This is an index into _departments, and -1 from Init means the document's store is not
        /// listed.
        /// </summary>
        public int SelectedSourceDepartment
        {
            get => _selectedSourceDepartment;
            set
            {
                if (_selectedSourceDepartment == value)
                {
                    return;
                }

                // The value must lie between 0 and the last index of _departments, because the
                // array is read with it directly.
                _selectedSourceDepartment = value;
                // The index is read against the full _departments array, which Departments
                // lists in the same order.
                _storeDocument.SourceStoreId = _departments[_selectedSourceDepartment].StoreId;
                // Every change is pushed to the service straight away, before the view is
                // notified.
                _storeDocumentService.UpdateEditingStoreDocument(_storeDocument);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Works like SelectedSourceDepartment, but it sets the destination store id.
        /// </summary>
        public int SelectedDestinationDepartment
        {
            get => _selectedDestinationDepartment;
            set
            {
                if (_selectedDestinationDepartment == value)
                {
                    return;
                }

                _selectedDestinationDepartment = value;
                _storeDocument.DestinationStoreId = _departments[_selectedDestinationDepartment].StoreId;
                _storeDocumentService.UpdateEditingStoreDocument(_storeDocument);
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        public Models.StoreDocumentStatus Status
        {
            get => _status;
            set => Set(ref _status, value);
        }

        public string StatusText
        {
            get => _statusText;
            set => Set(ref _statusText, value);
        }

        /// <summary>
        /// Falls back to the current local date when no date has been set.
        /// </summary>
        public string Date
            => DateTime?.ToShortDateString() ?? System.DateTime.Now.ToShortDateString();

        /// <summary>
        /// Also notifies Date, which is derived from this value, and it notifies even when the
        /// value is unchanged.
        /// </summary>
        public DateTime? DateTime
        {
            get => _dateTime;
            set
            {
                _dateTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Date));
            }
        }

        public bool FromStoreVisible
        {
            get => _fromStoreVisible;
            set => Set(ref _fromStoreVisible, value);
        }

        public bool ToStoreVisible
        {
            get => _toStoreVisible;
            set => Set(ref _toStoreVisible, value);
        }

        public string Comment
        {
            get => _comment;
            set => Set(ref _comment, value);
        }

        public string AttachedFilesTitle
        {
            get => _attachedFilesTitle;
            set => Set(ref _attachedFilesTitle, value);
        }
    }
}
