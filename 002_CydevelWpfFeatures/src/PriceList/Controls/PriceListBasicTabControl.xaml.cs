/*
 * Shows one tab's price list elements as a WPF page and passes the user's actions on to a view
 * model that a derived tab supplies. The constructor prepares the view model and wraps its
 * PriceListElements in ItemsListCollection. OnLoaded finds the hosting NavigationWindow, takes its
 * snackbar, listens for window resizes, wires view model properties and request streams through a
 * Bind builder, and then calls StartCommand; OnUnloaded stops the view model and undoes that
 * wiring. Requests from the view model open dialogs, a sale item window and a composite editor as
 * children of the window's HostGrid, and handlers here remove each one when it closes.
 * PriceListView and ProductsViewMode choose which of four list controls is shown, and the tile
 * zoom is recomputed from the window and grid sizes.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cydevel.Core.Api.Cydevel;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Helpers.Controls;
using MaterialDesignThemes.Wpf;
using Path = System.IO.Path;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public partial class PriceListBasicTabControl : Page, IItemsListWorker, INotifyPropertyChanged
    {
        /// <summary>
        /// Set from the hosting window by SetupSnackBar in OnLoaded, which runs before the toast
        /// subscription is made, so toasts are only handled once it has a value.
        /// </summary>
        private Snackbar _snackBar;

        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;

        /// <summary>
        /// Found in OnLoaded through Window.GetWindow, and the cast there expects a
        /// NavigationWindow host. Dialogs, the toolbar search view and resize events are all
        /// reached through it.
        /// </summary>
        private NavigationWindow _navigationWindow;

        /// <summary>
        /// Wraps the same collection as ViewModel.PriceListElements. The PriceListView and
        /// ProductsViewMode handlers make it the ItemsSource of exactly one of the four list
        /// controls at a time.
        /// </summary>
        public ListDataWrapper<IFolderElement> ItemsListCollection { get; }

        private string _searchQuery;

        /// <summary>
        /// The setter also writes the value to the view model. It raises no PropertyChanged, so
        /// bindings on this property are not told of changes.
        /// </summary>
        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                _searchQuery = value;
                ViewModel.SearchQuery = value;
            }
        }

        private double _tileItemsZoom;

        /// <summary>
        /// Raises PropertyChanged so markup bound to it picks up each zoom that CountTileItemsZoom
        /// computes.
        /// </summary>
        public double TileItemsZoom {
            get => _tileItemsZoom;
            set
            {
                _tileItemsZoom = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Supplied by the derived tab through the constructor; every command, request and bound
        /// value on this page goes through it.
        /// </summary>
        protected IPriceListTabViewModel ViewModel { get; }

        #region CommandAttachment
        private ICommand _productClickAttachment;
        /// <summary>
        /// Created on first read and reused after that. The can-execute value is taken once, at
        /// creation, from CanExecuteAttachmentChecked, which always returns true. The three
        /// commands below follow the same pattern.
        /// </summary>
        public ICommand ProductClickedCommand
        {
            get
            {
                return _productClickAttachment ?? (_productClickAttachment = new CommandHandler(OnProductClicked, CanExecuteAttachmentChecked()));
            }
        }

        private ICommand _folderClickAttachment;
        public ICommand FolderClickedCommand
        {
            get
            {
                return _folderClickAttachment ?? (_folderClickAttachment = new CommandHandler(OnFolderClicked, CanExecuteAttachmentChecked()));
            }
        }

        private ICommand _categoryUpClickAttachment;
        public ICommand CategoryUpClickedCommand
        {
            get
            {
                return _categoryUpClickAttachment ?? (_categoryUpClickAttachment = new CommandHandler(OnCategoryUpClicked, CanExecuteAttachmentChecked()));
            }
        }

        private ICommand _categoryDownClickAttachment;
        public ICommand CategoryDownClickedCommand
        {
            get
            {
                return _categoryDownClickAttachment ?? (_categoryDownClickAttachment = new CommandHandler(OnCategoryDownClicked, CanExecuteAttachmentChecked()));
            }
        }
        #endregion

        #region CommandHandler

        /// <summary>
        /// The command parameter must be a boxed Guid. The unboxing cast throws for null or for any
        /// other type, and the same holds for the three handlers below.
        /// </summary>
        private void OnProductClicked(object param)
        {
            var elementId = (Guid)param;
            ViewModel.ProductItemClickCommand(elementId);
        }

        private void OnFolderClicked(object param)
        {
            var elementId = (Guid)param;
            ViewModel.CategorySelectedCommand(elementId);
        }

        private void OnCategoryUpClicked(object param)
        {
            var elementId = (Guid)param;
            ViewModel.UpCategoryCommand(elementId);
        }

        private void OnCategoryDownClicked(object param)
        {
            var elementId = (Guid)param;
            ViewModel.DownCategoryCommand(elementId);
        }

        private bool CanExecuteAttachmentChecked()
        {
            return true;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so TileItemsZoom raises a change
        /// under its own name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public bool AmountBlockVisible
        {
            get
            {
                return true;
            }
        }

        public bool PriceBlockVisible
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True only when order mode is on and there are at least two elements, so a list of one
        /// element gives false even in order mode. PropertyChanged for it is raised only from the
        /// CategoriesOrderModeEnabled bind, not when the element count changes.
        /// </summary>
        public bool CategoriesOrderModeEnabled
        {
            get
            {
                return ViewModel.CategoriesOrderModeEnabled && ViewModel.PriceListElements.Count > 1;
            }
        }

        /// <summary>
        /// Holds the subscriptions that the Bind builder makes in OnLoaded and is disposed in
        /// OnUnloaded.
        /// </summary>
        private readonly Disposable _binds;

        /// <summary>
        /// Each tab hands in its own view model; the page binds to itself and shows the view
        /// model's elements through ItemsListCollection.
        /// </summary>
        protected PriceListBasicTabControl(AccountContext accountContext, TenantContext tenantContext, IPriceListTabViewModel viewModel)
        {
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            _binds = new Disposable();

            // CreateCommand runs before PriceListElements is read. DataContext is set before
            // InitializeComponent, so markup bindings resolve against this page from the start.
            ViewModel.CreateCommand();
            ItemsListCollection = new ListDataWrapper<IFolderElement>(ViewModel.PriceListElements);
            DataContext = this;

            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// The hosting window is known only once the page is shown; the binds and the size handler
        /// made here are undone in OnUnloaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // SetupSnackBar and the lines after it read _navigationWindow, so it has to be
            // assigned first.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            SetupSnackBar();
            _navigationWindow.SizeChanged += WindowOnSizeChanged;

            // Bound callbacks are marshalled with Dispatcher.RunOnUiThread. StartCommand is called
            // only after the binds exist, so changes it makes are raised to handlers that are
            // already subscribed.
            CreatePropertyBinds(Bind.CreateBuilder(ViewModel, _binds, Dispatcher.RunOnUiThread));
            ViewModel.StartCommand();
        }

        /// <summary>
        /// Recomputes the zoom on every window resize, using the view model's per-row count, where
        /// 0 means as many as fit.
        /// </summary>
        private void WindowOnSizeChanged(object sender, EventArgs e)
        {
            CountTileItemsZoom(ViewModel.ThumbnailItemsCount);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Reverses OnLoaded: the view model is stopped before its subscriptions are disposed,
            // and then the resize handler is detached.
            ViewModel.StopCommand();
            _binds.Dispose();
            _navigationWindow.SizeChanged -= WindowOnSizeChanged;
        }

        private void SetupSnackBar()
        {
            if (_navigationWindow == null)
                return;
            _snackBar = _navigationWindow.Snackbar;
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs toastRequestedArgs)
        {
            _snackBar.MessageQueue.Enqueue(toastRequestedArgs.Message, true);
        }

        /// <summary>
        /// Moves one category up, just as TopBackButton_OnClick does, while CategoryUpButtonOnClick
        /// goes to the root instead.
        /// </summary>
        private void OnBackItemOnClicked(object s, EventArgs a)
        {
            ViewModel.CategoryUpCommand();
        }

        /// <summary>
        /// Fits the thumbnail tiles to the grid. When rowItemsCount is 0, the number of tiles per
        /// row comes from the grid width.
        /// </summary>
        private void CountTileItemsZoom(int rowItemsCount)
        {
            // Only the thumbnail view with images is zoomed, and nothing happens until the grid
            // has a real width.
            if (double.IsNaN(MainGrid.ActualWidth) || MainGrid.ActualWidth == 0 || ViewModel.PriceListView != PriceListView.Thumbnail
                || ViewModel.ProductsViewMode != Core.Database.ApplicationDatabase.Entities.ProductsViewMode.WithImages)
                return;

            // An unset zoom (NaN or 0) is set to 1 before the new value is worked out.
            if (double.IsNaN(TileItemsZoom) || TileItemsZoom == 0)
                TileItemsZoom = 1;

            // Tile width and height in pixels at zoom 1, used in all the arithmetic below.
            int itemWidth = 170;
            int itemHeight = 260;
            // The ternary is typed double, so this is floating-point division. Example: width 1000
            // and rowItemsCount 0 give Floor(1000/170) = 5 per row, and 20 elements give
            // Ceiling(20/5) = 4 rows.
            double rowsCount = Math.Ceiling(ViewModel.PriceListElements.Count / (rowItemsCount == 0 ? Math.Floor(MainGrid.ActualWidth / itemWidth) : rowItemsCount));

            // Continuing the example, 4 rows give 4*260+10 = 1050 pixels of content.
            double listContentHeight = rowsCount * itemHeight + 10;
            // The category title's height is subtracted only while the title is visible.
            double height = MainGrid.ActualHeight - (ViewModel.CategoryTitleVisible ? CategoryTitleGrid.ActualHeight : 0);
            // A 15-pixel margin is used when the content already fits the height and 65 when it
            // does not. In the example, 800 is not greater than 1050, so the margin is 65.
            int itemMargin = height > listContentHeight ? 15 : 65;

            // Width-based zoom. In the example, 1000/(170*5+65) = 1000/915 ≈ 1.093.
            double zoom = rowItemsCount == 0
                ? MainGrid.ActualWidth / (itemWidth * (int)(MainGrid.ActualWidth / itemWidth) + itemMargin)
                : MainGrid.ActualWidth / (itemWidth * rowItemsCount + itemMargin);

            // This applies only when the unzoomed rows fit but the zoomed content would overflow.
            // In the example, 1040 < 800 is false, so 1.093 is kept. With rowItemsCount 4, 8
            // elements and height 700: the rows are 2, the content is 530 and the margin 15, so
            // the zoom is 1000/695 ≈ 1.439. Then 520 < 700 and 530*1.439 > 700, and since
            // 680*(700/530) ≈ 898 < 985 the zoom becomes 1000/(680+65) ≈ 1.342.
            if (rowsCount * itemHeight < height && listContentHeight * zoom > height)
            {
                zoom = rowItemsCount != 0 && rowItemsCount * itemWidth * (height / listContentHeight) < (MainGrid.ActualWidth - itemMargin) ? MainGrid.ActualWidth / (itemWidth * rowItemsCount + 65) : height / listContentHeight;
            }
            TileItemsZoom = zoom;
        }

        /// <summary>
        /// Virtual, so a derived tab can add its own binds. Every subscription goes through the
        /// builder that OnLoaded creates over _binds, so disposing _binds in OnUnloaded ends them.
        /// </summary>
        protected virtual void CreatePropertyBinds(Bind.Builder binder)
        {
            
            binder.Subscribe(ViewModel.ToastRequested, ViewModelOnToastRequested);
            binder.Subscribe(ViewModel.ShowItemRequested, ViewModelOnShowItemRequested);
            binder.Subscribe(ViewModel.ScanMarkingCodeRequest, ViewModelOnScanMarkingCodeRequest);
            binder.Subscribe(ViewModel.ShowCompositeCreationRequested, ViewModelOnShowCompositeCreationRequested);

            binder.Subscribe(ViewModel.ScrollToTopRequest, () =>
            {
                // Only the visible lists are scrolled. Each ScrollViewer is looked up as the first
                // child of the first child in the visual tree, and a list whose template has
                // another shape is skipped.
                var targets = new[] { TileItemsList, ItemsList, TileItemsWithoutImagesList, ItemsWithoutImagesList };

                foreach (var target in targets)
                {
                    if (target.Visibility == Visibility.Visible && VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(target, 0), 0) is ScrollViewer)
                    {
                        (VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(target, 0), 0) as ScrollViewer)
                            ?.ScrollToVerticalOffset(0);
                    }
                }
            });

            // Zoom also follows changes to the per-row count, and not only window resizes.
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.ThumbnailItemsCount), _ =>
            {
                CountTileItemsZoom(ViewModel.ThumbnailItemsCount);
            });
            
            
            binder.Subscribe(ViewModel.UpdateItemInPositionRequested, position =>
            {
                // Raising Remove and then Add for the same item at the same index lets the bound
                // list refresh that one row without a full reset. position must be a valid index
                // into the list.
                var item = ItemsListCollection.GetList()[position];
                ItemsListCollection.OnListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, position));
                ItemsListCollection.OnListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, position));
            });

            binder.Subscribe(ViewModel.SelectUnitRequest, arg =>
            {
                // The dialog is built from arg.Item1. Item2 and Item3 go back unchanged with the
                // chosen index. Clicking outside does not close it, so it leaves HostGrid only
                // through a choice or the close button, and the close button sends nothing to the
                // view model.
                var dialog = new VerticalButtonsDialog(arg.Item1)
                {
                    CloseOnClickAway = false
                };

                dialog.VerticalButtonsDialogResulted += (unitIndex) =>
                {
                    ViewModel.SelectUnitRequestResult(unitIndex, arg.Item2, arg.Item3);
                    _navigationWindow.HostGrid.Children.Remove(dialog);
                };

                dialog.CloseButtonClicked += () =>
                {
                    _navigationWindow.HostGrid.Children.Remove(dialog);

                };

                _navigationWindow.HostGrid.Children.Add(dialog);
            });

            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.Refreshing), _ =>
            {
                // The progress bar is collapsed, not just hidden, so it takes no space while
                // nothing is refreshing.
                ProgressBar.Visibility = ViewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed;
            });

            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.Explanatory), _ =>
            {
                // Explanatory is an optional value. With no value the explanation panel is
                // collapsed; otherwise its title, description, button and message type are shown.
                var explanatory = ViewModel.Explanatory;
                if (explanatory.HasNoValue)
                {
                    SearchExplanatory.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SearchExplanatory.Show(explanatory.Value.Title, explanatory.Value.Description, explanatory.Value.ButtonText, explanatory.Value.ButtonAction, null, explanatory.Value.MessageType);
                }
            });

            // From the view model, a new query is pushed into the toolbar search view and mirrored
            // in this page's SearchQuery. From the view, the toolbar's SearchCalled event copies
            // the toolbar query into the view model. The page's setter then writes the same value
            // to the view model a second time. The last two arguments attach and detach the
            // SearchCalled handler.
            binder.TwoWay<SearchArgs>(nameof(IPriceListTabViewModel.SearchQuery),
                _ => { _navigationWindow.ToolbarSearchView.SetQuery(ViewModel.SearchQuery);
                    this.SearchQuery = ViewModel.SearchQuery; },
                arg =>
                {
                    ViewModel.SearchQuery = _navigationWindow.ToolbarSearchView.Query;
                    this.SearchQuery = ViewModel.SearchQuery;
                },
                h => _navigationWindow.ToolbarSearchView.SearchCalled += h,
                h => _navigationWindow.ToolbarSearchView.SearchCalled -= h);

            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.CategoryUpButtonVisible), _ =>
            {
                CategoryUpButton.Visibility = ViewModel.CategoryUpButtonVisible ? Visibility.Visible : Visibility.Collapsed;
            });
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.CategoryTitleVisible), _ =>
            {
                CategoryTitleGrid.Visibility = ViewModel.CategoryTitleVisible ? Visibility.Visible : Visibility.Collapsed;
            });
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.CategoryTitle), _ =>
            {
                CategoryTitle.Text = ViewModel.CategoryTitle;
            });
            // Leaving selection mode resets the whole bound list, so every row is rebuilt from the
            // current items.
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.SelectionModeEnabled), _ =>
            {
                if (!ViewModel.SelectionModeEnabled)
                {
                    ItemsListCollection.OnListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            });
            // The category rows read CategoriesOrderModeEnabled of this page for their order arrows.
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.CategoriesOrderModeEnabled), _ => OnPropertyChanged(nameof(CategoriesOrderModeEnabled)));
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.Inactive), _=>
            {
                Inactive.Visibility = ViewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
            });
            // Each branch clears ItemsSource on the three hidden lists before it gives
            // ItemsListCollection to the shown one, so only one control is bound at a time. Any
            // other view value throws.
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.PriceListView), _ =>
            {
                switch (ViewModel.PriceListView)
                {
                    case PriceListView.List:
                        if (ViewModel.ProductsViewMode == Core.Database.ApplicationDatabase.Entities.ProductsViewMode.WithImages)
                        {
                            TileItemsList.ItemsSource = null;
                            ItemsWithoutImagesList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = null;
                            ItemsList.ItemsSource = ItemsListCollection;

                            ItemsList.Visibility = Visibility.Visible;
                            TileItemsList.Visibility = Visibility.Collapsed;
                            ItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            TileItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            TileItemsList.ItemsSource = null;
                            ItemsList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = null;
                            ItemsWithoutImagesList.ItemsSource = ItemsListCollection;
                            ItemsWithoutImagesList.Visibility = Visibility.Visible;
                            TileItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            ItemsList.Visibility = Visibility.Collapsed;
                            TileItemsList.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case PriceListView.Thumbnail:
                        if (ViewModel.ProductsViewMode == Core.Database.ApplicationDatabase.Entities.ProductsViewMode.WithImages)
                        {
                            ItemsWithoutImagesList.ItemsSource = null;
                            ItemsList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = null;
                            TileItemsList.ItemsSource = ItemsListCollection;

                            ItemsList.Visibility = Visibility.Collapsed;
                            TileItemsList.Visibility = Visibility.Visible;
                            ItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            TileItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ItemsWithoutImagesList.ItemsSource = null;
                            ItemsList.ItemsSource = null;
                            TileItemsList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = ItemsListCollection;
                            ItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            TileItemsWithoutImagesList.Visibility = Visibility.Visible;
                            ItemsList.Visibility = Visibility.Collapsed;
                            TileItemsList.Visibility = Visibility.Collapsed;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(PriceListView));
                }
            });

            // Uses the same switch as the PriceListView bind, so a change to either value picks
            // the list from both of them; an edit to one handler belongs in the other as well.
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.ProductsViewMode), _ =>
            {
                switch (ViewModel.PriceListView)
                {
                    case PriceListView.List:
                        if (ViewModel.ProductsViewMode == Core.Database.ApplicationDatabase.Entities.ProductsViewMode.WithImages)
                        {
                            TileItemsList.ItemsSource = null;
                            ItemsWithoutImagesList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = null;
                            ItemsList.ItemsSource = ItemsListCollection;

                            ItemsList.Visibility = Visibility.Visible;
                            TileItemsList.Visibility = Visibility.Collapsed;
                            ItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            TileItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            TileItemsList.ItemsSource = null;
                            ItemsList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = null;
                            ItemsWithoutImagesList.ItemsSource = ItemsListCollection;
                            ItemsWithoutImagesList.Visibility = Visibility.Visible;
                            TileItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            ItemsList.Visibility = Visibility.Collapsed;
                            TileItemsList.Visibility = Visibility.Collapsed;
                        }
                        break;
                    case PriceListView.Thumbnail:
                        if (ViewModel.ProductsViewMode == Core.Database.ApplicationDatabase.Entities.ProductsViewMode.WithImages)
                        {
                            ItemsWithoutImagesList.ItemsSource = null;
                            ItemsList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = null;
                            TileItemsList.ItemsSource = ItemsListCollection;

                            ItemsList.Visibility = Visibility.Collapsed;
                            TileItemsList.Visibility = Visibility.Visible;
                            ItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            TileItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ItemsWithoutImagesList.ItemsSource = null;
                            ItemsList.ItemsSource = null;
                            TileItemsList.ItemsSource = null;
                            TileItemsWithoutImagesList.ItemsSource = ItemsListCollection;
                            ItemsWithoutImagesList.Visibility = Visibility.Collapsed;
                            TileItemsWithoutImagesList.Visibility = Visibility.Visible;
                            ItemsList.Visibility = Visibility.Collapsed;
                            TileItemsList.Visibility = Visibility.Collapsed;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(PriceListView));
                }
            });

            // The handler is empty, so changes to CategoryListView do nothing on this page.
            binder.ReadOnlyProperty(nameof(IPriceListTabViewModel.CategoryListView), _ =>
            {
            });
        }

        /// <summary>
        /// The dialog shows the product name. When it closes, the string sent with the request and
        /// the dialog's result go back to the view model, and the dialog leaves HostGrid.
        /// </summary>
        private void ViewModelOnScanMarkingCodeRequest(
            (string productName, string sentString) obj)
        {
            var dialog = new ScanMarkingCodeDialog(_accountContext, obj.productName, false);

            dialog.ScanDialogClosed += (s, a) =>
            {
                ViewModel.MarkingCodeScannedCommand(obj.sentString, a);
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };

            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// When the editor closes, tuple.Item1 and tuple.Item3 are joined into one list, which is
        /// null when Item1 is null, and passed on with Item2. Item3 must be non-null whenever Item1
        /// is set, because Concat rejects a null sequence.
        /// </summary>
        private void ViewModelOnShowCompositeCreationRequested(
            (Cydevel.Core.Api.Cydevel.Data.Component[] itemComponents, Guid itemId) obj)
        {
            var compositeCreationControl = new CompositeCreationControl(_accountContext, obj.itemComponents, obj.itemId);

            compositeCreationControl.DialogCloseRequested += tuple =>
            {
                ViewModel.CompositeCreationClosedCommand(tuple.Item1?.Concat(tuple.Item3).ToList(), tuple.Item2);
                _navigationWindow.HostGrid.Children.Remove(compositeCreationControl);
            };

            _navigationWindow.HostGrid.Children.Add(compositeCreationControl);
        }

        /// <summary>
        /// Opens the sale item editor in adding mode over the page, using the unit, ratio, price,
        /// product, amount and components from the request. On close it is removed from HostGrid
        /// first, and then ItemWindowClosedCommand tells the view model.
        /// </summary>
        private void ViewModelOnShowItemRequested(ShowItemRequestedArgs showItemRequestedArgs)
        {
            SaleItemWindow saleItemWindow = SaleItemWindow.CreateForAdding(_accountContext, _tenantContext,
                                showItemRequestedArgs.UnitTitle,
                                showItemRequestedArgs.BaseToUnitRatio,
                                showItemRequestedArgs.UnitPrice,
                                showItemRequestedArgs.ProductServerId,
                                showItemRequestedArgs.Amount,
                                showItemRequestedArgs.Components);
            
            saleItemWindow.SaleItemControlClosed += () =>
            {
                _navigationWindow.HostGrid.Children.Remove(saleItemWindow);
                ViewModel.ItemWindowClosedCommand();
            };
             
            _navigationWindow.HostGrid.Children.Add(saleItemWindow);
        }

        private void CategoryUpButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the back buttons, which move up one level, this button asks the view model
            // for the root category.
            ViewModel.CategoryRootCommand(false);
        }

        /// <summary>
        /// A public entry point for the hosting code that only forwards to the view model. The
        /// resulting SelectionModeEnabled change comes back through its bind, and turning selection
        /// off resets the list.
        /// </summary>
        public void SetSelectionModeEnabled(bool enabled)
        {
            ViewModel.SelectionModeEnabledCommand(enabled);
        }

        public void SetCategoriesOrderModeEnabled(bool enabled)
        {
            // Forwards to the view model; the page's CategoriesOrderModeEnabled is raised again
            // when the view model reports the change.
            ViewModel.CategoriesOrderModeEnabledCommand(enabled);
        }

        public void SetSelectedItemsHidden(bool hidden)
        {
            ViewModel.SetSelectedItemsHiddenCommand(hidden);
        }

        private void TopBackButton_OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CategoryUpCommand();
        }
    }
}
