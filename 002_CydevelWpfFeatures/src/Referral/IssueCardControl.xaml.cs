/*
 * Issues a loyalty card through a view model taken from the account's resolver; the control only
 * forwards UI events to the view model's commands and mirrors the view model's state onto named
 * controls. The constructor creates the view model and makes it the DataContext before the XAML is
 * built. On load the control binds properties and requests and then starts the view model; on
 * unload it drops those bindings and stops the view model. Dialogs are added to MainContainerGrid
 * as children and removed once they report their result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.Referral
{
    /// <summary>
    /// Issues a new loyalty card: its number and type, and who referred the client. The result,
    /// or a cancel, goes out through <see cref="OnCloseRequested"/>.
    /// </summary>
    public partial class IssueCardControl : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        public event EventHandler<ReferralIssueCardClosedArgs> OnCloseRequested;

        private readonly AccountContext _accountContext;
        private readonly ReferralIssueCardViewModel _viewModel;
        /// <summary>
        /// Holds every binding and subscription made in BindViewModel, so that OnUnloaded can drop
        /// all of them with one Dispose.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        public IssueCardControl(AccountContext accountContext)
        {
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            // CreateCommand runs once per control, here, while StartCommand and StopCommand follow
            // each Loaded and Unloaded.
            _viewModel = accountContext.Resolver.Resolve<ReferralIssueCardViewModel>();
            _viewModel.CreateCommand();
            // The view model becomes the DataContext before InitializeComponent, so bindings
            // declared in XAML resolve against it as soon as they are created.
            DataContext = _viewModel;

            InitializeComponent();

            // Each toast from ToastRequested is shown for 1.5 seconds.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
            // The named elements exist only after InitializeComponent, so their texts from
            // ReferralResources are set after that call.
            ToolBarTitle.Content = ReferralResources.IssueBonusCard;
            CardNumberTitle.Text = ReferralResources.CardNumber;
            ReferrerTitle.Text = ReferralResources.Referrer;
            IssueButton.Content = ReferralResources.Issue;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        /// <summary>
        /// Any button other than Positive counts as Negative. The dialog was added to
        /// MainContainerGrid by the AlertDialogRequest subscription, and it is removed here.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            _viewModel.ConfirmDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            MainContainerGrid.Children.Remove(dialog);
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The binding comes first, so that property changes and requests raised while
            // StartCommand runs already reach the controls.
            BindViewModel();
            await _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private async void IssueButtonOnClick(object sender, RoutedEventArgs e)
        {
            await _viewModel.IssueCommand();
        }

        private void ReferrerCardNumberOnFocusChanged(object sender, RoutedEventArgs e)
        {
            // The control reads IsFocused rather than the event kind, so this one handler can
            // serve both gaining and losing focus.
            _viewModel.ReferrerCardNumberFocusChangedCommand(ReferrerCardNumber.IsFocused);
        }

        private void ViewModelOnConfirmSessionRequest(ConfirmSessionArgs args)
        {
            // The result goes back with the request's Tag, which lets the view model match it to
            // the request that asked. The session control is then taken out of the grid.
            var confirmSessionDialog = new ConfirmSessionControl(_accountContext, args.Session);
            confirmSessionDialog.OnConfirmSessionResult += (o, result) =>
            {
                _viewModel.ConfirmSessionRequestResultCommand(args.Tag, result.Cancelled, result.Session);
                MainContainerGrid.Children.Remove(confirmSessionDialog);
            };
            MainContainerGrid.Children.Add(confirmSessionDialog);
        }

        private void BindViewModel()
        {
            // The builder registers everything on _binds and is given Dispatcher.RunOnUiThread as
            // its way to reach the UI thread.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ =>
                    Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    // ProgressBar is nullable. While it has a value, the bar is visible with that
                    // value's Text as its description; with no value, it is collapsed and its
                    // description is empty.
                    ProgressBarControl.Visibility = _viewModel.ProgressBar.HasValue ? Visibility.Visible : Visibility.Collapsed;
                    ProgressBarControl.Description = _viewModel.ProgressBar.HasValue ? _viewModel.ProgressBar.Value.Text : string.Empty;
                })
                .ReadOnlyProperty(nameof(_viewModel.ReferrerCardNumberVisible), _ =>
                    ReferrerCardNumber.Visibility = _viewModel.ReferrerCardNumberVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.ReferrerPhoneVisible), _ =>
                    ReferrerPhone.Visibility = _viewModel.ReferrerPhoneVisible ? Visibility.Visible : Visibility.Collapsed)
                .Subscribe(_viewModel.CloseRequest, args => OnCloseRequested?.Invoke(this, args))
                .Subscribe(_viewModel.AlertDialogRequest, args => MainContainerGrid.Children.Add(new ConfirmDialog(args, this)))
                .Subscribe(_viewModel.ToastRequested, message => Snackbar.MessageQueue.Enqueue(message))
                .Subscribe(_viewModel.ConfirmSessionRequest, ViewModelOnConfirmSessionRequest);
        }
    }
}
