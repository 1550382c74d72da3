/*
 * Shows a store document's price list inside a NavigationWindow, passing user actions to a
 * StoreDocumentPriceListViewModel and reflecting its state back into the window. The constructor
 * resolves and initializes the view model. Loaded then takes over the window's toolbar, back
 * button and search view, subscribes to the view model's property changes and request streams,
 * starts the view model and wraps its PriceListElements. Unloaded reverses those window changes,
 * stops the view model and disposes every subscription held in _binds. View-model requests open
 * dialogs or an item detail control as children of the window's HostGrid, and each result goes
 * back through a view-model command before the dialog is removed.
 */
namespace Cydevel.Wpf.Features.StoreDocuments {
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Core.Database.ApplicationDatabase.Entities;
    using Core.Features.Fiscal;
    using Core.Features.Login;
    using Core.Features.PriceList;
    using Core.Features.PriceList.ViewModels.Common;
    using Core.Features.StoreDocuments.Models.Get;
    using Core.Features.StoreDocuments.ViewModels;
    using Core.Helpers;
    using Core.Helpers.DataList;
    using Core.Helpers.Mvvm;
    using Core.Helpers.ViewModel;
    using Core.Resources.Strings;
    using Wpf.Helpers;
    using Helpers.Dialogs;
    using Cydevel.Wpf.Features.Helpers;
    using static Helpers.Dialogs.ConfirmDialog;
    using static Helpers.Dialogs.RadioDialog;
    using Infrastructure;
    using MaterialDesignThemes.Wpf;
    using Sale;
    using PriceList.Controls;
    using Product = Core.Api.Cydevel.Data.Product;



    /// <summary>
    /// Interaction logic for StoreDocumentPriceListControl.xaml
    /// </summary>
    public partial class StoreDocumentPriceListControl : IOnConfirmDialogResultListener, INotifyPropertyChanged, IOnRadioDialogResultListener, IItemsListWorker {

        /// <summary>
        /// Raised with null event args as the last step of OnUnloaded, after the window and view
        /// model have been reset.
        /// </summary>
        public event EventHandler PageClosed;

        /// <summary>
        /// Used to resolve the view model, to open the item detail control and to navigate back to
        /// the store documents page once the view model reports IsClosed.
        /// </summary>
        private readonly AccountContext _accountContext;

        /// <summary>
        /// Passed to the view model's Init and to every item detail control opened from this page,
        /// so added items target this document.
        /// </summary>
        private readonly Guid _storeDocumentId;

        private StoreDocumentPriceListViewModel _viewModel;
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// The shared default provider, taken after resetting it to the stub; SetupNavigationView
        /// later points its WrappedSearcher at the toolbar search view.
        /// </summary>
        private readonly SearcherProvider _searcherProvider;

        /// <summary>
        /// Both toolbar buttons are kept as fields so the property handlers can add and remove
        /// these same instances and update the view-mode icon.
        /// </summary>
        private ToolbarButtonModel _sortToolbarButton;
        private ToolbarButtonModel _viewModeToolbarButton;

        /// <summary>
        /// One wrapper shared by the four item lists; OnLoaded gives it the view model's
        /// PriceListElements, and the view-mode handler decides which list shows it.
        /// </summary>
        public ListDataWrapper<IFolderElement> ItemsListCollection { get; }

        /// <summary>
        /// Holds the view-model subscriptions made in CreatePropertyBinds; OnUnloaded disposes it
        /// to detach them all at once.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// The view model searches through the shared provider, which is given the toolbar's
        /// search view once the control is in a window.
        /// </summary>
        public StoreDocumentPriceListControl(AccountContext accountContext, Guid storeDocumentId) {
            // A null account context throws at once, since the resolver is needed on the next
            // lines.
            this._accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            this._storeDocumentId = storeDocumentId;
            // The shared searcher is reset to the stub before Default is read; OnUnloaded resets
            // it the same way when the page goes away.
            SearcherProvider.SetStubSearcher();
            this._searcherProvider = SearcherProvider.Default;

            this._viewModel = accountContext.Resolver.Resolve<StoreDocumentPriceListViewModel>();
            // The view model gets the provider and the document id before the XAML is built and
            // before any Loaded handling runs.
            this._viewModel.Init(this._searcherProvider, storeDocumentId);
            this.ItemsListCollection = new ListDataWrapper<IFolderElement>();
            // The control is its own DataContext, so the XAML binds to ItemsListCollection and to
            // the command and flag properties in the PriceListAttachmentItems region.
            this.DataContext = this;

            this.InitializeComponent();

            // Window setup waits for Loaded because Window.GetWindow only finds the host window
            // once the control is in a window's visual tree.
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }


