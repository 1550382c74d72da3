/*
 * Hosts the screen for adding a product to a sale or editing a sale item, as a user control whose
 * logic lives in an IItemViewModel built along one of three paths: by product id, by barcode, or
 * editing an item of a deferred sale. The static Create methods call private constructors, which
 * build the view model, call CreateCommand before InitializeComponent and hook Loaded and
 * Unloaded. On load the control localizes its labels, binds view model properties to controls,
 * installs input filters on the amount and discount boxes and only then calls StartCommand. On
 * unload StopCommand runs and the bindings are disposed. Requests from the view model open
 * overlays stacked on HostGrid, and each overlay is removed again when it reports closing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.PriceList.Controls;
using Cydevel.Wpf.Helpers.PreviewTextBox;
using PreviewTextChangedEventHandler = Cydevel.Wpf.Helpers.PreviewTextBox.PreviewTextChangedEventHandler;
using MaterialDesignThemes.Wpf;
using Wosk;
using TextChangedEventArgs = System.Windows.Controls.TextChangedEventArgs;
using Key = System.Windows.Input.Key;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class SaleItemWindow : UserControl, ConfirmDialog.IOnConfirmDialogResultListener
    {
        /// <summary>
        /// Invoked when the view model raises WindowCloseRequested; the null-conditional call means
        /// nothing happens when no handler is attached.
        /// </summary>
        public Action SaleItemControlClosed;

        private NavigationWindow _navigationWindow;
        private WoskKeyboard _keyboard;
        private decimal? _amountFromBarcode;
        /// <summary>
        /// Collects every binding and subscription made in CreatePropertyBinds so that OnUnloaded
        /// can release them with one Dispose.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();
        /// <summary>
        /// Background that marks the selected discount type button; the other button gets a
        /// transparent background.
        /// </summary>
        private readonly SolidColorBrush _buttonGrayBackground = new SolidColorBrush { Color = Color.FromRgb(230, 230, 230) };

        /// <summary>
        /// Set once by whichever constructor ran and also used as DataContext, so the XAML bindings
        /// and this code-behind share the same instance.
        /// </summary>
        private IItemViewModel ViewModel { get; }

        private AddItemByProductIdViewModelFactory AddItemByProductIdViewModelFactory { get; }

        private AddItemByBarcodeViewModelFactory AddItemByBarcodeViewModelFactory { get; }

        private EditItemViewModelFactory EditItemViewModelFactory { get; }

        /// <summary>
        /// Passed on to the overlays this control opens, together with the resolver used to build
        /// view model factories.
        /// </summary>
        public AccountContext AccountContext { get; }
        public TenantContext TenantContext { get; }

        /// <summary>
        /// Callback from a ConfirmDialog that was created with this control as its listener.
        /// Positive stays Positive and every other button is reported as Negative, while the tag
        /// tells the view model which question was answered. The dialog overlay is then removed
        /// from HostGrid.
        /// </summary>
        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            ViewModel.ConfirmDialogResult(tag,
                button == DialogButton.Positive ? ConfirmDialogButton.Positive : ConfirmDialogButton.Negative);
            HostGrid.Children.Remove(dialog);
        }

        /// <summary>
        /// Adding by product id: the factory arrives from CreateForAdding instead of being resolved
        /// here. Composite components go to both the factory and, when the list is not null,
        /// SetCompositeComponents.
        /// </summary>
        private SaleItemWindow(
            AccountContext accountContext,
            TenantContext tenantContext,
            string unitTitle,
            decimal baseToUnitRatio,
            decimal? unitPrice,
            Guid productServerId,
            AddItemByProductIdViewModelFactory addItemByProductIdViewModelFactory,
            decimal? amount,
            List<SaleItemComponent> components)
        {
            AccountContext = accountContext;
            TenantContext = tenantContext;
            AddItemByProductIdViewModelFactory 
                = addItemByProductIdViewModelFactory;
            
            ViewModel = AddItemByProductIdViewModelFactory.Invoke(
                unitTitle,
                unitPrice,
                baseToUnitRatio,
                productServerId,
                components);
            
            DataContext = ViewModel;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Runs before InitializeComponent, so the view model is prepared before any named
            // control exists; the amount may be null when none was supplied.
            ViewModel.CreateCommand(amount);

            if (components != null)
            {
                ViewModel.SetCompositeComponents(components);
            }

            InitializeComponent();
            // Snackbar messages from ToastRequested stay visible for 1.5 seconds.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
            
            if (amount != null)
            {
                _amountFromBarcode = amount;
            }
        }

        /// <summary>
        /// Adding by barcode: the factory is resolved from the account's Resolver here, and the
        /// components go only to the factory, with no SetCompositeComponents call.
        /// </summary>
        private SaleItemWindow(
            AccountContext accountContext,
            TenantContext tenantContext,
            string unitTitle,
            decimal baseToUnitRatio,
            decimal? unitPrice,
            string productBarcode,
            decimal? amount,
            List<SaleItemComponent> components)
        {
            AccountContext = accountContext;
            TenantContext = tenantContext;
            AddItemByBarcodeViewModelFactory = accountContext.Resolver.Resolve<AddItemByBarcodeViewModelFactory>();
            ViewModel = AddItemByBarcodeViewModelFactory
                .Invoke(unitTitle, unitPrice, baseToUnitRatio, productBarcode, components);

            DataContext = ViewModel;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            ViewModel.CreateCommand(amount);

            InitializeComponent();
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));

            if (amount != null)
            {
                _amountFromBarcode = amount;
            }
        }

        /// <summary>
        /// Editing an existing item of a deferred sale, identified by both ids; there is no unit
        /// price or amount argument, so CreateCommand receives null.
        /// </summary>
        private SaleItemWindow(
            AccountContext accountContext,
            TenantContext tenantContext,
            string unitTitle,
            decimal baseToUnitRatio,
            Guid saleItemForEditingId,
            Guid deferredSaleId, 
            List<SaleItemComponent> components)
        {
            AccountContext = accountContext;
            TenantContext = tenantContext;
            EditItemViewModelFactory = accountContext.Resolver.Resolve<EditItemViewModelFactory>();
            ViewModel = EditItemViewModelFactory
                .Invoke(unitTitle, baseToUnitRatio, saleItemForEditingId, deferredSaleId, components);

            DataContext = ViewModel;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            ViewModel.CreateCommand(null);

            if (components != null)
            {
                ViewModel.SetCompositeComponents(components);
            }

            InitializeComponent();
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
        }

        /// <summary>
        /// Order matters here: labels are localized before the bindings are created, and
        /// StartCommand comes last, so any property changes or requests it raises reach bindings
        /// and subscriptions that already exist.
        /// </summary>
        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            // When the work area is 768 pixels high or less, the host and keyboard areas shrink to
            // fixed sizes; taller screens keep the sizes set in XAML.
            if (SystemParameters.WorkArea.Height <= 768)
            {
                HostGrid.Height = 550;
                KeyboardGrid.Height = 240;
                KeyboardGrid.Width = 240;
            }

            // The containing window must be a NavigationWindow for this cast to succeed.
            _navigationWindow = (NavigationWindow) Window.GetWindow(this);
            ApplyLocalization();
            CreatePropertyBinds();
            // The preview handlers check each proposed text before the box accepts it; setting
            // Handled to true rejects that edit.
            AmountEditText.PreviewTextChanged += OnAmountTextChanged;
            DiscountEditText.PreviewTextChanged += OnDiscountTextChanged;

            ViewModel.StartCommand();
        }

        /// <summary>
        /// Shows CustomPriceControl as an overlay spanning every HostGrid row. Cancel only removes
        /// the overlay, while confirm first passes the new price to the view model and then removes
        /// it.
        /// </summary>
        private void ViewModelCustomPriceDialogRequested(CustomPriceDialogRequestedArgs e)
        {
            var customPriceDialog = new CustomPriceControl(e.InitialUnitPrice, e.UnitPrice, e.InitialUnitPriceVisible, 
                ViewModel.SoftKeyboardOn, TenantContext);
            
            customPriceDialog.CustomPriceControlCanceled += () =>
                { HostGrid.Children.Remove(customPriceDialog); };

            customPriceDialog.CustomPriceControlConfirmed += newPrice =>
            {
                ViewModel.CustomPriceDialogResulted(newPrice);
                HostGrid.Children.Remove(customPriceDialog);
            };

            Grid.SetRowSpan(customPriceDialog, HostGrid.RowDefinitions.Count);
            HostGrid.Children.Add(customPriceDialog);
        }

        /// <summary>
        /// Accepts a proposed amount only if it passes three checks: it contains no group
        /// separator, TryParseAmount can parse it, and the view model's AmountFilter leaves it
        /// unchanged. For example, in a culture whose group separator is a comma, typing 1,000 is
        /// rejected outright, while 1.5 is kept only if AmountFilter's WillBe is exactly "1.5".
        /// </summary>
        private void OnAmountTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var text = e.Text;

            // Each '?' is replaced by the first character of the UI culture's currency decimal
            // separator, and that replacement affects only the string checked here.
            if (text.Contains('?'))
            {
                text = text.Replace('?', CultureInfo.CurrentUICulture.NumberFormat.CurrencyDecimalSeparator[0]);
            }

            var currencyGroupSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);

            // Char 160 is the Unicode no-break space. It is mapped to an ordinary space so the
            // check below catches a typed space, such as "1 000" in a culture that groups digits
            // that way.
            if (currencyGroupSeparator == ((char)160))
            {
                currencyGroupSeparator = ' ';
            }

            if (text.Contains(currencyGroupSeparator))
            {
                e.Handled = true;
                return;
            }

            // A parse failure sets Handled, and the filter check below can only add a rejection,
            // never undo this one.
            e.Handled = !ValuesConverter.TryParseAmount(text, out _);

            // Builds the filter input from the box's current text and the proposed text; the edit
            // survives only if the filter would produce the same string.
            var newFilterFieldData = FilterFieldData.ChangeFullText(AmountEditText.Text, text);
            e.Handled = e.Handled || ViewModel.AmountFilter(newFilterFieldData).WillBe != text;
        }

        /// <summary>
        /// Applies the same group separator rule as the amount box, then TryParsePrice, then the
        /// view model's discount rule.
        /// </summary>
        private void OnDiscountTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            var currencyGroupSeparator = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator);

            if (currencyGroupSeparator == ((char)160))
            {
                currencyGroupSeparator = ' ';
            }

            if (e.Text.Contains(currencyGroupSeparator))
            {
                e.Handled = true;
                return;
            }

            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out _);
            // The conditional keeps an earlier rejection and skips validation, so
            // ValidateDiscountTextField only sees text that TryParsePrice accepted.
            e.Handled = e.Handled ? e.Handled : !ValidateDiscountTextField(DiscountEditText.Text, e.Text);
        }

        /// <summary>
        /// Stops the view model and disposes every binding and subscription that
        /// CreatePropertyBinds collected.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.StopCommand();
            _propertyBinds.Dispose();
        }

        /// <summary>
        /// Overlay listing the product's amounts at trade points, built for the item's server id
        /// and removed when it asks to close.
        /// </summary>
        private void ViewModelOnOpenItemAmountOnTradePointRequested(OpenItemAmountOnTradePointRequestedArgs e)
        {
            var itemDetailsDialog = new ProductAmountOnTradePointsUserControl(AccountContext, e.ItemServerId);

            itemDetailsDialog.DialogCloseRequested += () =>
                { HostGrid.Children.Remove(itemDetailsDialog); };

            Grid.SetRowSpan(itemDetailsDialog, HostGrid.RowDefinitions.Count);
            HostGrid.Children.Add(itemDetailsDialog);
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            // Enqueues through the application dispatcher, so the snackbar is touched on the UI
            // thread whichever thread raised the request.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                Snackbar.MessageQueue.Enqueue(e.Message);
            });
        }

        private void ViewModelOnWindowCloseRequested(object e)
        {
            // Does nothing when no handler is attached to SaleItemControlClosed.
            SaleItemControlClosed?.Invoke();
        }

        private void ViewModelOnShowMarkedProductDialogRequested(string e)
        {
            // Single-code marking scan for the product: the scanned result goes to
            // MarkingCodeScannedCommand before the overlay is removed.
            var dialog = new ScanMarkingCodeDialog(AccountContext, e, false);

            dialog.ScanDialogClosed += (s, a) => {
                ViewModel.MarkingCodeScannedCommand(a);
                HostGrid.Children.Remove(dialog);
            };

            Grid.SetRowSpan(dialog, HostGrid.RowDefinitions.Count);
            HostGrid.Children.Add(dialog);
        }

        private void ViewModelOnShowComponentMarkedCodeScanningDialogRequest(ComponentMarkingCodesRequest request)
        {
            // Scan for several component marking codes; the combined result is passed back
            // together with request.Title before the overlay is removed.
            var dialog = new ScanMarkingCodeDialog(AccountContext, request, false);

            dialog.ScanDialogMultipleClosed += (s, a) => {
                ViewModel.ComponentMarkingCodeScannedCommand(a, request.Title);
                HostGrid.Children.Remove(dialog);
            };

            Grid.SetRowSpan(dialog, HostGrid.RowDefinitions.Count);
            HostGrid.Children.Add(dialog);
        }

        private async void ViewModelAmountFocusRequested(object obj)
        {
            // Waits 300 ms before focusing the amount box; because the handler is async void, the
            // wait does not block the UI thread.
            await Task.Delay(300);
            AmountEditText.Focus();
        }

        private void ViewModelOnCompositeItemsScreenRequest(List<SaleItemComponent> obj)
        {
            // Overlay listing the composite item's components, removed when it asks to close.
            var compositeItemsControl = new CompositeItemsControl(AccountContext, obj);

            compositeItemsControl.DialogCloseRequested += () =>
            { HostGrid.Children.Remove(compositeItemsControl); };

            Grid.SetRowSpan(compositeItemsControl, HostGrid.RowDefinitions.Count);
            HostGrid.Children.Add(compositeItemsControl);
        }

        private bool ValidateDiscountTextField(string now, string discountText)
        {
            // Empty text counts as a zero discount; any other text is parsed with decimal.Parse
            // under the current culture and then checked by the view model's DiscountValidate.
            var discount = string.IsNullOrEmpty(discountText) ? decimal.Zero : decimal.Parse(discountText);

            return ViewModel.DiscountValidate(discount);
        }

        /// <summary>
        /// Sets static captions from CommonResources and shows the tenant's currency symbol on the
        /// absolute discount button. The two main button captions set here can later be replaced
        /// through the LeftButtonTitle and RightButtonTitle bindings, which are created after this
        /// method runs.
        /// </summary>
        private void ApplyLocalization()
        {
            CustomPriceButton.ToolTip = CommonResources.custom_price;
            FavoriteButton.ToolTip = CommonResources.item_favorite;
            DetailButton.ToolTip = CommonResources.information;
            LeftButton.Content = CommonResources.common_cancel.ToUpper();
            RightButton.Content = CommonResources.common_ADD_CAPS;
            AbsoluteDiscountButton.Content = TenantContext.Tenant.GetCurrencySymbol();
            RecommendedPriceLabel.Content = CommonResources.recommended_price_installed;
            NoProductAmountLabel.Content = CommonResources.subzero_sales_not_allowed;
            ComponentsButtonText.Text = CommonResources.common_components;
        }

        private void LeftButtonOnClick(object sender, RoutedEventArgs e) => ViewModel.LeftButtonClickedCommand();

        private void RightButtonOnClick(object sender, RoutedEventArgs e) => ViewModel.RightButtonClickedCommand();

        private void PlusButtonOnClick(object sender, RoutedEventArgs e) => ViewModel.IncrementAmountCommand();

        private void MinusButtonOnClick(object sender, RoutedEventArgs e) => ViewModel.DecrementAmountCommand();

        /// <summary>
        /// Toggles the flag directly; the IsFavoriteProduct binding then swaps the button's icon
        /// resource.
        /// </summary>
        private void FavoriteButtonOnClick(object sender, RoutedEventArgs e) 
            => ViewModel.IsFavoriteProduct = !ViewModel.IsFavoriteProduct;

        private void DetailButtonOnClick(object sender, RoutedEventArgs e) => ViewModel.ItemsAmountButtonClickedCommand();

        /// <summary>
        /// Switches to the amount tab at index 0 and restyles the headers: the active header turns
        /// black with its separator shown, and the other turns dark gray with its separator hidden.
        /// The tab change is queued on the dispatcher instead of being applied inside the click.
        /// </summary>
        private void AmountButtonOnClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SaleDetailsTabControl.SelectedIndex = 0;
            }));
            
            AmountButton.Foreground = Brushes.Black;
            AmountButtonSeparator.Visibility = Visibility.Visible;

            DiscountButtonSeparator.Visibility = Visibility.Hidden;
            DiscountButton.Foreground = Brushes.DarkGray;
        }

        /// <summary>
        /// Mirror of AmountButtonOnClick for the discount tab at index 1.
        /// </summary>
        private void DiscountButtonOnClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
                SaleDetailsTabControl.SelectedIndex = 1;
            }));

            AmountButton.Foreground = Brushes.DarkGray;
            AmountButtonSeparator.Visibility = Visibility.Hidden;

            DiscountButtonSeparator.Visibility = Visibility.Visible;
            DiscountButton.Foreground = Brushes.Black;
        }

        /// <summary>
        /// Setting DiscountType fires the DiscountType binding, which repaints both discount type
        /// buttons.
        /// </summary>
        private void AbsoluteDiscountButtonOnClick(object sender, RoutedEventArgs e) 
            => ViewModel.DiscountType = DiscountType.Absolute;

        private void PercentDiscountButtonOnClick(object sender, RoutedEventArgs e) 
            => ViewModel.DiscountType = DiscountType.Percent;

        /// <summary>
        /// Public entry for adding by product id. It resolves the factory from the account's
        /// Resolver and passes it on; components defaults to null, and in that case
        /// SetCompositeComponents is skipped.
        /// </summary>
        public static SaleItemWindow CreateForAdding(
            AccountContext accountContext,
            TenantContext tenantContext,
            string unitTitle,
            decimal baseToUnitRatio,
            decimal? unitPrice,
            Guid productServerId,
            decimal? amount,
            List<SaleItemComponent> components = null)
        {
            return new SaleItemWindow(
                accountContext,
                tenantContext,
                unitTitle,
                baseToUnitRatio,
                unitPrice,
                productServerId,
                accountContext.Resolver.Resolve<AddItemByProductIdViewModelFactory>(),
                amount,
                components);
        }

        /// <summary>
        /// Public entry for adding by barcode; the constructor resolves its own factory.
        /// </summary>
        public static SaleItemWindow CreateForAdding(
            AccountContext accountContext,
            TenantContext tenantContext,
            string unitTitle,
            decimal baseToUnitRatio,
            decimal? unitPrice,
            string productBarcode,
            decimal? amount, 
            List<SaleItemComponent> components = null)
        {
            return new SaleItemWindow(
                accountContext,
                tenantContext,
                unitTitle,
                baseToUnitRatio,
                unitPrice,
                productBarcode,
                amount,
                components);
        }

        /// <summary>
        /// Public entry for editing an item of a deferred sale; no amount can be passed.
        /// </summary>
        public static SaleItemWindow CreateForEditing(
            AccountContext accountContext,
            TenantContext tenantContext,
            string unitTitle,
            decimal baseToUnitRatio,
            Guid saleItemForEditingId,
            Guid deferredSaleId,
            List<SaleItemComponent> components = null)
        {
            return new SaleItemWindow(
                accountContext,
                tenantContext,
                unitTitle,
                baseToUnitRatio,
                saleItemForEditingId,
                deferredSaleId,
                components);
        }

        /// <summary>
        /// Back calls CloseCommand, a different command from the one behind the left button.
        /// </summary>
        private void BackButtonOnClick(object sender, RoutedEventArgs e) => ViewModel.CloseCommand();

        /// <summary>
        /// Enter acts like the right button, and every other key passes through; Handled is not set
        /// here.
        /// </summary>
        void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            ViewModel.RightButtonClickedCommand();
        }

        private void CustomPriceButtonOnClick(object sender, RoutedEventArgs e) {
            ViewModel.CustomPriceButtonClickedCommand();
        }

        private void CompositeMarkerOnClick(object sender, RoutedEventArgs e) => 
            ViewModel.CompositeButtonClickedCommand();
        
        private void ProductImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens a separate, non-modal full-size image window for the current picture URL and
            // title, which this control does not keep a reference to.
            var window = new WpfItemFullsizeImageControl(ViewModel.ProductPictureUrl, ViewModel.ProductTitle);
            window.Show();
        }

        private void CreatePropertyBinds()
        {
            // Wires the view model to the controls through a Bind builder that stores everything
            // in _propertyBinds and runs updates through Dispatcher.RunOnUiThread.
            // ReadOnlyProperty entries copy a view model property into a control when it changes,
            // TwoWay entries also push control edits back to the view model, and Subscribe entries
            // route view model requests to the overlay handlers.
            Bind.CreateBuilder(ViewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                // Typed text goes to the view model and stops the scale; the view model's amount
                // (+/-, scale, barcode) is written back only when it differs from the text.
                .TwoWay<TextChangedEventArgs>(nameof(ViewModel.Amount),
                    _ =>
                    {
                        // Rewrites the box only when its text fails to parse or parses to a
                        // different value, so text such as 1.50 is left alone while
                        // ViewModel.Amount is 1.5.
                        if (!ValuesConverter.TryParseAmount(AmountEditText.Text, out var shown) || shown != ViewModel.Amount)
                            AmountEditText.Text = ViewModel.Amount.GetFormatCount(true);
                    },
                    _ =>
                    {
                        // Empty or unparseable text falls back to GetValueForEmptyAmountField, and
                        // an unchanged value returns early, so an echo of a write from the other
                        // direction is not counted as a user edit.
                        var typed = ValuesConverter.TryParseAmount(AmountEditText.Text, out var value) ? value : ViewModel.GetValueForEmptyAmountField();
                        if (typed == ViewModel.Amount)
                            return;
                        // Called before Amount is assigned, so the view model is told the change
                        // came from the user before the new value arrives.
                        ViewModel.AmountChangedByUserCommand();
                        ViewModel.Amount = typed;
                    },
                    h => AmountEditText.TextChanged += new TextChangedEventHandler(h),
                    h => AmountEditText.TextChanged -= new TextChangedEventHandler(h))
                .TwoWay<TextChangedEventArgs>(nameof(ViewModel.Discount),
                    _ =>
                    {
                        // Same guard as the amount box, using the price parser; in the other
                        // direction, unparseable discount text is stored as 0.
                        if (!ValuesConverter.TryParsePrice(DiscountEditText.Text, out var shown) || shown != ViewModel.Discount)
                            DiscountEditText.Text = ViewModel.Discount.GetFormatPrice(true);
                    },
                    _ => ViewModel.Discount = ValuesConverter.TryParsePrice(DiscountEditText.Text, out var value) ? value : 0,
                    h => DiscountEditText.TextChanged += new TextChangedEventHandler(h),
                    h => DiscountEditText.TextChanged -= new TextChangedEventHandler(h))
                .ReadOnlyProperty(nameof(ViewModel.AmountBlocked), _ => AmountEditText.IsEnabled = !ViewModel.AmountBlocked)
                .ReadOnlyProperty(nameof(ViewModel.DiscountBlocked), _ => DiscountEditText.IsEnabled = !ViewModel.DiscountBlocked)
                .ReadOnlyProperty(nameof(ViewModel.MinusButtonBlocked), _ => MinusButton.IsEnabled = !ViewModel.MinusButtonBlocked)
                .ReadOnlyProperty(nameof(ViewModel.PlusButtonBlocked), _ => PlusButton.IsEnabled = !ViewModel.PlusButtonBlocked)
                .ReadOnlyProperty(nameof(ViewModel.RightButtonBlocked), _ => RightButton.IsEnabled = !ViewModel.RightButtonBlocked)
                .ReadOnlyProperty(nameof(ViewModel.LeftButtonTitle), _ => LeftButton.Content = ViewModel.LeftButtonTitle)
                .ReadOnlyProperty(nameof(ViewModel.RightButtonTitle), _ => RightButton.Content = ViewModel.RightButtonTitle)
                .ReadOnlyProperty(nameof(ViewModel.ProductPictureUrl), _ => ProductImage.ImageUrl = ViewModel.ProductPictureUrl)
                .ReadOnlyProperty(nameof(ViewModel.ProductTitle), _ => ProductName.Text = ToolBarTitle.Text = ViewModel.ProductTitle)
                .ReadOnlyProperty(nameof(ViewModel.ProductBarcode), _ => ProductBarcode.Text = ViewModel.ProductBarcode)
                .ReadOnlyProperty(nameof(ViewModel.ProductBarcodeVisible), _ =>
                    BarcodeGrid.Visibility = ViewModel.ProductBarcodeVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.WarningLayoutVisible), _ =>
                    NoProductGrid.Visibility = ViewModel.WarningLayoutVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.NoInStoreMessage), _ => NoProductLabel.Content = ViewModel.NoInStoreMessage)
                .ReadOnlyProperty(nameof(ViewModel.NoProductMessageVisible), _ =>
                    NoProductLabel.Visibility = ViewModel.NoProductMessageVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.NoPriceMessageVisible), _ =>
                    RecommendedPriceLabel.Visibility = ViewModel.NoPriceMessageVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.CompositeMarkerVisible), _ =>
                    CompositeMarker.Visibility = ViewModel.CompositeMarkerVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.PriceDetail), _ => PriceDetailLabel.Content = ViewModel.PriceDetail)
                .ReadOnlyProperty(nameof(ViewModel.TotalPrice), _ =>
                    TotalPriceLabel.Content = ViewModel.TotalPrice.GetFormatPriceWithCurrency(ViewModel.CurrencySymbol))
                .ReadOnlyProperty(nameof(ViewModel.AmountTabTitle), _ => AmountButton.Content = ViewModel.AmountTabTitle)
                .ReadOnlyProperty(nameof(ViewModel.DiscountTabTitle), _ => DiscountButton.Content = ViewModel.DiscountTabTitle)
                .ReadOnlyProperty(nameof(ViewModel.ScaleIconVisible), _ =>
                    ScaleIcon1.Visibility = ScaleIcon2.Visibility = ViewModel.ScaleIconVisible ? Visibility.Visible : Visibility.Collapsed)
                // The selected discount type's button is the gray one.
                .ReadOnlyProperty(nameof(ViewModel.DiscountType), _ =>
                {
                    AbsoluteDiscountButton.Background = ViewModel.DiscountType == DiscountType.Absolute ? _buttonGrayBackground : Brushes.Transparent;
                    PercentDiscountButton.Background = ViewModel.DiscountType == DiscountType.Percent ? _buttonGrayBackground : Brushes.Transparent;
                    // Both foregrounds are reset to black on every DiscountType change, whichever
                    // type is selected.
                    AbsoluteDiscountButton.Foreground = PercentDiscountButton.Foreground = Brushes.Black;
                })
                .ReadOnlyProperty(nameof(ViewModel.NoProductAmountVisible), _ =>
                    NoProductAmountGrid.Visibility = ViewModel.NoProductAmountVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.NoProductAmountText), _ => NoProductAmountLabel.Content = ViewModel.NoProductAmountText)
                .ReadOnlyProperty(nameof(ViewModel.InfoButtonVisible), _ =>
                    DetailButton.Visibility = ViewModel.InfoButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.IsFavoriteProduct), _ =>
                    FavoriteButton.Content = FindResource(ViewModel.IsFavoriteProduct ? "IsFavorite" : "NotIsFavorite"))
                .ReadOnlyProperty(nameof(ViewModel.CustomPriceButtonVisible), _ =>
                    CustomPriceButton.Visibility = ViewModel.CustomPriceButtonVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(ViewModel.Inactive), _ =>
                    Inactive.Visibility = ViewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                // The on-screen keyboard opens in KeyboardGrid only when the setting is on.
                .ReadOnlyProperty(nameof(ViewModel.SoftKeyboardOn), _ =>
                {
                    if (ViewModel.SoftKeyboardOn)
                        AmountEditText.AreaGrid = DiscountEditText.AreaGrid = KeyboardGrid;
                })
                .Subscribe(ViewModel.OpenItemAmountOnTradePointRequested, ViewModelOnOpenItemAmountOnTradePointRequested)
                .Subscribe(ViewModel.CustomPriceDialogRequested, ViewModelCustomPriceDialogRequested)
                .Subscribe(ViewModel.WindowCloseRequested, ViewModelOnWindowCloseRequested)
                .Subscribe(ViewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(ViewModel.CompositeItemsScreenRequest, ViewModelOnCompositeItemsScreenRequest)
                .Subscribe(ViewModel.ConfirmDialogRequest, args =>
                {
                    // Passes this control as the listener, so the answer comes back through
                    // OnDialogResult, which also removes the overlay.
                    var dialog = new ConfirmDialog(args, this);
                    Grid.SetRowSpan(dialog, HostGrid.RowDefinitions.Count);
                    HostGrid.Children.Add(dialog);
                })
                .Subscribe(ViewModel.AmountFocusRequested, ViewModelAmountFocusRequested)
                .Subscribe(ViewModel.ShowMarkedCodeScanningDialogRequest, ViewModelOnShowMarkedProductDialogRequested)
                .Subscribe(ViewModel.ShowComponentMarkedCodeScanningDialogRequest, ViewModelOnShowComponentMarkedCodeScanningDialogRequest);
        }
    }
}
