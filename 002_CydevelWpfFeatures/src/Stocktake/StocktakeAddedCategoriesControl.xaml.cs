/*
 * Shows the categories added to the current stocktake, mirrored from a view model resolved through
 * the account's resolver. On load it finds its host window and binds view model properties to
 * handlers for visibility, title, progress bar and closing. It also watches the category
 * collection, then starts the view model. On unload it disposes the bindings, detaches the
 * collection handler and stops the view model. Every change to the categories, or replacement of
 * the collection, rebuilds the bound list of display wrappers. Confirmation requests are shown as
 * dialogs in the host window's grid, and each answer is sent back to the view model.
 */
using System.Collections.Generic;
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

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StocktakeAddedCategoriesControl : UserControl
    {
        /// <summary>
        /// Resolved per account; Init runs in the constructor before InitializeComponent, while
        /// StartCommand and StopCommand follow the load and unload events.
        /// </summary>
        private readonly CurrentStocktakeCategoriesViewModel _viewModel;

        /// <summary>
        /// Collects the subscriptions made in BindViewModel; disposing it on unload stops the
        /// property handlers from firing once the control leaves the tree.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// Assigned on load by casting the containing window, so dialogs and the progress bar can
        /// only be shown after the control is loaded into a NavigationWindow.
        /// </summary>
        private NavigationWindow _navigationWindow = null;

        /// <summary>
        /// Bound from XAML through DataContext; it is only cleared and refilled inside a dispatcher
        /// call from ReloadStocktakeCategoriesList.
        /// </summary>
        public ObservableCollection<StocktakeAddedCategoryViewModel> StocktakeCategories { get; } =
            new ObservableCollection<StocktakeAddedCategoryViewModel>();

        #region Constructor

        public StocktakeAddedCategoriesControl(AccountContext accountContext, bool forceTitle = false)
        {
            _viewModel = accountContext.Resolver.Resolve<CurrentStocktakeCategoriesViewModel>();
            // The control is its own DataContext, so XAML bindings reach StocktakeCategories and
            // not the view model directly.
            DataContext = this;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            _viewModel.Init();

            InitializeComponent();
        }

        #endregion

        #region Events

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);
            // Bindings are made after the window is found because the progress bar and dialog
            // handlers dereference _navigationWindow.
            BindViewModel();
            _viewModel.StocktakeCategories.CollectionChanged += ViewModelOnStocktakeCategoriesCollectionChanged;

            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
            _viewModel.StocktakeCategories.CollectionChanged -= ViewModelOnStocktakeCategoriesCollectionChanged;
            _viewModel.StopCommand();
        }

        private void ViewModelOnStocktakeCategoriesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ReloadStocktakeCategoriesList();
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                var dialog = new ConfirmDialog(e);
                dialog.ConfirmDialogResulted += (args) =>
                {
                    // The tag identifies which request was answered; Positive maps to Positive and
                    // any other button maps to Cancel.
                    _viewModel.DialogConfirmClickedCommand(args.Tag, args.Button ==  DialogButton.Positive ? Cydevel.Core.Helpers.ViewModel.ConfirmDialogButton.Positive : Cydevel.Core.Helpers.ViewModel.ConfirmDialogButton.Cancel);
                    // The dialog removes itself from the host grid once it has been answered.
                    _navigationWindow.HostGrid.Children.Remove(dialog);
                };
                _navigationWindow.HostGrid.Children.Add(dialog);
            });
        }

        private async void NeedReloadStocktakeCategories()
        {
            // Runs the rebuild on a thread-pool task, so reading the categories happens off the UI
            // thread and only the list update is dispatched back.
            await Task.Factory.StartNew(ReloadStocktakeCategoriesList);
        }

        private void OnInactiveChanged(PropertyChangedEventArgs args)
        {
            Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
            // The overlay and the progress bar always share one visibility: both show while the
            // view model is inactive.
            ProgressBar.Visibility = Inactive.Visibility;
        }

        private void OnTitleChanged(PropertyChangedEventArgs args)
        {
            ToolBarTitle.Content = _viewModel.Title;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            // A value shows the window-level progress bar with its text; null hides it.
            if (_viewModel.ProgressBar.HasValue)
            {
                _navigationWindow.ShowProgressBar(_viewModel.ProgressBar.Value.Text);
                return;
            }
            _navigationWindow.HideProgressBar();
        }

        private void OnIsClosedChanged(PropertyChangedEventArgs args)
        {
            // Only a change to true matters; the control then removes itself from a parent Grid,
            // and with no parent nothing happens.
            if (!_viewModel.IsClosed)
                return;

            ((Grid) Parent)?.Children.Remove(this);
        }

        private void OnStocktakeCategoriesChanged(PropertyChangedEventArgs args)
        {
            // Replacing the whole collection reloads on a worker task, whereas item changes in the
            // collection rebuild synchronously on the thread raising the event.
            NeedReloadStocktakeCategories();
        }

        #endregion

        #region Public

        /// <summary>
        /// Rebuilds on demand on the caller's thread.
        /// </summary>
        public void RefreshData()
        {
            ReloadStocktakeCategoriesList();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Rebuilds the bound list from the view model, with one display wrapper per category. The
        /// categories are read on the calling thread; the bound collection is cleared and filled
        /// in one dispatcher step, so two rebuilds cannot interleave. A null source leaves the
        /// list empty.
        /// </summary>
        private void ReloadStocktakeCategoriesList()
        {
            var categories = new List<StocktakeAddedCategoryViewModel>();
            if (_viewModel.StocktakeCategories != null)
            {
                foreach (var category in _viewModel.StocktakeCategories)
                {
                    var vm = new StocktakeAddedCategoryViewModel()
                    {
                        ItemName = category.Title,
                        ItemDescription = category.Description,
                        PictureUrl = category.PictureUrl
                    };
                    categories.Add(vm);
                }
            }

            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                StocktakeCategories.Clear();
                foreach (var vm in categories)
                    StocktakeCategories.Add(vm);
            });
        }
        #endregion

        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Toolbar buttons only forward to view model commands; all decisions are made there.
            _viewModel.CancelButtonClickedCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfirmButtonClickedCommand();
        }

        private void BindViewModel()
        {
            // Every bound handler is marshalled through Dispatcher.RunOnUiThread, and each
            // subscription is added to _binds for disposal on unload.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), OnInactiveChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.IsClosed), OnIsClosedChanged)
                .ReadOnlyProperty(nameof(_viewModel.StocktakeCategories), OnStocktakeCategoriesChanged)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }
    }
}
