/*
 * A view model for the read-only info screen of a stored document, loaded through
 * IStoreDocumentService.GetStoreDocument by the id given to InitCommand. StartCommand subscribes
 * to change events and then loads. A remote change for the same id triggers a silent reload
 * without the progress bar. A failed load shows an Explanatory panel whose action tag leads back
 * to ReloadData. EditDocumentCommand removes every existing editing copy, creates a new one from
 * the loaded data, and asks the view to open the edit dialog with that copy's id.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Nito.AsyncEx;
using CommonResources = Cydevel.Core.Resources.Strings.CommonResources;
using Cydevel.Core.Features.StoreDocuments.Models.Attachments;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.PriceList;

#endregion

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentInfoTabHubViewModel : NotifyObject
    {
        #region dependency injection

        /// <summary>
        /// Throws ArgumentNullException on any null dependency.
        /// </summary>
        public StoreDocumentInfoTabHubViewModel(
            IStoreDocumentService storeDocumentService,
            ISynchronizationTimeRepository synchronizationTimeRepository,
            TenantContext tenantContext)
        {
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _synchronizationTimeRepository = synchronizationTimeRepository ?? throw new ArgumentNullException(nameof(synchronizationTimeRepository));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        private readonly IStoreDocumentService _storeDocumentService;
        private readonly TenantContext _tenantContext;
        private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;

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

        public ViewRequest<Guid> EditDocumentDialogRequested { get; } = new ViewRequest<Guid>();
        public ViewRequest CloseRequested { get; } = new ViewRequest();

        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();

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

        public bool EditDocumentButtonVisible
        {
            get => _editDocumentButtonVisible;
            private set => Set(ref _editDocumentButtonVisible, value);
        }

        public string TotalTitle => CommonResources.common_total + ":";

        public string EditButtonTitle
        {
            get => _editButtonTitle;
            private set => Set(ref _editButtonTitle, value);
        }

        #endregion


        #region locals

        private Guid _storeDocumentId;

        private bool _inactive;
        private string _totalAmount;
        private string _totalMoney;
        private Maybe<ExplanatoryInfo> _explanatory;
        private Maybe<ProgressBarInfo> _progressBar;
        private string _title;
        private string _editButtonTitle;
        private bool _editDocumentButtonVisible;
        /// <summary>
        /// Null until the first successful load. A later failed load leaves the previous value in
        /// place, so EditDocumentCommand can still act on older data.
        /// </summary>
        private (StoreDocumentGet StoreDocumentGet, List<StoreDocumentItemFullGet> StoreDocumentItems, List<StoreDocumentAttachment> StoreDocumentAttachments)? _storeDocument;

        /// <summary>
        /// Attached to the Explanatory panel on load failure. ExplanatoryActionButtonClickCommand
        /// reloads when it sees this tag.
        /// </summary>
        private const string _documentResultErrorTag = nameof(_documentResultErrorTag);

        private readonly Disposable _startCommandDisposable = new Disposable();
        #endregion


        #region public Commands

        /// <summary>
        /// Hides the edit button until ReloadData has checked the status.
        /// </summary>
        public void InitCommand(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
            EditDocumentButtonVisible = false;
        }

        public void CreateCommand()
        {
        }

        /// <summary>
        /// The subscription is made before the first load, so a remote change that arrives during
        /// that load starts a second, silent reload. Only RemoteDocumentChanged events for this id
        /// are handled; local changes are ignored here.
        /// </summary>
        public async void StartCommand()
        {
            _storeDocumentService.StoreDocumentChanged.Subscribe(async e =>
            {
                if (_storeDocumentId != e.DocumentId)
                    return;

                switch (e)
                {
                    case StoreDocumentChangedArgs.RemoteDocumentChanged _:
                        await ReloadData(silentMode: true).ConfigureAwait(false);
                        break;
                }

            }).AttachTo(_startCommandDisposable);

            await ReloadData().ConfigureAwait(false);
        }

        public void StopCommand()
        {
            _startCommandDisposable.Dispose();
        }

        /// <summary>
        /// silentMode only suppresses the progress bar. A failure still replaces the screen content
        /// with the Explanatory panel, and a success clears it.
        /// </summary>
        private async Task ReloadData(bool silentMode = false)
        {
            using (new Block(
                () => {if (!silentMode) ProgressBar = new ProgressBarInfo(CommonResources.common_loading);},
                () => {if (!silentMode) ProgressBar = Maybe<ProgressBarInfo>.Empty; }))
            {
                var result = await _storeDocumentService
                    .GetStoreDocument(_storeDocumentId)
                    .ConfigureAwait(false);

                if (result.Failure)
                {
                    Explanatory = new ExplanatoryInfo(
                        CommonResources.request_error,
                        result.Error,
                        CommonResources.common_repeat, null,
                        _documentResultErrorTag,
                        ExplanatoryMessageType.BadConnection);

                    return;
                }

                Explanatory = Maybe<ExplanatoryInfo>.Empty;

                _storeDocument = result.Value;

                TotalAmount = _storeDocument.Value.StoreDocumentItems.Count.ToString();
                TotalMoney = ValuesConverter.GetFormatPriceWithCurrency(_storeDocument.Value.StoreDocumentItems.Sum(t => t.Total), _tenantContext.Tenant.GetCurrencySymbol());
                // Built as the type name, a space, the number symbol and the number. For example,
                // type name T and number 42 give "T " followed by the symbol and "42".
                Title = _storeDocument.Value.StoreDocumentGet.DocumentType.GetTypeName() + " " + CommonResources.common_number_symbol + _storeDocument.Value.StoreDocumentGet.Number;
                // A Deleted document offers restore and any other status offers edit, but the
                // button is visible only for Draft, so a Deleted document's restore title is set
                // while the button stays hidden.
                EditButtonTitle = _storeDocument.Value.StoreDocumentGet.Status == StoreDocumentStatus.Deleted ? CommonResources.common_restore : CommonResources.document_edit;
                EditDocumentButtonVisible = _storeDocument.Value.StoreDocumentGet.Status == StoreDocumentStatus.Draft;
            }
        }

        public async void ExplanatoryActionButtonClickCommand(string tag)
        {
            switch (tag)
            {
                case _documentResultErrorTag:
                    await ReloadData().ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Does nothing before a successful load. When the local base is empty, a toast is shown
        /// instead of editing.
        /// </summary>
        public async void EditDocumentCommand()
        {
            if (!_storeDocument.HasValue)
                return;
            
            if (_synchronizationTimeRepository.IsLocalBaseEmpty())
            {
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.explanatory_empty_base_title));
                return;
            }
            
            // Every existing editing copy is deleted, not only those for this id, so the new
            // editing copy is the only one the service holds. A null list skips the deletion.
            var allEditingDocuments = await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false);
            if (allEditingDocuments != null)
            {
                foreach (var doc in allEditingDocuments)
                {
                    _storeDocumentService.DeleteEditingStoreDocument(doc);
                }
            }
            
            // The id of the new editing copy, not _storeDocumentId, is passed to the edit dialog.
            var editingDocument = _storeDocumentService.EditStoreDocument(_storeDocument.Value);
            EditDocumentDialogRequested.OnNext(editingDocument.Id);
        }

        public void BackPressedCommand()
        {
            CloseRequested.OnNext();
        }

        /// <summary>
        /// Clears Inactive when the edit dialog closes.
        /// </summary>
        public void EditDocumentDialogClosed()
        {
            Inactive = false;
        }
        #endregion
    }
}
