/*
 * Shows a WPF page whose buttons run the UCS acquiring operations: closing the day, short and full
 * reports, and a check copy. The view model comes from the account's resolver and serves as the
 * DataContext. On Loaded the page takes over the host window's toolbar, wires view model property
 * changes to named controls, and then starts the view model. Dialogs are shown by adding them to
 * MainContainerGrid and removing them when they finish. On Unloaded the page restores the toolbar
 * search view and releases the bindings.
 */
using Cydevel.Core.Features.Login;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using System.Windows;
using System.Windows.Controls;

namespace Cydevel.Wpf.Features.Fiscal
{
    using Cydevel.Core.Features.Fiscal;
    using Cydevel.Core.Helpers.Mvvm;
    using Cydevel.Core.Helpers.ViewModel;
    
    
    /// <summary>
    /// Логика взаимодействия для UcsAcquiringPage.xaml
    /// </summary>
    public partial class UcsAcquiringPage : System.Windows.Controls.Page, ConfirmDialog.IOnConfirmDialogResultListener
    {
        private AccountContext _accountContext;
        private NavigationWindow _navigationWindow;
        private UcsAcquiringScreenViewModel _viewModel;
        /// <summary>
        /// Owns the subscriptions made in CreateBindings. Disposing it in OnUnloaded stops view
        /// model changes from reaching this page's controls.
        /// </summary>
        private readonly Disposable _disposable = new Disposable();

        public UcsAcquiringPage(AccountContext accountContext)
        {
            _accountContext = accountContext;

            // Resolved through the account's resolver, so this page uses whatever instance that
            // container supplies for the account.
            _viewModel = accountContext.Resolver.Resolve<UcsAcquiringScreenViewModel>();
            DataContext = _viewModel;

            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }


        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Undoes the hiding done in SetupToolbar, so other pages get the search view back.
            if (_navigationWindow?.ToolbarSearchView != null)
                _navigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;

            _disposable.Dispose();
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // GetWindow yields null when the page has no window, and SetupToolbar returns early in
            // that case. A host of another window type makes the cast throw.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            SetupToolbar();

            CreateBindings();

            // Runs after CreateBindings so that changes raised during initialisation already reach
            // the handlers.
            _viewModel.InitCommand();
        }

        private void CreateBindings()
        {
            // Dispatcher.RunOnUiThread is passed so the handlers run on the UI thread. Each
            // registration is tied to _disposable.
            Bind.CreateBuilder(_viewModel, _disposable, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.CloseDayTitle), OnCloseDayTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ShortReportTitle), OnShortReportTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.FullReportTitle), OnFullReportTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.CheckCopyTitle), OnCheckCopyTitleChanged)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            // The page is passed as the result listener, so OnDialogResult can take the dialog out
            // of the grid again.
            ConfirmDialog dialog = new ConfirmDialog(e, this);
            MainContainerGrid.Children.Add(dialog);
        }


        private void SetupToolbar()
        {
            if (_navigationWindow == null)
                return;

            _navigationWindow.ToolbarTitle = CommonResources.left_drawer_ucs_button;
            _navigationWindow.ToolbarSubtitle = "";
            _navigationWindow.ToolbarButtons.Clear();

            if (_navigationWindow?.ToolbarSearchView != null)
                _navigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
             
        }

        /// <summary>
        /// Whichever button is pressed, the dialog is removed. Tag and button are not examined
        /// here.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            MainContainerGrid.Children.Remove(dialog);
        }

        private void CloseDayOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CloseDayCommand();
        }

        private void ShortReportOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ShortReportCommand();
        }

        private void FullReportOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.FullReportCommand();
        }

        private void CheckCopyOnClick(object sender, RoutedEventArgs e)
        {
            // The entry control receives the view model's SoftKeyboardOn value.
            var dialog = new CheckNumberControl(_viewModel.SoftKeyboardOn);

            dialog.OnCloseRequested += (s, a) =>
            {
                MainContainerGrid.Children.Remove(dialog);
            };

            dialog.OnOkRequested += (s, checkNumber) =>
            {
                // Only a check number of exactly four characters is forwarded. For example, "123"
                // closes the dialog without running CheckCopyCommand.
                if (checkNumber.Length == 4)
                    _viewModel.CheckCopyCommand(checkNumber);
                MainContainerGrid.Children.Remove(dialog);
            };

            MainContainerGrid.Children.Add(dialog);
        }

        private void OnProgressBarChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            // An empty ProgressBar value clears the description and collapses the bar. A value
            // shows the bar with its Text.
            ProgressBar.Description = _viewModel.ProgressBar.HasValue ? _viewModel.ProgressBar.Value.Text : "";
            ProgressBar.Visibility = _viewModel.ProgressBar.HasValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void OnCloseDayTitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            CloseDayTitle.Text = _viewModel.CloseDayTitle;
        }

        private void OnShortReportTitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            ShortReportTitle.Text = _viewModel.ShortReportTitle;
        }

        private void OnFullReportTitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            FullReportTitle.Text = _viewModel.FullReportTitle;
        }

        private void OnCheckCopyTitleChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            CheckCopyTitle.Text = _viewModel.CheckCopyTitle;
        }
    }
}
