/*
 * Shows a read-only description of one store document. Init records the document id, StartCommand
 * subscribes to the service's change stream and loads the data, and StopCommand disposes that
 * subscription. ReloadData fetches either the live document or, once a version is picked, one of
 * its snapshots, then fetches the version list and fills the bindable properties the view reads.
 * Picking an entry in DocumentVersions stores that snapshot id, raises
 * DocumentVersionSelectedRequest and reloads, so every later reload fetches that snapshot. A
 * failed request shows an explanatory panel, and its button tag leads back into ReloadData through
 * ExplanatoryActionButtonClickCommand.
 */
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentDescriptionViewModel : NotifyObject
    {
        #region services

        private readonly IStoreDocumentService _storeDocumentService;
        private readonly ITimeConverter _timeConverter;

        #endregion

        #region data

        /// <summary>
        /// Set by Init and used both to filter change events and as the key for every load, so Init
        /// must run before StartCommand.
        /// </summary>
        private Guid _storeDocumentId;

        /// <summary>
        /// Null means the live document is loaded. Once a version is chosen it holds that snapshot
        /// id and stays set for all later reloads.
        /// </summary>
        private Guid? _selectedSnapshotId = null;

        #endregion

        #region bindable

        private Maybe<ProgressBarInfo> _progressBar;
        private Maybe<ExplanatoryInfo> _explanatory;

        private string[] _documentVersions;
        /// <summary>
        /// Holds the versions newest first, and DocumentVersions and SelectedDocumentVersion use
        /// the same positions as this array.
        /// </summary>
        private Models.Get.StoreDocumentVersion[] _sortedDocumentVersions;
        private int _selectedDocumentVersion;

        private string _title;
        private string _statusText;
        private Models.StoreDocumentStatus _status;
        private string _date;
        private string _fromStore;
        private string _toStore;
        private string _comment;

        private bool _fromStoreVisible;
        private bool _toStoreVisible;

        private string _attachedFilesTitle;
        private int _attachedFilesCount;

        #endregion

        #region constants

        /// <summary>
        /// Both load-error panels carry this tag, and ExplanatoryActionButtonClickCommand reloads
        /// only when the clicked panel carries it.
        /// </summary>
        private const string _getStoreDocumentErrorTag = "_getStoreDocumentErrorTag";

        #endregion

        #region interactions

        public ViewRequest CloseRequest { get; } = new ViewRequest();

        #endregion

        public ViewRequest<Guid?> DocumentVersionSelectedRequest { get; } = new ViewRequest<Guid?>();

        public ViewRequest OpenAttachmentsDialogRequest { get; } = new ViewRequest();

        public StoreDocumentDescriptionViewModel(
            IStoreDocumentService storeDocumentService, ITimeConverter timeConverter)
        {
            _storeDocumentService
                = storeDocumentService
                ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
        }

        public void Init(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
        }

        public void CreateCommand()
        {
        }

        /// <summary>
        /// Holds the change subscription made in StartCommand so that StopCommand can dispose it.
        /// </summary>
        private readonly Disposable _startCommandDisposable
            = new Disposable();

        /// <summary>
        /// Because this is async void, the caller cannot await the first load, and the subscription
        /// is already live before that load starts.
        /// </summary>
        public async void
        StartCommand()
        {
            _storeDocumentService
                .StoreDocumentChanged
                .Subscribe(async e =>
                {
                    // Ignores events for other documents and any change kind other than
                    // RemoteDocumentChanged.
                    if (_storeDocumentId != e.DocumentId)
                        return;
                    if (!(e is StoreDocumentChangedArgs.RemoteDocumentChanged change))
                        return;

                    // Reloads silently, so a remote change refreshes the data without the
                    // full-screen progress bar.
                    await ReloadData(true)
                    .ConfigureAwait(false);
                })
                .AttachTo(_startCommandDisposable);

            await ReloadData(false)
            .ConfigureAwait(false);
        }

        public void StopCommand()
        {
            _startCommandDisposable.Dispose();
        }

        /// <summary>
        /// Runs the document request and then the version request, and either failure stops the
        /// load with the earlier values still shown. Passing silentMode as true suppresses the
        /// progress bar.
        /// </summary>
        private async Task
        ReloadData(bool silentMode = false)
        {
            // The start and end actions given to Block set and clear the full-screen progress bar,
            // and both are skipped in silent mode.
            using (new Block(
                start: () =>
                {
                    if (!silentMode)
                    {
                        ProgressBar = new ProgressBarInfo(
                            CommonResources.common_loading,
                            ProgressBarInfo.ProgressBarType.FullScreen);
                    }
                },
                end: () =>
                {
                    if (!silentMode)
                    {
                        ProgressBar = null;
                    }
                }))
            {
                Result<(Models.Get.StoreDocumentGet, System.Collections.Generic.List<Models.Get.StoreDocumentItemFullGet>, System.Collections.Generic.List<Models.Attachments.StoreDocumentAttachment>)> getStoreResult;
                // With no version chosen the live document is fetched, otherwise the chosen
                // snapshot of it.
                if (!_selectedSnapshotId.HasValue)
                    getStoreResult
                    = await _storeDocumentService
                        .GetStoreDocument(_storeDocumentId)
                        .ConfigureAwait(false);
                else
                    getStoreResult
                        = await _storeDocumentService
                            .GetStoreDocumentWithSnapshot(_storeDocumentId, _selectedSnapshotId ?? Guid.Empty)
                            .ConfigureAwait(false);

                // On failure the error text goes into the explanatory panel and the version list
                // is not requested.
                if (getStoreResult.Failure)
                {
                    Explanatory
                        = new ExplanatoryInfo(
                            title: CommonResources.request_error,
                            description: getStoreResult.Error,
                            buttonText: CommonResources.common_repeat,
                            tag: _getStoreDocumentErrorTag,
                            explanatoryMessageType: ExplanatoryMessageType.BadConnection);
                    return;
                }

                var getVersionsResult =
                    await _storeDocumentService
                    .GetStoreDocumentVersions(_storeDocumentId)
                    .ConfigureAwait(false);

                if (getVersionsResult.Failure)
                {
                    Explanatory
                        = new ExplanatoryInfo(
                            title: CommonResources.request_error,
                            description: getVersionsResult.Error,
                            buttonText: CommonResources.common_repeat,
                            tag: _getStoreDocumentErrorTag,
                            explanatoryMessageType: ExplanatoryMessageType.BadConnection);
                    return;
                }

                // Both requests succeeded, so any earlier error panel is cleared here.
                Explanatory = null;

                _sortedDocumentVersions
                = getVersionsResult
                .Value
                .OrderByDescending(t => t.EditedDate).ToArray();

                // Each entry reads as the local short date, the short time, " - " and the editor,
                // in the same order as _sortedDocumentVersions.
                DocumentVersions
                = _sortedDocumentVersions
                    .Select(t => t.GetLocalEditDatetime(_timeConverter).ToShortDateString()
                        + " "
                        + t.GetLocalEditDatetime(_timeConverter).ToShortTimeString()
                        + " - "
                        + t.EditedBy)
                    .ToArray();

                // Finds the chosen snapshot's position, or -1 when it is not in the list. If the
                // result differs from the current index and is 0 or more, the setter stores that
                // snapshot id, raises the request and starts another reload.
                SelectedDocumentVersion
                    = Array.IndexOf(
                        _sortedDocumentVersions
                            .Select(t => t.SnapshotId)
                            .ToArray(),
                        _selectedSnapshotId);

                // The item list in the tuple is not used by this view model.
                var (model, _, attachedFiles) = getStoreResult.Value;

                // Builds the type name, the number symbol and then the number, so a document
                // numbered 15 ends in the symbol followed by 15.
                Title
                    = model.DocumentType.GetTypeName()
                    + " " + CommonResources.common_number_symbol + model.Number;

                Status
                    = model.Status;

                // Applied and Deleted get their own text, and every other status is shown as
                // draft.
                StatusText
                    = model.Status == Models.StoreDocumentStatus.Applied
                    ? CommonResources.document_applied
                    : model.Status == Models.StoreDocumentStatus.Deleted
                    ? CommonResources.document_deleted
                    : CommonResources.document_draft;

                Date
                    = model
                    .GetLocalLastEditDatetime(_timeConverter)
                    .ToShortDateString()
                    ?? "";

                // A store row is shown only when the document has that store id.
                FromStoreVisible = model.FromStoreId != null;
                ToStoreVisible = model.ToStoreId != null;

                AttachedFilesCount = attachedFiles.Count;
                AttachedFilesTitle = $"{CommonResources.document_attached_files} ({AttachedFilesCount})";

                // Titles are written only for visible rows, so a hidden row keeps whatever value
                // it had before.
                if (FromStoreVisible)
                {
                    FromStore = model.FromStoreTitle;
                }

                if (ToStoreVisible)
                {
                    ToStore = model.ToStoreTitle;
                }

                // A blank or whitespace comment is shown as "-".
                Comment = string.IsNullOrWhiteSpace(model.Comment) ? "-" : model.Comment;
            }
        }

        public string VersionTitle
            => CommonResources.document_story;

        public string DateTitle
            => CommonResources.document_applied_date;
        public string FromStoreTitle
            => CommonResources.document_from_store;
        public string ToStoreTitle
            => CommonResources.document_to_store;
        public string CommentTitle
            => CommonResources.document_comment;

        public string AttachedFilesTitle
        {
            get => _attachedFilesTitle;
            set => Set(ref _attachedFilesTitle, value);
        }

        public int AttachedFilesCount
        {
            get => _attachedFilesCount;
            set => Set(ref _attachedFilesCount, value);
        }

        public string[] DocumentVersions
        {
            get => _documentVersions;
            set => Set(ref _documentVersions, value);
        }

        /// <summary>
        /// This is an index into _sortedDocumentVersions. The view sets it when a version is
        /// picked, and ReloadData sets it after each load.
        /// </summary>
        public int SelectedDocumentVersion
        {
            get => _selectedDocumentVersion;
            set
            {
                // An unchanged index changes nothing and starts no reload, which keeps ReloadData
                // from starting itself again when the index matches.
                if (_selectedDocumentVersion == value)
                    return;
                _selectedDocumentVersion = value;

                // -1 is no row selected: the document as it is now, nothing to load.
                if (_selectedDocumentVersion < 0)
                {
                    OnPropertyChanged();
                    return;
                }

                // Any value of 0 or more must be a valid index into _sortedDocumentVersions.
                _selectedSnapshotId = _sortedDocumentVersions[_selectedDocumentVersion].SnapshotId;

                // The view receives the snapshot id before the reload starts, and the reload then
                // uses the stored id.
                DocumentVersionSelectedRequest.OnNext(_selectedSnapshotId);

                // This is fire-and-forget, so the setter returns and raises its notification
                // before the reload finishes.
                NeedReloadData();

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

        public string Date
        {
            get => _date;
            set => Set(ref _date, value);
        }

        public string FromStore
        {
            get => _fromStore;
            set => Set(ref _fromStore, value);
        }

        public string ToStore
        {
            get => _toStore;
            set => Set(ref _toStore, value);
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

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }

        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            set => Set(ref _explanatory, value);
        }

        /// <summary>
        /// This async void wrapper lets the property setter start a reload it cannot await, and
        /// that reload shows the progress bar.
        /// </summary>
        private async void NeedReloadData()
        {
            await ReloadData()
            .ConfigureAwait(false);
        }

        /// <summary>
        /// Only the load-error tag triggers a reload, which reruns both requests with the progress
        /// bar shown.
        /// </summary>
        public async void ExplanatoryActionButtonClickCommand(string tag)
        {
            if (tag == _getStoreDocumentErrorTag)
            {
                await ReloadData()
                .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only raises the request, and the view opens the attachments dialog.
        /// </summary>
        public void DocumentAttachmentsClickCommand()
        {
            OpenAttachmentsDialogRequest.OnNext();
        }

        public void AttachmentsDialogClosedCommand()
        {
        }
    }
}
