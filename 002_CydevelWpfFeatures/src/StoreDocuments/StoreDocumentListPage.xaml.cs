/*
 * Page that lists store documents and turns view-model requests into UI: host toolbar buttons,
 * dialogs, a document detail panel, totals and explanatory or progress messages. The constructor
 * resolves the view model and exposes its documents as Items2. OnLoaded takes over the host
 * window's toolbar, binds view-model properties and events to the handlers here, and then starts
 * the view model. OnUnloaded stops the view model and disposes those bindings. Each dialog is
 * added to a grid when it is shown and removed by its own result handler.
 */
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Statistics;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Helpers.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    /// <summary>
    /// Логика взаимодействия для StoreDocumentListPage.xaml
    /// </summary>
    public partial class StoreDocumentListPage : Page,
        ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// The host window is found again on each load by SetupNavigationView and is null before
        /// the first load. Every handler that uses it assumes the page has been loaded.
        /// </summary>
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// On each load this receives the host window's toolbar search view as its wrapped
        /// searcher.
        /// </summary>
        private readonly SearcherProvider _searcherProvider;
        private readonly Core.Features.Login.AccountContext _accountContext;

        private readonly StoreDocumentListViewModel _viewModel;

        /// <summary>
        /// These two buttons are built once with ids 100 and 200 and reused. The toolbar is cleared
        /// on each load, so SetupNavigationView adds them again every time.
        /// </summary>
        private readonly ToolbarButtonModel _refreshButtonModel;
        private readonly ToolbarButtonModel _dateRangeButtonModel;
        private StoreDocumentInfoTabHubControl _documentInfoTabHubControl;

        /// <summary>
        /// This button is recreated in every OnLoaded, and ViewModelOnFilterArgumentsChanged swaps
        /// its icon.
        /// </summary>
        private ToolbarButtonModel _filterButtonModel;

        /// <summary>
        /// The view reads this list. Its getter builds a fresh list through ConvertTo, and
        /// listeners are attached directly to the view model's StoreDocuments.CollectionChanged.
        /// </summary>
        public IListData<StoreDocumentGet> Items2 { get; }

        public StoreDocumentListPage(AccountContext accountContext, SearcherProvider searcherProvider)
        {
            InitializeComponent();

            _accountContext = accountContext;
            _searcherProvider = searcherProvider;

            // The view model comes from the account context's resolver.
            _viewModel = accountContext.Resolver.Resolve<StoreDocumentListViewModel>();
            // Every change of the view model's documents is read again through ConvertTo.
            Items2 = new ListDataProxy<StoreDocumentGet>(
                () => ConvertTo(_viewModel.StoreDocuments.GetList()),
                h => _viewModel.StoreDocuments.CollectionChanged += h,
                h => _viewModel.StoreDocuments.CollectionChanged -= h);
            // The period starts at the current month, and existing drafts are offered once per page.
            _viewModel.CreateCommand();

            _refreshButtonModel = new ToolbarButtonModel(
                id: 100,
                text: CommonResources.common_update,
                icon: MaterialDesignThemes.Wpf.PackIconKind.Refresh,
                action: OnRefreshButtonClicked
                );

            _dateRangeButtonModel = new ToolbarButtonModel(
               id: 200,
               text: CommonResources.change_period,
               icon: MaterialDesignThemes.Wpf.PackIconKind.CalendarMonth,
               action: OnDateRangeButtonClicked
               );
        }

        /// <summary>
        /// Raised by a document in the list; only that document's Id reaches the view model.
        /// </summary>
        private void DocumentOnClicked(object sender, StoreDocumentGet e)
        {
            _viewModel.StoreDocumentClickedCommand(e.Id);
        }

        /// <summary>
        /// This holds the subscriptions made in BindViewModel, and OnUnloaded disposes them.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// The returned list is copied from the view model's StoreDocuments, and source only sets
        /// its starting capacity. Each document's Clicked is unsubscribed before being subscribed
        /// again. This keeps exactly one handler per document however often the list is rebuilt:
        /// after three rebuilds a click still calls DocumentOnClicked once.
        /// </summary>
        private IReadOnlyList<StoreDocumentGet> ConvertTo(IReadOnlyList<StoreDocumentGet> source)
        {
            var list = new List<StoreDocumentGet>(source.Count);
            list.AddRange(_viewModel.StoreDocuments);

            foreach (var document in list)
            {
                document.Clicked -= DocumentOnClicked;
                document.Clicked += DocumentOnClicked;
            }

            return list;
        }
        
        /// <summary>
        /// Reverses OnLoaded by stopping the view model, dropping the bindings and showing again
        /// the search view that OnLoaded hid. The null checks cover a page that never found a
        /// window.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.StopCommand();

            _binds.Dispose();

            if (_navigationWindow?.ToolbarSearchView != null)
            {
                _navigationWindow.ToolbarSearchView.Visibility =
                    Visibility.Visible;
            }
        }

        /// <summary>
        /// The order matters. The toolbar must be reset before the filter button is added, because
        /// the reset clears all buttons. The handlers must be bound before StartCommand, so that
        /// changes raised while starting reach this page.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetupNavigationView();
            _navigationWindow.ToolbarSearchView.Visibility =
                Visibility.Collapsed;

            // A new filter button is created on every load because SetupNavigationView clears all
            // toolbar buttons. Its Id must differ from the date range button's, because the window
            // finds the clicked button by Id.
            _filterButtonModel = new ToolbarButtonModel(
                id: 300,
                text: CommonResources.common_filtering,
                icon: MaterialDesignThemes.Wpf.PackIconKind.Filter,
                action: () =>
                {
                    _viewModel.OnFilterClicked();
                }
            );
            _navigationWindow.ToolbarButtons.Add(_filterButtonModel);

            BindViewModel();
            _viewModel.StartCommand();
        }

        private void OnRefreshButtonClicked()
        {
            _viewModel.RefreshCommand(false);
        }

        private void OnDateRangeButtonClicked()
        {
            _viewModel.SelectDateRangeTypeCommand();
        }

        /// <summary>
        /// The new-document button is collapsed, not hidden, when the view model turns it off.
        /// </summary>
        private void ViewModelOnAddDocumentButtonVisibleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            NewDocumentButton.Visibility =
            _viewModel.AddDocumentButtonVisible ? Visibility.Visible: Visibility.Collapsed;
        }

        /// <summary>
        /// A change in filter state only refreshes the filter button's icon.
        /// </summary>
        private void ViewModelOnIsFilterActiveChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            ViewModelOnFilterArgumentsChanged();
        }

        /// <summary>
        /// The icon is FilterMinus while a filter is active and Filter otherwise.
        /// _filterButtonModel is created in OnLoaded before BindViewModel, so it exists by the time
        /// this runs.
        /// </summary>
        private void ViewModelOnFilterArgumentsChanged()
        {
            _filterButtonModel.Icon = _viewModel.IsFilterActive
                ? MaterialDesignThemes.Wpf.PackIconKind.FilterMinus
                : MaterialDesignThemes.Wpf.PackIconKind.Filter;
        }

        /// <summary>
        /// Shows a radio selection dialog over the page. On Positive, FilteringSelected is awaited
        /// with the chosen items and the dialog is removed afterwards; any other button only
        /// removes it.
        /// </summary>
        private void ViewModelOnMultipleSelectRequested(MultipleSelectRequestedArgs args)
        {
            var radioDialog = new RadioConfirmDialog(args,
                CommonResources.common_apply,
                CommonResources.common_cancel);

            radioDialog.RadioConfirmDialogResulted += async result =>
            {
                if (result.Button == DialogButton.Positive)
                {
                    await _viewModel.FilteringSelected(result.SelectedItems);
                }

                MainContainerGrid.Children.Remove(radioDialog);
            };

            MainContainerGrid.Children.Add(radioDialog);
        }

        private void ViewModelOnStartSyncRequested()
        {
            _navigationWindow.StartSynchronization();
        }

        /// <summary>
        /// Only one detail panel is shown at a time. The old panel is removed and its Closed
        /// handler detached before a panel for the new document id is created, so the old panel can
        /// no longer reach OnDocumentInfoClosed.
        /// </summary>
        private void ViewModelOnShowStoreDocumentRequest(Guid obj)
        {
            if (_documentInfoTabHubControl != null)
            {
                DocumentScreen.Children.Remove(_documentInfoTabHubControl);
                _documentInfoTabHubControl.Closed -= OnDocumentInfoClosed;
                _documentInfoTabHubControl = null;
            }

            _documentInfoTabHubControl = new StoreDocumentInfoTabHubControl(_accountContext, obj);
            _documentInfoTabHubControl.Closed += OnDocumentInfoClosed;

            DocumentScreen.Children.Add(_documentInfoTabHubControl);
            DocumentScreen.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The handler is detached first, then the view model is told the detail was closed, and
        /// finally the panel is removed and DocumentScreen is collapsed.
        /// </summary>
        private void OnDocumentInfoClosed(object sender, EventArgs e)
        {
            _documentInfoTabHubControl.Closed -= OnDocumentInfoClosed;
            _viewModel.StoreDocumentInfoClosedCommand();

            DocumentScreen.Children.Remove(_documentInfoTabHubControl);
            _documentInfoTabHubControl = null;
            DocumentScreen.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This dialog goes into the host window's HostGrid, not the page, and opens with the view
        /// model's current begin and end dates. Both the date-change handler and the cancel handler
        /// remove it.
        /// </summary>
        private void ViewModelOnShowDateRangeDialogRequested()
        {
            var rangeDatePickerDialog = new RangeDatePickerDialog(_viewModel.BeginDateRange, _viewModel.EndDateRange);

            rangeDatePickerDialog.ChangeDateHandler += (dialog, dateTimeBegin, dateTimeEnd, isRange) =>
            {
                // isRange gives ByDateRange; otherwise ByDate is used with the
                // same two dates.
                _viewModel.DateRangeSelectedCommand(
                    isRange ? SalesRangeType.ByDateRange : SalesRangeType.ByDate,
                    dateTimeBegin,
                    dateTimeEnd);

                _navigationWindow.HostGrid.Children.Remove(dialog);
            };

            rangeDatePickerDialog.RangeDatePickerCanceled += () =>
            {
                _navigationWindow.HostGrid.Children.Remove(rangeDatePickerDialog);
            };

            _navigationWindow.HostGrid.Children.Add(rangeDatePickerDialog);
        }

        /// <summary>
        /// This dialog is removed only after a range type is selected, because no cancel handler is
        /// attached.
        /// </summary>
        private void ViewModelOnShowDateRangeTypeDialogRequested()
        {
            SalesRangeTypeDialog rangeTypeDialog = new SalesRangeTypeDialog();

            rangeTypeDialog.SalesRangeTypeSelected += (sender, salesRange) =>
            {
                _viewModel.RangeTypeSelectedCommand(salesRange);
                _navigationWindow.HostGrid.Children.Remove(rangeTypeDialog);
            };

            _navigationWindow.HostGrid.Children.Add(rangeTypeDialog);
        }

        private void ViewModelOnShowDialogRequested(ConfirmDialogRequestedArgs<StoreDocumentGet> obj)
        {
        }

        /// <summary>
        /// Synchronization requests go to the host window through ViewModelOnStartSyncRequested.
        /// </summary>
        private void ViewModelOnStartSynchronizationRequested()
        {
            ViewModelOnStartSyncRequested();
        }

        /// <summary>
        /// Selecting a type passes it to the view model and removes the dialog. Closing it passes
        /// nothing and also removes it.
        /// </summary>
        private void ViewModelOnDocumentCreatingTypeDialogRequested()
        {
            StoreDocumentTypeDialog documentTypeDialog = new StoreDocumentTypeDialog();

            documentTypeDialog.StoreDocumentTypeSelected += (o, args) =>
            {
                _viewModel.CreatingDocumentTypeSelectedCommand(args);
                MainContainerGrid.Children.Remove(documentTypeDialog);
            };

            documentTypeDialog.DialogClosed += (sender, cancelled) =>
            {
                MainContainerGrid.Children.Remove(documentTypeDialog);
            };

            MainContainerGrid.Children.Add(documentTypeDialog);
        }

        /// <summary>
        /// Creating a document with a chosen type opens the store document page for that id, just
        /// as opening an unfinished document does below.
        /// </summary>
        private void ViewModelOnStartCreateDocumentWithTypeRequested(Guid obj)
        {
            _navigationWindow.OpenStoreDocumentPage(_accountContext, obj);
        }

        /// <summary>
        /// The page is passed as the listener, so the result arrives in OnDialogResult, which also
        /// removes the dialog.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            var confirmDialog = new ConfirmDialog(args, this);
            MainContainerGrid.Children.Add(confirmDialog);
        }

        private void ViewModelOnOpenUnfinishedDocumentRequested(Guid obj)
        {
            _navigationWindow.OpenStoreDocumentPage(_accountContext, obj);
        }

        /// <summary>
        /// Replaces the host toolbar with this page's buttons by clearing the buttons and popup
        /// items, then adding date range and refresh. OnLoaded adds filter afterwards, so the final
        /// order is date range, refresh, filter. Nothing is changed when the page is not in a
        /// window.
        /// </summary>
        private void SetupNavigationView()
        {
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            if (_navigationWindow == null)
            {
                return;
            }

            _navigationWindow.ToolbarButtons.Clear();
            _navigationWindow.ToolbarPopupItems.Clear();

            _navigationWindow.ToolbarButtons.Add(_dateRangeButtonModel);
            _navigationWindow.ToolbarButtons.Add(_refreshButtonModel);

            // After this assignment, the searcher provider works on this window's toolbar search
            // view.
            _searcherProvider.WrappedSearcher = _navigationWindow.ToolbarSearchView;

        }

        /// <summary>
        /// Title and subtitle are always written together, so a change to either one refreshes
        /// both.
        /// </summary>
        private void UpdateNavigationTitles()
        {
            _navigationWindow.ToolbarTitle = _viewModel.Title;
            _navigationWindow.ToolbarSubtitle = _viewModel.Subtitle;
        }

        private void ViewModelOnTitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            UpdateNavigationTitles();
        }

        private void ViewModelOnSubtitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            UpdateNavigationTitles();
        }

        /// <summary>
        /// The control's ExplanatoryTag is passed back. ViewModelOnExplanatoryChanged hands the
        /// Explanatory tag to Show.
        /// </summary>
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
        }

        /// <summary>
        /// When Explanatory has a value, its title, description, button text, tag and message type
        /// go to Show, with null as the fourth argument. When it is empty, the control is
        /// collapsed.
        /// </summary>
        private void ViewModelOnExplanatoryChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (_viewModel.Explanatory.HasValue)
            {
                ExplanatoryControl.Show(
                    _viewModel.Explanatory.Value.Title, 
                    _viewModel.Explanatory.Value.Description,
                    _viewModel.Explanatory.Value.ButtonText, 
                    null,
                    _viewModel.Explanatory.Value.Tag,
                    _viewModel.Explanatory.Value.MessageType);
            }
            else
            {
                ExplanatoryControl.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// With no ProgressBar value the control is collapsed; otherwise its text becomes the
        /// description and the control is shown.
        /// </summary>
        private void ViewModelOnProgressBarChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (_viewModel.ProgressBar.HasValue == false)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
            }
            else {
                ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
                ProgressBarControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Any mouse button press on the unfinished-document element counts as a click.
        /// </summary>
        private void UnfinishedDocument_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _viewModel.UnfinishedDocumentClickedCommand();
        }
        private void NewDocumentButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CreateDocumentButtonClickedCommand();
        }

        /// <summary>
        /// The unfinished-document element is collapsed, not hidden, when the view model turns it
        /// off.
        /// </summary>
        private void ViewModelOnUnfinishedDocumentButtonVisibleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            UnfinishedDocument.Visibility =
                _viewModel.UnfinishedDocumentButtonVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The totals are copied as ready-made text straight from the view model.
        /// </summary>
        private void ViewModelOnTotalTitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            TotalTitle.Text = _viewModel.TotalTitle;
        }

        private void ViewModelOnTotalAmountChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            TotalAmount.Text = _viewModel.TotalAmount;
        }

        private void ViewModelOnTotalMoneyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            TotalMoney.Text = _viewModel.TotalMoney;
        }

        /// <summary>
        /// The three dialog buttons become a two-valued result plus a flag: Positive gives
        /// (Positive, false), Negative gives (Negative, false) and Neutral gives (Negative, true).
        /// The dialog is removed in every case.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            _viewModel.ConfirmDialogResultCommand(tag,
                button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative,
                button == DialogButton.Neutral);

            MainContainerGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// Each ReadOnlyProperty pairs a view-model property name with its handler, and each
        /// Subscribe pairs a view-model request with its handler. Callbacks run through
        /// Dispatcher.RunOnUiThread, and every subscription is collected in _binds for OnUnloaded
        /// to dispose.
        /// </summary>
        private void BindViewModel()
        {
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.AddDocumentButtonVisible), ViewModelOnAddDocumentButtonVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), ViewModelOnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.IsFilterActive), ViewModelOnIsFilterActiveChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), ViewModelOnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.Subtitle), ViewModelOnSubtitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), ViewModelOnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalAmount), ViewModelOnTotalAmountChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalMoney), ViewModelOnTotalMoneyChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalTitle), ViewModelOnTotalTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.UnfinishedDocumentButtonVisible), ViewModelOnUnfinishedDocumentButtonVisibleChanged)
                .Subscribe(_viewModel.MultipleSelectRequested, ViewModelOnMultipleSelectRequested)
                .Subscribe(_viewModel.ShowDateRangeDialogRequested, ViewModelOnShowDateRangeDialogRequested)
                .Subscribe(_viewModel.ShowDateRangeTypeDialogRequested, ViewModelOnShowDateRangeTypeDialogRequested)
                .Subscribe(_viewModel.ShowDialogRequested, ViewModelOnShowDialogRequested)
                .Subscribe(_viewModel.StartSynchronizationRequested, ViewModelOnStartSynchronizationRequested)
                .Subscribe(_viewModel.DocumentCreatingTypeDialogRequested, ViewModelOnDocumentCreatingTypeDialogRequested)
                .Subscribe(_viewModel.StartCreateDocumentWithTypeRequested, ViewModelOnStartCreateDocumentWithTypeRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.OpenUnfinishedDocumentRequested, ViewModelOnOpenUnfinishedDocumentRequested)
                .Subscribe(_viewModel.ShowStoreDocumentRequest, ViewModelOnShowStoreDocumentRequest);
        }
    }
}
