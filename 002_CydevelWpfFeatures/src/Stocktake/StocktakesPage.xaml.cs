/*
 * Lists stores with their stocktakes and sends user actions to StocktakeViewModel. The view model
 * starts on load and stops on unload. Loading also takes over the NavigationWindow toolbar: it
 * sets the title and a single refresh button and hides the search view, which unloading shows
 * again. Each change to the view model's Stores rebuilds _stores, wrapping every store so that a
 * click records the stocktake and forwards it. Confirm dialogs are placed in MainContainerGrid,
 * and their button or cancel result goes back together with the last clicked stocktake.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Helpers;
using MaterialDesignThemes.Wpf;
using Action = System.Action;

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StocktakesPage : Page, ConfirmDialog.IOnConfirmDialogResultListener
    {
        private readonly AccountContext _accountContext;
        private readonly Disposable _binds = new Disposable();
        private readonly StocktakeViewModel _viewModel;

        /// <summary>
        /// Bound to ListView in the constructor and refilled by LoadStores.
        /// </summary>
        private readonly ObservableCollection<StoreStocktakeViewModel> _stores =
            new ObservableCollection<StoreStocktakeViewModel>();

        /// <summary>
        /// Assigned in OnLoaded; OnUnloaded and the navigation handlers use it without a null
        /// check.
        /// </summary>
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// The last store stocktake clicked; every dialog result passes it to the view model, and
        /// it is null until the first click.
        /// </summary>
        private Core.Api.Cydevel.Data.Stocktake _currentClickedStocktake;
        private Core.Helpers.Mvvm.Bind.Builder _builder;

        public StocktakesPage(AccountContext accountContext)
        {
            _accountContext = accountContext;
            // DataContext is set before the view model exists and before the XAML is built.
            DataContext = this;

            _viewModel = accountContext.Resolver.Resolve<StocktakeViewModel>();
            _viewModel.CreateCommand();

            InitializeComponent();

            // The list gets its items in code rather than through a XAML binding.
            ListView.ItemsSource = _stores;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            //Не удалять так как по другому кнопка сбрасывается
            _navigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;
            // Bindings are disposed before the view model is stopped, so no view model callback
            // reaches this page after it unloads.
            _binds.Dispose();

            _viewModel.StopCommand();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel.StartCommand();
            // The window is looked up after StartCommand; SetupToolbar returns early if it is
            // null.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            SetupToolbar();
            ApplyLocalization();

            BindViewModel();
        }

        private void SetupToolbar()
        {
            if (_navigationWindow == null)
            {
                return;
            }

            _navigationWindow.ToolbarTitle = CommonResources.common_stocktake_title;
            _navigationWindow.ToolbarSubtitle = "";

            // Clearing first leaves the refresh button (id 100) as the only toolbar button while
            // this page is shown.
            _navigationWindow.ToolbarButtons.Clear();
            _navigationWindow.ToolbarButtons.Add(new ToolbarButtonModel(id: 100,
                text: CommonResources.common_update,
                icon: PackIconKind.Reload,
                action: () => _viewModel.RefreshCommand()));

            _navigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
        }

        private void LoadStores()
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // The list is rebuilt in full; a new wrapper and click handler are made for each
                // store.
                _stores.Clear();

                foreach (var item in _viewModel.Stores)
                {
                    var vm = new StoreStocktakeViewModel(item);
                    vm.OpenStoreStocktakeRequest += StoreStocktakeOnClicked;

                    _stores.Add(vm);
                }
            });
        }

        private void StoreStocktakeOnClicked(object sender, Core.Api.Cydevel.Data.Stocktake storeStocktake)
        {
            // Recorded before forwarding, so a dialog the view model raises for this click is
            // answered with this stocktake.
            _currentClickedStocktake = storeStocktake;

            _viewModel.StocktakeStoreListOnItemClickedCommand(storeStocktake);
        }

        private void ApplyLocalization()
        {
            // The resource holds the two characters backslash and n, which become real line breaks
            // here.
            StocktakeHelpText.Text = StocktakeResources.stocktaking_help.Replace("\\n", "\n");
        }

        private void ViewModelOnStartStocktakeRequested(Guid storeId)
        {
            _navigationWindow.OpenCurrentStocktakePage(_accountContext, storeId);
        }

        private void ShowDialogRequested(ConfirmDialogRequestedArgs<Core.Api.Cydevel.Data.Stocktake> obj)
        {
            var dialog = new ConfirmDialog(obj, this);
            // Only a cancel is handled through this event; button presses arrive in OnDialogResult
            // because this page is passed as the listener.
            dialog.ConfirmDialogResulted += ConfirmDialogResulted;

            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnStartSynchronizationRequested(object sender)
        {
            _navigationWindow.StartSynchronization();
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryButtonClickedCommand(ExplanatoryControl.ExplanatoryTag);
        }

        private void ConfirmDialogResulted(ConfirmDialogResultedArgs args)
        {
            // On cancel the handler detaches itself and reports a negative answer with the last
            // argument true; the dialog is not removed from the grid here.
            if (args.Canceled)
            {
                args.Dialog.ConfirmDialogResulted -= ConfirmDialogResulted;
                _viewModel.OnDialogButtonClickedCommand(args.Tag,
                    false,
                    _currentClickedStocktake,
                    true);
            }
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Positive maps to true and any other button to false; the last argument false marks
            // this as a button press rather than a cancel.
            _viewModel.OnDialogButtonClickedCommand(tag,
                DialogButton.Positive == button,
                _currentClickedStocktake,
                false);

            MainContainerGrid.Children.Remove(dialog);
        }

        private void ViewModelOnExplanatoryChanged(PropertyChangedEventArgs e)
        {
            if (_viewModel.Explanatory == null)
            {
                ExplanatoryControl.Visibility = Visibility.Collapsed;
                return;
            }

            // Explanatory is nullable, so after the null check its Value supplies the fields
            // shown.
            var info = _viewModel.Explanatory.Value;
            ExplanatoryControl.Show(info.Title,
                info.Description,
                info.ButtonText,
                null,
                info.Tag,
                info.MessageType);
        }

        private void ViewModelOnProgressBarChanged(PropertyChangedEventArgs e)
        {
            if (_viewModel.ProgressBar == null)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        private void ViewModelOnStoresChanged(PropertyChangedEventArgs e)
        {
            LoadStores();
        }

        private void ViewModelOnInactiveChanged(PropertyChangedEventArgs e)
        {
            Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BindViewModel()
        {
            // Every handler below runs through Dispatcher.RunOnUiThread; a Stores change triggers
            // LoadStores, which dispatches again.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), ViewModelOnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), ViewModelOnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.Stores), ViewModelOnStoresChanged)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), ViewModelOnInactiveChanged)
                .Subscribe(_viewModel.StartStocktakeRequested, ViewModelOnStartStocktakeRequested)
                .Subscribe(_viewModel.ShowDialogRequested, ShowDialogRequested)
                .Subscribe(_viewModel.StartSynchronizationRequested, ViewModelOnStartSynchronizationRequested);
        }
    }
}
