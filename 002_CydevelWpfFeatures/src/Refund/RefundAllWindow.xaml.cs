/*
 * Shows the refund form for a sale, letting the user split the refund between cash and cashless
 * amounts and optionally send an electronic check, while a RefundAllViewModel holds the logic. The
 * constructor resolves the view model and initializes it with the sale and refund; Loaded then
 * wires the input filters, builds the view-model bindings and starts the view model, and Unloaded
 * undoes all of it in reverse. The view model drives the view through observable requests
 * (dialogs, toasts, closing) and property changes, which CreatePropertyBinds maps onto controls on
 * the UI thread. Dialogs are added as child elements of a grid and removed by their own callbacks.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.Sale.ViewModels;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Refund
{
    public partial class RefundAllWindow
    {
        /// <summary>
        /// Owns every subscription made in CreatePropertyBinds; disposing it in OnUnloaded ends the
        /// whole view-model-to-view link at once.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();
        /// <summary>
        /// Set only in OnLoaded, so dialog, snackbar and host-grid code must not run before the
        /// control is loaded into a window.
        /// </summary>
        private NavigationWindow _navigationWindow;

        /// <summary>
        /// The view model comes from the account's resolver and gets the sale and refund before
        /// InitializeComponent runs, so its initial state exists before any XAML element is
        /// created.
        /// </summary>
        public RefundAllWindow(AccountContext accountContext, StatisticSale sale, Cydevel.Core.Api.Cydevel.Data.Refund refund)
        {
            ViewModel = accountContext.Resolver.Resolve<RefundAllViewModel>();
            DataContext = ViewModel;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ViewModel.InitNew(sale, refund);

            // Named controls used by the handlers below exist only after this call.
            InitializeComponent();
        }

        private RefundAllViewModel ViewModel { get; }

        /// <summary>
        /// Raised after the control removes itself; the Maybe carries whatever sale result the view
        /// model reported on close.
        /// </summary>
        public event EventHandler<Maybe<StatisticSale>> OnRefunded;

        /// <summary>
        /// Window.GetWindow returns the hosting window, and the cast throws if that window is not a
        /// NavigationWindow, since its HostGrid and Snackbar are needed later.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            ApplyLocalization();
            CashRefund.PreviewTextChanged += OnCashRefundTextChanged;
            CashlessRefund.PreviewTextChanged += OnCashlessRefundTextChanged;

            ElectronCheckEditText.PreviewTextChanged += OnElectronicCheckTextChanged;
            // Sets the hint once from the initial text, because the preview handler only fires on
            // later edits.
            ElectronicCheckEditTextHint.Visibility = string.IsNullOrEmpty(ElectronCheckEditText.Text) ? Visibility.Visible : Visibility.Collapsed;

            // Bindings are created before StartCommand so that any request or property change the
            // view model raises on start already reaches the view.
            CreatePropertyBinds();
            ViewModel.StartCommand();
        }

        /// <summary>
        /// Mirrors OnLoaded: detaches the preview handlers, stops the view model, then disposes
        /// every binding so that no later view-model notification touches this control.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            CashRefund.PreviewTextChanged -= OnCashRefundTextChanged;
            CashlessRefund.PreviewTextChanged -= OnCashlessRefundTextChanged;

            ElectronCheckEditText.PreviewTextChanged -= OnElectronicCheckTextChanged;
            ViewModel.StopCommand();

            _propertyBinds.Dispose();
        }

        /// <summary>
        /// Shows the placeholder hint only while the proposed text is empty, then tells the view
        /// model the address or phone changed.
        /// </summary>
        private void OnElectronicCheckTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            ElectronicCheckEditTextHint.Visibility = ElectronicCheckEditTextHint.Visibility = string.IsNullOrEmpty(e.Text) ? Visibility.Visible : Visibility.Collapsed;
            ViewModel.ElectronicCheckEmailOrPhoneTextChangedCommand();
        }

        /// <summary>
        /// Filters proposed cashless text before it is accepted; Handled ends up true for text that
        /// must be rejected.
        /// </summary>
        private void OnCashlessRefundTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // Convert.ToChar on a string needs exactly one character, so the culture's currency
            // group separator is assumed to be a single character.
            var groupSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            // Character 160 is the no-break space; it is mapped to an ordinary space so that a
            // typed space is treated as a group separator as well.
            if (groupSeparator == 160) groupSeparator = ' ';
            // Any text with a group separator is rejected outright, e.g. "1 000" in a culture that
            // groups with spaces, so amounts are typed without thousands grouping.
            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            // Text that ValuesConverter cannot parse as a price is rejected.
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            // Only text that parsed gets the view-model check, which receives the cash box's
            // current text together with the proposed text.
            e.Handled = e.Handled ? e.Handled : !ViewModel.ValidateCashField(CashRefund.Text, e.Text);
        }

        /// <summary>
        /// Same filtering as the cashless handler, applied to the cash box.
        /// </summary>
        private void OnCashRefundTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var groupSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            if (groupSeparator == 160) groupSeparator = ' ';
            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            // Only parsed text reaches this check, which receives the cashless box's current text
            // together with the proposed text.
            e.Handled = e.Handled ? e.Handled : !ViewModel.ValidateCashlessField(CashlessRefund.Text, e.Text);
        }

        /// <summary>
        /// Opens the acquiring-type picker in response to a view-model request.
        /// </summary>
        private void ViewModelOnSelectAcquiringTypeRequested()
        {
            var dialog = new SelectAcuiringDialog();
            // Delegates run in subscription order, so the view model learns the selected type
            // before the dialog is removed.
            dialog.AcquiringTypeSelected += (o, args) => { ViewModel.AcquiringSelectedCommand(args); };
            dialog.AcquiringTypeSelected += (o, args) => _navigationWindow.HostGrid.Children.Remove(dialog);
            // Unlike the other dialogs, this one goes into the navigation window's host grid
            // rather than this control's grid.
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Asks for a transaction number in the UCS flow; closing the dialog just removes it, while
        /// OK forwards the number to the view model and then removes the dialog.
        /// </summary>
        private void ViewModelOnEnterUcsTransactionNumberRequested()
        {
            var transactionNumberDialog = new TransactionNumberControl(ViewModel.SoftKeyboardOn);
            transactionNumberDialog.OnCloseRequested += (s, a) => MainContainerGrid.Children.Remove(transactionNumberDialog);
            // The view model receives the number before the dialog leaves the grid.
            transactionNumberDialog.OnOkRequested += (sender, transactionNumber) =>
            {
                ViewModel.UcsTransactionNumberEnteredCommand(transactionNumber);
                MainContainerGrid.Children.Remove(transactionNumberDialog);
            };
            MainContainerGrid.Children.Add(transactionNumberDialog);
        }

        /// <summary>
        /// Same dialog and flow as the UCS variant, but the number goes to
        /// TransactionNumberEnteredCommand.
        /// </summary>
        private void ViewModelOnEnterTransactionNumberRequested()
        {
            var transactionNumberDialog = new TransactionNumberControl(ViewModel.SoftKeyboardOn);
            transactionNumberDialog.OnCloseRequested += (s, a) => MainContainerGrid.Children.Remove(transactionNumberDialog);
            transactionNumberDialog.OnOkRequested += (sender, transactionNumber) =>
            {
                ViewModel.TransactionNumberEnteredCommand(transactionNumber);
                MainContainerGrid.Children.Remove(transactionNumberDialog);
            };
            MainContainerGrid.Children.Add(transactionNumberDialog);
        }

        /// <summary>
        /// Toasts are shown through the host window's snackbar, which is why this needs the window
        /// captured in OnLoaded.
        /// </summary>
        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            _navigationWindow.Snackbar.MessageQueue.Enqueue(e.Message);
        }

        /// <summary>
        /// Removes this control from its parent before raising OnRefunded, which also leads to
        /// Unloaded and the disposal of all bindings; the cast requires a Grid parent and the null
        /// check skips removal when there is no parent.
        /// </summary>
        private void ViewModelOnWindowCloseRequested(Maybe<StatisticSale> obj)
        {
            ((Grid)Parent)?.Children.Remove(this);
            OnRefunded?.Invoke(this, obj);
        }

        /// <summary>
        /// Shows a confirm dialog built from the view model's request and reports the pressed
        /// button back with the request's Tag, so the view model can tell which confirmation was
        /// answered; any button other than Positive counts as Negative.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs obj)
        {
            var dialog = new ConfirmDialog(obj);
            dialog.ConfirmDialogResulted += args =>
            {
                ViewModel.ConfirmDialogResultCommand(args.Tag, args.Button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
                MainContainerGrid.Children.Remove(dialog);
            };
            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Fills static labels from string resources when the control loads.
        /// </summary>
        private void ApplyLocalization()
        {
            CashRefundLabel.Content = FromAndroidResources.sale_cash;
            CashlessRefundLabel.Content = FromAndroidResources.sale_cashless;
            SaleTotalPaymentLabel.Content = $"{FromAndroidResources.sale_paid_by_check}:";
            SaleBonusRefundLabel.Content = $"{FromAndroidResources.sale_bonuses} ({CommonResources.will_not_refunded})";
            SaleBonusPaymentLabel.Content = $"{FromAndroidResources.sale_bonuses}:";
            // The button captions set here can be replaced by the LeftButtonTitle and
            // RightButtonTitle bindings whenever the view model reports those properties.
            LeftButton.Content = CommonResources.common_cancel.ToUpper();
            RightButton.Content = CommonResources.sale_register.ToUpper();
            SaleTotalRefundLabel.Content = $"{FromAndroidResources.refunded_text}:";
        }

        /// <summary>
        /// Button clicks only forward to view-model commands; all decisions about cancelling,
        /// registering or filling amounts happen there.
        /// </summary>
        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.LeftButtonClickCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The returned task is not awaited, so the click handler returns at once.
            ViewModel.RightButtonClickCommandAsync();
        }

        /// <summary>
        /// Asks the view model to fill the whole refund as cash; the new value reaches the text box
        /// through the CashRefund two-way binding.
        /// </summary>
        private void FillCashButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullCashRefundCommand();
        }

        /// <summary>
        /// Asks the view model to fill the whole refund as cashless; the value comes back through
        /// the CashlessRefund binding.
        /// </summary>
        private void FillCashlessButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullCashlessRefundCommand();
        }

        /// <summary>
        /// Maps view-model requests to the handlers above and view-model properties to control
        /// updates. Dispatcher.RunOnUiThread is given to the builder so callbacks run on the UI
        /// thread, and every subscription is added to _propertyBinds. ReadOnlyProperty pushes
        /// values to the view only; TwoWay also takes an observable of control events that writes
        /// the control's value back to the named view-model property.
        /// </summary>
        private void CreatePropertyBinds()
        {
            Bind.CreateBuilder(ViewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                .Subscribe(ViewModel.SelectAcquiringTypeRequested, ViewModelOnSelectAcquiringTypeRequested)
                .Subscribe(ViewModel.EnterUcsTransactionNumberRequested, ViewModelOnEnterUcsTransactionNumberRequested)
                .Subscribe(ViewModel.EnterTransactionNumberRequested, ViewModelOnEnterTransactionNumberRequested)
                .Subscribe(ViewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(ViewModel.WindowCloseRequested, ViewModelOnWindowCloseRequested)
                .Subscribe(ViewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .ReadOnlyProperty(nameof(ViewModel.Title), _ => ToolBarTitle.Content = ViewModel.Title)
                .ReadOnlyProperty(nameof(ViewModel.BonusRefundLayoutVisible), _ => BonusRefundBox.Visibility = ViewModel.BonusRefundLayoutVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.BonusRefund), _ => SaleBonusRefund.Text = ViewModel.BonusRefund)
                .ReadOnlyProperty(nameof(ViewModel.CashRefundVisible), _ => CashRefundBox.Visibility = ViewModel.CashRefundVisible ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay(nameof(ViewModel.CashRefund),
                        _ => CashRefund.Text = ViewModel.CashRefund,
                        (TextChangedEventArgs _) => ViewModel.CashRefund = CashRefund.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => CashRefund.TextChanged += h,
                                      h => CashRefund.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(ViewModel.CashlessRefundVisible), _ => CashlessRefundBox.Visibility = ViewModel.CashlessRefundVisible ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay(nameof(ViewModel.CashlessRefund),
                        _ => CashlessRefund.Text = ViewModel.CashlessRefund,
                        (TextChangedEventArgs _) => ViewModel.CashlessRefund = CashlessRefund.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => CashlessRefund.TextChanged += h,
                                      h => CashlessRefund.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(ViewModel.AdditionalRefundVisible), _ => AdditionalRefundBox.Visibility = ViewModel.AdditionalRefundVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.AdditionalPaymentBoxTitle), _ => AdditionalRefundLabel.Content = ViewModel.AdditionalPaymentBoxTitle)
                .ReadOnlyProperty(nameof(ViewModel.AdditionalRefund), _ => AdditionalRefund.Text = ViewModel.AdditionalRefund)
                .ReadOnlyProperty(nameof(ViewModel.ElectronicCheckVisible), _ => ElectronCheckGrid.Visibility = ViewModel.ElectronicCheckVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ElectronCheckTitle), _ => ElectronCheckTitle.Content = ViewModel.ElectronCheckTitle)
                .TwoWay(nameof(ViewModel.ElectronicCheckEnabled),
                        _ =>
                        {
                            // The toggle's edits reach the view model through its Click event
                            // instead of Checked, so only user clicks are written back.
                            ElectronicCheckToggleButton.IsChecked = ViewModel.ElectronicCheckEnabled;
                            // The input area for the address or phone is shown only while the
                            // electronic check is enabled.
                            ElectronicCheckInputGrid.Visibility = ViewModel.ElectronicCheckEnabled ? Visibility.Visible : Visibility.Collapsed;
                        },
                        (RoutedEventArgs _) => ViewModel.ElectronicCheckEnabled = ElectronicCheckToggleButton.IsChecked == true,
                        Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                                      h => ElectronicCheckToggleButton.Click += h,
                                      h => ElectronicCheckToggleButton.Click -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(ViewModel.ElectronCheckHint), _ => ElectronicCheckEditTextHint.Text = ViewModel.ElectronCheckHint)
                .TwoWay(nameof(ViewModel.ElectronicCheckEmailOrPhone),
                        _ =>
                        {
                            // Setting the text from the view model also raises TextChanged, which
                            // writes the same value back through this binding.
                            ElectronCheckEditText.Text = ViewModel.ElectronicCheckEmailOrPhone;
                            // The hint is updated here as well because the preview handler does
                            // not run for text set in code.
                            ElectronicCheckEditTextHint.Visibility = string.IsNullOrEmpty(ElectronCheckEditText.Text) ? Visibility.Visible : Visibility.Collapsed;
                        },
                        (TextChangedEventArgs _) => ViewModel.ElectronicCheckEmailOrPhone = ElectronCheckEditText.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => ElectronCheckEditText.TextChanged += h,
                                      h => ElectronCheckEditText.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
                .ReadOnlyProperty(nameof(ViewModel.PhoneError), ViewModelOnPhoneOrEmailErrorChanged)
                .ReadOnlyProperty(nameof(ViewModel.EmailError), ViewModelOnPhoneOrEmailErrorChanged)
                .ReadOnlyProperty(nameof(ViewModel.SalePaymentBoxVisible), _ => SalePaymentBox.Visibility = ViewModel.SalePaymentBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleTotalPayment), _ => SaleTotalPayment.Content = ViewModel.SaleTotalPayment)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashPaymentBoxVisible), _ => SaleCashPaymentBox.Visibility = ViewModel.SaleCashPaymentBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashPayment), _ => SaleCashPayment.Content = ViewModel.SaleCashPayment)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashlessPaymentBoxVisible), _ => SaleCashlessPaymentBox.Visibility = ViewModel.SaleCashlessPaymentBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashlessPayment), _ => SaleCashlessPayment.Content = ViewModel.SaleCashlessPayment)
                .ReadOnlyProperty(nameof(ViewModel.SaleAdditionalPaymentBoxVisible), _ => SaleAdditionalPaymentBox.Visibility = ViewModel.SaleAdditionalPaymentBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleAdditionalPaymentTitle), _ => SaleAdditionalPaymentLabel.Content = ViewModel.SaleAdditionalPaymentTitle)
                .ReadOnlyProperty(nameof(ViewModel.SaleAdditionalPayment), _ => SaleAdditionalPayment.Content = ViewModel.SaleAdditionalPayment)
                .ReadOnlyProperty(nameof(ViewModel.SaleBonusPaymentBoxVisible), _ => SaleBonusPaymentBox.Visibility = ViewModel.SaleBonusPaymentBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleBonusPayment), _ => SaleBonusPayment.Content = ViewModel.SaleBonusPayment)
                .ReadOnlyProperty(nameof(ViewModel.SaleRefundBoxVisible), _ => SaleRefundBox.Visibility = ViewModel.SaleRefundBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleTotalRefund), _ => SaleTotalRefund.Content = ViewModel.SaleTotalRefund)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashRefundBoxVisible), _ => SaleCashRefundBox.Visibility = ViewModel.SaleCashRefundBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashRefund), _ => SaleCashRefund.Content = ViewModel.SaleCashRefund)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashlessRefundBoxVisible), _ => SaleCashlessRefundBox.Visibility = ViewModel.SaleCashlessRefundBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleCashlessRefund), _ => SaleCashlessRefund.Content = ViewModel.SaleCashlessRefund)
                .ReadOnlyProperty(nameof(ViewModel.SaleAdditionalRefundBoxVisible), _ => SaleAdditionalRefundBox.Visibility = ViewModel.SaleAdditionalRefundBoxVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SaleAdditionalRefundTitle), _ => SaleAdditionalRefundLabel.Content = ViewModel.SaleAdditionalRefundTitle)
                .ReadOnlyProperty(nameof(ViewModel.SaleAdditionalRefund), _ => SaleAdditionalRefund.Content = ViewModel.SaleAdditionalRefund)
                .ReadOnlyProperty(nameof(ViewModel.LeftButtonTitle), _ => LeftButton.Content = ViewModel.LeftButtonTitle.ToUpper())
                .ReadOnlyProperty(nameof(ViewModel.RightButtonTitle), _ => RightButton.Content = ViewModel.RightButtonTitle.ToUpper())
                .ReadOnlyProperty(nameof(ViewModel.ProgressBar), _ =>
                {
                    // The progress value is optional: with no value the description is cleared and
                    // the bar is hidden, otherwise its Text becomes the description.
                    ProgressBar.Description = ViewModel.ProgressBar.HasValue ? ViewModel.ProgressBar.Value.Text : string.Empty;
                    ProgressBar.Visibility = ViewModel.ProgressBar.HasValue ? Visibility.Visible : Visibility.Collapsed;
                })
                .ReadOnlyProperty(nameof(ViewModel.Inactive), _ => Inactive.Visibility = ViewModel.Inactive ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Handles changes to both PhoneError and EmailError; the error element stays visible while
        /// either one is non-empty and hides only when both are empty.
        /// </summary>
        private void ViewModelOnPhoneOrEmailErrorChanged(PropertyChangedEventArgs args)
        {
            PhoneOrEmailError.Visibility = string.IsNullOrEmpty(ViewModel.PhoneError) && string.IsNullOrEmpty(ViewModel.EmailError)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
