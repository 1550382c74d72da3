/*
 * Shows an SMS confirmation-code form for a referral session and drives a
 * ReferralConfirmSessionViewModel resolved from the account context and initialised with that
 * session. Bindings are created on Loaded and disposed on Unloaded through _binds. The view
 * model's CloseRequest is raised again as OnConfirmSessionResult, which CardNumberControl handles.
 * Alerts are added to MainContainerGrid as ConfirmDialog children and removed again in
 * OnDialogResult.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Helpers.Controls;
using Cydevel.Wpf.Helpers.PreviewTextBox;

namespace Cydevel.Wpf.Features.Referral
{
    public partial class ConfirmSessionControl : ConfirmDialog.IOnConfirmDialogResultListener
    {
        private readonly ReferralConfirmSessionViewModel _viewModel;
        /// <summary>
        /// Holds every binding from BindViewModel so OnUnloaded can end them together.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// Matches any non-digit run; a match marks code text holding letters, spaces or symbols as
        /// handled.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex("[^0-9]+");

        private AccountContext _accountContext;

        public event EventHandler<ReferralConfirmSessionArgs> OnConfirmSessionResult;

        public ConfirmSessionControl(AccountContext accountContext,
                                     ReferralSession session)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<ReferralConfirmSessionViewModel>();

            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Init receives the session before SoftKeyboardOn is read below.
            _viewModel.Init(session);
            ApplyLocalization();

            if (_viewModel.SoftKeyboardOn)
            {
                // With the soft keyboard on, the code box uses KeyboardGrid as its area and does
                // not handle losing focus.
                ConfirmationCode.AreaGrid = KeyboardGrid;
                ConfirmationCode.NeedHandleLostFocus = false;
            }
        }

        private void ApplyLocalization()
        {
            ConfirmationCodeTitle.Text = Core.Resources.Strings.ReferralResources.EnterSmsConfirmationCode;

            CancelButton.Content = Core.Resources.Strings.CommonResources.common_cancel;

            ConfirmButton.Content = Core.Resources.Strings.CommonResources.common_ok;
        }

        private void OnLoaded(object sender,
                              RoutedEventArgs e)
        {
            ConfirmationCode.PreviewTextChanged += OnConfirmationCodeTextChanged;

            BindViewModel();
        }

        private void OnUnloaded(object sender,
                                RoutedEventArgs e)
        {
            _binds.Dispose();
        }

        private void BindViewModel()
        {
            // TwoWay mirrors ConfirmationCode between view model and text box: model changes set
            // the box text, and each TextChanged event writes the box text back.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(_viewModel.ConfirmationCode),
                        _ => ConfirmationCode.Text = _viewModel.ConfirmationCode,
                        (TextChangedEventArgs _) => _viewModel.ConfirmationCode = ConfirmationCode.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => ConfirmationCode.TextChanged += h,
                                      h => ConfirmationCode.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    ProgressBarControl.Description = _viewModel.ProgressBar.Message;
                    // The bar is collapsed whenever the view model's ProgressBar is not Visible.
                    ProgressBarControl.Visibility = _viewModel.ProgressBar.Visible ? Visibility.Visible : Visibility.Collapsed;
                })
                .Subscribe(_viewModel.AlertDialogRequest, ViewModelOnAlertDialogRequest)
                .Subscribe(_viewModel.CloseRequest, ViewModelOnCloseRequest);
        }

        private void OnConfirmationCodeTextChanged(object sender,
                                                   PreviewTextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;

                return;
            }

            // Handled is true only if the text contains a non-digit, so "4821" stays unhandled and
            // "48-21" is handled; empty or null text returned unhandled above.
            e.Handled = _regexForNumbers.IsMatch(e.Text);
        }

        private void ViewModelOnCloseRequest(ReferralConfirmSessionArgs args)
        {
            // The view model's close arguments go to OnConfirmSessionResult listeners as they are.
            OnConfirmSessionResult?.Invoke(this,
                                           args);
        }

        private void ViewModelOnAlertDialogRequest(ConfirmDialogRequestedArgs args)
        {
            // Unlike CardNumberControl, no Dialog is closed here; the alert is added to
            // MainContainerGrid with this control as listener.
            var dialog = new ConfirmDialog(new ConfirmDialogRequestedArgs(args.Tag,
                                                                          args.Message),
                                           this);

            MainContainerGrid.Children.Add(dialog);
        }

        private void CancelButtonClicked(object sender,
                                         RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void ConfirmButtonClicked(object sender,
                                          RoutedEventArgs e)
        {
            _viewModel.ConfirmCommand();
        }

        private void OnKeyDownHandler(object sender,
                                      KeyEventArgs e)
        {
            // Only Enter acts, submitting the code like the confirm button; Space is not
            // intercepted here.
            if (e.Key != Key.Enter)
            {
                return;
            }

            _viewModel.ConfirmCommand();
        }

        public void OnDialogResult(ConfirmDialog dialog,
                                   string tag,
                                   DialogButton button)
        {
            // The tag goes back to the view model before the alert is removed from the grid.
            _viewModel.AlertDialogResultCommand(tag);

            MainContainerGrid.Children.Remove(dialog);
        }
    }
}
