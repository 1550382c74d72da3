/*
 * Code-behind for a WPF view that refunds one item of a recorded sale. The constructor resolves a
 * RefundItemViewModel and initializes it with the sale and item index. On Loaded the view attaches
 * input filters to the money and contact fields, then builds one binding set that copies
 * view-model properties onto controls and writes user edits back. The view model asks for dialogs,
 * toasts and closing through observable requests; each handler adds an overlay to the navigation
 * window's HostGrid or to this view's MainContainerGrid, removes it when a result arrives and
 * passes that result to a view-model command. Unloaded undoes this.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using MaterialDesignThemes.Wpf;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Refund
{
    public partial class RefundItemWindow : ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Raised by ViewModelOnWindowCloseRequested after the view has removed itself from its
        /// parent Grid; the Maybe is passed on exactly as the view model supplied it, so
        /// subscribers must handle the case with no sale.
        /// </summary>
        public event EventHandler<Maybe<StatisticSale>> OnRefunded;

        /// <summary>
        /// Used to resolve the image service and passed to the marking-code and composite-items
        /// overlays, which take the account context in their constructors.
        /// </summary>
        private AccountContext _accountContext;
        /// <summary>
        /// Owns every subscription created in CreatePropertyBinds; OnUnloaded disposes it, which
        /// ends both the request handlers and the property updates.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();
        /// <summary>
        /// Null until OnLoaded runs. Overlays for acquiring, marking codes and composite items go
        /// into its HostGrid, and toasts go to its Snackbar, so these handlers depend on OnLoaded
        /// having run first.
        /// </summary>
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// Holds the composite-items overlay that is currently shown so its close callback can
        /// remove that instance from HostGrid.
        /// </summary>
        private CompositeItemsControl _compositeItemsControl;

        /// <summary>
        /// The view model is resolved, set as DataContext and initialized with the sale and item
        /// index before InitializeComponent builds the XAML tree. Named controls are not accessed
        /// here; they are first used in OnLoaded.
        /// </summary>
        public RefundItemWindow(AccountContext accountContext, StatisticSale sale, int refundItemIndex)
        {
            _accountContext = accountContext;

            // Resolved through the account's resolver, so the view model's dependencies come from
            // the container and not from this view.
            ViewModel = accountContext.Resolver.Resolve<RefundItemViewModel>();
            DataContext = ViewModel;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ViewModel.Init(sale, refundItemIndex);

            InitializeComponent();
        }

        private RefundItemViewModel ViewModel { get; }

        /// <summary>
        /// Order matters here. The host window is captured first because every overlay handler uses
        /// it. The input filters and bindings are attached next. StartCommand runs last, so any
        /// request or property change it raises reaches handlers that are already subscribed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);

            ApplyLocalization();
            RefundAmount.PreviewTextChanged += OnRefundAmountTextChanged;
            CashRefund.PreviewTextChanged += OnCashRefundTextChanged;
            CashlessRefund.PreviewTextChanged += OnCashlessRefundTextChanged;
            ElectronCheckEditText.PreviewTextChanged += OnElectronicCheckTextChanged;
            // Sets the hint's initial state. Later updates come only from
            // OnElectronicCheckTextChanged or the ElectronicCheckEmailOrPhone binding.
            ElectronicCheckEditTextHint.Visibility = string.IsNullOrEmpty(ElectronCheckEditText.Text)
                ? Visibility.Visible
                : Visibility.Collapsed;
            CreatePropertyBinds();
            ViewModel.StartCommand();
        }

        /// <summary>
        /// Mirrors OnLoaded: the preview handlers are detached, the view model is stopped, and the
        /// binding subscriptions are disposed, so no callback touches controls after the view
        /// leaves the tree.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            RefundAmount.PreviewTextChanged -= OnRefundAmountTextChanged;
            CashRefund.PreviewTextChanged -= OnCashRefundTextChanged;
            CashlessRefund.PreviewTextChanged -= OnCashlessRefundTextChanged;
            ElectronCheckEditText.PreviewTextChanged -= OnElectronicCheckTextChanged;
            ViewModel.StopCommand();
            _propertyBinds.Dispose();
        }

        /// <summary>
        /// Shows the hint while the text carried by the preview event is empty. The handler never
        /// sets e.Handled, so it does not block any input; it only updates the hint and notifies
        /// the view model.
        /// </summary>
        private void OnElectronicCheckTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            ElectronicCheckEditTextHint.Visibility =
                ElectronicCheckEditTextHint.Visibility = string.IsNullOrEmpty(e.Text)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            ViewModel.ElectronicCheckEmailOrPhoneTextChangedCommand();
        }

        /// <summary>
        /// Input filter for the refund amount box. Setting e.Handled to true rejects the proposed
        /// text. First, any text containing the currency group separator is refused. Next, the text
        /// must parse with TryParseAmount. Only if it parses does the view model's
        /// ValidateAmountField get the current and proposed text to give a final verdict. Example:
        /// "abc" fails to parse, so it is rejected and the view model is never called.
        /// </summary>
        private void OnRefundAmountTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var groupSeparator =
                Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            // 160 is the code of the non-breaking space. When the culture reports that separator,
            // the check below looks for an ordinary space instead, so a typed space is refused;
            // text containing a real non-breaking space is not caught by this check and goes on to
            // parsing.
            if (groupSeparator == 160)
            {
                groupSeparator = ' ';
            }

            // A rejected group separator ends the handler early, so neither the parser nor the
            // view model sees that text.
            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            e.Handled = !ValuesConverter.TryParseAmount(e.Text, out _);
            // Short-circuits: if parsing already failed, the view model validator is skipped and
            // the rejection stands.
            e.Handled = e.Handled ? e.Handled : !ViewModel.ValidateAmountField(RefundAmount.Text, e.Text);
        }

        /// <summary>
        /// Attached to CashlessRefund in OnLoaded. It follows the same separator, parse and
        /// validate sequence as the amount filter, but parses with TryParsePrice and uses the field
        /// validator shown below.
        /// </summary>
        private void OnCashlessRefundTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var groupSeparator =
                Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            if (groupSeparator == 160)
            {
                groupSeparator = ' ';
            }

            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            e.Handled = e.Handled ? e.Handled : !ViewModel.ValidateCashField(CashRefund.Text, e.Text);
        }

        /// <summary>
        /// Attached to CashRefund in OnLoaded. It uses the same separator, TryParsePrice and
        /// view-model validation sequence as the other money filters.
        /// </summary>
        private void OnCashRefundTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var groupSeparator =
                Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);
            if (groupSeparator == 160)
            {
                groupSeparator = ' ';
            }

            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            e.Handled = e.Handled ? e.Handled : !ViewModel.ValidateCashlessField(CashlessRefund.Text, e.Text);
        }

        /// <summary>
        /// The first tuple element is passed to the scan dialog. The second is handed back
        /// unchanged to MarkingCodeScannedCommand together with the scanned code, so the view model
        /// can match the result to its request.
        /// </summary>
        private void ViewModelOnScanMarkingCodeRequested((string, string) e)
        {
            var dialog = new ScanMarkingCodeDialog(_accountContext, e.Item1, true);
            dialog.ScanDialogClosed += (s, code) =>
            {
                ViewModel.MarkingCodeScannedCommand(code, e.Item2);
                // The result is forwarded before the overlay is removed. The dialog has no
                // separate cancel path here, so it stays on HostGrid until ScanDialogClosed fires.
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Variant for component items: it subscribes to ScanDialogMultipleClosed and returns the
        /// codes with request.Title so the view model can tell which component they belong to.
        /// </summary>
        private void ViewModelOnShowComponentMarkedCodeScanningDialogRequest(ComponentMarkingCodesRequest request)
        {
            var dialog = new ScanMarkingCodeDialog(_accountContext, request, true);
            dialog.ScanDialogMultipleClosed += (s, code) =>
            {
                ViewModel.ComponentMarkingCodeScannedCommand(code, request.Title);
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// The acquiring choice overlay is only removed when a type is selected; no other event of
        /// this dialog is handled here.
        /// </summary>
        private void ViewModelOnSelectAcquiringTypeRequested()
        {
            var dialog = new SelectAcuiringDialog();
            dialog.AcquiringTypeSelected += (o, args) =>
            {
                ViewModel.AcquiringSelectedCommand(args);
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };

            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// This overlay goes into the view's own MainContainerGrid instead of the host window.
        /// SoftKeyboardOn is read once when the dialog is created.
        /// </summary>
        private void ViewModelOnEnterUcsTransactionNumberRequested()
        {
            var dialog = new TransactionNumberControl(ViewModel.SoftKeyboardOn);
            // On close the overlay is removed without calling the view model, so a cancelled entry
            // produces no command.
            dialog.OnCloseRequested += (s, a) => { MainContainerGrid.Children.Remove(dialog); };
            dialog.OnOkRequested += (sender, transactionNumber) =>
            {
                ViewModel.UcsTransactionNumberEnteredCommand(transactionNumber);
                MainContainerGrid.Children.Remove(dialog);
            };

            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Same flow as ViewModelOnEnterUcsTransactionNumberRequested, but subscribed to
        /// EnterSberbankTransactionNumberRequested; a confirmed number goes to
        /// TransactionNumberEnteredCommand.
        /// </summary>
        private void ViewModelOnEnterTransactionNumberRequested()
        {
            var dialog = new TransactionNumberControl(ViewModel.SoftKeyboardOn);
            dialog.OnCloseRequested += (s, a) => { MainContainerGrid.Children.Remove(dialog); };
            dialog.OnOkRequested += (sender, transactionNumber) =>
            {
                ViewModel.TransactionNumberEnteredCommand(transactionNumber);
                MainContainerGrid.Children.Remove(dialog);
            };
            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Toasts are queued on the host window's Snackbar, so they display outside this view's
        /// area.
        /// </summary>
        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            _navigationWindow.Snackbar.MessageQueue.Enqueue(e.Message);
        }

        /// <summary>
        /// This view is passed as the dialog's result listener; OnDialogResult forwards the answer
        /// and removes the dialog from MainContainerGrid.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            var dialog = new ConfirmDialog(e, this);
            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// The view first detaches itself from its parent Grid (the null-conditional covers having
        /// no parent) and then raises OnRefunded, so subscribers see the view already removed.
        /// </summary>
        private void ViewModelOnWindowCloseRequested(Maybe<StatisticSale> e)
        {
            ((Grid) Parent)?.Children.Remove(this);
            OnRefunded?.Invoke(this, e);
        }

        /// <summary>
        /// Sets static labels from string resources. LeftButton and RightButton are also
        /// overwritten later by the LeftButtonTitle and RightButtonTitle bindings, so those two
        /// values here hold only until the view model provides titles.
        /// </summary>
        private void ApplyLocalization()
        {
            CashRefundLabel.Content = FromAndroidResources.sale_cash;
            CashlessRefundLabel.Content = FromAndroidResources.sale_cashless;
            SaleTotalPaymentLabel.Content = FromAndroidResources.sale_paid_by_check + ":";
            SaleBonusRefundLabel.Content = FromAndroidResources.sale_bonuses + " (" +
                                           CommonResources.will_not_refunded + ")";
            SaleBonusPaymentLabel.Content = FromAndroidResources.sale_bonuses + ":";
            LeftButton.Content = CommonResources.common_cancel.ToUpper();
            RightButton.Content = CommonResources.common_continue.ToUpper();
            SaleTotalRefundLabel.Content = FromAndroidResources.refunded_text + ":";
            ComponentsButtonText.Text = CommonResources.common_components;
        }

        /// <summary>
        /// The click handlers below contain no logic; each forwards to one view-model command, and
        /// any resulting UI change comes back through the bindings.
        /// </summary>
        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.LeftButtonClickCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.RightButtonClickCommand();
        }

        private void FillCashButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullCashRefundCommand();
        }

        private void FillCashlessButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullCashlessRefundCommand();
        }

        private void PlusButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.PlusCommand();
        }

        private void MinusButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.MinusCommand();
        }

        /// <summary>
        /// Maps the dialog button to the view model's enum: only DialogButton.Positive becomes
        /// Positive, and every other button becomes Negative. The tag is passed through so the view
        /// model knows which confirmation was answered.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            ViewModel.ConfirmDialogResultCommand(tag,
                button == DialogButton.Positive
                    ? ConfirmDialogButton.Positive
                    : ConfirmDialogButton.Negative);
            // The dialog is removed after the command runs, so a new dialog requested by that
            // command is added while this one is still present.
            MainContainerGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// The overlay is stored in a field, and its close callback removes whatever the field
        /// holds when the callback runs.
        /// </summary>
        private void ViewModelOnCompositeItemsScreenRequest(List<SaleItemComponent> obj)
        {
            _compositeItemsControl = new CompositeItemsControl(_accountContext, obj);
            _navigationWindow.HostGrid.Children.Add(_compositeItemsControl);
            _compositeItemsControl.DialogCloseRequested += () =>
            {
                _navigationWindow.HostGrid.Children.Remove(_compositeItemsControl);
            };
        }

        private void CompositeMarkerOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CompositeButtonClickedCommand();
        }

        /// <summary>
        /// Opens a separate full-size image window with Show, so the refund view stays interactive
        /// behind it.
        /// </summary>
        private void ProductImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var dialog = new WpfItemFullsizeImageControl(ViewModel.ProductImageUrl, ViewModel.Title);
            dialog.Show();
        }

        /// <summary>
        /// Every view-model request and property used by this view is connected here through one
        /// builder. Because _propertyBinds owns the subscriptions, a single Dispose in OnUnloaded
        /// ends all of them.
        /// </summary>
        private void CreatePropertyBinds()
        {
            // Dispatcher.RunOnUiThread is passed to the builder so callbacks that touch controls
            // run on the UI thread. Subscribe links a request stream to its handler.
            // ReadOnlyProperty runs a control update when the named property changes. TwoWay also
            // takes a write-back callback and an observable of control events that triggers it.
            Bind.CreateBuilder(ViewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                .Subscribe(ViewModel.SelectAcquiringTypeRequested, ViewModelOnSelectAcquiringTypeRequested)
                .Subscribe(ViewModel.EnterUcsTransactionNumberRequested, ViewModelOnEnterUcsTransactionNumberRequested)
                .Subscribe(ViewModel.EnterSberbankTransactionNumberRequested, ViewModelOnEnterTransactionNumberRequested)
                .Subscribe(ViewModel.ScanMarkingCodeRequested, ViewModelOnScanMarkingCodeRequested)
                .Subscribe(ViewModel.ShowComponentMarkedCodeScanningDialogRequest, ViewModelOnShowComponentMarkedCodeScanningDialogRequest)
                .Subscribe(ViewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(ViewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(ViewModel.WindowCloseRequested, ViewModelOnWindowCloseRequested)
                .Subscribe(ViewModel.CompositeItemsScreenRequest, ViewModelOnCompositeItemsScreenRequest)
                .ReadOnlyProperty(nameof(ViewModel.Page), _ => refundTabControl.SelectedIndex = (int)ViewModel.Page)
                .ReadOnlyProperty(nameof(ViewModel.Title), _ => ToolBarTitle.Content = ViewModel.Title)
                .ReadOnlyProperty(nameof(ViewModel.ProductImageUrl), _ => _accountContext.Resolver.Resolve<IImageService>().LoadImage(ViewModel.ProductImageUrl, ProductImage))
                .ReadOnlyProperty(nameof(ViewModel.ProductName), _ => ProductName.Text = ViewModel.ProductName)
                .ReadOnlyProperty(nameof(ViewModel.BarcodeVisible), _ => BarcodeGrid.Visibility = ViewModel.BarcodeVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ProductBarcode), _ => ProductBarcode.Text = ViewModel.ProductBarcode)
                .ReadOnlyProperty(nameof(ViewModel.CompositemarkerVisible), _ => CompositeMarker.Visibility = ViewModel.CompositemarkerVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.AmountTabTitle), _ => RefundAmountLabel.Content = ViewModel.AmountTabTitle)
                .TwoWay(nameof(ViewModel.RefundAmount),
                        _ => RefundAmount.Text = ViewModel.RefundAmount,
                        (TextChangedEventArgs _) => ViewModel.RefundAmount = RefundAmount.Text,
                        Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                      h => RefundAmount.TextChanged += h,
                                      h => RefundAmount.TextChanged -= h)
                                  .Select(pattern => pattern.EventArgs))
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
                            // The toggle and the input grid follow ElectronicCheckEnabled. In the
                            // other direction, each Click writes IsChecked == true back to the
                            // view model, so an indeterminate (null) state counts as disabled.
                            ElectronicCheckToggleButton.IsChecked = ViewModel.ElectronicCheckEnabled;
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
                            // The hint is recomputed here because this path sets Text from the
                            // view model and does not go through OnElectronicCheckTextChanged.
                            ElectronCheckEditText.Text = ViewModel.ElectronicCheckEmailOrPhone;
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
                    // ProgressBar is optional. With a value, its Text becomes the description and
                    // the bar is shown; without one, the description is cleared and the bar is
                    // collapsed.
                    ProgressBar.Description = ViewModel.ProgressBar.HasValue ? ViewModel.ProgressBar.Value.Text : string.Empty;
                    ProgressBar.Visibility = ViewModel.ProgressBar.HasValue ? Visibility.Visible : Visibility.Collapsed;
                })
                .ReadOnlyProperty(nameof(ViewModel.Inactive), _ => Inactive.Visibility = ViewModel.Inactive ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Shared by the PhoneError and EmailError bindings. The error is shown when either message
        /// is non-empty; for example, an empty PhoneError with a non-empty EmailError still makes
        /// it Visible.
        /// </summary>
        private void ViewModelOnPhoneOrEmailErrorChanged(PropertyChangedEventArgs args)
        {
            PhoneOrEmailError.Visibility = string.IsNullOrEmpty(ViewModel.PhoneError) && string.IsNullOrEmpty(ViewModel.EmailError)
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
    }
}
