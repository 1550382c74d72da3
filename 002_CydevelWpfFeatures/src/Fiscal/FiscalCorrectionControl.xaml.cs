/*
 * Connects the correction form to a FiscalCorrectionViewModel resolved from the account's resolver
 * and set as DataContext before InitializeComponent, so the XAML bindings find it. On Loaded,
 * bindings are built and StartCommand runs; on Unloaded, the bindings are disposed and StopCommand
 * runs. View-model requests come back as UI actions: the inactive layer, the progress overlay,
 * closing, confirm dialogs added to MainContainerGrid with this control as listener, and snackbar
 * toasts.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.Fiscal
{
    /// <summary>
    /// The correction receipt form; its fields bind straight to the view model.
    /// <see cref="OnCloseRequested"/> is raised when the view model closes the form.
    /// </summary>
    public partial class FiscalCorrectionControl : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        public event EventHandler OnCloseRequested;

        private readonly FiscalCorrectionViewModel _viewModel;
        private readonly Disposable _binds = new Disposable();

        public FiscalCorrectionControl(AccountContext accountContext)
        {
            // A null context throws before any view model is resolved.
            if (accountContext == null) throw new ArgumentNullException(nameof(accountContext));
            _viewModel = accountContext.Resolver.Resolve<FiscalCorrectionViewModel>();
            _viewModel.CreateCommand();
            DataContext = _viewModel;

            InitializeComponent();

            // Each toast shows for 1.5 seconds.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public async void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // The dialog leaves the grid before the awaited command runs, so it is already gone
            // while the view model handles the answer.
            MainContainerGrid.Children.Remove(dialog);
            // Every button other than Positive is passed on as Negative.
            await _viewModel.ConfirmDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ =>
                    Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    // A null ProgressBar hides the overlay and clears its text; otherwise the
                    // overlay shows the progress text.
                    ProgressBarControl.Visibility = _viewModel.ProgressBar == null ? Visibility.Collapsed : Visibility.Visible;
                    ProgressBarControl.Description = _viewModel.ProgressBar == null ? string.Empty : _viewModel.ProgressBar.Text;
                })
                .Subscribe(_viewModel.CloseRequest, () => OnCloseRequested?.Invoke(this, EventArgs.Empty))
                .Subscribe(_viewModel.ConfirmDialogRequest, args => MainContainerGrid.Children.Add(new ConfirmDialog(args, this)))
                .Subscribe(_viewModel.ToastRequest, args => Snackbar.MessageQueue.Enqueue(args.Message));
            // Runs after the bindings exist, so changes it makes reach the controls.
            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
            // Bindings are disposed first, so changes made while stopping no longer touch the
            // controls.
            _viewModel.StopCommand();
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private async void ApplyButtonOnClick(object sender, RoutedEventArgs e)
        {
            await _viewModel.ApplyCommand();
        }
    }
}
