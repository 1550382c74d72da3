/*
 * Drives a screen listing the current department's store documents for a chosen date period, with
 * type and status filters, totals, and dialogs for creating or resuming documents. The view calls
 * StartCommand to load the list and subscribe to document and department changes, and StopCommand
 * to remove those subscriptions and reset the filters. Every list update goes through
 * GetStoreDocuments. It resolves the period from _storeDocumentsScreenRangeType, maps the filters
 * to server values, fetches one page of up to 100 documents, and refreshes the list, totals and
 * explanatory message. Requests to the view go out as ViewRequest signals, and dialog answers come
 * back through ConfirmDialogResultCommand, keyed by the string tags below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentListViewModel : NotifyObject
    {
        private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;
        private readonly IUserService _userService;
        private readonly IStoreDocumentService _storeDocumentService;
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly IAppDeviceService _appDeviceService;
        private readonly ITimeConverter _timeConverter;
        
        /// <summary>
        /// Stable list object exposed as StoreDocuments; each reload swaps the wrapped list inside
        /// it instead of replacing this instance.
        /// </summary>
        private readonly ListDataWrapper<StoreDocumentGet> _listDataWrapper = new ListDataWrapper<StoreDocumentGet>();
        /// <summary>
        /// Holds the StoreDocumentChanged subscription made in StartCommand so that StopCommand can
        /// end it with a single Dispose.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        
        /// <summary>
        /// Signals the view raises dialogs, navigation or synchronization from; payloads carry a
        /// tag or document id so the answer can be routed back here.
        /// </summary>
        public ViewRequest<MultipleSelectRequestedArgs> MultipleSelectRequested { get; } = new ViewRequest<MultipleSelectRequestedArgs>();
        public ViewRequest<ConfirmDialogRequestedArgs<StoreDocumentGet>> ShowDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs<StoreDocumentGet>>();
        public ViewRequest ShowDateRangeTypeDialogRequested { get; } = new ViewRequest();
        public ViewRequest ShowDateRangeDialogRequested { get; } = new ViewRequest();
        public ViewRequest<Guid> ShowStoreDocumentRequest { get; } = new ViewRequest<Guid>();
        public ViewRequest StartSynchronizationRequested { get; } = new ViewRequest();
        public ViewRequest DocumentCreatingTypeDialogRequested { get; } = new ViewRequest();
        public ViewRequest<Guid> StartCreateDocumentWithTypeRequested { get; } = new ViewRequest<Guid>();
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<Guid> OpenUnfinishedDocumentRequested { get; } = new ViewRequest<Guid>();
        
        /// <summary>
        /// Tags identify which dialog or explanatory panel a callback belongs to;
        /// ConfirmDialogResultCommand and ExplanatoryButtonClickedCommand switch on them.
        /// </summary>
        private const string _pricelistSyncTag = "_pricelistSyncTag";
        private const string _explanatoryChangePeriodTag = "_explanatoryChangePeriodTag";
        private const string _getStoreDocumentsTag = "_getStoreDocumentsTag";
        private const string _unfinishedDocumentDialogTag = "_unfinishedDocumentDialogTag";
        private const string _deleteUnfinishedDocumentDialogTag = "_deleteUnfinishedDocumentDialogTag";
        private const string _filterMultipleSelectTag = "_filterMultipleSelectTag";
        
        /// <summary>
        /// Maps each filter mode to a server document type and a display label. For a non-All mode,
        /// Item1 is sent to the server. Item2 is the label shown in the filter dialog, in this
        /// dictionary's enumeration order.
        /// </summary>
        private readonly Dictionary<DocumentTypeFilteringMode, Tuple<StoreDocumentType, string>> _documentTypeFilteringModeDictionary =
            new Dictionary<DocumentTypeFilteringMode, Tuple<StoreDocumentType, string>>
            {
                {DocumentTypeFilteringMode.All, Tuple.Create(StoreDocumentType.Return, CommonResources.common_all)},
                {DocumentTypeFilteringMode.Placement, Tuple.Create(StoreDocumentType.Placement, CommonResources.document_type_placement)},
                {DocumentTypeFilteringMode.Retrieval, Tuple.Create(StoreDocumentType.Retrieval, CommonResources.document_type_retrieval)}
            };

        /// <summary>
        /// Same role as the type map, for document status: Item1 goes to the server for a non-All
        /// mode, and Item2 is the dialog label.
        /// </summary>
        private readonly Dictionary<DocumentStatusFilteringMode, Tuple<StoreDocumentStatus, string>> _documentStatusFilteringModeDictionary =
            new Dictionary<DocumentStatusFilteringMode, Tuple<StoreDocumentStatus, string>>
            {
                {DocumentStatusFilteringMode.All, Tuple.Create(StoreDocumentStatus.Creating, CommonResources.common_all)},
                {DocumentStatusFilteringMode.Applied, Tuple.Create(StoreDocumentStatus.Applied, CommonResources.document_status_applied)},
                {DocumentStatusFilteringMode.Draft, Tuple.Create(StoreDocumentStatus.Draft, CommonResources.document_status_draft)},
                {DocumentStatusFilteringMode.Deleted, Tuple.Create(StoreDocumentStatus.Deleted, CommonResources.document_status_deleted)}
            };

        public StoreDocumentListViewModel(ISynchronizationTimeRepository synchronizationTimeRepository,
                                          IUserService userService,
                                          IStoreDocumentService storeDocumentService,
                                          AccountContext accountContext,
                                          IAppDeviceService appDeviceService,
                                          ITimeConverter timeConverter,
                                          IAppThemeService themeService,
                                          TenantContext tenantContext)
        {
            _synchronizationTimeRepository = synchronizationTimeRepository ?? throw new ArgumentNullException();
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));
            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
            _themeService = themeService ?? throw new ArgumentNullException(nameof(themeService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        /// <summary>
        /// Colour string taken from the theme selected in the theme service when the view reads it.
        /// </summary>
        public string PrimaryColor => _themeService.SelectedTheme.PrimaryColor;
        public string Title => CommonResources.left_drawer_store_documents_button;
        public string TotalTitle => $"{CommonResources.common_total}:";
        public string ChangeDateTitle => CommonResources.change_period;
        public string ChangeFilterTitle => CommonResources.common_filtering;

        /// <summary>
        /// Items are replaced wholesale by GetStoreDocuments, already sorted newest first.
        /// </summary>
        public IListData<StoreDocumentGet> StoreDocuments => _listDataWrapper;

        /// <summary>
        /// Holds a value while a non-silent, non-swipe load runs and is cleared when it finishes.
        /// </summary>
        private Maybe<ProgressBarInfo> _progressBar;

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }
        
        /// <summary>
        /// Empty-state or error panel; it is set after each load and holds no value when the load
        /// succeeded with at least one document.
        /// </summary>
        private Maybe<ExplanatoryInfo> _explanatory;

        public Maybe<ExplanatoryInfo> Explanatory
        {
            get => _explanatory;
            set => Set(ref _explanatory, value);
        }
        
        private DocumentTypeFilteringMode _currentDocumentTypeFilteringMode;

        /// <summary>
        /// Private so only FilteringSelected changes it. The setter also announces IsFilterActive,
        /// which is computed from both modes.
        /// </summary>
        private DocumentTypeFilteringMode CurrentDocumentTypeFilteringMode
        {
            get => _currentDocumentTypeFilteringMode;
            set
            {
                Set(ref _currentDocumentTypeFilteringMode, value);
                OnPropertyChanged(nameof(IsFilterActive));
            }
        }

        /// <summary>
        /// True when either the type or the status filter is narrowed from All.
        /// </summary>
        public bool IsFilterActive => CurrentDocumentTypeFilteringMode != DocumentTypeFilteringMode.All || CurrentDocumentStatusFilteringMode != DocumentStatusFilteringMode.All;
        
        private DocumentStatusFilteringMode _currentDocumentStatusFilteringMode;

        private DocumentStatusFilteringMode CurrentDocumentStatusFilteringMode
        {
            get => _currentDocumentStatusFilteringMode;
            set
            {
                Set(ref _currentDocumentStatusFilteringMode, value);
                OnPropertyChanged(nameof(IsFilterActive));
            }
        }

        /// <summary>
        /// Set when a document is opened full-screen and cleared when its window or info view
        /// closes.
        /// </summary>
        private bool _inactive;

        public bool Inactive
        {
            get => _inactive;
            private set => Set(ref _inactive, value);
        }

        /// <summary>
        /// Drives the pull-to-refresh indicator during swipe-triggered loads.
        /// </summary>
        private bool _refreshing;

        public bool Refreshing
        {
            get => _refreshing;
            private set => Set(ref _refreshing, value);
        }

        private string _totalAmount;

        public string TotalAmount
        {
            get => _totalAmount;
            private set => Set(ref _totalAmount, value);
        }

        private string _totalMoney;

        public string TotalMoney
        {
            get => _totalMoney;
            private set => Set(ref _totalMoney, value);
        }

        /// <summary>
        /// Start of the queried period. The preset ranges overwrite it on every load, while ByDate
        /// and ByDateRange keep the value set by DateRangeSelectedCommand.
        /// </summary>
        private DateTime _beginDateRange;

        public DateTime BeginDateRange
        {
            get => _beginDateRange;
            set => Set(ref _beginDateRange, value);
        }

        /// <summary>
        /// End of the queried period. For preset ranges it is set to 23:59:59 of the last day.
        /// </summary>
        private DateTime _endDateRange;

        public DateTime EndDateRange
        {
            get => _endDateRange;
            set => Set(ref _endDateRange, value);
        }

        /// <summary>
        /// Period mode that GetStoreDocuments uses to compute or keep the date range. CreateCommand
        /// sets it to Month.
        /// </summary>
        private SalesRangeType _storeDocumentsScreenRangeType;

        private string _subtitle;

        public string Subtitle
        {
            get => _subtitle;
            set => Set(ref _subtitle, value);
        }

        private bool _unfinishedDocumentButtonVisible;
        private IAppThemeService _themeService;

        public bool UnfinishedDocumentButtonVisible
        {
            get => _unfinishedDocumentButtonVisible;
            set => Set(ref _unfinishedDocumentButtonVisible, value);
        }

        /// <summary>
        /// Leaves the inactive state and reloads, since the closed document window may have changed
        /// documents.
        /// </summary>
        public void StoreDocumentWindowClosedCommand()
        {
            Inactive = false;
            GetStoreDocuments();
        }

        public void StoreDocumentInfoClosedCommand()
        {
            Inactive = false;
        }

        public bool IsSplitScreenMode => _appDeviceService.IsSplitScreenMode;

        /// <summary>
        /// Chooses the first step of document creation. An empty local base leads to a sync prompt,
        /// an existing editing document to a delete prompt, and otherwise the view is asked to show
        /// the type picker.
        /// </summary>
        public async void CreateDocumentButtonClickedCommand()
        {
            if (_synchronizationTimeRepository.IsLocalBaseEmpty())
            {
                // Positive answer arrives in ConfirmDialogResultCommand under _pricelistSyncTag
                // and starts synchronization.
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_pricelistSyncTag,
                    CommonResources.explanatory_empty_base_title,
                    null,
                    CommonResources.explanatory_load_button,
                    CommonResources.common_cancel,
                    true));
            }
            else if ((await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false))?.Count > 0)
            {
                // Positive answer deletes every editing document and then opens the type picker.
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_deleteUnfinishedDocumentDialogTag,
                    CommonResources.document_unfinished_delete,
                    null,
                    CommonResources.common_delete,
                    CommonResources.common_cancel,
                    true));
            }
            else
            {
                DocumentCreatingTypeDialogRequested.OnNext();
            }
        }

        /// <summary>
        /// Creates the document through the service first so its Id can be handed to the view,
        /// which opens it for editing.
        /// </summary>
        public void CreatingDocumentTypeSelectedCommand(StoreDocumentType type)
        {
            var document = _storeDocumentService.CreateStoreDocument(type);

            StartCreateDocumentWithTypeRequested.OnNext(document.Id);
        }

        /// <summary>
        /// Loads the list, then subscribes to document changes and department changes. StopCommand
        /// undoes both, so the two calls must stay paired.
        /// </summary>
        public void StartCommand()
        {
            GetStoreDocuments();

            _storeDocumentService.StoreDocumentChanged.Subscribe(StoreDocumentChanged).AttachTo(_binds);
            _userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;

            // Initial state of the resume button; StoreDocumentChanged keeps it current
            // afterwards.
            UnfinishedDocumentButtonVisible = _storeDocumentService.HasEditingStoreDocuments;
        }

        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext e)
        {
            GetStoreDocuments();
        }

        /// <summary>
        /// Resets the filters through the backing fields, so no change notifications are raised for
        /// the filters or IsFilterActive.
        /// </summary>
        public void StopCommand()
        {
            _currentDocumentStatusFilteringMode = DocumentStatusFilteringMode.All;
            _currentDocumentTypeFilteringMode = DocumentTypeFilteringMode.All;
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            _binds.Dispose();
        }

        /// <summary>
        /// Recomputes the resume button on every change. Only changes of the RemoteDocumentChanged
        /// kind trigger a reload, run silently and as a swipe so no progress indicators appear.
        /// </summary>
        private void StoreDocumentChanged(StoreDocumentChangedArgs e)
        {
            UnfinishedDocumentButtonVisible = _storeDocumentService.HasEditingStoreDocuments;
            
            if (e is StoreDocumentChangedArgs.RemoteDocumentChanged)
            {
                GetStoreDocuments(true, true);
            }
        }

        /// <summary>
        /// Opens the first editing document, if any; a null or empty result does nothing.
        /// </summary>
        public async void UnfinishedDocumentClickedCommand()
        {
            var unfinishedDocuments = await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false);

            if (unfinishedDocuments?.Count > 0)
            {
                OpenUnfinishedDocumentRequested.OnNext(unfinishedDocuments[0].Id);
            }
        }

        /// <summary>
        /// Sets the period to the current month and, unless told to skip the check, offers to
        /// continue or delete an unfinished document. It does not load the list itself.
        /// </summary>
        public async void CreateCommand(bool notCheckUnfinishedDocument = false)
        {
            _storeDocumentsScreenRangeType = SalesRangeType.Month;

            if ((await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false))?.Count > 0
                && !notCheckUnfinishedDocument)
            {
                // The positive button continues editing, and the cancel-slot button, labelled
                // delete, removes the unfinished documents; both are handled under
                // _unfinishedDocumentDialogTag.
                ConfirmDialogRequested.OnNext(new ConfirmDialogRequestedArgs(_unfinishedDocumentDialogTag,
                    CommonResources.unfinished_document_dialog_message,
                    null,
                    CommonResources.common_continue,
                    CommonResources.common_delete,
                    true));
            }
        }

        public void StoreDocumentClickedCommand(Guid id)
        {
            // In split-screen mode the list stays active beside the document, so only full-screen
            // mode marks it inactive.
            if (!_appDeviceService.IsSplitScreenMode)
            {
                Inactive = true;
            }

            ShowStoreDocumentRequest.OnNext(id);
        }

        public void OnDialogButtonClickedCommand(string tag, bool isPositive, StoreDocumentGet storeDocument)
        {
        }

        /// <summary>
        /// A swipe refresh shows the Refreshing indicator instead of the progress bar.
        /// </summary>
        public void RefreshCommand(bool isSwipe = false)
        {
            GetStoreDocuments(isSwipe);
        }

        public async void ConfirmDialogResultCommand(string tag, ConfirmDialogButton button, bool canceled)
        {
            // A dialog dismissed without choosing a button leaves everything unchanged for all
            // tags.
            if (canceled)
            {
                return;
            }
            
            switch (tag)
            {
                case _unfinishedDocumentDialogTag:
                    // Continue: reopens the first editing document, as the resume button does.
                    if (button == ConfirmDialogButton.Positive)
                    {
                        var documents = await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false);
                        if (documents?.Count > 0)
                        {
                            OpenUnfinishedDocumentRequested.OnNext(documents[0].Id);
                        }
                    }
                    else if(button == ConfirmDialogButton.Cancel)
                    {
                        var documents = await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false);
                        foreach (var item in documents)
                        {
                            _storeDocumentService.DeleteEditingStoreDocument(item);
                        }
                    }
                    break;
                case _deleteUnfinishedDocumentDialogTag:
                    // Deletes any editing documents, then shows the type picker so creation
                    // continues right away; this is the path opened by
                    // CreateDocumentButtonClickedCommand.
                    if (button == ConfirmDialogButton.Positive)
                    {
                        var documents = await _storeDocumentService.GetEditingStoreDocuments().ConfigureAwait(false);
                        if (documents?.Count > 0)
                        {
                            foreach (var item in documents)
                            {
                                _storeDocumentService.DeleteEditingStoreDocument(item);
                            }
                        }

                        DocumentCreatingTypeDialogRequested.OnNext();
                    }
                    break;
                case _pricelistSyncTag:
                    if (button == ConfirmDialogButton.Positive)
                    {
                        StartSynchronizationRequested.OnNext();
                    }

                    break;
            }
        }

        public void SelectDateRangeTypeCommand()
        {
            ShowDateRangeTypeDialogRequested.OnNext();
        }

        /// <summary>
        /// The four preset ranges take effect at once and reload. Any other type, such as ByDate or
        /// ByDateRange, first asks the view for a custom range, which returns through
        /// DateRangeSelectedCommand.
        /// </summary>
        public void RangeTypeSelectedCommand(SalesRangeType type)
        {
            switch (type)
            {
                case SalesRangeType.Today:
                case SalesRangeType.Yesterday:
                case SalesRangeType.Week:
                case SalesRangeType.Month:
                    _storeDocumentsScreenRangeType = type;
                    GetStoreDocuments();
                    break;

                default:
                    ShowDateRangeDialogRequested.OnNext();
                    break;
            }
        }

        /// <summary>
        /// Stores the chosen mode and dates before reloading; GetStoreDocuments keeps these dates
        /// for the ByDate and ByDateRange modes.
        /// </summary>
        public void DateRangeSelectedCommand(SalesRangeType rangeType, DateTime dateTimeBegin, DateTime dateTimeEnd)
        {
            _storeDocumentsScreenRangeType = rangeType;
            BeginDateRange = dateTimeBegin;
            EndDateRange = dateTimeEnd;

            GetStoreDocuments();
        }
        
        public bool AddDocumentButtonVisible => true;

        /// <summary>
        /// Loads documents and refreshes every derived view state. silentMode skips both loading
        /// indicators, and isSwipe picks Refreshing over the progress bar. Indicators are turned on
        /// before the period switch and turned off after the list is replaced.
        /// </summary>
        private async void GetStoreDocuments(bool isSwipe = false, bool silentMode = false)
        {
            Result<StoreDocumentPagedDataResponse> result;
            
            if(!silentMode)
            {
                if(!isSwipe)
                {
                    ProgressBar = new ProgressBarInfo(CommonResources.store_documents_downloading);
                }
                else
                {
                    Refreshing = true;
                }
            }

            switch (_storeDocumentsScreenRangeType)
            {
                case SalesRangeType.Today:
                {
                    // Today runs from 00:00:00 to 23:59:59 of the current date.
                    BeginDateRange = DateTime.Now.Date;
                    EndDateRange = DateTime.Now.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    Subtitle = CommonResources.dialog_today;
                
                    break;
                }

                case SalesRangeType.Yesterday:
                {
                    BeginDateRange = DateTime.Now.AddDays(-1).Date;
                    EndDateRange = DateTime.Now.AddDays(-1).Date.AddHours(23).AddMinutes(59).AddSeconds(59);
                    Subtitle = CommonResources.dialog_yesterday;
                
                    break;
                }
            
                case SalesRangeType.Week:
                {
                    // Weeks start on Monday: (DayOfWeek + 6) % 7 counts the days since Monday. On
                    // a Wednesday (3) it gives 2, going back two days to Monday. On a Sunday (0)
                    // it gives 6, and the end is that Monday plus 6 days at 23:59:59, so the
                    // Sunday.
                    BeginDateRange = DateTime.Now.AddDays(-(((int) DateTime.Now.DayOfWeek + 6) % 7)).Date;
                    EndDateRange = DateTime.Now.AddDays(-(((int) DateTime.Now.DayOfWeek + 6) % 7)).Date.AddDays(6).AddHours(23).AddMinutes(59).AddSeconds(59);
                    Subtitle = CommonResources.statistics_week;
                
                    break;
                }

                case SalesRangeType.Month:
                {
                    // Moving back Day - 1 days lands on the 1st. On the 17th that is 16 days back.
                    BeginDateRange = DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date;
                    // The end adds DaysInMonth - 1 days to the 1st. For a 30-day month that is 29
                    // days, ending on the 30th at 23:59:59.
                    EndDateRange = DateTime.Now.AddDays(-DateTime.Now.Day + 1).Date.AddDays(DateTime.DaysInMonth(DateTime.Now.Year, DateTime.Now.Month) - 1).AddHours(23).AddMinutes(59).AddSeconds(59);
                
                    Subtitle = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(DateTime.Now.ToMonthName());
                    
                    break;
                }

                // Custom modes keep the dates set by DateRangeSelectedCommand and only build the
                // subtitle.
                case SalesRangeType.ByDate:
                {
                    Subtitle = ValuesConverter.ConvertDateToString(BeginDateRange);

                    break;
                }
            
                case SalesRangeType.ByDateRange:
                {
                    Subtitle = $"{BeginDateRange.ToString("d")} - {EndDateRange.ToString("d")}";

                    break;
                }

                // Unselected leaves the previous dates and subtitle as they are.
                case SalesRangeType.Unselected:
                    break;
            
                default:
                    throw new ArgumentOutOfRangeException($"unknown {nameof(SalesRangeType)}");
            }
            
            // Null type or status means no filter on the server for that field.
            ConvertStatusAndTypeFromLocalToServer(out StoreDocumentType? typeToServer, out StoreDocumentStatus? statusToServer);
            // Requests page 1 with 100 items, so the list and totals cover at most 100 documents.
            // Sellers see only their own documents through the user id argument, while other roles
            // pass null.
            result = await _storeDocumentService.GetStoreDocuments(BeginDateRange, 
                                                                   EndDateRange,
                                                                   _userService.CurrentDepartment.StoreId,
                                                                   typeToServer,
                                                                   statusToServer,
                                                                   _userService.User.Role == UserRole.Seller ? _userService.User.Id : (Guid?) null,
                                                                   1,
                                                                   100);

            // On success each document gets the time converter and tenant, and the list is sorted
            // by applied time, falling back to last edit time, newest first. On failure the list
            // becomes empty.
            _listDataWrapper.SetWrappedList(new ListDataProxy<StoreDocumentGet>(() => result.Success
                ? result.Value.Data.Do(t =>
                    {
                        t.TimeConverter = _timeConverter;
                        t.Tenant = _tenantContext.Tenant;
                    }).OrderByDescending(x => x.AppliedOn ?? x.LastEditOn).ToList()
                : new List<StoreDocumentGet>()));

            // Totals are computed from the list just set: the count and the summed
            // TotalCostOfSales formatted with the tenant currency symbol. A failed load shows 0
            // documents.
            TotalAmount = _listDataWrapper.Count.ToString();
            TotalMoney = ValuesConverter.GetFormatPriceWithCurrency(_listDataWrapper.Sum(t => t.TotalCostOfSales),
                                                                  _tenantContext.Tenant.GetCurrencySymbol());

            if(!silentMode)
            {
                if(!isSwipe)
                {
                    ProgressBar = null;
                }
                else
                {
                    Refreshing = false;
                }
            }

            // In demo mode the error panel has no retry button. Otherwise its retry button reloads
            // through _getStoreDocumentsTag.
            if (result.Failure)
            {
                Explanatory = _accountContext.IsDemoMode
                    ? new ExplanatoryInfo(description: result.Error, tag: _getStoreDocumentsTag, explanatoryMessageType: ExplanatoryMessageType.BadConnection)
                    : new ExplanatoryInfo(description: result.Error, buttonText: CommonResources.common_repeat, tag: _getStoreDocumentsTag, explanatoryMessageType: ExplanatoryMessageType.BadConnection);
            }
            else if (result.Success)
            {
                // An empty success offers to change the period through
                // _explanatoryChangePeriodTag. A non-empty success clears any earlier panel.
                Explanatory = _listDataWrapper.Count == 0 
                    ? new ExplanatoryInfo(CommonResources.explanatory_no_store_documents_title,
                        CommonResources.explanatory_no_store_documents_description,
                        CommonResources.change_period,
                        tag: _explanatoryChangePeriodTag,
                        explanatoryMessageType: ExplanatoryMessageType.NothingFound)
                    : null;
            }
        }

        /// <summary>
        /// Opens a two-column multiple-select dialog, types then statuses, with the current modes
        /// preselected by their numeric values.
        /// </summary>
        public void OnFilterClicked()
        {
            List<List<string>> data = GetFilteringModesStrings();

            List<List<int>> selectedItems = GetFilteringModesSelectedItems();
            
            var filteringNames = new List<string>()
            {
                CommonResources.common_document_type,                
                CommonResources.common_document_status                
            };

            var args = new MultipleSelectRequestedArgs(_filterMultipleSelectTag,
                data,
                selectedItems,
                filteringNames,
                CommonResources.common_filtering,
                false);

            MultipleSelectRequested.OnNext(args);
        }

        /// <summary>
        /// Routes the explanatory panel's button by tag; unknown tags are ignored.
        /// </summary>
        public void ExplanatoryButtonClickedCommand(string tag)
        {
            switch (tag)
            {
                case _pricelistSyncTag:
                    StartSynchronizationRequested.OnNext();
                    return;

                case _getStoreDocumentsTag:
                    GetStoreDocuments();
                    return;

                case _explanatoryChangePeriodTag:
                    ShowDateRangeTypeDialogRequested.OnNext();
                    return;
            }
        }

        /// <summary>
        /// Expects two columns with at least one index each. Each index is cast directly to the
        /// mode enum, so label positions must match the enum values. The filter setters raise
        /// IsFilterActive before the reload.
        /// </summary>
        public async Task FilteringSelected(List<List<int>> argsSelectedItems)
        {
            CurrentDocumentTypeFilteringMode = (DocumentTypeFilteringMode)argsSelectedItems[0][0];
            CurrentDocumentStatusFilteringMode = (DocumentStatusFilteringMode)argsSelectedItems[1][0];
            ConvertStatusAndTypeFromLocalToServer(out StoreDocumentType? typeToServer, out StoreDocumentStatus? statusToServer);

            GetStoreDocuments();
        }

        /// <summary>
        /// All maps to null. Any other mode is looked up in its dictionary, and Item1 becomes the
        /// server value.
        /// </summary>
        private void ConvertStatusAndTypeFromLocalToServer(out StoreDocumentType? typeToServer, out StoreDocumentStatus? statusToServer)
        {
            typeToServer = CurrentDocumentTypeFilteringMode != DocumentTypeFilteringMode.All ? 
                _documentTypeFilteringModeDictionary[CurrentDocumentTypeFilteringMode].Item1 : (StoreDocumentType?) null;
            statusToServer = CurrentDocumentStatusFilteringMode != DocumentStatusFilteringMode.All ? 
                _documentStatusFilteringModeDictionary[CurrentDocumentStatusFilteringMode].Item1 : (StoreDocumentStatus?) null;
        }

        /// <summary>
        /// Labels come from the dictionaries' Values in enumeration order; FilteringSelected turns
        /// a chosen position back into an enum value.
        /// </summary>
        private List<List<string>> GetFilteringModesStrings()
        {
            return new List<List<string>>()
            {
                _documentTypeFilteringModeDictionary.Values.Select(x => x.Item2).ToList(),
                _documentStatusFilteringModeDictionary.Values.Select(x => x.Item2).ToList()
            };
        }       
        
        /// <summary>
        /// Preselects one index per column, the enum's numeric value, matching the position-to-enum
        /// cast in FilteringSelected.
        /// </summary>
        private List<List<int>> GetFilteringModesSelectedItems()
        {
            return new List<List<int>>
            {
                new List<int>{(int)CurrentDocumentTypeFilteringMode },
                new List<int>{(int)CurrentDocumentStatusFilteringMode },
            };
        }
    }
}
