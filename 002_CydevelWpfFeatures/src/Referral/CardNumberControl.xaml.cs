/*
 * Shows a card-number entry form for a referral flow and passes user actions to a
 * ReferralGetCardByNumberViewModel resolved from the account context. The constructor initialises
 * the view model and labels. Binding to the view model's properties and request streams waits
 * until Loaded and ends on Unloaded through one shared Disposable. When the view model asks for
 * session confirmation or an alert, a child control is added to MainContainerGrid and Dialog is
 * closed. The child's result goes back to the view model, the child is removed and Dialog reopens.
 */
using System;
using System.Windows.Controls;
using System.Reactive.Linq;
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
    public partial class CardNumberControl : ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Kept so that each ConfirmSessionControl created later resolves its own view model from
        /// the same account.
        /// </summary>
        private readonly AccountContext _accountContext;
        private readonly ReferralGetCardByNumberViewModel _viewModel;
        /// <summary>
        /// Collects every binding and subscription made in BindViewModel, so disposing it in
        /// OnUnloaded ends them all.
        /// </summary>
        private readonly Disposable _subscriptions = new Disposable();

        /// <summary>
        /// Matches any run of characters outside 0-9, so a match means the text holds at least one
        /// non-digit.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex("[^0-9]+");

        /// <summary>
        /// Carries each CloseRequest from the view model to whatever hosts this control.
        /// </summary>
        public event EventHandler<ReferralViewModelCloseArgs> OnCloseRequested;

        public CardNumberControl(AccountContext accountContext,
                                 string cardNumber)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<ReferralGetCardByNumberViewModel>();

            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            
            // Init runs before the SoftKeyboardOn check below, so that check reads the view model
            // after initialisation.
            _viewModel.Init(cardNumber);
 
            ApplyLocalization();

            // With the soft keyboard on, the text box is pointed at KeyboardGrid and told not to
            // handle losing focus.
            if (_viewModel.SoftKeyboardOn)
            {
                CardNumber.AreaGrid = KeyboardGrid;
                CardNumber.NeedHandleLostFocus = false;
            }
        }

        private void ApplyLocalization()
        {
            CardNumberTitle.Text = Core.Resources.Strings.ReferralResources.EnterCardNumber;

            ConfirmButton.Content = Core.Resources.Strings.CommonResources.common_ok;

            CancelButton.Content = Core.Resources.Strings.CommonResources.common_cancel;
        }

        private void OnLoaded(object sender,
                              RoutedEventArgs e)
        {
            CardNumber.PreviewTextChanged += OnCardNumberTextChanged;

            // Bindings are made on Loaded, which pairs them with the disposal in OnUnloaded.
            BindViewModel();
        }

        private void OnCardNumberTextChanged(object sender,
                                             PreviewTextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;

                return;
            }

            // Handled becomes true only when the text contains a non-digit: "123" leaves it false,
            // while "12a" or " " sets it true; empty or null text returned false above.
            e.Handled = _regexForNumbers.IsMatch(e.Text);
        }

        private void OnUnloaded(object sender,
                                RoutedEventArgs e)
        {
            _subscriptions.Dispose();
        }

        private void BindViewModel()
        {
            // TwoWay copies CardKey into the text box when the view model reports a change. Each
            // TextChanged event, turned into an observable of its event args, writes the box text
            // back into CardKey.
            Bind.CreateBuilder(_viewModel, _subscriptions, Dispatcher.RunOnUiThread)
                .TwoWay(nameof(_viewModel.CardKey),
                        _ => CardNumber.Text = _viewModel.CardKey,
                        (TextChangedEventArgs _) => _viewModel.CardKey = CardNumber.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => CardNumber.TextChanged += h,
                                      h => CardNumber.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    ProgressBarControl.Description = _viewModel.ProgressBar.Message;
                    // Collapsed rather than hidden, so the bar takes no layout space while
                    // ProgressBar.Visible is false.
                    ProgressBarControl.Visibility = _viewModel.ProgressBar.Visible ? Visibility.Visible : Visibility.Collapsed;
                })
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ => IsEnabled = !_viewModel.Inactive)
                .Subscribe(_viewModel.ShowKeyboardRequest, _ => CardNumber.Focus())
                .Subscribe(_viewModel.ConfirmSessionRequest, ViewModelOnConfirmSessionRequest)
                .Subscribe(_viewModel.ConfirmDialogRequest, ViewModelOnAlertDialogRequest)
                .Subscribe(_viewModel.CloseRequest, ViewModelOnCloseRequest);
        }

        private void ViewModelOnConfirmSessionRequest(ConfirmSessionArgs args)
        {
            // A new ConfirmSessionControl is built for each request, sharing this account context
            // and carrying the requested session.
            var confirmSessionDialog = new ConfirmSessionControl(_accountContext,
                                                                 args.Session) { };

            confirmSessionDialog.OnConfirmSessionResult += (o, e) =>
                                                           {
                                                               // The view model gets back the request's Tag,
                                                               // whether the session step was cancelled, and the
                                                               // resulting session; only then is the child removed
                                                               // and Dialog reopened.
                                                               _viewModel.ConfirmSessionResultCommand(args.Tag,
                                                                                                      e.Cancelled,
                                                                                                      e.Session);

                                                               MainContainerGrid.Children.Remove(confirmSessionDialog);

                                                               Dialog.IsOpen = true;
                                                           };

            // Dialog stays closed while the child sits in MainContainerGrid; the result handler
            // above reopens it.
            Dialog.IsOpen = false;

            MainContainerGrid.Children.Add(confirmSessionDialog);
        }

        private void ViewModelOnAlertDialogRequest(ConfirmDialogRequestedArgs args)
        {
            // The alert is rebuilt from the request's Tag and Message with this control as
            // listener, so OnDialogResult receives its outcome.
            var dialog = new ConfirmDialog(new ConfirmDialogRequestedArgs(args.Tag,
                                                                          args.Message),
                                           this);

            Dialog.IsOpen = false;
            
            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnCloseRequest(ReferralViewModelCloseArgs args)
        {
            OnCloseRequested?.Invoke(this,
                                     args);
        }

        

        private void OnKeyDownHandler(object sender,
                                      KeyEventArgs e)
        {
            // Space is swallowed by marking it handled; Enter submits like the confirm button;
            // other keys pass through.
            if (e.Key == Key.Space)
            {
                e.Handled = true;

                return;
            }

            if (e.Key != Key.Enter)
            {
                return;
            }

            _viewModel.GetCardCommand();
        }

        private void CancelButtonClicked(object sender,
                                         RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void ConfirmButtonClicked(object sender,
                                          RoutedEventArgs e)
        {
            _viewModel.GetCardCommand();
        }

        public void OnDialogResult(ConfirmDialog dialog,
                                   string tag,
                                   DialogButton button)
        {
            // The tag goes back to the view model, then the alert is removed and Dialog reopened,
            // reversing ViewModelOnAlertDialogRequest.
            _viewModel.AlertDialogResultCommand(tag);

            MainContainerGrid.Children.Remove(dialog);

            Dialog.IsOpen = true;
        }
    }
}
