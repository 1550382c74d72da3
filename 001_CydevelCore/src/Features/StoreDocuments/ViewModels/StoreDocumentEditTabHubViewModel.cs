/*
 * A view model for the edit screen of a store document. It works on the editing copy that
 * IStoreDocumentService holds under _storeDocumentId. InitCommand must run first to set that id.
 * CreateCommand then fills the totals, title and button states, and StartCommand subscribes to
 * document change events until StopCommand disposes the subscription. The delete, apply and save
 * commands each send the current editing copy to the service. On failure they raise a confirm
 * dialog tagged with the action, and ConfirmDialogResultCommand uses that tag to rerun the action
 * when the user answers Ok.
 */
#region

using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using CommonResources = Cydevel.Core.Resources.Strings.CommonResources;
using System;
using System.Linq;
#endregion

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentEditTabHubViewModel : NotifyObject
    {
        #region dependency injection

        /// <summary>
        /// Throws ArgumentNullException on any null dependency, so the members can use the fields
        /// without null checks.
        /// </summary>
        public StoreDocumentEditTabHubViewModel(
            IStoreDocumentService storeDocumentService,
            IAppDeviceService appDeviceService,
            TenantContext tenantContext)
        {
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        private readonly IStoreDocumentService _storeDocumentService;
        private readonly IAppDeviceService _appDeviceService;
        private readonly TenantContext _tenantContext;

        #endregion


        #region properties

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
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

        public ViewRequest CloseRequested { get; } = new ViewRequest();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        public string TotalAmount
        {
            get => _totalAmount;
            private set => Set(ref _totalAmount, value);
        }

        public string TotalMoney
        {
            get => _totalMoney;
            private set => Set(ref _totalMoney, value);
        }

        public string Title
        {
            get => _title;
            private set => Set(ref _title, value);
        }

        /// <summary>
        /// Read from the device service on every access. No change notification is raised for it
        /// here, so bindings only see the value current when they read it.
        /// </summary>
        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;


        public bool DeleteButtonVisible
        {
            get => _deleteButtonVisible;
            private set => Set(ref _deleteButtonVisible, value);
        }


        public bool SaveButtonVisible
        {
            get => _saveButtonVisible;
            private set => Set(ref _saveButtonVisible, value);
        }

        public string ApplyButtonText
        {
            get => _applyButtonText;
            private set => Set(ref _applyButtonText, value);
        }

        public string TotalTitle => CommonResources.common_total + ":";
        public string DeleteButtonText => CommonResources.document_button_delete.ToUpper();
        public string SaveButtonText => CommonResources.document_button_save.ToUpper();

        #endregion


        #region locals

        /// <summary>
        /// Set only by InitCommand. Every load and every service call uses it to find the editing
        /// copy, and change events for any other document id are ignored.
        /// </summary>
        private Guid _storeDocumentId;

        private bool _inactive;
        private string _totalAmount;
        private string _totalMoney;
        private Maybe<ExplanatoryInfo> _explanatory;
        private Maybe<ProgressBarInfo> _progressBar;
        private string _title;
        /// <summary>
        /// A cached copy replaced by ReloadData and by local change events. The button commands do
        /// not read it; they fetch a fresh editing copy from the service instead.
        /// </summary>
        private StoreDocument _storeDocument;
        private bool _deleteButtonVisible;
        private bool _saveButtonVisible;
        private string _applyButtonText;

        /// <summary>
        /// Each tag constant equals its own name. The tag travels with the confirm dialog and comes
        /// back in ConfirmDialogResultCommand to choose the retry. _documentNoItemsErrorTag has no
        /// case there, so any answer to that dialog only dismisses it.
        /// </summary>
        private const string _documentDeleteErrorTag = nameof(_documentDeleteErrorTag);
        private const string _documentApplyErrorTag = nameof(_documentApplyErrorTag);
        private const string _documentSaveErrorTag = nameof(_documentSaveErrorTag);
        private const string _documentNoItemsErrorTag = nameof(_documentNoItemsErrorTag);

        /// <summary>
        /// Collects the change event subscription made in StartCommand so that StopCommand can
        /// release it in one call.
        /// </summary>
        private readonly Disposable _startCommandDisposable = new Disposable();

        #endregion


        #region public Commands

        public void InitCommand(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
        }

        public void CreateCommand()
        {
            ReloadData();
        }

        /// <summary>
        /// Call after InitCommand, because the filter compares each event's DocumentId with
        /// _storeDocumentId.
        /// </summary>
        public void StartCommand()
        {
            _storeDocumentService.StoreDocumentChanged.Subscribe(e =>
            {
                if (_storeDocumentId != e.DocumentId)
                    return;

                // A local change carries the document itself, so the cache is updated before the
                // switch, even for a cancel that then closes the view.
                if (e is StoreDocumentChangedArgs.LocalDocumentChanged localChange)
                    _storeDocument = localChange.Document;

                switch (e)
                {
                    // Local editing cancelled or remote editing completed both end this editing
                    // session, so the view is asked to close instead of reloading a copy that is
                    // no longer being edited.
                    case StoreDocumentChangedArgs.LocalDocumentChanged.EditingCanceled _:
                    case StoreDocumentChangedArgs.RemoteDocumentChanged.EditingCompleted _:
                        CloseRequested.OnNext();
                        break;
                    // Every other change for this id reloads from the service, so the totals and
                    // buttons follow the latest editing copy.
                    default:
                        ReloadData();
                        break;
                }
            }).AttachTo(_startCommandDisposable);
        }

        public void StopCommand()
        {
            _startCommandDisposable.Dispose();
        }

        /// <summary>
        /// GetEditingStoreDocument is not null-checked here, so an editing copy must exist for
        /// _storeDocumentId. TotalAmount is the number of lines, not a sum of quantities. For
        /// example, lines with totals 10, 20.5 and 5 give TotalAmount "3" and TotalMoney 35.5
        /// formatted with the tenant's currency symbol.
        /// </summary>
        private void ReloadData()
        {
            _storeDocument = _storeDocumentService.GetEditingStoreDocument(_storeDocumentId);
            TotalAmount = _storeDocument.ItemsList.Count.ToString();
            TotalMoney = ValuesConverter.GetFormatPriceWithCurrency(_storeDocument.ItemsList.Sum(t => t.Total), _tenantContext.Tenant.GetCurrencySymbol());
            // A null type name becomes an empty title.
            Title = _storeDocument.Type.GetTypeName() ?? "";

            // Delete is hidden only while the status is Creating. Save is hidden only once it is
            // Applied. When Applied, the apply button shows common_apply as it is; otherwise it
            // shows document_button_apply in upper case.
            DeleteButtonVisible = _storeDocument.Status != StoreDocumentStatus.Creating;
            SaveButtonVisible = _storeDocument.Status != StoreDocumentStatus.Applied;
            ApplyButtonText = (_storeDocument.Status == StoreDocumentStatus.Applied)
                ? CommonResources.common_apply
                : CommonResources.document_button_apply.ToUpper();
        }

        public void ExplanatoryActionButtonClickCommand(string tag)
        {
        }


        /// <summary>
        /// async void, so callers cannot await it and an exception thrown after the await cannot
        /// reach them. The first lambda shows a loading ProgressBar and the second clears it, and
        /// the using scope brackets the service call with them. Unlike apply and save, delete runs
        /// even when the document has no lines.
        /// </summary>
        public async void DeleteButtonClickedCommand()
        {
            using (new Block(
                () => ProgressBar = new ProgressBarInfo(CommonResources.common_loading),
                () => ProgressBar = Maybe<ProgressBarInfo>.Empty))
            {
                // ConfigureAwait(false) lets the rest of the method run off the caller's
                // synchronization context, so the dialog and close requests below may be raised
                // from a pool thread.
                var result = await _storeDocumentService
                    .DeleteStoreDocument(_storeDocumentService.GetEditingStoreDocument(_storeDocumentId))
                    .ConfigureAwait(false);

                if (result.Failure)
                {
                    // The result's error text becomes the message, with repeat and cancel buttons.
                    // A retry comes back through ConfirmDialogResultCommand under the delete tag.
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                        _documentDeleteErrorTag,
                        result.Error,
                        null,
                        CommonResources.common_repeat,
                        CommonResources.common_cancel,
                        cancelable: true));
                    return;
                }

                CloseRequested.OnNext();
            }
        }

        /// <summary>
        /// Empty documents are refused before any service call: the dialog has no button texts and
        /// a tag that ConfirmDialogResultCommand does not handle, so nothing is retried.
        /// </summary>
        public async void ApplyButtonClickedCommand()
        {
            if (_storeDocumentService.GetEditingStoreDocument(_storeDocumentId).ItemsList.Count == 0)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                    _documentNoItemsErrorTag,
                    CommonResources.document_no_items_error,
                    null,
                    null,
                    null,
                    cancelable: true));

                return;
            }

            using (new Block(
                () => ProgressBar = new ProgressBarInfo(CommonResources.common_loading),
                () => ProgressBar = Maybe<ProgressBarInfo>.Empty))
            {
                var result = await _storeDocumentService
                    .ApplyStoreDocument(_storeDocumentService.GetEditingStoreDocument(_storeDocumentId))
                    .ConfigureAwait(false);

                if (result.Failure)
                {
                    // Same retry flow as delete, under the apply tag, so Ok on this dialog reruns
                    // ApplyButtonClickedCommand with a fresh editing copy and the item count check
                    // again.
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                        _documentApplyErrorTag,
                        result.Error,
                        null,
                        CommonResources.common_repeat,
                        CommonResources.common_cancel,
                        cancelable: true));

                    return;
                }

                CloseRequested.OnNext();
            }
        }

        /// <summary>
        /// Same structure as apply: an empty document is refused first, then the editing copy is
        /// sent to SaveStoreDocument under the progress bar.
        /// </summary>
        public async void SaveButtonClickedCommand()
        {
            if (_storeDocumentService.GetEditingStoreDocument(_storeDocumentId).ItemsList.Count == 0)
            {
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                    _documentNoItemsErrorTag,
                    CommonResources.document_no_items_error,
                    null,
                    null,
                    null,
                    cancelable: true));

                return;
            }

            using (new Block(
                () => ProgressBar = new ProgressBarInfo(CommonResources.common_loading),
                () => ProgressBar = Maybe<ProgressBarInfo>.Empty))
            {
                var result = await _storeDocumentService
                    .SaveStoreDocument(_storeDocumentService.GetEditingStoreDocument(_storeDocumentId))
                    .ConfigureAwait(false);

                if (result.Failure)
                {
                    ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(
                        _documentSaveErrorTag,
                        result.Error,
                        null,
                        CommonResources.common_repeat,
                        CommonResources.common_cancel,
                        cancelable: true));

                    return;
                }

                CloseRequested.OnNext();
            }
        }

        public void BackPressedCommand()
        {
            CloseRequested.OnNext();
        }

        /// <summary>
        /// Only an Ok answer on one of the three error tags starts a retry. Any other tag or button
        /// falls through with no action. Each retry is fire-and-forget because the commands are
        /// async void.
        /// </summary>
        public void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button)
        {
            switch (tag)
            {
                case _documentApplyErrorTag when button == ConfirmDialogButton.Ok:
                    ApplyButtonClickedCommand();
                    break;

                case _documentDeleteErrorTag when button == ConfirmDialogButton.Ok:
                    DeleteButtonClickedCommand();
                    break;
                
                case _documentSaveErrorTag when button == ConfirmDialogButton.Ok:
                    SaveButtonClickedCommand();
                    break;
            }
        }

        #endregion
    }
}
