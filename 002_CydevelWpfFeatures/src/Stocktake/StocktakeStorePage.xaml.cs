/*
 * Hosts a stocktake store's price-list browser inside a NavigationWindow. It turns UI events into
 * calls on the injected StocktakeStoreViewModel and applies the view model's state back onto the
 * page and the host window. The constructor installs a stub searcher, initializes the view model
 * with the shared SearcherProvider and creates the wrapper collection that the item lists show.
 * Loading configures the host toolbar and back button, subscribes to view-model streams into
 * _binds, starts the view model and wraps its PriceListElements. Unloading undoes this and raises
 * PageClosed. Dialogs the view model requests are added to the window's HostGrid and removed when
 * their result returns through the listener interfaces.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.PriceList.Controls;
using Cydevel.Wpf.Helpers;
using JetBrains.Annotations;
using MaterialDesignThemes.Wpf;
using static Cydevel.Core.Resources.Strings.CommonResources;

namespace Cydevel.Wpf.Features.Stocktake
{
    /// <summary>
    /// Контент страницы точки инвентаризации.
    /// </summary>
    public partial class StocktakeStorePage : Page, ConfirmDialog.IOnConfirmDialogResultListener, INotifyPropertyChanged,
        RadioDialog.IOnRadioDialogResultListener,
        IItemsListWorker
    {
        /// <summary>
        /// Passed to the item info control when adding a product, and used to navigate back to the
        /// stocktakes page once the view model reports it is closed.
        /// </summary>
        private readonly Core.Features.Login.AccountContext _accountContext;
        /* Параметром принимаем сразу viewModel, т.к. эта страница навигируется в окне StocktakePointsPage,
         * откуда переходим сюда безо всяких параметров, стейт которых нужно было бы тащить, а видьюмодел уже инъецирована в контекст,
         * так что всюду распихаем одну ссылку на нее, дабы не наплодить параметров, которые не передашь на переход */
        private readonly Core.Features.Stocktake.StocktakeStoreViewModel _viewModel;
        /// <summary>
        /// Null until SetupNavigationView runs on load. Dialogs, toolbar buttons, the search view
        /// and navigation all go through this window.
        /// </summary>
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// Taken from SearcherProvider.Default right after the stub is installed. On load its
        /// WrappedSearcher is pointed at the window's toolbar search view.
        /// </summary>
        private readonly SearcherProvider _searcherProvider;

        /// <summary>
        /// Both button instances are kept so the property handlers can add, remove and re-icon the
        /// same objects instead of creating new ones.
        /// </summary>
        private ToolbarButtonModel _sortToolbarButton;
        private ToolbarButtonModel _viewModeToolbarButton;

        /// <summary>
        /// Raised last in OnUnloaded, with this page as sender and null event args.
        /// </summary>
        public event EventHandler PageClosed;

        /// <summary>
        /// The order matters here: the stub searcher is installed before Default is read, and the
        /// view model is initialized with the provider before any load happens. _binds and
        /// ItemsListCollection exist before InitializeComponent builds the XAML.
        /// </summary>
        public StocktakeStorePage(Core.Features.Stocktake.StocktakeStoreViewModel viewModel, Core.Features.Login.AccountContext accountContext)
        {
            SearcherProvider.SetStubSearcher();
            _searcherProvider = SearcherProvider.Default;

            _accountContext = accountContext;
            _viewModel = viewModel;
            _viewModel.Init(_searcherProvider);
            _binds = new Disposable();
            ItemsListCollection = new Core.Helpers.DataList.ListDataWrapper<Core.Features.PriceList.IFolderElement>();
            InitializeComponent();
        }

        /// <summary>
        /// Starts as an empty wrapper until OnLoaded wraps the view model's PriceListElements. Only
        /// the list selected by the view mode gets it as its ItemsSource.
        /// </summary>
        public Core.Helpers.DataList.ListDataWrapper<Core.Features.PriceList.IFolderElement> ItemsListCollection { get; }

        #region Events

        /// <summary>
        /// Reverses SetupNavigationView: restores the menu toggle, hides the stocktake back button
        /// and detaches its handler so the window no longer calls into this page. It then stops the
        /// view model, disposes every subscription, puts the stub searcher back and raises
        /// PageClosed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _navigationWindow.MenuToggleButton.Visibility = Visibility.Visible;
            _navigationWindow.StocktakeBackButton.Visibility = Visibility.Collapsed;

            _navigationWindow.StocktakeBackButton.Click -= OnStocktakeBackButtonClick;

            _viewModel.StopCommand();
            _binds.Dispose();
            SearcherProvider.SetStubSearcher();
            PageClosed?.Invoke(this, null);
        }

        /// <summary>
        /// Holds every subscription made in CreatePropertyBinds. It is disposed once, in
        /// OnUnloaded.
        /// </summary>
        private readonly Disposable _binds;

        /// <summary>
        /// SetupNavigationView runs first because the property subscription immediately replays
        /// PriceListViewMode, which uses _viewModeToolbarButton. Subscriptions are made before
        /// StartCommand so events raised while starting are observed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SetupNavigationView();
            CreatePropertyBinds();
            _viewModel.StartCommand();
            ItemsListCollection.SetWrappedList(_viewModel.PriceListElements);
        }

        private void SetupNavigationView()
        {
            // Window.GetWindow gives null when the page is not in a window. The explicit cast
            // throws if the hosting window is not a NavigationWindow.
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);

            // Without a host window, no toolbar, back button or searcher is set up.
            if (_navigationWindow == null)
            {
                return;
            }

            // Hidden, unlike Collapsed, keeps the menu toggle's layout space, so the toolbar does
            // not shift.
            _navigationWindow.MenuToggleButton.Visibility = Visibility.Hidden;
            _navigationWindow.StocktakeBackButton.Visibility = Visibility.Visible;

            _navigationWindow.StocktakeBackButton.Click += OnStocktakeBackButtonClick;

            // The sort button carries id 111 and the price_menu_sort label, and forwards clicks to
            // OrderButtonClickedCommand.
            _sortToolbarButton = new ToolbarButtonModel(111, price_menu_sort, PackIconKind.Sort, () =>
            {
                _viewModel.OrderButtonClickedCommand();
            });

            // The icon shows the mode a click switches to: in Thumbnail mode it shows the list
            // icon, otherwise the module icon. The button has an empty label.
            _viewModeToolbarButton = new ToolbarButtonModel(110, "", _viewModel.PriceListViewMode == PriceListView.Thumbnail ? PackIconKind.ViewListOutline: PackIconKind.ViewModuleOutline, () =>
            {
                _viewModel.ChangeDisplayModeClickedCommand();
            });

            // Clearing first drops any toolbar buttons left by the previous page before this
            // page's two are added.
            _navigationWindow.ToolbarButtons.Clear();
            _navigationWindow.ToolbarButtons.Add(_sortToolbarButton);
            _navigationWindow.ToolbarButtons.Add(_viewModeToolbarButton);

            // Connects the window's search view to the shared provider before
            // OnOptionsCreatedCommand is called, so the view model sees the real searcher and not
            // the stub.
            _searcherProvider.WrappedSearcher = _navigationWindow.ToolbarSearchView;
            _viewModel.OnOptionsCreatedCommand();
        }

        private void OnStocktakeBackButtonClick(object sender, RoutedEventArgs args)
        {
            _viewModel.BackPressedCommand();
        }

        /// <summary>
        /// Shows the titles of every product matching a scanned barcode. The clicked index maps
        /// back into the same array; for example, with three matches, clicking the second gives
        /// index 1 and passes arg.Item1[1] with the original BarcodeArgs. The dialog is removed
        /// once a choice is made.
        /// </summary>
        private void ViewModelOnProductsByBarcodeSelectionRequest((Core.Api.Cydevel.Data.Product[], BarcodeArgs) arg)
        {
            VerticalButtonsDialog verticalButtonsDialog = new VerticalButtonsDialog(arg.Item1.Select(t => t.Title).ToArray()){CloseOnClickAway = true};
            verticalButtonsDialog.VerticalButtonsDialogResulted += index =>
            {
                _viewModel.ProductByBarcodeSelectedCommand(arg.Item1[index], arg.Item2);
                _navigationWindow.HostGrid.Children.Remove(verticalButtonsDialog);
            };

            _navigationWindow.HostGrid.Children.Add(verticalButtonsDialog);
        }

        /// <summary>
        /// Moves one category level up, the same as TopBackButton_OnClick.
        /// </summary>
        private void OnBackItemOnClicked(object sender, System.EventArgs e)
        {
            _viewModel.CategoryUpCommand();
        }

        /// <summary>
        /// This page is passed as the listener, so OnDialogResult receives the choice and removes
        /// the dialog from HostGrid.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs obj)
        {
            var confirmDialog = new ConfirmDialog(obj, this);
            confirmDialog.Dialog.CloseOnClickAway = true;
            _navigationWindow.HostGrid.Children.Add(confirmDialog);
        }

        /// <summary>
        /// Messages are queued on the Snackbar and shown one after another.
        /// </summary>
        private void ViewModelOnToastRequested(ToastRequestedArgs obj)
        {
            Snackbar.MessageQueue.Enqueue(obj.Message);
        }

        /// <summary>
        /// This page is the listener, so OnRadioDialogResult gets the chosen index and removes the
        /// dialog.
        /// </summary>
        private void ViewModelOnSingleChoiseRequested(SingleChoiseRequestedArgs e)
        {
            var dialog = new RadioDialog(e, this);
            dialog.Dialog.CloseOnClickAway = true;
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        private void ViewModelOnShowAddedItemsRequested(object obj)
        {
        }

        /// <summary>
        /// Opens an info control for adding the given product with the requested amount. When it
        /// closes, it is removed from HostGrid and the view model is told through
        /// ItemClosedCommand.
        /// </summary>
        private void ViewModelOnShowItemRequested(Core.Features.PriceList.ViewModels.Common.ShowItemRequestedArgs obj)
        {
            var itemInfoControl = StocktakeItemInfoControl.CreateForAdding(_accountContext, obj.ProductServerId, obj.Amount);
            itemInfoControl.StocktakeItemClosed += () =>
            {
                _navigationWindow.HostGrid.Children.Remove(itemInfoControl);
                _viewModel.ItemClosedCommand();
            };
            _navigationWindow.HostGrid.Children.Add(itemInfoControl);
        }

        /// <summary>
        /// Unlike the other back handlers, this goes to the category root through
        /// CategoryRootCommand instead of one level up.
        /// </summary>
        private void CategoryUpButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CategoryRootCommand();
        }

        #endregion

        /// <summary>
        /// DialogButton.Positive maps to Positive and any other button to Negative. The tag goes
        /// back unchanged so the view model can match the answer to its request.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            _viewModel.ConfirmDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passes the request's tag and the chosen item index to the view model, then closes the
        /// dialog.
        /// </summary>
        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            _viewModel.SingleChoiseResultCommand(tag, which);
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// These flags are constant false, so amount and price blocks stay hidden and category
        /// ordering is never enabled.
        /// </summary>
        public bool AmountBlockVisible => false;

        public bool PriceBlockVisible => false;

        public bool CategoriesOrderModeEnabled => false;

        #region ItemsListBind

        /// <summary>
        /// Each command is created on first access and then reused.
        /// </summary>
        private System.Windows.Input.ICommand _productClickAttachment;
        private System.Windows.Input.ICommand _folderClickAttachment;
        private System.Windows.Input.ICommand _categoryUpClickAttachment;
        private System.Windows.Input.ICommand _categoryDownClickAttachment;

        /// <summary>
        /// Command ProductClickAttachment
        /// </summary>
        public System.Windows.Input.ICommand ProductClickedCommand
        {
            get
            {
                // CanExecuteAttachmentChecked is evaluated once, here, and its bool is handed to
                // the CommandHandler.
                if (_productClickAttachment == null)
                {
                    _productClickAttachment = new CommandHandler(OnProductClicked, CanExecuteAttachmentChecked());
                }

                return _productClickAttachment;
            }
        }

        /// <summary>
        /// Command FolderClickAttachment
        /// </summary>
        public System.Windows.Input.ICommand FolderClickedCommand
        {
            get
            {
                if (_folderClickAttachment == null)
                {
                    _folderClickAttachment = new CommandHandler(OnFolderClicked, CanExecuteAttachmentChecked());
                }

                return _folderClickAttachment;
            }
        }

        /// <summary>
        /// Command CategoryUpClickAttachment
        /// </summary>
        public ICommand CategoryUpClickedCommand
        {
            get
            {
                if (_categoryUpClickAttachment == null)
                {
                    _categoryUpClickAttachment = new CommandHandler(OnCategoryUpClicked, CanExecuteAttachmentChecked());
                }

                return _categoryUpClickAttachment;
            }
        }

        /// <summary>
        /// Command CategoryDownClickAttachment
        /// </summary>
        public ICommand CategoryDownClickedCommand
        {
            get
            {
                if (_categoryDownClickAttachment == null)
                {
                    _categoryDownClickAttachment = new CommandHandler(OnCategoryDownClicked, CanExecuteAttachmentChecked());
                }

                return _categoryDownClickAttachment;
            }
        }

        /// <summary>
        /// The parameter must be a boxed Guid. Unboxing null or another type throws.
        /// </summary>
        private void OnProductClicked(object param)
        {
            Guid serverId = (Guid)param;
            _viewModel.PriceListItemClickCommand(serverId);
        }

        /// <summary>
        /// A folder click opens that category by its server id.
        /// </summary>
        private void OnFolderClicked(object param)
        {
            Guid serverId = (Guid)param;
            _viewModel.CategorySelectedCommand(serverId);
        }

        private void OnCategoryUpClicked(object param)
        {
        }

        private void OnCategoryDownClicked(object param)
        {
        }

        /// <summary>
        /// Returns true, so every command built here is enabled.
        /// </summary>
        private bool CanExecuteAttachmentChecked()
        {
            return true;
        }

        #endregion

        private void TopBackButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CategoryUpCommand();
        }

        /// <summary>
        /// Makes three kinds of subscription, all collected in _binds: scroll-to-top requests,
        /// view-model property changes and the view model's dialog and notification request
        /// streams.
        /// </summary>
        private void CreatePropertyBinds()
        {
            // SynchronizationContext.Current is captured when this runs in OnLoaded, so callbacks
            // are posted back to the UI thread.
            _binds.Add(_viewModel.ScrollToTopRequest
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(_ =>
                {
                    // Each visible list is scrolled. The code assumes the ScrollViewer is the
                    // first child of the first child in each list's visual tree; if the as-cast
                    // fails, nothing scrolls.
                    foreach (var target in new ItemsControl[] {TileItemsList, ItemsList, TileItemsWithoutImageList, ItemsWithoutImageList})
                    {
                        if (target.Visibility == Visibility.Visible)
                        {
                            var scrollViewer = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(target, 0), 0) as ScrollViewer;
                            scrollViewer?.ScrollToTop();
                        }
                    }
                }));

            // Turns the view model's PropertyChanged into an observable. Each branch matches one
            // property name and re-reads the current value from the view model, not from the
            // event.
            _binds.Add(Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(ev => _viewModel.PropertyChanged += ev, ev => _viewModel.PropertyChanged -= ev)
                // The view mode was set before this subscription, so its branch runs once at start.
                .StartWith(new System.Reactive.EventPattern<PropertyChangedEventArgs>(_viewModel, new PropertyChangedEventArgs(nameof(_viewModel.PriceListViewMode))))
                .ObserveOn(SynchronizationContext.Current)
                .Subscribe(ev =>
                {
                    // Only a change to true acts: the window navigates back to the stocktakes
                    // page. A change to false is ignored.
                    if (string.Equals(nameof(_viewModel.IsClosed), ev.EventArgs.PropertyName))
                    {
                        if (_viewModel.IsClosed)
                        {
                            _navigationWindow.NavigationPanel.NavigateToStocktakesPage(_accountContext);
                        }
                    }else if (string.Equals(nameof(_viewModel.ListViewModeButtonVisible), ev.EventArgs.PropertyName))
                    {
                        // The Contains check stops a repeated true notification from adding the
                        // button twice. Removing an absent button on false does nothing.
                        if (_viewModel.ListViewModeButtonVisible)
                        {
                            if (!_navigationWindow.ToolbarButtons.Contains(_viewModeToolbarButton))
                            {
                                _navigationWindow.ToolbarButtons.Add(_viewModeToolbarButton);
                            }
                        }
                        else
                        {
                            _navigationWindow.ToolbarButtons.Remove(_viewModeToolbarButton);
                        }
                    }
                    else if (string.Equals(nameof(_viewModel.SearchButtonVisible), ev.EventArgs.PropertyName))
                    {
                        // Collapsed removes the search view from the toolbar layout entirely.
                        _navigationWindow.ToolbarSearchView.Visibility = _viewModel.SearchButtonVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (string.Equals(nameof(_viewModel.OrderButtonVisible), ev.EventArgs.PropertyName))
                    {
                        if (_viewModel.OrderButtonVisible)
                        {
                            if (!_navigationWindow.ToolbarButtons.Contains(_sortToolbarButton))
                            {
                                _navigationWindow.ToolbarButtons.Add(_sortToolbarButton);
                            }
                        }
                        else
                        {
                            _navigationWindow.ToolbarButtons.Remove(_sortToolbarButton);
                        }
                    }
                    else if (string.Equals(nameof(_viewModel.Inactive), ev.EventArgs.PropertyName))
                    {
                        // Shows or hides the Inactive element on the page.
                        Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (string.Equals(nameof(_viewModel.Explanatory), ev.EventArgs.PropertyName))
                    {
                        // An empty Explanatory hides the explanation panel. Otherwise its title,
                        // description, button text and action, and message type are shown, with
                        // null for the fifth argument.
                        var explanatory = _viewModel.Explanatory;
                        if (explanatory.HasNoValue)
                        {
                            SearchExplanatory.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            SearchExplanatory.Show(explanatory.Value.Title, explanatory.Value.Description, explanatory.Value.ButtonText, explanatory.Value.ButtonAction, null, explanatory.Value.MessageType);
                        }
                    }
                    else if (string.Equals(nameof(_viewModel.ProgressBar), ev.EventArgs.PropertyName))
                    {
                        // Progress is visible only while the view model holds a progress value.
                        Progress.Visibility = _viewModel.ProgressBar.HasNoValue ? Visibility.Collapsed : Visibility.Visible;
                        if (_viewModel.ProgressBar.HasNoValue)
                        {
                            // This return only ends the current callback; the subscription stays
                            // active.
                            return;
                        }
                        // The label text is set only when a value exists.
                        Progress.Label.Content = _viewModel.ProgressBar.Value.Text;
                    }
                    else if (string.Equals(nameof(_viewModel.UpButtonVisibilty), ev.EventArgs.PropertyName))
                    {
                        // Shows or hides CategoryUpButton to match the view model.
                        CategoryUpButton.Visibility = _viewModel.UpButtonVisibilty ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (string.Equals(nameof(_viewModel.CategoryTitleVisibility), ev.EventArgs.PropertyName))
                    {
                        CategoryTitleGrid.Visibility = _viewModel.CategoryTitleVisibility ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else if (string.Equals(nameof(_viewModel.CategoryTitle), ev.EventArgs.PropertyName))
                    {
                        CategoryTitle.Text = _viewModel.CategoryTitle;
                    }
                    else if (string.Equals(nameof(_viewModel.PriceListViewMode), ev.EventArgs.PropertyName) || string.Equals(nameof(_viewModel.ProductsViewMode), ev.EventArgs.PropertyName))
                    {
                        // A change to either mode reruns this branch, so the icon and the bound
                        // list always match the current pair of PriceListViewMode and
                        // ProductsViewMode.
                        _viewModeToolbarButton.Icon = _viewModel.PriceListViewMode == PriceListView.Thumbnail
                            ? PackIconKind.ViewListOutline
                            : PackIconKind.ViewModuleOutline;
                        // Exactly one of the four lists is visible and bound at a time; the others
                        // get a null ItemsSource, so only one control holds the collection.
                        // Mapping: List with images uses ItemsList, List without images uses
                        // ItemsWithoutImageList, Tiles with images uses TileItemsList, and Tiles
                        // without images uses TileItemsWithoutImageList. Any other
                        // ProductsViewMode leaves the lists as they were.
                        switch (_viewModel.PriceListViewMode)
                        {
                            case PriceListView.List:
                            {
                                switch (_viewModel.ProductsViewMode)
                                {
                                    case ProductsViewMode.WithImages:
                                        TileItemsWithoutImageList.ItemsSource = null;
                                        ItemsWithoutImageList.ItemsSource = null;
                                        TileItemsList.ItemsSource = null;
                                        ItemsList.ItemsSource = ItemsListCollection;
                                        ItemsList.Visibility =  Visibility.Visible;
                                        TileItemsList.Visibility = Visibility.Collapsed;
                                        ItemsWithoutImageList.Visibility = Visibility.Collapsed;
                                        TileItemsWithoutImageList.Visibility = Visibility.Collapsed;
                                        break;
                                    case ProductsViewMode.WithoutImages:
                                        TileItemsWithoutImageList.ItemsSource = null;
                                        ItemsList.ItemsSource = null;
                                        TileItemsList.ItemsSource = null;
                                        ItemsWithoutImageList.ItemsSource = ItemsListCollection;
                                        ItemsWithoutImageList.Visibility = Visibility.Visible;
                                        TileItemsWithoutImageList.Visibility = Visibility.Collapsed;
                                        ItemsList.Visibility = Visibility.Collapsed;
                                        TileItemsList.Visibility = Visibility.Collapsed;
                                        break;
                                }

                                break;
                            }
                            case PriceListView.Thumbnail:
                                switch (_viewModel.ProductsViewMode)
                                {
                                    case ProductsViewMode.WithImages:
                                        TileItemsWithoutImageList.ItemsSource = null;
                                        ItemsList.ItemsSource = null;
                                        ItemsWithoutImageList.ItemsSource = null;
                                        TileItemsList.ItemsSource = ItemsListCollection;
                                        ItemsList.Visibility = Visibility.Collapsed;
                                        TileItemsList.Visibility = Visibility.Visible;
                                        ItemsWithoutImageList.Visibility = Visibility.Collapsed;
                                        TileItemsWithoutImageList.Visibility = Visibility.Collapsed;
                                        break;
                                    case ProductsViewMode.WithoutImages:
                                        TileItemsList.ItemsSource = null;
                                        ItemsList.ItemsSource = null;
                                        ItemsWithoutImageList.ItemsSource = null;
                                        TileItemsWithoutImageList.ItemsSource = ItemsListCollection;
                                        ItemsWithoutImageList.Visibility = Visibility.Collapsed;
                                        TileItemsWithoutImageList.Visibility = Visibility.Visible;
                                        ItemsList.Visibility = Visibility.Collapsed;
                                        TileItemsList.Visibility = Visibility.Collapsed;
                                        break;
                                }

                                break;
                            default:
                                // Any PriceListView other than List or Thumbnail throws from
                                // inside the subscriber.
                                throw new ArgumentOutOfRangeException(nameof(PriceListView));
                        }
                    }
                }));

            // Each request stream is routed to its handler through a builder given _binds and
            // Dispatcher.RunOnUiThread. These handlers touch HostGrid and the Snackbar, which
            // belong to the UI thread.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.ShowItemRequested, ViewModelOnShowItemRequested)
                .Subscribe(_viewModel.SingleChoiseRequested, ViewModelOnSingleChoiseRequested)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.ProductsByBarcodeSelectionRequest, ViewModelOnProductsByBarcodeSelectionRequest);
        }
    }
}
