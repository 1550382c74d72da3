/*
 * Shows the items of the current stocktake, mirrored from a view model resolved through the
 * account's resolver. On load it binds the Inactive and StocktakeItems properties and the
 * item-dialog and confirm-dialog requests, and watches the items collection; unload disposes
 * these. Every change to the items rebuilds a list of wrappers that carry the view model's price
 * list. A click on a wrapper goes to StocktakeItemClicked, and the view model may answer with
 * ItemDialogRequested. That request opens an item editor in the host window's grid, and closing
 * the editor reports back through ItemClosedCommand.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Database;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using System.Threading.Tasks;
using System.Windows.Threading;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StocktakeAddedItemsControl : UserControl
    {
        private readonly CurrentStocktakeViewModel _viewModel;

        private readonly Disposable _binds = new Disposable();

        private NavigationWindow _navigationWindow = null;

        /// <summary>
        /// Kept so item editors can be created for the same account.
        /// </summary>
        private readonly AccountContext _accountContext;
        public Action CurrentStocktakeControlClosed;
        public ObservableCollection<StocktakeItemViewModel> StocktakeItems { get; } =
            new ObservableCollection<StocktakeItemViewModel>();

        #region Constructor

        public StocktakeAddedItemsControl(AccountContext accountContext, bool forceTitle = false)
        {
            _accountContext = accountContext;
            // Unlike the categories control, no Init, StartCommand or StopCommand is called on
            // this view model here.
            _viewModel = accountContext.Resolver.Resolve<CurrentStocktakeViewModel>();
            DataContext = this;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            

            InitializeComponent();
        }

        #endregion

        #region Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Must be set before bindings fire, since both dialog handlers add to this window's
            // grid.
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);
            BindViewModel();
            _viewModel.StocktakeItems.CollectionChanged += ViewModelOnStocktakeItemsCollectionChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
            _viewModel.StocktakeItems.CollectionChanged -= ViewModelOnStocktakeItemsCollectionChanged;
        }

        private void ViewModelOnStocktakeItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ReloadStocktakeItemsList();
        }

        private void ViewModelOnItemDialogRequested(StocktakeItem e)
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // The editor is opened with the product id and amount of the requested item.
                var dialog = StocktakeItemInfoControl.CreateForEditing(_accountContext, e.ProductId, e.Amount);
                dialog.StocktakeItemClosed += () =>
                {
                    // The editor is removed first, then the view model is told the item was
                    // closed.
                    _navigationWindow.HostGrid.Children.Remove(dialog);
                    _viewModel.ItemClosedCommand();
                };
                _navigationWindow.HostGrid.Children.Add(dialog);
            });
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                var dialog = new ConfirmDialog(e);
                dialog.ConfirmDialogResulted += (args) =>
                {
                    // On any answer the dialog is only removed from the host grid.
                    _navigationWindow.HostGrid.Children.Remove(dialog);
                };
                _navigationWindow.HostGrid.Children.Add(dialog);
            });
        }

        private async void NeedReloadStocktakeItems()
        {
            // Runs the rebuild on a thread-pool task; the lock in ReloadStocktakeItemsList keeps
            // it from overlapping a rebuild on another thread.
            await Task.Factory.StartNew(ReloadStocktakeItemsList);
        }

        private void OnInactiveChanged(PropertyChangedEventArgs args)
        {
            Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
            // The overlay and the progress bar share one visibility.
            ProgressBar.Visibility = Inactive.Visibility;
        }

        private void OnStocktakeItemsChanged(PropertyChangedEventArgs args)
        {
            NeedReloadStocktakeItems();
        }

        #endregion

        #region Public

        public void RefreshData()
        {
            ReloadStocktakeItemsList();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Serialises the calling-thread part of each rebuild; changes to the bound list are queued
        /// through the dispatcher.
        /// </summary>
        private object _locker = new object();

        private void ReloadStocktakeItemsList()
        {
            lock (_locker)
            {
                Application.Current.Dispatcher.RunOnUiThread(() =>
                {
                    // Detaches click handlers from the outgoing wrappers so they stop forwarding
                    // clicks once they are replaced. The bound list is read on the UI thread,
                    // where earlier rebuilds change it.
                    foreach (var item in StocktakeItems)
                    {
                        if (item != null)
                            item.OpenStocktakeItemRequested -= ListItemOnClicked;
                    }
                    StocktakeItems.Clear();
                });
                // A null source leaves the list cleared.
                if (_viewModel.StocktakeItems == null)
                    return;
            
                foreach (var stocktakeItem in _viewModel.StocktakeItems)
                {
                    // Each wrapper receives the price list and one item; its click handler is
                    // attached here and detached on the next rebuild.
                    var vm = new StocktakeItemViewModel(_viewModel.PriceList)
                    {
                        StocktakeItem = stocktakeItem
                    };
                    vm.OpenStocktakeItemRequested += ListItemOnClicked;
                    // Each wrapper is added by its own dispatcher call, in the source order.
                    Application.Current.Dispatcher.RunOnUiThread(() =>
                    {
                        StocktakeItems.Add(vm);
                    });             
                }
            }
        }
        private void ListItemOnClicked(object sender, StocktakeItem item)
        {
            // The view model decides whether to raise ItemDialogRequested for the clicked item.
            _viewModel.StocktakeItemClicked(item);
        }

        #endregion

        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
        }

        private void BindViewModel()
        {
            // Handlers run through Dispatcher.RunOnUiThread, and each subscription is kept in
            // _binds until unload.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), OnInactiveChanged)
                .ReadOnlyProperty(nameof(_viewModel.StocktakeItems), OnStocktakeItemsChanged)
                .Subscribe(_viewModel.ItemDialogRequested, ViewModelOnItemDialogRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }
    }
}
