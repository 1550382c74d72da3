/*
 * Runs the sale screen for one sale. It creates a SaleViewModel for either the current sale or a
 * deferred one, shows that sale's items, and passes payment, discount, client-card and
 * electronic-receipt input between the controls and the view model. CreatePropertyBinds runs from
 * OnLoaded and pushes view model properties into controls, writes edited text and toggles back
 * through two-way binds, and subscribes the view model's request streams to handlers. Those
 * handlers open overlays on MainContainerGrid or on the navigation window's HostGrid and send the
 * outcome back through view model commands. The item list is rebuilt on the dispatcher after a
 * debounce whenever the view model's items change, and OnUnloaded stops the view model and drops
 * the binds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Referral;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using ConfirmDialog = Cydevel.Wpf.Features.Helpers.Dialogs.ConfirmDialog;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class SaleWindow : ConfirmDialog.IOnConfirmDialogResultListener,RadioDialog.IOnRadioDialogResultListener
    {
        /// <summary>
        /// Tag given to the additional-payment choice arguments. OnRadioDialogResult compares
        /// against it to decide whether a radio result belongs to the additional-payment choice.
        /// </summary>
        private const string _additionalPaymentTag = "_additionalPaymentTag";
        /// <summary>
        /// Captured in OnLoaded. The toast, item-editing, referral-expiry, additional-payment and
        /// acquiring handlers all use its Snackbar or HostGrid. Those handlers are only subscribed
        /// after it is set, in CreatePropertyBinds.
        /// </summary>
        private NavigationWindow _navigationWindow;
        /// <summary>
        /// Holds the saleId given to the constructor, which is Guid.Empty for the current sale. It
        /// is passed on to SaleItemWindow.CreateForEditing so item edits target the same sale.
        /// </summary>
        private Guid _deferredSaleId;

        public SaleWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty saleId opens the current sale; any other id opens that deferred sale.
        /// </summary>
        public SaleWindow(AccountContext accountContext, TenantContext tenantContext, Guid saleId, bool forcePhoneMode)
        {
            // Both contexts are required: AccountContext resolves the view model and builds the
            // referral overlays, and TenantContext supplies the currency symbol and the item
            // editor.
            AccountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            TenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
            _deferredSaleId = saleId;

            // Resolve, Init, OnCreate and the DataContext assignment all happen before
            // InitializeComponent, so the view model is already initialised when the XAML is
            // built.
            ViewModel = accountContext.Resolver.Resolve<SaleViewModel>();
            // Guid.Empty selects the overload without an id. Any other value is handed to the view
            // model as the deferred sale to open.
            if (saleId == Guid.Empty)
                ViewModel.Init(forcePhoneMode);
            else
                ViewModel.Init(saleId, forcePhoneMode);
            ViewModel.OnCreate();
            DataContext = ViewModel;

            InitializeComponent();

            // The image list is the default target. OnLoaded may move SaleItemElements to the
            // imageless list if the view model asks for that layout.
            ListView.ItemsSource = SaleItemElements;
            // Every later change to the view model's items goes through the debounced rebuild
            // below.
            ViewModel.SaleItems.CollectionChanged += SaleItemsOnCollectionChanged;
            // Calling the handler directly with null arguments runs the first debounced fill,
            // since the collection may already hold items before the subscription exists.
            SaleItemsOnCollectionChanged(ViewModel.SaleItems, null);
        }

        private SaleViewModel ViewModel { get; }

        /// <summary>
        /// Raised by ViewModelOnWindowCloseRequested just before this control removes itself from
        /// its parent grid.
        /// </summary>
        public event EventHandler OnClosed;

        public AccountContext AccountContext { get; }
        public TenantContext TenantContext { get; }

        public IListData<SaleItemElement> Items2 { get; private set; }
        /// <summary>
        /// The collection the visible list is bound to. Each debounced rebuild clears and refills
        /// it, so element instances don't survive an item change.
        /// </summary>
        public ObservableCollection<SaleItemElement> SaleItemElements { get; private set; } = new ObservableCollection<SaleItemElement>();

        /// <summary>
        /// Owns every bind made in CreatePropertyBinds. It is disposed in OnUnloaded, which ends
        /// all view model to view traffic.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();
        /// <summary>
        /// Owns only the discount overlay's two-way bind. It is disposed when that overlay closes,
        /// independently of the main binds.
        /// </summary>
        private readonly Disposable _checkDiscountBinds = new Disposable();

        private readonly SolidColorBrush _buttonGrayBackground = new SolidColorBrush(Color.FromRgb(230, 230, 230));
        /// <summary>
        /// The token source of the most recently scheduled rebuild. Replacing and cancelling it is
        /// what makes a rebuild wait until changes stop arriving.
        /// </summary>
        private CancellationTokenSource _saleItemsWasChangedCancellationTokenSource = new CancellationTokenSource();


        /// <summary>
        /// Debounces item changes. Each change cancels the previous pending rebuild and schedules a
        /// new one 500 ms later. For example, changes at 0, 200 and 400 ms cancel the first two
        /// schedules, and the list is rebuilt once, at about 900 ms. Both parameters are ignored,
        /// which is why the constructor can pass null for the arguments.
        /// </summary>
        private void SaleItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The in-progress indicator appears as soon as a change arrives and stays until the
            // delayed rebuild hides it.
            if (ItemsAddingInProcess.Visibility != Visibility.Visible)
            {
                Dispatcher.BeginInvoke(new Action(() => { ItemsAddingInProcess.Visibility = Visibility.Visible; }), null);
            }

            // The new source is installed before the old one is cancelled, so the Delay and
            // ContinueWith below both take the new token.
            var cancellationTokenSource = _saleItemsWasChangedCancellationTokenSource;
            _saleItemsWasChangedCancellationTokenSource = new CancellationTokenSource();
            cancellationTokenSource.Cancel();
            // The same token is given to the delay and to the continuation. A later change that
            // cancels it before the continuation starts stops this rebuild from running.
            Task.Delay(500, _saleItemsWasChangedCancellationTokenSource.Token).ContinueWith(task =>
            {
                // The items are read when the delay ends, not when the change arrived, so the
                // rebuild reflects every change made during the wait.
                var itemsToAdd = ViewModel.SaleItems;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The rebuild runs on the dispatcher because SaleItemElements feeds a bound
                    // list. It clears the list, wraps each sale item with the current price list,
                    // and wires its click to SaleItemElementOnClicked.
                    SaleItemElements.Clear();
                    foreach (var item in itemsToAdd.Select(t => new SaleItemElement(ViewModel.PriceList, t, false)))
                    {
                        item.Clicked += SaleItemElementOnClicked;
                        SaleItemElements.Add(item);
                    }

                    // Only the final element shows the bottom check part. An empty sale skips this
                    // step, which avoids calling Last on an empty collection.
                    if (SaleItemElements.Count > 0) SaleItemElements.Last().IsBottomCheckVisible = true;
                    ItemsAddingInProcess.Visibility = Visibility.Hidden;
                }), null);
            }, _saleItemsWasChangedCancellationTokenSource.Token);
        }

        /// <summary>
        /// The wiring order matters. The window is captured first, then text handlers and binds are
        /// attached, and StartCommand comes only after the binds exist, so changes and requests it
        /// raises already reach the view.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // This is a hard cast, so the host window has to be a NavigationWindow. If GetWindow
            // finds no window, the field stays null and the progress bar subscription is skipped.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);

            if (_navigationWindow?.ProgressBar != null)
                _navigationWindow.ProgressBar.ActionButtonOnClick += ProgressBarOnActionButtonOnClick;
            
            ApplyLocalization();
            // Payment boxes use the preview event so proposed text can be checked before it is
            // accepted. The two receipt boxes use the ordinary TextChanged event and share one
            // handler.
            BonusPaymentEditText.PreviewTextChanged += OnBonusPaymentTextChanged;
            CashPaymentEditText.PreviewTextChanged += OnOnlyCashPaymentTextChanged;
            MixedCashPaymentEditText.PreviewTextChanged += OnCashPaymentTextChanged;
            MixedCashlessPaymentEditText.PreviewTextChanged += OnCashlessPaymentTextChanged;
            ElectronCheckEditText.TextChanged += OnElectronicCheckTextChanged;
            FullSaleElectronCheckEditText.TextChanged += OnElectronicCheckTextChanged;
            // Each hint starts out matching whatever text its box holds at load time.
            ElectronicCheckEditTextHint.Visibility =
                string.IsNullOrEmpty(ElectronCheckEditText.Text) ? Visibility.Visible : Visibility.Collapsed;
            FullSaleElectronicCheckEditTextHint.Visibility = 
                string.IsNullOrEmpty(FullSaleElectronCheckEditText.Text) ? Visibility.Visible : Visibility.Collapsed;

            // Leaving a mixed-payment or bonus box tells the view model to settle that field,
            // separately from the text-change binds.
            MixedCashPaymentEditText.LostFocus += (o, args) => ViewModel.MixedCashLostFocusCommand();
            MixedCashlessPaymentEditText.LostFocus += (o, args) => ViewModel.MixedCashlessLostFocusCommand();
            BonusPaymentEditText.LostFocus += (o, args) => ViewModel.BonusLostFocusCommand();

            // The comment is sent to the view model by this handler. The binds only push the view
            // model's Comment back into the box.
            CommentTextBox.TextChanged += (s, e1) =>
            {
                var box = s as TextBox;
                if (box != null)
                    ViewModel.Comment = box.Text;
            };

            CreatePropertyBinds();

            ViewModel.StartCommand();

            // In the imageless layout, the image list is detached and the imageless list takes
            // over SaleItemElements. The list is then filled directly, without the delay, and the
            // in-progress indicator is hidden at once.
            if (ViewModel.CheckViewType == CheckViewType.WithoutImages)
            {
                ListView.ItemsSource = null;
                ListViewWithoutImage.ItemsSource = SaleItemElements;
                var items = ViewModel.SaleItems;
                SaleItemElements.Clear();
                foreach (var saleItem in items)
                {
                    SaleItemElements.Add(new SaleItemElement(ViewModel.PriceList, saleItem, false));
                }

                ItemsAddingInProcess.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Undoes OnLoaded: it stops the view model, detaches the progress bar and text handlers,
        /// and disposes every bind made in CreatePropertyBinds.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StopCommand();
            if (_navigationWindow?.ProgressBar != null)
                _navigationWindow.ProgressBar.ActionButtonOnClick -= ProgressBarOnActionButtonOnClick;
            BonusPaymentEditText.PreviewTextChanged -= OnBonusPaymentTextChanged;
            CashPaymentEditText.PreviewTextChanged -= OnOnlyCashPaymentTextChanged;
            MixedCashPaymentEditText.PreviewTextChanged -= OnCashPaymentTextChanged;
            MixedCashlessPaymentEditText.PreviewTextChanged -= OnCashlessPaymentTextChanged;
            ElectronCheckEditText.TextChanged -= OnElectronicCheckTextChanged;
            FullSaleElectronCheckEditText.TextChanged -= OnElectronicCheckTextChanged;
            _propertyBinds.Dispose();
        }

        /// <summary>
        /// Both receipt boxes carry the same bound value, so one emptiness check on the box that
        /// changed sets both hints together.
        /// </summary>
        private void OnElectronicCheckTextChanged(Object sender, TextChangedEventArgs e)
        {
            ElectronicCheckEditTextHint.Visibility =
                FullSaleElectronicCheckEditTextHint.Visibility = 
                    string.IsNullOrEmpty((sender as TextBox)?.Text) ? Visibility.Visible : Visibility.Collapsed;
            // The view model is told about every edit to either receipt box.
            ViewModel.ElectronicCheckEmailOrPhoneTextChangedCommand();
        }

        /// <summary>
        /// Screens a proposed bonus amount in three steps, and any failure marks the change
        /// handled. Text containing the currency group separator is refused first. Text that
        /// TryParsePrice can't read is refused next. Only parsable text reaches IsValidBonus. For
        /// example, "abc" fails the parse, and IsValidBonus is never called.
        /// </summary>
        private void OnBonusPaymentTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            // Convert.ToChar needs the culture's group separator to be exactly one character. A
            // separator of any other length makes it throw.
            var separator = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat
                .CurrencyGroupSeparator);
            // This particular separator character is swapped for an ordinary space before the
            // check, so typed spaces are the ones refused.
            if (separator == (char) 160) separator = ' ';
            if (e.Text.Contains(separator.ToString()))
            {
                e.Handled = true;
                return;
            }

            // The hint follows the proposed text even when the change is refused below.
            BonusPaymentEditTextHint.Visibility =
                string.IsNullOrEmpty(e.Text) ? Visibility.Visible : Visibility.Collapsed;
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            // The second assignment keeps a true from the parse check rather than overwriting it,
            // so the view model check only decides parsable text.
            e.Handled = e.Handled ? e.Handled : !ViewModel.IsValidBonus(e.Text);
        }

        /// <summary>
        /// Applies the same separator, parse and view model screening to the cash box of the
        /// cash-only payment, using IsValidCashOnlyCash as the final check.
        /// </summary>
        private void OnOnlyCashPaymentTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var separator = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat
                .CurrencyGroupSeparator);
            if (separator == (char) 160) separator = ' ';
            if (e.Text.Contains(separator.ToString()))
            {
                e.Handled = true;
                return;
            }

            CashPaymentEditTextHint.Visibility =
                string.IsNullOrEmpty(e.Text) ? Visibility.Visible : Visibility.Collapsed;
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            e.Handled = e.Handled ? e.Handled : !ViewModel.IsValidCashOnlyCash(e.Text);
        }
        /// <summary>
        /// Applies the same screening to the cash part of a mixed payment, using IsValidMixedCash
        /// as the final check.
        /// </summary>
        private void OnCashPaymentTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var separator = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat
                .CurrencyGroupSeparator);
            if (separator == (char) 160) separator = ' ';
            if (e.Text.Contains(separator.ToString()))
            {
                e.Handled = true;
                return;
            }

            MixedCashPaymentEditTextHint.Visibility =
                string.IsNullOrEmpty(e.Text) ? Visibility.Visible : Visibility.Collapsed;
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            e.Handled = e.Handled ? e.Handled : !ViewModel.IsValidMixedCash(e.Text);
        }

        /// <summary>
        /// Applies the same screening to the cashless part of a mixed payment, using
        /// IsValidMixedCashless as the final check.
        /// </summary>
        private void OnCashlessPaymentTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var separator = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat
                .CurrencyGroupSeparator);
            if (separator == (char) 160) separator = ' ';
            if (e.Text.Contains(separator.ToString()))
            {
                e.Handled = true;
                return;
            }

            MixedCashlessPaymentEditTextHint.Visibility =
                string.IsNullOrEmpty(e.Text) ? Visibility.Visible : Visibility.Collapsed;
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            e.Handled = e.Handled ? e.Handled : !ViewModel.IsValidMixedCashless(e.Text);
        }

        /// <summary>
        /// Queues the message on the navigation window's snackbar, which needs OnLoaded to have set
        /// the window.
        /// </summary>
        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            _navigationWindow.Snackbar.MessageQueue.Enqueue(e.Message);
        }

        private void ViewModelOnWindowCloseRequested(object obj)
        {
            // Parent is read before OnClosed is raised. If the control isn't hosted in a grid,
            // only the event is raised.
            Grid parent = (Grid) Parent;
            OnClosed?.Invoke(this, EventArgs.Empty);
            if (parent == null)
                return;
            parent.Children.Remove(this);
        }

        /// <summary>
        /// Shows a full-height overlay offering three ways to attach a client card. Each choice
        /// calls its own referral command and then removes the overlay. Any other value throws.
        /// </summary>
        private void ViewModelOnSelectBonusCardTypeDialogRequested(ReferralDialogOpenedFrom openedFrom)
        {
            var bonusCardTypeDialog = new BonusCardAddingTypeControl(openedFrom);
            bonusCardTypeDialog.BonusCardAddingTypeSelected += (o, args) =>
            {
                switch (args)
                {
                    case BonusCardAddingTypeControl.BonusCardAddingType.ActivateNewCard:
                        ViewModel.ReferralIssueCardCommand();
                        break;
                    case BonusCardAddingTypeControl.BonusCardAddingType.EnterCardNumber:
                        ViewModel.ReferralGetCardByNumberCommand();
                        break;
                    case BonusCardAddingTypeControl.BonusCardAddingType.EnterPhoneNumber:
                        ViewModel.ReferralGetCardByPhoneCommand();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(args), args, null);
                }

                MainContainerGrid.Children.Remove(bonusCardTypeDialog);
            };

            // A cancelled close tells the view model which screen the offer came from, so it can
            // react to the refusal.
            bonusCardTypeDialog.DialogClosed += (sender, cancelled) =>
            {
                if (cancelled) ViewModel.OfferReferralDialogWasCancelledCommand(openedFrom);
            };
            // Spanning every row makes the overlay cover the whole sale grid. The other overlays
            // below use the same pattern.
            Grid.SetRowSpan(bonusCardTypeDialog, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(bonusCardTypeDialog);
        }

        /// <summary>
        /// Shows the card details. On close the overlay is removed first, and then the view model
        /// gets the referral together with whether the remove button was used.
        /// </summary>
        private void ViewModelOnShowBonusCardInfoRequested(BonusCardInfoArgs obj)
        {
            var cardInfoControl = new CardInfoControl(AccountContext, obj.Referral, obj.RemoveButtonEnabled);
            cardInfoControl.OnClose += (referral, isRemoveButton) =>
            {
                MainContainerGrid.Children.Remove(cardInfoControl);
                ViewModel.ReferralCardInfoRequestResult(isRemoveButton, referral);
            };
            Grid.SetRowSpan(cardInfoControl, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(cardInfoControl);
        }

        /// <summary>
        /// Shows the card-issuing screen. Its cancelled flag and result go to the view model before
        /// the overlay is removed.
        /// </summary>
        private void ViewModelOnOpenIssueCardScreenRequested(object obj)
        {
            var issueCardControl = new IssueCardControl(AccountContext);
            issueCardControl.OnCloseRequested += (o, args) =>
            {
                ViewModel.ReferralIssueCardResultCommand(args.Cancelled, args.Result);
                MainContainerGrid.Children.Remove(issueCardControl);
            };

            Grid.SetRowSpan(issueCardControl, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(issueCardControl);
        }

        private void ViewModelOnSelectSaleClosingTypeDialogRequested(object obj)
        {
            ShowSelectSaleClosingTypeDialog();
        }

        private void ShowSelectSaleClosingTypeDialog()
        {
        }

        /// <summary>
        /// Opens the card-number entry prefilled with the number the view model supplied. The
        /// cancelled flag and result are reported before the overlay is removed.
        /// </summary>
        private void ViewModelOnReferralGetCardByNumberRequest(string cardNumber)
        {
            var cardNumberDialog = new CardNumberControl(AccountContext, cardNumber);
            cardNumberDialog.OnCloseRequested += (o, args) =>
            {
                ViewModel.ReferralGetCardByNumberResultCommand(args.Cancelled, args.Result);
                MainContainerGrid.Children.Remove(cardNumberDialog);
            };
            Grid.SetRowSpan(cardNumberDialog, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(cardNumberDialog);
        }

        /// <summary>
        /// Opens phone-number entry for finding a card. It reports in the same way as the
        /// card-number overlay.
        /// </summary>
        private void ViewModelOnReferralGetCardByPhoneRequest(object obj)
        {
            var phoneNumberDialog = new PhoneNumberControl(AccountContext);
            phoneNumberDialog.OnCloseRequested += (o, args) =>
            {
                ViewModel.ReferralGetCardByPhoneResultCommand(args.Cancelled, args.Result);
                MainContainerGrid.Children.Remove(phoneNumberDialog);
            };
            Grid.SetRowSpan(phoneNumberDialog, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(phoneNumberDialog);
        }

        /// <summary>
        /// No scanning screen is opened here. The view model is answered at once with a cancelled
        /// flag of true and no result.
        /// </summary>
        private void ViewModelOnReferralScanCardRequest(object o)
        {
            ViewModel.ReferralScanCardResultCommand(true, null);
        }

        /// <summary>
        /// The item editor goes on the navigation window's HostGrid rather than this control's
        /// grid, so it covers the whole window. On close it is removed and the view model is told
        /// editing finished.
        /// </summary>
        private void ViewModelOnEditSaleItemRequested(EditSaleItemRequestedArgs e)
        {
            var dialog = SaleItemWindow.CreateForEditing(AccountContext, TenantContext, e.UnitTitle, e.BaseToUnitRatio, e.SaleItemId,
                _deferredSaleId, e.Components);
            dialog.SaleItemControlClosed += () =>
            {
                _navigationWindow.HostGrid.Children.Remove(dialog);
                ViewModel.EditSaleItemRequestComplete();
            };
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// This control is passed as the dialog's listener, so the answer comes back through
        /// OnDialogResult, which also removes the dialog.
        /// </summary>
        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs args)
        {
            var dialog = new ConfirmDialog(args, this);
            Grid.SetRowSpan(dialog, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Fills the static labels from resource strings. Several button captions are upper-cased
        /// with the current culture.
        /// </summary>
        private void ApplyLocalization()
        {
            FirstPageToPayTitle.Content = CommonResources.info_view_label_total;
            OddTitle.Content = SaleResources.OddMoneyLabel;
            SubTotalTitle.Content = SaleResources.Subtotal;
            ToPayTitle.Content = SaleResources.Total;
            CheckDiscountTitle.Content = SaleResources.DiscountOnCheck;
            AddBonusCardButton.Content = SaleResources.AddClientCard;
            AboutCardTitle.Content = SaleResources.AboutCard.ToUpper();
            BonusPaymentTitle.Content = SaleResources.EnterBonuses;
            BonusCardBalanceTitle.Content = SaleResources.Balance;
            ToCashButton.Content = SaleResources.CashButton.ToUpper();
            ToCashlessButton.Content = SaleResources.CashlessButton.ToUpper();
            ToMixedButton.Content = SaleResources.MixedButton.ToUpper();
            SecondPageToPayTitle.Content = CommonResources.info_view_label_total;
            CashPaymentTitle.Content = FromAndroidResources.sale_cash;
            MixedCashPaymentTitle.Content = SaleResources.EnteredCash;
            MixedCashlessPaymentTitle.Content = SaleResources.EnteredCashless;
            SendSaleButton.Content = SaleResources.Pay.ToUpper();
            ToZeroPaymentButton.Content = SaleResources.Pay.ToUpper();
            CashlessRefundButton.Content = SaleResources.CashlessRefund.ToUpper();
        }

        /// <summary>
        /// Stores the sale id in the application's user settings. Any exception from setting or
        /// saving it is swallowed, so the sale flow continues either way.
        /// </summary>
        private void ViewModelOnSaveLastPrintedSaleIdRequested(Guid saleId)
        {
            try
            {
                Properties.Settings.Default.LastPrintedSaleId = saleId;
                Properties.Settings.Default.Save();
            }
            catch
            {
            }
        }

        private void ViewModelOnReferralSessionExpiredDialogRequested()
        {
            // The three labels are shown in this order. Clicking away does not close the dialog,
            // so the cashier has to pick one.
            var dialog = new VerticalButtonsDialog(
                new[]
                {
                    CommonResources.detach_card, CommonResources.add_card,
                    CommonResources.common_cancel
                }, CommonResources.referral_card_session_expired, false)
            {
                CloseOnClickAway = false
            };
            dialog.VerticalButtonsDialogResulted += selectedVariant =>
            {
                // The selected index is cast straight to RefferalCardExpiredSelection, so the
                // order of the labels above must match that enum's values.
                ViewModel.ReferralSessionExpiredSelectionResult((RefferalCardExpiredSelection)selectedVariant);
                _navigationWindow.HostGrid.Children.Remove(dialog);
            };
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        private void ViewModelOnAdditionalPaymentDialogRequested(string[] obj)
        {
            // Only Items from these arguments reaches the dialog. The tag and the starting value
            // are not passed on.
            SingleChoiseRequestedArgs args = new SingleChoiseRequestedArgs(_additionalPaymentTag, obj, -1);
            var dialog = new VerticalButtonsDialog(args.Items.ToArray())
            {
                CloseOnClickAway = true
            };

            // The dialog is removed before the chosen index goes to the view model.
            dialog.VerticalButtonsDialogResulted += selectedVariant =>
            {
                _navigationWindow.HostGrid.Children.Remove(dialog);
                ViewModel.AdditionalPaymentDialogResultCommand(selectedVariant);
            };

            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Two handlers share AcquiringTypeSelected. They run in the order they were added, so the
        /// view model gets the choice before the dialog is removed.
        /// </summary>
        private void ViewModelOnSelectAcuiringDialogRequested()
        {
            var dialog = new SelectAcuiringDialog();
            dialog.AcquiringTypeSelected += (o, args) => { ViewModel.AcquiringSelectedCommand(args); };
            dialog.AcquiringTypeSelected += (o, args) => _navigationWindow.HostGrid.Children.Remove(dialog);
            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Forwards clicks on the navigation window's progress bar action button. OnLoaded attaches
        /// this handler and OnUnloaded detaches it.
        /// </summary>
        private void ProgressBarOnActionButtonOnClick(object o, EventArgs eventArgs)
        {
            ViewModel.ProgressBarActionButtonClickCommand();
        }

        /// <summary>
        /// Hides only the short-form receipt hint. The full-sale hint is left as it is.
        /// </summary>
        private void ViewModelOnElectronicCheckDataChangedRequest(object obj)
        {
            ElectronicCheckEditTextHint.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The receipt discount is typed in an overlay over the sale; its box is bound to the view
        /// model's Discount while it is open, and closing it drops that bind.
        /// </summary>
        private void ViewModelOnShowDiscountDialogRequest()
        {
            // The dialog receives the soft-keyboard setting and the tenant's currency symbol. Its
            // text box is screened by OnCheckDiscountTextChanged while the dialog is open.
            var dialog = new CheckDiscountControl(ViewModel.SoftKeyboardOn, TenantContext.Tenant.GetCurrencySymbol());
            dialog.CheckDiscountEditText.PreviewTextChanged += OnCheckDiscountTextChanged;
            // The two unit buttons set the view model's DiscountType directly.
            dialog.AbsoluteDiscountClicked += () => ViewModel.DiscountType = Core.Features.Sale.Domain.DiscountType.Absolute;
            dialog.PercentDiscountClicked += () => ViewModel.DiscountType = Core.Features.Sale.Domain.DiscountType.Percent;
            // Closing first lets the view model settle the discount, then drops the bind and the
            // screening handler, and finally removes the overlay.
            dialog.OnCloseRequested += () =>
            {
                ViewModel.DiscountLostFocusCommand();
                _checkDiscountBinds.Dispose();
                dialog.CheckDiscountEditText.PreviewTextChanged -= OnCheckDiscountTextChanged;
                MainContainerGrid.Children.Remove(dialog);
            };

            // Both directions of this bind use the dialog's own TextChanged event, subscribed and
            // unsubscribed through the handlers given here, and it is owned by _checkDiscountBinds
            // rather than the main binds.
            Bind.CreateBuilder(ViewModel, _checkDiscountBinds, Dispatcher.RunOnUiThread)
                .TwoWay<TextChangedEventArgs>(nameof(ViewModel.Discount),
                    _ => dialog.CheckDiscountEditText.Text = ViewModel.Discount,
                    _ => ViewModel.Discount = dialog.CheckDiscountEditText.Text,
                    h => dialog.CheckDiscountEditText.TextChanged += new TextChangedEventHandler(h),
                    h => dialog.CheckDiscountEditText.TextChanged -= new TextChangedEventHandler(h));

            Grid.SetRowSpan(dialog, MainContainerGrid.RowDefinitions.Count);
            MainContainerGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Uses the same separator and parse screening as the payment boxes, with IsValidDiscount
        /// as the final check. There is no hint to update here.
        /// </summary>
        private void OnCheckDiscountTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var separator = Convert.ToChar(System.Globalization.CultureInfo.CurrentCulture.NumberFormat
                .CurrencyGroupSeparator);
            if (separator == (char)160) separator = ' ';
            if (e.Text.Contains(separator.ToString()))
            {
                e.Handled = true;
                return;
            }

            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            e.Handled = e.Handled ? e.Handled : !ViewModel.IsValidDiscount(e.Text);
        }

        /// <summary>
        /// Only the clicked item's id is passed to the view model.
        /// </summary>
        private void SaleItemElementOnClicked(object sender, SaleItemElement saleItemElement)
        {
            ViewModel.SaleItemClickedCommand(saleItemElement.SaleItem.Id);
        }

        private void FillBonusesButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullBonusCommand();
        }

        /// <summary>
        /// The three suggestion buttons pass indexes 0, 1 and 2, matching CashSuggestion1 to
        /// CashSuggestion3.
        /// </summary>
        private void CashSuggestion1OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SuggestionClickCommand(0);
        }

        private void CashSuggestion2OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SuggestionClickCommand(1);
        }

        private void CashSuggestion3OnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SuggestionClickCommand(2);
        }

        /// <summary>
        /// Only Positive is reported as positive. Every other button, including any neutral one,
        /// reaches the view model as Negative, and the dialog is removed either way.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            ViewModel.OnConfirmDialogResult(tag, button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            MainContainerGrid.Children.Remove(dialog);
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.BackCommand();
        }

        private void ToPaymentButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToFullSalePageCommand();
        }

        private void ToCashPaymentButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToCashOnlyPaymentCommand();
        }

        private void ToCashlessPaymentButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToCashlessOnlyPaymentCommand();
        }

        private void ToMixedPaymentButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToMixedPaymentCommand();
        }

        private void SendSaleButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SendSaleCommand();
        }
        private void CashlessRefundButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.CashlessRefundClicked();
        }

        private void ToZeroPaymentButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToZeroPaymentCommand();
        }

        private void CheckDiscountOnClicked(object sender, RoutedEventArgs e)
        {
            ViewModel.DiscountEnterCommand();
        }

        private void AddBonusCardOnClicked(object sender, RoutedEventArgs e)
        {
            ViewModel.AddBonusCardCommand();
        }

        private void OnClientCardInfoClicked(object sender, RoutedEventArgs e)
        {
            ViewModel.ShowBonusCardInfoCommand();
        }

        private void DelayButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ClockClickedCommand();
        }

        private void ToAdditionalPaymentButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.ToAdditionalPaymentCommand();
        }

        /// <summary>
        /// Only results carrying the additional-payment tag reach the view model. The dialog is
        /// removed from HostGrid for any tag.
        /// </summary>
        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            if (tag == _additionalPaymentTag)
            {
                ViewModel.AdditionalPaymentDialogResultCommand(which);
            }

            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        private void FillMixedCashButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullMixedCashCommand();
        }

        private void FillMixedCashlessButtonOnClick(object sender, RoutedEventArgs e)
        {
            ViewModel.SetFullMixedCashlessCommand();
        }

        /// <summary>
        /// Creates every view model to view link, all owned by _propertyBinds and run through
        /// Dispatcher.RunOnUiThread so control updates happen on the UI thread.
        /// </summary>
        private void CreatePropertyBinds()
        {
            // The Subscribe calls route request streams to the handlers above. The
            // ReadOnlyProperty entries push one property into one or more controls. The TwoWay
            // entries also write edited text or toggle state back. SalePage is cast to an int tab
            // index, so its values must follow the tab order: a value of 1 selects the second tab.
            // ElectronicCheckEnabled and ElectronicCheckEmailOrPhone are each bound to two
            // controls, so an edit in one is echoed into the other, and SetTextIfDiffers stops
            // that echo at the box that started it.
            Bind.CreateBuilder(ViewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                .Subscribe(ViewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(ViewModel.WindowCloseRequested, ViewModelOnWindowCloseRequested)
                .Subscribe(ViewModel.SelectBonusCardTypeDialogRequested, ViewModelOnSelectBonusCardTypeDialogRequested)
                .Subscribe(ViewModel.ShowBonusCardInfoRequested, ViewModelOnShowBonusCardInfoRequested)
                .Subscribe(ViewModel.ReferralIssueCardRequest, ViewModelOnOpenIssueCardScreenRequested)
                .Subscribe(ViewModel.SelectSaleClosingTypeDialogRequested, ViewModelOnSelectSaleClosingTypeDialogRequested)
                .Subscribe(ViewModel.ReferralGetCardByPhoneRequest, ViewModelOnReferralGetCardByPhoneRequest)
                .Subscribe(ViewModel.ReferralGetCardByNumberRequest, ViewModelOnReferralGetCardByNumberRequest)
                .Subscribe(ViewModel.ReferralScanCardRequest, ViewModelOnReferralScanCardRequest)
                .Subscribe(ViewModel.EditSaleItemRequested, ViewModelOnEditSaleItemRequested)
                .Subscribe(ViewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(ViewModel.SaveLastPrintedSaleIdRequested, ViewModelOnSaveLastPrintedSaleIdRequested)
                .Subscribe(ViewModel.ReferralCardSessionExpiredDialogRequested, ViewModelOnReferralSessionExpiredDialogRequested)
                .Subscribe(ViewModel.AdditionalPaymentDialogRequested, ViewModelOnAdditionalPaymentDialogRequested)
                .Subscribe(ViewModel.SelectAcuiringDialogRequested, ViewModelOnSelectAcuiringDialogRequested)
                .Subscribe(ViewModel.ElectronicCheckDataChangedRequest, ViewModelOnElectronicCheckDataChangedRequest)
                .Subscribe(ViewModel.ShowDiscountDialogRequest, ViewModelOnShowDiscountDialogRequest)
                .ReadOnlyProperty(nameof(ViewModel.SalePage), _ => SaleTabControl.SelectedIndex = (int)ViewModel.SalePage)
                .ReadOnlyProperty(nameof(ViewModel.ToolbarTitle), _ => ToolBarTitle.Content = ViewModel.ToolbarTitle)
                .ReadOnlyProperty(nameof(ViewModel.BackButtonIcon), _ => BackButtonIconWpf.Kind = ViewModel.BackButtonIcon == BackButtonIcon.Cross
                    ? MaterialDesignThemes.Wpf.PackIconKind.Close : MaterialDesignThemes.Wpf.PackIconKind.ArrowLeft)
                .ReadOnlyProperty(nameof(ViewModel.DeferButtonTitle), _ => DelaySaleButton.Content = ViewModel.DeferButtonTitle)
                .ReadOnlyProperty(nameof(ViewModel.SaleAmount), _ => FirstPageSaleAmount.Content = SaleAmount.Content = ViewModel.SaleAmount)
                .ReadOnlyProperty(nameof(ViewModel.ToPayment), _ => FirstPageToPay.Content = SecondPageToPay.Content = ToPay.Content = ViewModel.ToPayment)
                .ReadOnlyProperty(nameof(ViewModel.ToPaymentButtonText), _ => ToPaymentButton.Content = ViewModel.ToPaymentButtonText)
                .ReadOnlyProperty(nameof(ViewModel.SellerInfoIsVisible), _ => SellerInfoGrid.Visibility = ViewModel.SellerInfoIsVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.SellerTitle), _ => SellerTitle.Content = ViewModel.SellerTitle)
                .ReadOnlyProperty(nameof(ViewModel.Seller), _ => Seller.Content = ViewModel.Seller)
                .ReadOnlyProperty(nameof(ViewModel.TradepointTitle), _ => TradpointTitle.Content = ViewModel.TradepointTitle)
                .ReadOnlyProperty(nameof(ViewModel.Tradepoint), _ => Tradepoint.Content = ViewModel.Tradepoint)
                .ReadOnlyProperty(nameof(ViewModel.TradePointPricesListTitle), _ => TradePointPricesListTitle.Content = ViewModel.TradePointPricesListTitle)
                .ReadOnlyProperty(nameof(ViewModel.TradePointPricesList), _ => TradePointPricesList.Content = ViewModel.TradePointPricesList)
                .ReadOnlyProperty(nameof(ViewModel.SubTotal), _ => Subtotal.Content = ViewModel.SubTotal)
                .ReadOnlyProperty(nameof(ViewModel.DiscountWithUnit), _ => CheckDiscount.Content = ViewModel.DiscountWithUnit)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardAddingLayoutVisible), _ => AddClientCardBox.Visibility = ViewModel.BonusCardAddingLayoutVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardInfoLayoutVisible), _ => ClientCardInfoBox.Visibility = ViewModel.BonusCardInfoLayoutVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardOwnerVisible), _ => BonusCardOwnerGrid.Visibility = ViewModel.BonusCardOwnerVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardOwnerTitle), _ => BonusCardOwnerTitle.Content = ViewModel.BonusCardOwnerTitle)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardOwner), _ => BonusCardOwner.Content = ViewModel.BonusCardOwner)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardBalanceTitle), _ => BonusCardBalanceTitle.Content = ViewModel.BonusCardBalanceTitle)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardBalance), _ => BonusCardBalance.Content = ViewModel.BonusCardBalance)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardDiscountTitle), _ => BonusCardDiscountTitle.Content = ViewModel.BonusCardDiscountTitle)
                .ReadOnlyProperty(nameof(ViewModel.BonusCardDiscountString), _ => BonusCardDiscount.Content = ViewModel.BonusCardDiscountString)
                .TwoWay(nameof(ViewModel.Bonus),
                        _ => SetTextIfDiffers(BonusPaymentEditText, ViewModel.Bonus),
                        (TextChangedEventArgs _) => ViewModel.Bonus = BonusPaymentEditText.Text,
                        TextChangedOf(BonusPaymentEditText))
                .ReadOnlyProperty(nameof(ViewModel.FullSaleElectronicCheckVisible), _ => FullSaleElectronCheckGrid.Visibility = ViewModel.FullSaleElectronicCheckVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ElectronicCheckVisible), _ => ElectronCheckGrid.Visibility = ViewModel.ElectronicCheckVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ElectronCheckTitle), _ => FullSaleElectronCheckTitle.Text = ElectronCheckTitle.Text = ViewModel.ElectronCheckTitle)
                .ReadOnlyProperty(nameof(ViewModel.ElectronCheckHint), _ => FullSaleElectronicCheckEditTextHint.Text = ElectronicCheckEditTextHint.Text = ViewModel.ElectronCheckHint)
                .TwoWay(nameof(ViewModel.ElectronicCheckEnabled),
                        _ => FullSaleElectronicCheckToggleButton.IsChecked = ViewModel.ElectronicCheckEnabled,
                        (RoutedEventArgs _) => ViewModel.ElectronicCheckEnabled = FullSaleElectronicCheckToggleButton.IsChecked == true,
                        ClickOf(FullSaleElectronicCheckToggleButton))
                .TwoWay(nameof(ViewModel.ElectronicCheckEnabled),
                        _ => ElectronicCheckToggleButton.IsChecked = ViewModel.ElectronicCheckEnabled,
                        (RoutedEventArgs _) => ViewModel.ElectronicCheckEnabled = ElectronicCheckToggleButton.IsChecked == true,
                        ClickOf(ElectronicCheckToggleButton))
                .ReadOnlyProperty(nameof(ViewModel.ElectronicCheckEnabled), _ => FullSaleElectronicCheckInputGrid.Visibility = ElectronicCheckInputGrid.Visibility =
                    ViewModel.ElectronicCheckEnabled ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay(nameof(ViewModel.ElectronicCheckEmailOrPhone),
                        _ => SetTextIfDiffers(FullSaleElectronCheckEditText, ViewModel.ElectronicCheckEmailOrPhone),
                        (TextChangedEventArgs _) => ViewModel.ElectronicCheckEmailOrPhone = FullSaleElectronCheckEditText.Text,
                        TextChangedOf(FullSaleElectronCheckEditText))
                .TwoWay(nameof(ViewModel.ElectronicCheckEmailOrPhone),
                        _ => SetTextIfDiffers(ElectronCheckEditText, ViewModel.ElectronicCheckEmailOrPhone),
                        (TextChangedEventArgs _) => ViewModel.ElectronicCheckEmailOrPhone = ElectronCheckEditText.Text,
                        TextChangedOf(ElectronCheckEditText))
                .ReadOnlyProperty(nameof(ViewModel.PhoneError), ViewModelOnPhoneOrEmailErrorChanged)
                .ReadOnlyProperty(nameof(ViewModel.EmailError), ViewModelOnPhoneOrEmailErrorChanged)
                .ReadOnlyProperty(nameof(ViewModel.CheckCommentVisible), _ => CommentGrid.Visibility = ViewModel.CheckCommentVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.Comment), _ => SetTextIfDiffers(CommentTextBox, ViewModel.Comment))
                .ReadOnlyProperty(nameof(ViewModel.AdditionalPaymentButtonVisible), _ =>
                {
                    // The spacer column beside the additional-payment button gets 8 units of width
                    // when the button is shown and 0 when it is hidden, so no gap is left behind.
                    ToAdditionalButton.Visibility = ViewModel.AdditionalPaymentButtonVisible ? Visibility.Visible : Visibility.Collapsed;
                    AdditionalColumn2.Width = new GridLength(ViewModel.AdditionalPaymentButtonVisible ? 8 : 0);
                })
                .ReadOnlyProperty(nameof(ViewModel.AdditionalPaymentButtonTitle), _ => ToAdditionalButton.Content = ViewModel.AdditionalPaymentButtonTitle)
                .ReadOnlyProperty(nameof(ViewModel.AdditionalPaymentButtonColor), ViewModelOnAdditionalPaymentButtonColorChanged)
                .ReadOnlyProperty(nameof(ViewModel.ToCashButtonVisible), _ => ToCashButton.Visibility = ViewModel.ToCashButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ToMixedButtonVisible), _ => ToMixedButton.Visibility = ViewModel.ToMixedButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ToCashlessButtonVisible), _ => ToCashlessButton.Visibility = ViewModel.ToCashlessButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ToZeroPaymentButtonVisible), _ => ToZeroPaymentButton.Visibility = ViewModel.ToZeroPaymentButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.CashOnlyCashVisible), _ => CashPaymentBox.Visibility = CashSuggestionBox.Visibility = ViewModel.CashOnlyCashVisible ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay(nameof(ViewModel.CashOnlyCash),
                        _ => SetTextIfDiffers(CashPaymentEditText, ViewModel.CashOnlyCash),
                        (TextChangedEventArgs _) => ViewModel.CashOnlyCash = CashPaymentEditText.Text,
                        TextChangedOf(CashPaymentEditText))
                .ReadOnlyProperty(nameof(ViewModel.CashSuggestion1), _ => CashSuggestionButton1.Content = ViewModel.CashSuggestion1)
                .ReadOnlyProperty(nameof(ViewModel.CashSuggestion2), _ => CashSuggestionButton2.Content = ViewModel.CashSuggestion2)
                .ReadOnlyProperty(nameof(ViewModel.CashSuggestion3), _ => CashSuggestionButton3.Content = ViewModel.CashSuggestion3)
                .ReadOnlyProperty(nameof(ViewModel.CashSuggestion1Visibility), _ => CashSuggestionButton1.Visibility = ViewModel.CashSuggestion1Visibility ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.CashSuggestion2Visibility), _ => CashSuggestionButton2.Visibility = ViewModel.CashSuggestion2Visibility ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.CashSuggestion3Visibility), _ => CashSuggestionButton3.Visibility = ViewModel.CashSuggestion3Visibility ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.MixedCashVisible), _ => MixedCashBox.Visibility = ViewModel.MixedCashVisible ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay(nameof(ViewModel.MixedCash),
                        _ => SetTextIfDiffers(MixedCashPaymentEditText, ViewModel.MixedCash),
                        (TextChangedEventArgs _) => ViewModel.MixedCash = MixedCashPaymentEditText.Text,
                        TextChangedOf(MixedCashPaymentEditText))
                .ReadOnlyProperty(nameof(ViewModel.MixedCashlessVisible), _ => MixedCashlessBox.Visibility = ViewModel.MixedCashlessVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.MixedCashlessEnabled), _ => MixedCashlessPaymentEditText.IsEnabled = FillCashlessButton.IsEnabled = ViewModel.MixedCashlessEnabled)
                .TwoWay(nameof(ViewModel.MixedCashless),
                        _ => SetTextIfDiffers(MixedCashlessPaymentEditText, ViewModel.MixedCashless),
                        (TextChangedEventArgs _) => ViewModel.MixedCashless = MixedCashlessPaymentEditText.Text,
                        TextChangedOf(MixedCashlessPaymentEditText))
                .ReadOnlyProperty(nameof(ViewModel.OddVisible), _ => OddGrid.Visibility = ViewModel.OddVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.Odd), _ => Odd.Content = ViewModel.Odd)
                .ReadOnlyProperty(nameof(ViewModel.CompleteSaleButtonEnabled), _ => SendSaleButton.IsEnabled = ViewModel.CompleteSaleButtonEnabled)
                .ReadOnlyProperty(nameof(ViewModel.CashlessRefundVisible), _ => CashlessRefundButton.Visibility = ViewModel.CashlessRefundVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.Inactive), _ => Inactive.Visibility = ViewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.ProgressBar), ViewModelOnProgressBarChanged);
        }

        /// <summary>
        /// Shared by both error properties. The phone error wins when both are set: if both hold
        /// text, the phone message is the tooltip. Both error icons appear only while one of them
        /// is non-null.
        /// </summary>
        private void ViewModelOnPhoneOrEmailErrorChanged(PropertyChangedEventArgs args)
        {
            var error = ViewModel.PhoneError ?? ViewModel.EmailError;
            FullSalePhoneOrEmailError.Visibility = PhoneOrEmailError.Visibility = error != null ? Visibility.Visible : Visibility.Collapsed;
            FullSalePhoneOrEmailError.ToolTip = PhoneOrEmailError.ToolTip = error;
        }

        /// <summary>
        /// Yellow uses a gold background with black text. Green and Black set only the background
        /// and clear the text colour back to the style. Any other value clears both.
        /// </summary>
        private void ViewModelOnAdditionalPaymentButtonColorChanged(PropertyChangedEventArgs args)
        {
            switch (ViewModel.AdditionalPaymentButtonColor)
            {
                case SaleViewModel.AdditionalPaymentColor.Yellow:
                    ToAdditionalButton.Background = Brushes.Gold;
                    ToAdditionalButton.Foreground = Brushes.Black;
                    break;
                case SaleViewModel.AdditionalPaymentColor.Green:
                    ToAdditionalButton.Background = Brushes.Green;
                    ToAdditionalButton.ClearValue(ForegroundProperty);
                    break;
                case SaleViewModel.AdditionalPaymentColor.Black:
                    ToAdditionalButton.Background = Brushes.Black;
                    ToAdditionalButton.ClearValue(ForegroundProperty);
                    break;
                default:
                    ToAdditionalButton.ClearValue(BackgroundProperty);
                    ToAdditionalButton.ClearValue(ForegroundProperty);
                    break;
            }
        }

        /// <summary>
        /// An empty value hides the local progress bar. Otherwise the action button is shown only
        /// when its text isn't blank or whitespace, and the description comes from the value's
        /// Text.
        /// </summary>
        private void ViewModelOnProgressBarChanged(PropertyChangedEventArgs args)
        {
            if (ViewModel.ProgressBar.HasNoValue)
            {
                ProgressBar.Visibility = Visibility.Collapsed;
                return;
            }
            ProgressBar.ActionButtonVisible = !string.IsNullOrWhiteSpace(ViewModel.ProgressBar.Value.ActionButtonText);
            ProgressBar.ActionButtonText = ViewModel.ProgressBar.Value.ActionButtonText;
            ProgressBar.Description = ViewModel.ProgressBar.Value.Text;
            ProgressBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The view is written only when its text differs, so a value the cashier is typing is
        /// not written back over itself (which would move the caret).
        /// </summary>
        private static void SetTextIfDiffers(TextBox box, string text)
        {
            // Null is treated as empty, so a null view model value and an empty box count as equal
            // and nothing is written.
            if (box.Text != (text ?? string.Empty))
                box.Text = text ?? string.Empty;
        }

        /// <summary>
        /// Each subscription attaches a TextChanged handler, and disposing it detaches the handler
        /// again. Subscribers see only the event arguments, not the sender.
        /// </summary>
        private static IObservable<TextChangedEventArgs> TextChangedOf(TextBox box)
        {
            return Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                 h => box.TextChanged += h,
                                 h => box.TextChanged -= h)
                             .Select(pattern => pattern.EventArgs);
        }

        /// <summary>
        /// Click, unlike Checked/Unchecked, is raised only by the cashier, not when the view model
        /// sets IsChecked.
        /// </summary>
        private static IObservable<RoutedEventArgs> ClickOf(System.Windows.Controls.Primitives.ButtonBase button)
        {
            // Wraps Click the same way TextChangedOf wraps TextChanged, with the handler attached
            // on subscribe and detached on dispose.
            return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                                 h => button.Click += h,
                                 h => button.Click -= h)
                             .Select(pattern => pattern.EventArgs);
        }
    }
}