        /// <summary>
        /// Undoes SetupNavigationView's window changes: the menu toggle returns, the back button
        /// hides and loses its click handler, and only then is the view model stopped and the
        /// subscriptions disposed.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs) {
            this._navigationWindow.MenuToggleButton.Visibility = Visibility.Visible;
            this._navigationWindow.StocktakeBackButton.Visibility = Visibility.Collapsed;
            _navigationWindow.StocktakeBackButton.Click -= this.OnStocktakeBackButtonClick;
            this._viewModel.StopCommand();
            this._binds.Dispose();
            SearcherProvider.SetStubSearcher();

            PageClosed?.Invoke(this, null);
        }

        /// <summary>
        /// SetupNavigationView runs first because the handlers created in CreatePropertyBinds use
        /// _navigationWindow and the two toolbar buttons it creates.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            this.SetupNavigationView();

            this.CreatePropertyBinds();

            // Subscriptions are in place before StartCommand, so property changes and requests
            // raised while starting already reach the handlers.
            this._viewModel.StartCommand();

            // The wrapper receives the view model's list only after the view model has started.
            this.ItemsListCollection.SetWrappedList(this._viewModel.PriceListElements);
        }

        private void SetupNavigationView() {
            // A direct cast: a host window of another type throws, while a control that is not in
            // any window gives null and the setup stops here.
            this._navigationWindow = (NavigationWindow)Window.GetWindow(this);

            if (this._navigationWindow == null)
                return;

            this._navigationWindow.MenuToggleButton.Visibility = Visibility.Collapsed;
            this._navigationWindow.StocktakeBackButton.Visibility = Visibility.Visible;
            this._navigationWindow.StocktakeBackButton.Click += this.OnStocktakeBackButtonClick;

            // The sort button calls OrderButtonClickedCommand; its visibility is managed later by
            // the OrderButtonVisible handler.
            this._sortToolbarButton = new ToolbarButtonModel(111, CommonResources.price_menu_sort,
                PackIconKind.Sort, () => { this._viewModel.OrderButtonClickedCommand(); });
            // The initial icon is ViewList for every mode except Thumbnail; the view-mode handler
            // recomputes it on each property change, e.g. Thumbnail gives ViewModule.
            this._viewModeToolbarButton = new ToolbarButtonModel(110, ""
                , this._viewModel.PriceListViewMode != PriceListView.Thumbnail ? PackIconKind.ViewList : PackIconKind.ViewModule
                , () => { this._viewModel.ChangeDisplayModeClickedCommand(); });

            // Buttons left by a previous page are cleared so that only this page's two buttons
            // remain.
            this._navigationWindow.ToolbarButtons.Clear();
            this._navigationWindow.ToolbarButtons.Add(this._sortToolbarButton);
            this._navigationWindow.ToolbarButtons.Add(this._viewModeToolbarButton);

            // From here the view model's searches go through the provider to the toolbar search
            // view.
            this._searcherProvider.WrappedSearcher = this._navigationWindow.ToolbarSearchView;
            // The view model is told the options exist only after both toolbar buttons are in the
            // window.
            this._viewModel.OnOptionsCreatedCommand();
        }

        private void OnStocktakeBackButtonClick(object sender, RoutedEventArgs eventArgs) {
            this._viewModel.BackPressedCommand();
        }

        private void CreatePropertyBinds() {
            // On a scroll-to-top request each visible list is scrolled; the ScrollViewer is taken
            // as the first child of the list's first visual child, and the as-cast skips a list
            // whose template differs.
            Bind.CreateBuilder(this._viewModel, this._binds, Dispatcher.RunOnUiThread).Subscribe(this._viewModel.ScrollToTopRequest, () => {
                foreach (var c in new[]
                {
                    this.TileItemsList, this.ItemsList, this.TileItemsWithoutImageList, this.ItemsWithoutImageList
                }) {
                    if (c.Visibility == Visibility.Visible) {
                        (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(c, 0), 0) as ScrollViewer)?.ScrollToTop();
                    }
                }
            });

            // Every handler below ignores arg.PropertyName, so each one recomputes its part of the
            // UI from the current view-model state on any property change.
            // The lambdas below are collected here and attached as one handler, so OnUnloaded can
            // detach them through _binds.
            PropertyChangedEventHandler viewModelChanged = null;

            // Once the view model reports IsClosed, any later property change navigates the window
            // to the store documents page.
            viewModelChanged += (s, arg) => {
                if (this._viewModel.IsClosed) {
                    this._navigationWindow.NavigationPanel.NavigateToStoreDocumentsPage(this._accountContext, true);
                }
            };

            viewModelChanged += (s, arg) => {
                // The Contains check keeps the view-mode button from being added a second time
                // when the flag stays true across changes.
                if (this._viewModel.ListViewModeButtonVisible) {
                    if (!this._navigationWindow.ToolbarButtons.Contains(this._viewModeToolbarButton))
                        this._navigationWindow.ToolbarButtons.Add(this._viewModeToolbarButton);
                } else {
                    // Remove on a button that is not in the collection does nothing, so repeated
                    // false values are harmless.
                    this._navigationWindow.ToolbarButtons.Remove(this._viewModeToolbarButton);
                }
            };

            viewModelChanged += (ep, arg) => {
                this._navigationWindow.ToolbarSearchView.Visibility = this._viewModel.SearchButtonVisible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            };

            viewModelChanged += (s, arg) => {
                if (this._viewModel.OrderButtonVisible) {
                    // Same add-once and remove pattern as the view-mode button, driven by
                    // OrderButtonVisible.
                    if (!this._navigationWindow.ToolbarButtons.Contains(this._sortToolbarButton))
                        this._navigationWindow.ToolbarButtons.Add(this._sortToolbarButton);
                } else
                    this._navigationWindow.ToolbarButtons.Remove(this._sortToolbarButton);
            };

            viewModelChanged += (ep, arg) => {
                this.Inactive.Visibility = this._viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
            };

            viewModelChanged += (ep, arg) => {
                var explanatoryMaybe = this._viewModel.Explanatory;

                // With no explanatory content the panel is Hidden rather than Collapsed, so it
                // keeps its layout space.
                if (explanatoryMaybe.HasNoValue) {
                    this.SearchExplanatory.Visibility = Visibility.Hidden;
                } else {
                    this.SearchExplanatory.Show(
                        explanatoryMaybe.Value.Title,
                        explanatoryMaybe.Value.Description,
                        explanatoryMaybe.Value.ButtonText,
                        explanatoryMaybe.Value.ButtonAction,
                        explanatoryMaybe.Value.Tag,
                        explanatoryMaybe.Value.MessageType);
                }
            };

            viewModelChanged += (ep, arg) => {
                // The progress control is shown only while ProgressBar has a value, and its label
                // then takes that value's Text.
                this.Progress.Visibility = this._viewModel.ProgressBar.HasNoValue
                    ? Visibility.Collapsed
                    : Visibility.Visible;

                if (!this._viewModel.ProgressBar.HasNoValue) {
                    this.Progress.Label.Content = this._viewModel.ProgressBar.Value.Text;
                }
            };

            viewModelChanged += (ep, arg) => {
                // UpButtonVisibilty and CategoryTitleVisibility map true to Visible and false to
                // Collapsed.
                this.CategoryUpButton.Visibility = this._viewModel.UpButtonVisibilty
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            };

            viewModelChanged += (ep, arg) => {
                this.CategoryTitleGrid.Visibility = this._viewModel.CategoryTitleVisibility
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            };

            viewModelChanged += (ep, arg) => {
                this.CategoryTitle.Text = this._viewModel.CategoryTitle;
            };
            viewModelChanged += (ep, arg) => {
                // The icon is ViewList only for the List mode; every other mode shows ViewModule.
                this._viewModeToolbarButton.Icon = this._viewModel.PriceListViewMode == PriceListView.List
                    ? PackIconKind.ViewList
                    : PackIconKind.ViewModule;

                // Exactly one of the four lists gets ItemsListCollection and is made visible. The
                // other three get a null source and are collapsed, so the collection is never
                // bound to two controls. The guarded cases must stay above the unguarded ones, or
                // ProductsViewMode.WithImages would never be matched.
                switch (this._viewModel.PriceListViewMode) {
                    case PriceListView.List when this._viewModel.ProductsViewMode == ProductsViewMode.WithImages:
                        this.TileItemsWithoutImageList.ItemsSource = null;
                        this.ItemsWithoutImageList.ItemsSource = null;
                        this.TileItemsList.ItemsSource = null;
                        this.ItemsList.ItemsSource = this.ItemsListCollection;
                        this.ItemsList.Visibility = Visibility.Visible;
                        this.TileItemsList.Visibility = Visibility.Collapsed;
                        this.ItemsWithoutImageList.Visibility = Visibility.Collapsed;
                        this.TileItemsWithoutImageList.Visibility = Visibility.Collapsed;
                        break;
                    case PriceListView.List:
                        this.TileItemsWithoutImageList.ItemsSource = null;
                        this.ItemsList.ItemsSource = null;
                        this.TileItemsList.ItemsSource = null;
                        this.ItemsWithoutImageList.ItemsSource = this.ItemsListCollection;
                        this.ItemsWithoutImageList.Visibility = Visibility.Visible;
                        this.TileItemsWithoutImageList.Visibility = Visibility.Collapsed;
                        this.ItemsList.Visibility = Visibility.Collapsed;
                        this.TileItemsList.Visibility = Visibility.Collapsed;
                        break;
                    case PriceListView.Thumbnail when this._viewModel.ProductsViewMode == ProductsViewMode.WithImages:
                        this.TileItemsWithoutImageList.ItemsSource = null;
                        this.ItemsList.ItemsSource = null;
                        this.ItemsWithoutImageList.ItemsSource = null;
                        this.TileItemsList.ItemsSource = this.ItemsListCollection;
                        this.ItemsList.Visibility = Visibility.Collapsed;
                        this.TileItemsList.Visibility = Visibility.Visible;
                        this.ItemsWithoutImageList.Visibility = Visibility.Collapsed;
                        this.TileItemsWithoutImageList.Visibility = Visibility.Collapsed;
                        break;
                    case PriceListView.Thumbnail:
                        this.TileItemsList.ItemsSource = null;
                        this.ItemsList.ItemsSource = null;
                        this.ItemsWithoutImageList.ItemsSource = null;
                        this.TileItemsWithoutImageList.ItemsSource = this.ItemsListCollection;
                        this.ItemsWithoutImageList.Visibility = Visibility.Collapsed;
                        this.TileItemsWithoutImageList.Visibility = Visibility.Visible;
                        this.ItemsList.Visibility = Visibility.Collapsed;
                        this.TileItemsList.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        // A view mode other than List or Thumbnail throws from inside the handler.
                        throw new ArgumentOutOfRangeException(nameof(PriceListView));
                }
            };

            // Each PropertyChanged event is passed to the UI thread through
            // Dispatcher.RunOnUiThread before the combined handler runs its lambdas in the order
            // they were added.
            this._binds.Add(Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => this._viewModel.PropertyChanged += h, h => this._viewModel.PropertyChanged -= h)
                .Subscribe(p => Dispatcher.RunOnUiThread(() => viewModelChanged(p.Sender, p.EventArgs))));

            // Each request stream is handled on the UI thread, and these subscriptions also go
            // into _binds so they end with the page.
            Bind.CreateBuilder(this._viewModel, this._binds, Dispatcher.RunOnUiThread)
                .Subscribe(this._viewModel.ShowItemRequested, this.ViewModelOnShowItemRequested)
                .Subscribe(this._viewModel.SelectDocumentClosingTypeDialogRequested, this.ViewModelOnSelectDocumentClosingTypeDialogRequested)
                .Subscribe(this._viewModel.SingleChoiseRequested, this.ViewModelOnSingleChoiseRequested)
                .Subscribe(this._viewModel.ToastRequested, this.ViewModelOnToastRequested)
                .Subscribe(this._viewModel.ProductsByBarcodeSelectionRequest, this.ViewModelOnProductsByBarcodeSelectionRequest);
        }

        /// <summary>
        /// The dialog lists the products' titles in array order, so the chosen index maps straight
        /// back; e.g. titles A and B with B picked give index 1 and arg.Item1[1], sent with the
        /// original barcode arguments.
        /// </summary>
        private void ViewModelOnProductsByBarcodeSelectionRequest((Product[], BarcodeArgs) arg) {
            var dialog = new VerticalButtonsDialog(arg.Item1.Select(t => t.Title).ToArray(), null, false) { CloseOnClickAway = true };

            dialog.VerticalButtonsDialogResulted += index => {
                this._viewModel.ProductByBarcodeSelectedCommand(arg.Item1[index], arg.Item2);
                this._navigationWindow.HostGrid.Children.Remove(dialog);
            };

            this._navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Hide and Delete each send the matching closing type to the view model and then remove
        /// the dialog from the host grid.
        /// </summary>
        private void ViewModelOnSelectDocumentClosingTypeDialogRequested() {
            var dialog = new DocumentClosingTypeDialog();

            dialog.OnHideClicked += (sender, args) => {
                this._viewModel.SelectDocumentClosingTypeDialogResultCommand(
                    StoreDocumentPriceListViewModel.DocumentClosingType.Hide);
                this._navigationWindow.HostGrid.Children.Remove(dialog);
            };

            dialog.OnDeleteClicked += (sender, args) => {
                this._viewModel.SelectDocumentClosingTypeDialogResultCommand(
                    StoreDocumentPriceListViewModel.DocumentClosingType.Delete);
                this._navigationWindow.HostGrid.Children.Remove(dialog);
            };

            dialog.Dialog.CloseOnClickAway = true;

            this._navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Opens the item detail control in adding mode for the requested product and amount; when
        /// it closes, it is removed and the view model is told through ItemClosedCommand.
        /// </summary>
        private void ViewModelOnShowItemRequested(ShowItemRequestedArgs obj) {
            var itemInfoControl = StoreDocumentItemInfoControl.NewInstanceForAdding(this._accountContext,
                obj.ProductServerId, this._storeDocumentId, obj.Amount);
            itemInfoControl.WindowClosed += (o, e) => {
                this._navigationWindow.HostGrid.Children.Remove(itemInfoControl);
                this._viewModel.ItemClosedCommand();
            };

            this._navigationWindow.HostGrid.Children.Add(itemInfoControl);
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs obj) {
            // The control is passed as the listener, so the dialog's answer arrives in
            // OnDialogResult.
            var confirmDialog = new ConfirmDialog(obj, this);
            confirmDialog.Dialog.CloseOnClickAway = true;

            this._navigationWindow.HostGrid.Children.Add(confirmDialog);
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs obj) {
            // Messages queue in the snackbar and are shown one after another.
            this.Snackbar.MessageQueue.Enqueue(obj.Message);
        }

        private void ViewModelOnSingleChoiseRequested(SingleChoiseRequestedArgs e) {
            // The control is the listener, so the choice comes back through OnRadioDialogResult.
            this._navigationWindow.HostGrid.Children.Add(new RadioDialog(e, this) { Dialog = { CloseOnClickAway = true } });
        }

        private void ViewModelOnShowAddedItemsRequested(object obj) { }

        private void CategoryUpButtonOnClick(object sender, RoutedEventArgs e) {
            // Calls CategoryRootCommand, while TopBackButton_OnClick calls CategoryUpCommand.
            this._viewModel.CategoryRootCommand();
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button) {
            // Only DialogButton.Positive becomes Positive; any other button is reported as
            // Negative, together with the dialog's tag.
            _viewModel.ConfirmDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag) {
            // The chosen index and the tag go to the view model before the dialog is removed from
            // the host grid.
            _viewModel.SingleChoiseResultCommand(tag, which);
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        #region PriceListAttachmentItems

        /// <summary>
        /// These three flags always return false on this page.
        /// </summary>
        public bool AmountBlockVisible => false;

        public bool PriceBlockVisible => false;

        public bool CategoriesOrderModeEnabled => false;

        private ICommand _productClickAttachment;
        private ICommand _folderClickAttachment;
        private ICommand _categoryUpClickAttachment;
        private ICommand _categoryDownClickAttachment;

        /// <summary>
        /// Each command is created on first read and cached; CanExecuteAttachmentChecked is called
        /// once at creation and passes its value, true, to the handler.
        /// </summary>
        public ICommand ProductClickedCommand =>
            _productClickAttachment ?? (_productClickAttachment =
                new CommandHandler(OnProductClicked, CanExecuteAttachmentChecked()));

        public ICommand FolderClickedCommand =>
            _folderClickAttachment ?? (_folderClickAttachment =
                new CommandHandler(OnFolderClicked, CanExecuteAttachmentChecked()));

        public ICommand CategoryUpClickedCommand =>
            _categoryUpClickAttachment ?? (_categoryUpClickAttachment =
                new CommandHandler(OnCategoryUpClicked, CanExecuteAttachmentChecked()));

        public ICommand CategoryDownClickedCommand =>
            _categoryDownClickAttachment ?? (_categoryDownClickAttachment =
                new CommandHandler(OnCategoryDownClicked, CanExecuteAttachmentChecked()));

        private void OnProductClicked(object param) {
            // The parameter is unboxed to a Guid, so anything other than a boxed Guid throws.
            var productServerId = (Guid) param;
            this._viewModel.PriceListItemClickCommand(productServerId);
        }

        private void OnFolderClicked(object param) {
            // The folder's Guid is sent to the view model as the selected category.
            var categoryLocalId = (Guid) param;
            this._viewModel.CategorySelectedCommand(categoryLocalId);
        }

        private void OnCategoryUpClicked(object param) { }
        private void OnCategoryDownClicked(object param) { }

        #endregion PriceListAttachmentItems

        private bool CanExecuteAttachmentChecked() {
            return true;
        }

        private void TopBackButton_OnClick(object sender, RoutedEventArgs e) {
            // Calls CategoryUpCommand, while the category up button calls CategoryRootCommand.
            this._viewModel.CategoryUpCommand();
        }
    }
}
