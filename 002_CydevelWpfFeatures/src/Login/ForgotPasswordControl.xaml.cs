/*
 * Hosts the forgot-password form. A view model resolved from the app container holds the tenant,
 * e-mail, progress and dialog requests, and this code copies values between it and the text boxes
 * in both directions. Buttons and the Return key forward to the view model's send and cancel
 * commands. The view model answers through notifications that show progress, add confirm dialogs
 * or raise ForgotPasswordDialogClosed so the host can remove the control. An optional on-screen
 * keyboard is toggled in a side grid while the container is resized, and every subscription set up
 * in CreatePropertyBinds is released on Unloaded.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Wosk;
using MessageBox = System.Windows.MessageBox;

namespace Cydevel.Wpf.Features.Login
{
    public partial class ForgotPasswordControl
    {
        /// <summary>
        /// A public field rather than an event; OnCloseRequested raises it when the view model asks
        /// to close, and LoginWindow uses it to take the control out of its grid.
        /// </summary>
        public Action ForgotPasswordDialogClosed;
        /// <summary>
        /// Null whenever the keyboard is hidden; both closing paths reset it, so the next open
        /// builds a fresh keyboard.
        /// </summary>
        private WoskKeyboard _keyboard;
        private ForgotPasswordViewModel _viewModel { get; }
        private readonly Disposable _disposable = new Disposable();

        public ForgotPasswordControl(string tenant, string email)
        {
            // The view model is seeded with the values passed in before InitializeComponent. The
            // binds come after it because they write into the named controls it creates.
            _viewModel = App.Resolver.Resolve<ForgotPasswordViewModel>();
            _viewModel.CreateCommant(tenant, email);

            InitializeComponent();
            CreatePropertyBinds();
        }

        private void SendButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.SendCommand();
        }

        private void BackButton_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void EmailTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                _viewModel.SendCommand();
        }

        private void TenantTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                _viewModel.SendCommand();
            }
        }

        /// <summary>
        /// Works as a toggle. A second click, or the keyboard's own close button, removes the
        /// keyboard and shrinks the container back to 350 by 450; opening it grows the container to
        /// 780 by 620 to make room.
        /// </summary>
        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (KeyboardGrid.Visibility == Visibility.Visible)
            {
                KeyboardGrid.Children.Remove(_keyboard);
                KeyboardGrid.Visibility = Visibility.Collapsed;
                ContainerGrid.Width = 350;
                ContainerGrid.Height = 450;
                _keyboard = null;
                return;
            }

            ContainerGrid.Width = 780;
            ContainerGrid.Height = 620;
            KeyboardGrid.Visibility = Visibility.Visible;

            if (_keyboard == null)
            {
                _keyboard = new WoskKeyboard(false);
                _keyboard.CloseClicked += (o, a) =>
                {
                    KeyboardGrid.Children.Remove(_keyboard);
                    KeyboardGrid.Visibility = Visibility.Collapsed;
                    ContainerGrid.Width = 350;
                    ContainerGrid.Height = 450;
                    _keyboard = null;
                };
            }

            // Removing before adding leaves the keyboard in the grid exactly once.
            if (KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Remove(_keyboard);
            }

            if (!KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Add(_keyboard);
                KeyboardGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the bar with the view model's text while ProgressBar has a value, and hides it
        /// once the value is cleared.
        /// </summary>
        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            if (_viewModel.ProgressBar.HasValue)
            {
                ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
                ProgressBarControl.Visibility = Visibility.Visible;
                return;
            }

            ProgressBarControl.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adds the dialog as an overlay in the main grid. When it reports a result, the view model
        /// receives the dialog's tag and the overlay is removed.
        /// </summary>
        private void OnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            var dialog = new ConfirmDialog(args, null);
            dialog.ConfirmDialogResulted += e =>
            {
                _viewModel.ConfirmDialogRequestResult(e.Tag, ConfirmDialogButton.Positive);
                MainContainerGrid.Children.Remove(dialog);
            };

            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// This handler and the next form the two directions of the tenant bind: view-model changes
        /// are written into the box, and box edits are written back.
        /// </summary>
        private void OnTenantChanged(PropertyChangedEventArgs args)
        {
            TenantTextBox.Text = _viewModel.Tenant;
        }

        private void OnTenantTextChanged(TextChangedEventArgs args)
        {
            _viewModel.Tenant = TenantTextBox.Text;
        }

        /// <summary>
        /// These helpers let Observable.FromEventPattern attach the handler to TextChanged and
        /// detach it again when the subscription ends.
        /// </summary>
        private void SubscribeTenantTextChanged(TextChangedEventHandler handler)
        {
            TenantTextBox.TextChanged += handler;
        }

        private void UnsubscribeTenantTextChanged(TextChangedEventHandler handler)
        {
            TenantTextBox.TextChanged -= handler;
        }

        private void OnEmailChanged(PropertyChangedEventArgs args)
        {
            EmailTextBox.Text = _viewModel.Email;
        }

        private void OnEmailTextChanged(TextChangedEventArgs args)
        {
            _viewModel.Email = EmailTextBox.Text;
        }

        private void SubscribeEmailTextChanged(TextChangedEventHandler handler)
        {
            EmailTextBox.TextChanged += handler;
        }

        private void UnsubscribeEmailTextChanged(TextChangedEventHandler handler)
        {
            EmailTextBox.TextChanged -= handler;
        }

        private void OnCloseRequested(object args)
        {
            ForgotPasswordDialogClosed?.Invoke();
        }

        /// <summary>
        /// Labels and hints are copied once. Only tenant, e-mail, progress and the two request
        /// streams stay live through the bind builder, which is handed the dispatcher's
        /// RunOnUiThread.
        /// </summary>
        private void CreatePropertyBinds()
        {
            ToolBarTitle.Content = _viewModel.Title;
            BackButton.Content = _viewModel.CancelButtonTitle;
            SendButton.Content = _viewModel.SendButtonTitle;
            TenantHint.Text = _viewModel.TenantHint;
            EmailHint.Text = _viewModel.EmailHint;

            Bind.CreateBuilder(_viewModel, _disposable, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(_viewModel.Tenant), OnTenantChanged, (TextChangedEventArgs args) => OnTenantTextChanged(args),
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      SubscribeTenantTextChanged, UnsubscribeTenantTextChanged)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.Email), OnEmailChanged, (TextChangedEventArgs args) => OnEmailTextChanged(args),
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      SubscribeEmailTextChanged, UnsubscribeEmailTextChanged)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .Subscribe(_viewModel.ConfirmDialogRequest, OnConfirmDialogRequested)
                .Subscribe<object>(_viewModel.CloseRequest, OnCloseRequested);

            // Releases the subscriptions collected in _disposable when the control leaves the
            // tree.
            Unloaded += (o, args) => _disposable.Dispose();
        }
    }
}
