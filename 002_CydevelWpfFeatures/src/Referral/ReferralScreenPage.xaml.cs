/*
 * Shows the bonus-card menu page and turns its four buttons into commands on a
 * ReferralScreenViewModel resolved from the account context. When loaded inside a
 * NavigationWindow, it sets up the toolbar, subscribes to the view model's requests and starts the
 * view model. Unloaded shows the search view again, stops the view model and disposes the
 * subscriptions. Each dialog request builds a child control and adds it to the window's HostGrid.
 * When that control closes, its outcome goes back to the view model and the control is removed.
 * Toast requests go to the window's snackbar queue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Referral
{
    public partial class ReferralScreenPage : Page
    {
        private readonly AccountContext _accountContext;
        private readonly ReferralScreenViewModel _viewModel;
        /// <summary>
        /// Owns the subscriptions made in CreateProperyBinds and is disposed in OnUnloaded.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        /// <summary>
        /// Set in OnLoaded. The request handlers use it without a null check, and the subscriptions
        /// that call them are made only after OnLoaded has confirmed it is not null.
        /// </summary>
        private NavigationWindow _navigationWindow;
        
        public ReferralScreenPage(AccountContext accountContext)
        {
            // A null account context fails at once, before the view model is resolved from it.
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _viewModel = accountContext.Resolver.Resolve<ReferralScreenViewModel>();

            InitializeComponent();

            ApplyLocalization();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The direct cast throws if the hosting window is some other type. A page with no
            // window gives null, and the null check below handles that.
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);

            // Without a window, no toolbar changes, bindings or StartCommand happen for this load.
            if (_navigationWindow == null)
                return;

            _navigationWindow.ToolbarTitle = Core.Resources.Strings.CommonResources.left_drawer_bonus_button;
            _navigationWindow.ToolbarSubtitle = "";
            // The search view is hidden only while this page is loaded, and OnUnloaded makes it
            // visible again.
            _navigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
            _navigationWindow.ToolbarButtons.Clear();
            _navigationWindow.ToolbarPopupItems.Clear();

            // Bindings are created before StartCommand, so the handlers are subscribed before the
            // view model starts.
            CreateProperyBinds();
            _viewModel.StartCommand();
        }
        
        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_navigationWindow?.ToolbarSearchView != null)
                _navigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;

            // The view model is stopped before the subscriptions are disposed.
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void ApplyLocalization()
        {
            InfoByCardNumberTitle.Text = Core.Resources.Strings.ReferralResources.InfoOfCardByNumber;
            InfoByPhoneNumberTitle.Text = Core.Resources.Strings.ReferralResources.InfoOfCardByPhone;
            ActivateNewCardTitle.Text = Core.Resources.Strings.ReferralResources.ActivateNewBonusCard;
            FillClientInfoTitle.Text = Core.Resources.Strings.ReferralResources.FillClientInfo;
        }

        private void ViewModelOnFillClientInfoRequest(object a)
        {
            var fillClientDialog = new EditClientControl(_accountContext,
                null);

            // The close handler passes Cancelled and Result to the view model, then removes the
            // control from HostGrid. The other dialog handlers below follow the same pattern.
            fillClientDialog.OnCloseRequested += (o, args) =>
            {
                _viewModel.FillClientInfoRequestResult(args.Cancelled, args.Result);

                _navigationWindow.HostGrid.Children.Remove(fillClientDialog);
            };

            _navigationWindow.HostGrid.Children.Add(fillClientDialog);
        }

        private void ViewModelOnPhoneEnterDialogRequested(object a)
        {
            var phoneNumberDialog = new PhoneNumberControl(_accountContext);

            phoneNumberDialog.OnCloseRequested += (o, args) =>
            {
                // The phone result reaches the view model before the control leaves HostGrid.
                _viewModel.PhoneEnterDialogResultedCommand(args.Cancelled, args.Result);

                _navigationWindow.HostGrid.Children.Remove(phoneNumberDialog);
            };

            _navigationWindow.HostGrid.Children.Add(phoneNumberDialog);
        }

        private void ViewModelOnCardNumberScannerRequested(object a)
        {
        }

        private void ViewModelOnCardNumberEnterDialogRequested(string cardNumber)
        {
            // The card number carried by the request is handed to the dialog.
            var cardNumberDialog = new CardNumberControl(_accountContext, cardNumber);
            
            cardNumberDialog.OnCloseRequested += (o, args) =>
                     {
                         _viewModel.CardNumberRequestResultedCommand(args.Cancelled, args.Result);

                         _navigationWindow.HostGrid.Children.Remove(cardNumberDialog);
                     };

            _navigationWindow.HostGrid.Children.Add(cardNumberDialog);
        }

        private void ViewModelOnToastRequested(string message)
        {
            // Toasts are queued on the window's snackbar rather than shown as a HostGrid child.
            _navigationWindow.Snackbar.MessageQueue.Enqueue(message);
        }

        private void ViewModelOnIssueCardScreenRequested(object a)
        {
            // The result of the issue-card control is routed back through
            // IssueCardScreenResultCommand.
            var issueCardControl = new IssueCardControl(_accountContext);

            issueCardControl.OnCloseRequested += (o, args) =>
            {
                _viewModel.IssueCardScreenResultCommand(args.Cancelled, args.Result);

                _navigationWindow.HostGrid.Children.Remove(issueCardControl);
            };

            _navigationWindow.HostGrid.Children.Add(issueCardControl);
        }

        private void ViewModelOnBonusCardInfoScreenRequested(BonusCardInfoArgs arg)
        {
            // OnClose gives the referral first and the remove flag second. The command takes them
            // in the reverse order.
            var cardInfoControl = new CardInfoControl(_accountContext, arg.Referral, arg.RemoveButtonEnabled);

            cardInfoControl.OnClose += (referral, isRemove) =>
            {
                _viewModel.BonusCardInfoScreenClosedCommand(isRemove, referral);

                _navigationWindow.HostGrid.Children.Remove(cardInfoControl);
            };

            _navigationWindow.HostGrid.Children.Add(cardInfoControl);
        }
        
        /// <summary>
        /// Each menu button only issues a view-model command. Any dialog it leads to arrives
        /// through the request subscriptions in CreateProperyBinds.
        /// </summary>
        private void InfoByCardNumberOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.GetBonusCardByNumberCommand();
        }
        
        private void InfoByPhoneNumberOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.GetBonusCardByPhoneCommand();
        }

        private void ActivateNewCardOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.IssueBonusCardCommand();
        }
        
        private void FillClientInfoOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.FillClientInfoCommand();
        }

        private void CreateProperyBinds()
        {
            // The Inactive overlay is shown while the view model reports Inactive and collapsed
            // otherwise. The remaining lines map each view-model request stream to its handler on
            // the UI thread.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ =>
                    Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .Subscribe(_viewModel.FillClientInfoRequest, ViewModelOnFillClientInfoRequest)
                .Subscribe(_viewModel.PhoneEnterDialogRequest, ViewModelOnPhoneEnterDialogRequested)
                .Subscribe(_viewModel.CardNumberScannerRequest, ViewModelOnCardNumberScannerRequested)
                .Subscribe(_viewModel.CardNumberEnterDialogRequest, ViewModelOnCardNumberEnterDialogRequested)
                .Subscribe(_viewModel.ToastRequest, ViewModelOnToastRequested)
                .Subscribe(_viewModel.IssueCardScreenRequest, ViewModelOnIssueCardScreenRequested)
                .Subscribe(_viewModel.BonusCardInfoScreenRequested, ViewModelOnBonusCardInfoScreenRequested);
        }
    }
}
