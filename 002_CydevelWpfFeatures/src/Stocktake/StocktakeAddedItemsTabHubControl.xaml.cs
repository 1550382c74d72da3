/*
 * A WPF user control that shows two stocktake views, added items and added categories, behind a
 * tab control. It copies a tab-hub view model's button texts, button visibility, progress state
 * and closed state onto its own controls and its host window. On load it finds the hosting
 * NavigationWindow, shows the first tab, registers property handlers and a dialog subscription
 * into a shared Disposable, then starts the view model. On unload it stops the view model and
 * disposes those registrations. Confirm dialogs requested by the view model go into the window's
 * host grid, and their answer is sent back as a positive or negative choice.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StocktakeAddedItemsTabHubControl : UserControl
    {
        private readonly CurrentStocktakeTabHubViewModel _viewModel;
        /// <summary>
        /// Collects every registration made in SetupBinds, so one Dispose in UnbindViewModel
        /// detaches them all.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        private StocktakeAddedItemsControl _itemsControl;
        private StocktakeAddedCategoriesControl _categoriesControl;
        /// <summary>
        /// Set only in OnLoaded; the dialog and progress handlers use it, so they run only after
        /// the control is loaded in a window.
        /// </summary>
        private NavigationWindow _navigationWindow;


        public StocktakeAddedItemsTabHubControl(AccountContext accountContext)
        {
            _viewModel = accountContext.Resolver.Resolve<CurrentStocktakeTabHubViewModel>();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // The data context is the control itself, not the view model; view model values reach
            // the UI through the handlers below.
            DataContext = this;

            // Both child views are created once here and reused across tab switches rather than
            // rebuilt on each selection.
            _itemsControl = new StocktakeAddedItemsControl(accountContext, false);
            _categoriesControl = new StocktakeAddedCategoriesControl(accountContext, false);

            InitializeComponent();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _viewModel.StopCommand();

            UnbindViewModel();
        }

        private void UnbindViewModel()
        {
            _binds.Dispose();
        }


        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The explicit cast requires the host window to be a NavigationWindow.
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);

            TabControl.SelectionChanged += TabControl_OnSelected;
            TabControl.SelectedIndex = 0;

            // Setting SelectedIndex raises SelectionChanged only when the index actually changes,
            // so the handler is called directly to make sure the first tab's content is shown.
            TabControl_OnSelected(TabControl, new RoutedEventArgs());

            // Handlers are registered before StartCommand, so changes the view model raises while
            // starting reach them.
            SetupBinds();
            _viewModel.StartCommand();
        }


        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            // The dialog touches the visual tree, so creating and adding it is run on the UI
            // thread.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                var dialog = new ConfirmDialog(e, null);

                dialog.ConfirmDialogResulted += args =>
                {
                    // Any button other than Positive is reported as Negative, and the dialog is
                    // then removed from the host grid.
                    _viewModel.DialogConfirmClickedCommand(args.Tag,
                        args.Button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
                    _navigationWindow.HostGrid.Children.Remove(dialog);
                };
                _navigationWindow.HostGrid.Children.Add(dialog);
            });
        }

        private void TabControl_OnSelected(object sender, RoutedEventArgs e)
        {
            // Index 0 shows added items and 1 shows categories, each refreshed on display; any
            // other index leaves the frame unchanged.
            switch (TabControl.SelectedIndex)
            {
                case 0:
                    ContentFrame.Navigate(_itemsControl);
                    _itemsControl?.RefreshData();

                    break;

                case 1:
                    ContentFrame.Navigate(_categoriesControl);
                    _categoriesControl?.RefreshData();

                    break;
            }
        }

        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelButtonClickedCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfirmButtonClickedCommand();
        }

        private void OnCancelButtonTextChanged(PropertyChangedEventArgs e)
        {
            LeftButton.Content = _viewModel.CancelButtonText;
        }

        private void OnConfirmButtonTextChanged(PropertyChangedEventArgs e)
        {
            RightButton.Content = _viewModel.ConfirmButtonText;
        }

        private void OnCancelButtonVisibilityChanged(PropertyChangedEventArgs e)
        {
            // False maps to Collapsed, so a hidden button takes no layout space.
            LeftButton.Visibility = _viewModel.CancelButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnConfirmButtonVisibilityChanged(PropertyChangedEventArgs e)
        {
            RightButton.Visibility = _viewModel.ConfirmButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            // A value shows the window's progress bar with its text; no value hides it.
            if (_viewModel.ProgressBar.HasValue)
            {
                _navigationWindow.ShowProgressBar(_viewModel.ProgressBar.Value.Text);
                return;
            }

            _navigationWindow.HideProgressBar();
        }

        private void OnIsClosedChanged(PropertyChangedEventArgs e)
        {
            // Nothing happens until IsClosed is true; the control then removes itself only if its
            // parent is a Grid.
            if (!_viewModel.IsClosed)
            {
                return;
            }

            (Parent as Grid)?.Children.Remove(this);
        }

        private void SetupBinds()
        {
            // Every handler is dispatched through Dispatcher.RunOnUiThread, and each registration
            // is tied to _binds for disposal on unload.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.CancelButtonText), OnCancelButtonTextChanged)
                .ReadOnlyProperty(nameof(_viewModel.ConfirmButtonText), OnConfirmButtonTextChanged)
                .ReadOnlyProperty(nameof(_viewModel.CancelButtonVisibility), OnCancelButtonVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.ConfirmButtonVisibility), OnConfirmButtonVisibilityChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.IsClosed), OnIsClosedChanged)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }
    }
}
