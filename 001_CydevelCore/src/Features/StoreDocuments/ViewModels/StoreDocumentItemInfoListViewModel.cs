/*
 * Loads one store document's item list for display, either in its current state or as of a chosen
 * snapshot, and stamps each item with the current tenant. Init stores the document id.
 * StartCommand, SnapshotChangedCommand and the explanatory-button retry all go through ReloadData.
 * While ReloadData runs, a full-screen progress bar is shown. A failed request publishes an
 * ExplanatoryInfo tagged so that its action button triggers the same reload again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentItemInfoListViewModel : NotifyObject
    {
        private readonly IStoreDocumentService _storeDocumentService;
        private readonly TenantContext _tenantContext;
        
        /// <summary>
        /// Starts as a wrapper around no list, so StoreDocumentItems is never null before the first
        /// load; later loads swap only the inner list.
        /// </summary>
        private ListDataWrapper<StoreDocumentItemFullGet> _storeDocumentItems = new ListDataWrapper<StoreDocumentItemFullGet>(null);
        
        /// <summary>
        /// Null means the live document; a value selects the snapshot version on the next reload.
        /// </summary>
        private Guid? _selectedSnapshotId;

        private Guid _storeDocumentId;

        private Maybe<ExplanatoryInfo> _explanatory;

        private Maybe<ProgressBarInfo> _progressBar;
        
        /// <summary>
        /// The constant's value is its own name; it marks the load-error message so the
        /// action-button handler can recognise it.
        /// </summary>
        private const string _getStoreDocumentErrorTag = nameof(_getStoreDocumentErrorTag);
        

        public StoreDocumentItemInfoListViewModel(IStoreDocumentService storeDocumentService, TenantContext tenantContext)
        {
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        public IListData<StoreDocumentItemFullGet> StoreDocumentItems => _storeDocumentItems;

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
        /// Init must run before StartCommand, otherwise loads use the default empty Guid.
        /// </summary>
        public void Init(Guid storeDocumentId)
        {
            _storeDocumentId = storeDocumentId;
        }

        public async void StartCommand()
        {
            await ReloadData().ConfigureAwait(false);
        }
        
        /// <summary>
        /// The id is stored before reloading so ReloadData picks the matching service call.
        /// </summary>
        public async void SnapshotChangedCommand(Guid? snapshotId)
        {
            _selectedSnapshotId = snapshotId;
            
            await ReloadData().ConfigureAwait(false);
        }

        private async Task ReloadData()
        {
            // The using block wraps the load with one action that sets a full-screen loading
            // ProgressBar and one that sets it back to null.
            using (new Block(
                () => ProgressBar = new ProgressBarInfo(
                    CommonResources.common_loading,
                    Helpers.ViewModel.ProgressBarInfo.ProgressBarType.FullScreen,
                    null),
                () => ProgressBar = null))
            {
                Result<(StoreDocumentGet, List<StoreDocumentItemFullGet>, List<Cydevel.Core.Features.StoreDocuments.Models.Attachments.StoreDocumentAttachment>)> getStoreResult;
                
                // Both branches set getStoreResult and return on failure, so code after the
                // if/else only runs with a successful result.
                if (!_selectedSnapshotId.HasValue)
                {
                    getStoreResult = await _storeDocumentService.GetStoreDocument(_storeDocumentId).ConfigureAwait(false);

                    if (getStoreResult.Failure)
                    {
                        // The earlier item list is left in place; only the error message and its
                        // retry button appear.
                        Explanatory = new ExplanatoryInfo(CommonResources.request_error, getStoreResult.Error,
                            CommonResources.common_repeat, null, _getStoreDocumentErrorTag,
                            ExplanatoryMessageType.BadConnection);
                        return;
                    }
                }
                else
                {
                    // This branch already requires a value, so the Guid.Empty fallback is never
                    // reached here.
                    getStoreResult = await _storeDocumentService.GetStoreDocumentWithSnapshot(_storeDocumentId, _selectedSnapshotId ?? Guid.Empty).ConfigureAwait(false);

                    if (getStoreResult.Failure)
                    {
                        Explanatory = new ExplanatoryInfo(CommonResources.request_error, getStoreResult.Error,
                            CommonResources.common_repeat, null, _getStoreDocumentErrorTag,
                            ExplanatoryMessageType.BadConnection);
                        return;
                    }
                }


                // A successful load clears any earlier error message.
                Explanatory = null;
                
                // Of the returned tuple only the item list is used; the document header and
                // attachments are ignored. The factory reads the captured result and sets each
                // item's Tenant.
                _storeDocumentItems.SetWrappedList(new ListDataProxy<StoreDocumentItemFullGet>(
                    () => getStoreResult.Value.Item2
                        .Do(w =>
                        {
                            w.Tenant = _tenantContext.Tenant;
                        }).ToList(),
                    null,
                    null));
            }
        }
        
        public async void ExplanatoryActionButtonClickCommand(string tag)
        {
            // Other tags are ignored, so only this view model's load-error button causes a retry.
            if ( tag == _getStoreDocumentErrorTag)
            {
                await ReloadData().ConfigureAwait(false);
            }
        }
    }
}
