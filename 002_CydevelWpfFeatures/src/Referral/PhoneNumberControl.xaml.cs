/*
 * Shows a phone-number entry panel for a card lookup and connects it to a
 * ReferralGetCardByPhoneViewModel resolved from the account context. The constructor initialises
 * the view model and the labels. Loaded attaches the character filter and creates the bindings,
 * which last until Unloaded disposes them. Text flows both ways between the PhoneNumber box and
 * CardKey, while progress, inactivity and view-model requests drive the UI. Session-confirmation
 * and alert requests close Dialog, show a child control in MainContainerGrid, and reopen Dialog
 * once that child reports back.
 */
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using System.Text.RegularExpressions;
using UserControl = System.Windows.Controls.UserControl;

namespace Cydevel.Wpf.Features.Referral
{
    public partial class PhoneNumberControl : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        private readonly ReferralGetCardByPhoneViewModel _viewModel;
        private readonly AccountContext _accountContext;
        /// <summary>
        /// Holds every binding made in BindViewModel, so disposing it in OnUnloaded ends all of
        /// them together.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        /// <summary>
        /// Matches any run of characters other than digits, '+' and '-', and is used to screen
        /// incoming text.
        /// </summary>
        private readonly Regex _regexForPhoneNumbers = new Regex("[^0-9+-]+");
        /// <summary>
        /// The view model's close args are forwarded unchanged, so the host can read Cancelled and
        /// Result and remove this control.
        /// </summary>
        public event EventHandler<ReferralViewModelCloseArgs> OnCloseRequested;

        public PhoneNumberControl(AccountContext accountContext)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<ReferralGetCardByPhoneViewModel>();
            
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            
            _viewModel.Init(null);
            ApplyLocalization();

            // With the soft keyboard on, the box gets KeyboardGrid as its area and its lost-focus
            // handling is turned off.
            if (_viewModel.SoftKeyboardOn)
            {
                PhoneNumber.AreaGrid = KeyboardGrid;
                PhoneNumber.NeedHandleLostFocus = false;
            }
        }
        
        private void ApplyLocalization()
        {
            PhoneNumberTitle.Text = Core.Resources.Strings.ReferralResources.EnterPhone;
            ConfirmButton.Content = Core.Resources.Strings.CommonResources.common_ok;
            CancelButton.Content = Core.Resources.Strings.CommonResources.common_cancel;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            PhoneNumber.PreviewTextChanged += OnPhoneNumberTextChanged;
            BindViewModel();
        }
        
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
        }

        private void OnPhoneNumberTextChanged(object sender, Cydevel.Wpf.Helpers.PreviewTextBox.PreviewTextChangedEventArgs e)
        {
            // Null or empty text is never marked handled.
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;
                return;
            }
            
            // Marks the text handled when it holds any disallowed character: "12a" matches on 'a'
            // and is handled, while "+7-12" has no match and is not.
            e.Handled = _regexForPhoneNumbers.IsMatch(e.Text);
        }
        
        private void BindViewModel()
        {
            // Bindings run their UI updates through the dispatcher's UI thread and are owned by
            // _binds.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(_viewModel.CardKey),
                        _ => PhoneNumber.Text = _viewModel.CardKey,
                        (TextChangedEventArgs _) => _viewModel.CardKey = PhoneNumber.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => PhoneNumber.TextChanged += h,
                                      h => PhoneNumber.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    // Progress message and visibility both come from the single ProgressBar state
                    // object, so the two are refreshed together.
                    ProgressBarControl.Description = _viewModel.ProgressBar.Message;
                    ProgressBarControl.Visibility = _viewModel.ProgressBar.Visible ? Visibility.Visible : Visibility.Collapsed;
                })
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ => IsEnabled = !_viewModel.Inactive)
                .Subscribe(_viewModel.ConfirmSessionRequest, ViewModelOnConfirmSessionRequest)
                .Subscribe(_viewModel.ConfirmDialogRequest, ViewModelOnAlertDialogRequest)
                .Subscribe(_viewModel.CloseRequest, ViewModelOnCloseRequest);
        }

        /// <summary>
        /// Swaps the dialog for a session-confirmation control. When it reports back, the tag, the
        /// cancelled flag and the session go to the view model, the control is removed, and Dialog
        /// is reopened.
        /// </summary>
        private void ViewModelOnConfirmSessionRequest(ConfirmSessionArgs args)
        {
            var confirmSessionDialog = new ConfirmSessionControl(_accountContext, args.Session);
            
            confirmSessionDialog.OnConfirmSessionResult += (o, e) =>
            {
                _viewModel.ConfirmSessionResultCommand(args.Tag, e.Cancelled, e.Session);
                
                MainContainerGrid.Children.Remove(confirmSessionDialog);
                
                Dialog.IsOpen = true;
            };

            // Dialog is closed before the child is added, and it stays closed until the result
            // handler above reopens it.
            Dialog.IsOpen = false;
            
            MainContainerGrid.Children.Add(confirmSessionDialog);
        }

        private void ViewModelOnAlertDialogRequest(ConfirmDialogRequestedArgs args)
        {
            // Passing this as the listener routes the user's choice to OnDialogResult, which
            // removes the dialog again.
            var dialog = new ConfirmDialog(new ConfirmDialogRequestedArgs(args.Tag, args.Message), this);
            
            Dialog.IsOpen = false;
            
            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnCloseRequest(ReferralViewModelCloseArgs args)
        {
            OnCloseRequested?.Invoke(this, args);
        }
        
        private void CancelButtonClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void ConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.GetCardCommand();
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Space:
                    // Space is swallowed, and Return confirms the same way as the OK button.
                    e.Handled = true;
                    break;
                case Key.Return:
                    _viewModel.GetCardCommand();
                    break;
            }
        }
        
        /// <summary>
        /// Reports the tag of the answered alert to the view model, then undoes
        /// ViewModelOnAlertDialogRequest by removing the dialog and reopening Dialog.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            _viewModel.AlertDialogResultCommand(tag);
        
            MainContainerGrid.Children.Remove(dialog);
            
            Dialog.IsOpen = true;
        }
    }
}
