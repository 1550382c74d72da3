/*
 * Edits a referral bonus card. The constructor resolves a ReferralEditCardViewModel from the
 * account's resolver, initializes it with the referral and sets the labels. On load, the control
 * restricts card-number input to digits, binds the view model's properties and request streams to
 * controls, and starts the view model. On unload, it disposes those bindings and stops it. Confirm
 * and session dialogs are overlaid in MainContainerGrid, removed when they report a result, and
 * that result is passed back to the view model; close requests are re-raised through
 * OnCloseRequested.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.Referral
{
    public partial class EditCardControl : ConfirmDialog.IOnConfirmDialogResultListener, INotifyPropertyChanged
    {
        public event EventHandler<ReferralViewModelCloseArgs> OnCloseRequested;

        private readonly ReferralEditCardViewModel _viewModel;
        private readonly AccountContext _accountContext;
        /// <summary>
        /// The pattern matches any run of non-digit characters, so a match anywhere in incoming
        /// text means it holds something other than 0-9.
        /// </summary>
        private readonly Regex _regexForNumbers = new Regex(@"[^0-9]+");
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// Holds the subscriptions created in BindViewModel so that OnUnloaded can release them
        /// together.
        /// </summary>
        private readonly Core.Helpers.Mvvm.Disposable _binds = new Core.Helpers.Mvvm.Disposable();

        public EditCardControl(AccountContext accountContext, Core.Features.Sale.Domain.Referral referral)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<ReferralEditCardViewModel>();
            
            InitializeComponent();

            // Toast messages from the view model stay on the snackbar for 1500 ms each.
            Snackbar.MessageQueue = new MaterialDesignThemes.Wpf.SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // The referral is handed to the view model before CreateCommand. StartCommand waits
            // until the control is loaded, and StopCommand pairs with it on unload.
            _viewModel.InitEditCard(referral);

            _viewModel.CreateCommand();

            ApplyLocalization();

            // The control is its own DataContext, so XAML bindings resolve against members such as
            // CardStrategies.
            DataContext = this;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The hosting window must be a NavigationWindow, because any other window type makes
            // this cast throw.
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);
            CardNumber.PreviewTextChanged += OnCardNumberTextChanged;

            BindViewModel();

            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Bindings are released before the view model is stopped, so nothing further is pushed
            // into the controls.
            _binds.Dispose();
            _viewModel.StopCommand();
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            // The dialog is rebuilt from only the request's Tag and Message, with the other
            // arguments null and the flag true. Passing this control as listener routes the
            // outcome to OnDialogResult.
            var dialog = 
                new ConfirmDialog(
                    new ConfirmDialogRequestedArgs(
                        args.Tag,
                        args.Message,
                        null,
                        null,
                        null,
                        true,
                        null),
                    this);
            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnWindowCloseRequested(ReferralViewModelCloseArgs args)
        {
            OnCloseRequested?.Invoke(this, args);
        }

        private void ViewModelOnToastRequested(string message)
        {
            // Enqueueing goes through the application dispatcher's RunOnUiThread helper so the
            // snackbar is touched on the UI thread.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                Snackbar.MessageQueue.Enqueue(message);
            });
        }

        private void ViewModelOnCardNumberCameraScannerRequested(object obj)
        {
        }

        private void ViewModelOnConfirmSessionRequest(ConfirmSessionArgs args)
        {
            ConfirmSessionControl confirmSessionDialog = new ConfirmSessionControl(_accountContext, args.Session);
            // The handler captures args.Tag, so the result is reported against the request that
            // opened this dialog, and then the overlay is removed.
            confirmSessionDialog.OnConfirmSessionResult += delegate(object o, ReferralConfirmSessionArgs e)
            {
                _viewModel.ConfirmSessionResultCommand(args.Tag, e.Cancelled, e.Session);
                MainContainerGrid.Children.Remove(confirmSessionDialog);
            };
            MainContainerGrid.Children.Add(confirmSessionDialog);
        }

        private void OnCardNumberTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // Empty or null text is never marked handled.
            if (string.IsNullOrEmpty(e.Text))
            {
                e.Handled = false;
                return;
            }

            if (_regexForNumbers != null)
            {
                // Handled becomes true when the text has any non-digit: "12a" matches on "a" and
                // is marked handled, while "123" has no match and stays unhandled.
                e.Handled = _regexForNumbers.IsMatch(e.Text);
            }
        }

        private void ApplyLocalization()
        {
            ToolBarTitle.Content = ReferralResources.IssueBonusCard;
            LeftButton.Content = CommonResources.common_cancel.ToUpper();
            CardStrategyTitle.Content = ReferralResources.CardType;
            RightButton.Content = CommonResources.itemfragment_edit_button.ToUpper();
        }

        /// <summary>
        /// Replacing the collection raises PropertyChanged so bound controls pick up the new list;
        /// the setter is called from the CardTypes binding.
        /// </summary>
        public ObservableCollection<string> CardStrategies
        {
            get => _cardStrategies;
            set
            {
                _cardStrategies = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The back button and the left button both cancel through the view model.
        /// </summary>
        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ApplyCommand();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private ObservableCollection<string> _cardStrategies;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Positive maps to ConfirmDialogButton.Left, and every other button maps to Right.
            _viewModel.ConfirmDialogResultCommand(tag, button == DialogButton.Positive ? ConfirmDialogButton.Left : ConfirmDialogButton.Right);
            MainContainerGrid.Children.Remove(dialog);
        }

        private void BindViewModel()
        {
            // Each registration is added to _binds and runs through Dispatcher.RunOnUiThread.
            // ReadOnlyProperty copies a view model property into a control. TwoWay also writes the
            // control's value back whenever the given event stream fires (TextChanged for the card
            // number, SelectionChanged for the card type index). A null CardTypes yields an empty
            // list, and the error label shows only for a non-empty CardNumberError. The Subscribe
            // calls route each request stream to the handler above.
            Core.Helpers.Mvvm.Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Title), _ => ToolBarTitle.Content = _viewModel.Title)
                .TwoWay(nameof(_viewModel.CardNumber),
                        _ => CardNumber.Text = _viewModel.CardNumber,
                        (TextChangedEventArgs _) => _viewModel.CardNumber = CardNumber.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => CardNumber.TextChanged += h,
                                      h => CardNumber.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.CardNumberError), _ =>
                    CardNumberError.Visibility = string.IsNullOrEmpty(_viewModel.CardNumberError) ? Visibility.Collapsed : Visibility.Visible)
                .ReadOnlyProperty(nameof(_viewModel.CardTypes), _ =>
                    CardStrategies = new ObservableCollection<string>(_viewModel.CardTypes ?? new string[0]))
                .TwoWay(nameof(_viewModel.SelectedCardType),
                        _ => StrategiesCombobox.SelectedIndex = _viewModel.SelectedCardType,
                        (SelectionChangedEventArgs _) => _viewModel.SelectedCardType = StrategiesCombobox.SelectedIndex,
                        Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                                      h => StrategiesCombobox.SelectionChanged += h,
                                      h => StrategiesCombobox.SelectionChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(_viewModel.Inactive), _ =>
                    Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), _ =>
                {
                    // ProgressBar is nullable. With a value, the bar is shown with its Text;
                    // without one, it is collapsed and its description cleared.
                    ProgressBarControl.Visibility = _viewModel.ProgressBar.HasValue ? Visibility.Visible : Visibility.Collapsed;
                    ProgressBarControl.Description = _viewModel.ProgressBar.HasValue ? _viewModel.ProgressBar.Value.Text : string.Empty;
                })
                .Subscribe(_viewModel.AlertDialogRequest, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.CloseRequest, ViewModelOnWindowCloseRequested)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.CardNumberCameraScannerRequested, ViewModelOnCardNumberCameraScannerRequested)
                .Subscribe(_viewModel.ConfirmSessionRequest, ViewModelOnConfirmSessionRequest);
        }
    }
}
