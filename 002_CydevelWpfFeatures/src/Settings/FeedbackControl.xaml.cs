/*
 * Runs a feedback form that takes a message and a phone number, keeps both in sync with a view
 * model resolved from the app container, and shows hints, a phone error marker, a progress
 * indicator and toasts based on that view model's state. The constructor resolves the view model
 * and builds the visual tree. The Loaded handler then attaches the text and focus handlers and
 * calls BindViewModel, whose subscriptions all go into one Disposable that is disposed on
 * Unloaded. An on-screen keyboard can be toggled beside the form, which resizes the container.
 * When the view model requests a close, it is reported outward through FeedbackDialogClosed.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;
using MaterialDesignThemes.Wpf;
using Wosk;
using Application = System.Windows.Application;

namespace Cydevel.Wpf.Features.Settings
{
    public partial class FeedbackControl : UserControl
    {
        /// <summary>
        /// Public delegate field, invoked when the view model's close request fires; if no handler
        /// is assigned, the close request has no effect here.
        /// </summary>
        public Action FeedbackDialogClosed;
        
        /// <summary>
        /// Collects every subscription made in BindViewModel, so a single Dispose on Unloaded
        /// releases them all together.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        private FeedbackViewModel _viewModel;
        private WoskKeyboard _keyboard;
        
        public FeedbackControl()
        {
            // Resolved once per control; every handler and binding below reads this same instance.
            _viewModel = App.Resolver.Resolve<FeedbackViewModel>();
            
            InitializeComponent();
            
            // Toasts on this local snackbar stay for 1.5 seconds; it is used only when the hosting
            // window is not a NavigationWindow.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hint starts visible only if the box is empty at load. After that, the
            // preview-text handler hides it as soon as text appears.
            MessageEditTextHint.Visibility = string.IsNullOrEmpty(MessageEditText.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
            MessageEditText.PreviewTextChanged += OnMessageTextChanged;
            
            PhoneEditTextHint.Visibility = string.IsNullOrEmpty(PhoneNumber.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
            PhoneNumber.PreviewTextChanged += OnPhoneTextChanged;
            // Both focus events pass IsFocused, so the view model receives true on GotFocus and
            // false on LostFocus through the same command.
            PhoneNumber.GotFocus += (o, args) => _viewModel.FeedbackPhoneFocusChangedCommand(PhoneNumber.IsFocused);
            PhoneNumber.LostFocus += (o, args) => _viewModel.FeedbackPhoneFocusChangedCommand(PhoneNumber.IsFocused);

            BindViewModel();
        }

        private void OnMessageTextChanged(object sender, Cydevel.Wpf.Helpers.PreviewTextBox.PreviewTextChangedEventArgs e)
        {
            MessageEditTextHint.Visibility = string.IsNullOrEmpty(e.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
        
        private void OnPhoneTextChanged(object sender, Cydevel.Wpf.Helpers.PreviewTextBox.PreviewTextChangedEventArgs e)
        {
            PhoneEditTextHint.Visibility = string.IsNullOrEmpty(e.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void CancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void SendButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.SendCommand();
        }

        private void PhoneNumber_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The class matches anything other than a digit, '(', '+' or ')'. Matching input is
            // marked handled and never reaches the box, so typing "5" or "+" passes, while "a" or
            // "-" is swallowed.
            var regex = new Regex("[^0-9(+)]");
            e.Handled = regex.IsMatch(e.Text);
        }
        
        private void KeyboardButtonOnClick(object sender, RoutedEventArgs e)
        {
            // A second click hides the keyboard. It removes the keyboard, restores the 370x390
            // container size and drops the instance, so the next show creates a fresh one.
            if (KeyboardGrid.Visibility == Visibility.Visible)
            {
                KeyboardGrid.Children.Remove(_keyboard);
                KeyboardGrid.Visibility = Visibility.Collapsed;

                MainContainerGrid.Width = 370;
                MainContainerGrid.Height = 390;
                _keyboard = null;

                return;
            }

            // Showing the keyboard enlarges the container to 780x620 to make room for the keyboard
            // panel.
            MainContainerGrid.Width = 780;
            MainContainerGrid.Height = 620;
            KeyboardGrid.Visibility = Visibility.Visible;

            if (_keyboard == null)
            {
                _keyboard = new WoskKeyboard(false);

                // The keyboard's own close button repeats the hide branch above, so the sizes and
                // steps in both places must stay in step.
                _keyboard.CloseClicked += (o, a) =>
                {
                    KeyboardGrid.Children.Remove(_keyboard);
                    KeyboardGrid.Visibility = Visibility.Collapsed;

                    MainContainerGrid.Width = 370;
                    MainContainerGrid.Height = 390;
                    _keyboard = null;
                };
            }

            // Ensures the keyboard ends up attached to KeyboardGrid exactly once.
            if (KeyboardGrid.Children.Contains(_keyboard)) KeyboardGrid.Children.Remove(_keyboard);

            if (!KeyboardGrid.Children.Contains(_keyboard))
            {
                KeyboardGrid.Children.Add(_keyboard);
                KeyboardGrid.Visibility = Visibility.Visible;
            }
        }

        private void BindViewModel()
        {
            // These texts are copied once rather than bound, so later changes to these view model
            // properties are not reflected.
            ToolBarTitle.Content = _viewModel.Title;
            MessageEditTextHint.Text = _viewModel.MessageHint;
            PhoneEditTextHint.Text = _viewModel.PhoneHint;
            SendButton.Content = _viewModel.SendButtonTitle;
            CancelButton.Content = _viewModel.CancelButtonTitle;

            // Each TwoWay pairs a setter keyed by a property name, which writes the view model
            // value into the control, with a setter fed by the control's TextChanged observable,
            // which writes back. The builder receives Dispatcher.RunOnUiThread and the shared
            // Disposable.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(_viewModel.Message),
                        _ => MessageEditText.Text = _viewModel.Message,
                        (TextChangedEventArgs _) => _viewModel.Message = MessageEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => MessageEditText.TextChanged += h,
                                      h => MessageEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .TwoWay(nameof(_viewModel.PhoneNumber),
                        _ => PhoneNumber.Text = _viewModel.PhoneNumber,
                        (TextChangedEventArgs _) => _viewModel.PhoneNumber = PhoneNumber.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => PhoneNumber.TextChanged += h,
                                      h => PhoneNumber.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.PhoneError), OnPhoneErrorChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                // The window's Snackbar, as the control is closed right after its "sent" toast.
                .Subscribe(_viewModel.ToastRequested, args => (Window.GetWindow(this) is Infrastructure.NavigationWindow window ? window.Snackbar : Snackbar).MessageQueue.Enqueue(args.Message))
                .Subscribe(_viewModel.CloseRequest, () => FeedbackDialogClosed?.Invoke());

            // Ties the lifetime of the subscriptions to the control's presence in the visual tree.
            Unloaded += (o, args) => _binds.Dispose();
        }

        private void OnPhoneErrorChanged(PropertyChangedEventArgs args)
        {
            // The marker shows only for a non-empty error. The same text serves as its tooltip, so
            // a null or empty error hides the marker.
            FeedbackPhoneError.Visibility = string.IsNullOrEmpty(_viewModel.PhoneError)
                ? Visibility.Collapsed
                : Visibility.Visible;
            FeedbackPhoneError.ToolTip = _viewModel.PhoneError;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            // When ProgressBar has a value, its Text becomes the description and the control is
            // shown. A null value hides the control but leaves the last description set.
            if (_viewModel.ProgressBar.HasValue)
            {
                ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
                ProgressBarControl.Visibility = Visibility.Visible;
                return;
            }

            ProgressBarControl.Visibility = Visibility.Collapsed;
        }
    }
}
