/*
 * A WPF control for adding or editing one store document item. Each constructor resolves a
 * StoreDocumentItemViewModel from the account's resolver and initialises it in Adding or Editing
 * mode. Loading attaches keystroke filters to the numeric boxes, builds reactive binds and starts
 * the view model. Through these binds, typed values reach the view model's commands, while its
 * property changes, messages, confirm questions and close signal come back to the view. Unloading
 * detaches the filters, stops the view model and disposes the binds.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Helpers.PreviewTextBox;

using MaterialDesignThemes.Wpf;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class StoreDocumentItemInfoControl
    {
        /// <summary>
        /// Resolved per instance in the constructor and also used as DataContext, so XAML bindings
        /// and the code-behind binds share one view model.
        /// </summary>
        private StoreDocumentItemViewModel _viewModel;

        /// <summary>
        /// Raised from the IsClosed bind, once the view model reports IsClosed as true.
        /// </summary>
        public event EventHandler WindowClosed;

        /// <summary>
        /// Opens an existing item; passing Guid.Empty as storeDocumentItemId makes the view model
        /// receive no item id.
        /// </summary>
        public static StoreDocumentItemInfoControl NewInstanceForEditing(
            AccountContext accountContext,
            Guid productServerId,
            Guid storeDocumentId,
            decimal amount,
            Guid storeDocumentItemId)
        {
            return new StoreDocumentItemInfoControl(accountContext, productServerId, storeDocumentId, amount, storeDocumentItemId);
        }

        /// <summary>
        /// Opens a new item; amount may be null and no item id is passed.
        /// </summary>
        public static StoreDocumentItemInfoControl NewInstanceForAdding(
            AccountContext accountContext,
            Guid productServerId,
            Guid storeDocumentId,
            decimal? amount)
        {
            return new StoreDocumentItemInfoControl(accountContext, productServerId, storeDocumentId, amount);
        }

        private StoreDocumentItemInfoControl(
            AccountContext accountContext,
            Guid productServerId,
            Guid storeDocumentId,
            decimal amount,
            Guid storeDocumentItemId)
        {
            _viewModel = accountContext.Resolver.Resolve<StoreDocumentItemViewModel>();
            DataContext = _viewModel;

            // The view model is initialised before InitializeComponent, so its values already
            // exist when the named elements are created.
            _viewModel.Init(
                StoreDocumentItemViewModel.Mode.Editing,
                storeDocumentId,
                productServerId,
                amount,
                storeDocumentItemId == Guid.Empty ? null : (Guid?)storeDocumentItemId);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // Snackbar is one of the elements InitializeComponent creates, so its message queue
            // can only be assigned after this call.
            InitializeComponent();

            // Each snackbar message is shown for 1500 ms before the next queued one appears.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));            
        }

        private StoreDocumentItemInfoControl(
            AccountContext accountContext,
            Guid productServerId,
            Guid storeDocumentId,
            decimal? amount)
        {
            _viewModel = accountContext.Resolver.Resolve<StoreDocumentItemViewModel>();
            DataContext = _viewModel;

            _viewModel.Init(
                StoreDocumentItemViewModel.Mode.Adding,
                storeDocumentId,
                productServerId,
                amount,
                null);

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();

            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));
        }

        /// <summary>
        /// Collects the subscriptions made in SetupBinds; OnUnloaded disposes it.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // On short screens, the form and the numeric keyboard are given fixed smaller sizes,
            // for example a work area 768 high gives a host grid 550 high.
            if (SystemParameters.WorkArea.Height <= 768)
            {
                HostGrid.Height = 550;
                KeyboardGrid.Height = 200;
                KeyboardGrid.Width = 400;
            }

            AmountEditText.PreviewTextChanged += OnAmountTextChanged;
            UnitRatio.PreviewTextInput += UnitRatioOnPreviewTextInput;
            Price.PreviewTextInput += PriceOnPreviewTextInput;
            TotalPrice.PreviewTextInput += PriceOnPreviewTextInput;
            TextKeyboardGrid.IsVisibleChanged += TextKeyboardGridOnIsVisibleChanged;
            // Binds are built before StartCommand, so whatever the view model raises after
            // starting already has a subscriber.
            SetupBinds();
            _viewModel.StartCommand();            
        }

        private void TextKeyboardGridOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The text keyboard sits beside the form, so the host widens to 800 while it is shown
            // and returns to 550 when it is hidden.
            if ((bool) e.NewValue)
            {
                HostGrid.MaxWidth = 800;
                return;
            }

            HostGrid.MaxWidth = 550;
        }

        private void PriceOnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects any input that contains the culture's currency group separator. A
            // non-breaking space separator (0xA0) is matched as an ordinary space, because that is
            // the character a typed space produces.
            char groupSeparator = Convert.ToChar(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator);
            if (groupSeparator == 0xA0)
            {
                groupSeparator = ' ';
            }

            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            decimal price;
            // The new text must parse as a price on its own. The view model then checks it against
            // the current text of whichever price box raised the event.
            e.Handled = !ValuesConverter.TryParsePrice(e.Text, out price);
            // Total price input is validated against TotalPrice's text; any other sender is
            // checked against Price's text.
            e.Handled = e.Handled || !_viewModel.ValidatePriceTextField(sender == TotalPrice ? TotalPrice.Text : Price.Text, e.Text);
        }

        /// <summary>
        /// Same separator rule as the price boxes, but the text is parsed as an amount and
        /// validated with the unit ratio box's current text.
        /// </summary>
        private void UnitRatioOnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            char groupSeparator = Convert.ToChar(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator);
            if (groupSeparator == 0xA0)
            {
                groupSeparator = ' ';
            }

            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            decimal amount;
            e.Handled = !ValuesConverter.TryParseAmount(e.Text, out amount);
            e.Handled = e.Handled || !_viewModel.ValidateAmountTextField(UnitRatio.Text, e.Text);
        }

        /// <summary>
        /// Mirrors OnLoaded: it detaches the four input filters, stops the view model and ends
        /// every bind.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AmountEditText.PreviewTextChanged -= OnAmountTextChanged;
            UnitRatio.PreviewTextInput -= UnitRatioOnPreviewTextInput;
            Price.PreviewTextInput -= PriceOnPreviewTextInput;
            TotalPrice.PreviewTextInput -= PriceOnPreviewTextInput;
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        /// <summary>
        /// The amount box raises PreviewTextChanged instead of PreviewTextInput. Input is refused
        /// if it holds a group separator or does not parse as an amount.
        /// </summary>
        private void OnAmountTextChanged(object sender, PreviewTextChangedEventArgs e)
        {
            char groupSeparator = Convert.ToChar(NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator);
            if (groupSeparator == 0xA0)
            {
                groupSeparator = ' ';
            }

            if (e.Text.Contains(groupSeparator))
            {
                e.Handled = true;
                return;
            }

            decimal amount;
            e.Handled = !ValuesConverter.TryParseAmount(e.Text, out amount);
            // The view model's AmountFilter receives the full text the box would hold. The change
            // is refused when the filter's WillBe differs from the inserted text.
            e.Handled = e.Handled || _viewModel.AmountFilter(FilterFieldData.ChangeFullText(AmountEditText.Text, e.Text)).WillBe != e.Text;
        }

        private void ViewModelOnShowMessageRequested(ToastRequestedArgs obj)
        {
            // Toasts requested by the view model are shown in the control's own snackbar.
            Snackbar.MessageQueue.Enqueue(obj.Message);
        }        

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.BackClickedCommand();
        }

        private void ProductImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens a separate full-size window using the current image URL and item name.
            var fullsizeImageControl = new WpfItemFullsizeImageControl(_viewModel.UrlImage, _viewModel.ItemName);
            fullsizeImageControl.Show();
        }

        private void UnitInfoButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The unit explanation is shown as a snackbar message rather than a dialog.
            Snackbar.MessageQueue.Enqueue(_viewModel.UnitBlockDescription);
        }

        private void MinusButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.DecreaseAmountClickedCommand();
        }

        private void PlusButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.IncreaseAmountClickedCommand();
        }

        private void HandlePreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.CancelButtonClickedCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ConfirmButtonClickedCommand();
        }

        private void ViewModelOnConfirmDialogRequest(ConfirmDialogRequestedArgs request)
        {
            // The scale-error question covers the form and is removed once answered. Any button
            // other than Positive is reported as Negative.
            var dialog = new ConfirmDialog(request, null);
            // Spanning every row definition lets one dialog element lie over the whole grid.
            Grid.SetRowSpan(dialog, HostGrid.RowDefinitions.Count);
            dialog.ConfirmDialogResulted += e =>
            {
                // The request's Tag goes back with the answer, so the view model can tell which
                // question was answered.
                _viewModel.ConfirmDialogResult(request.Tag, e.Button == DialogButton.Positive
                    ? ConfirmDialogButton.Positive
                    : ConfirmDialogButton.Negative);
                HostGrid.Children.Remove(dialog);
            };

            HostGrid.Children.Add(dialog);
        }

        private void OnSoftKeyboardOnChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Only switching it on attaches the keyboards: numbers below the form, text beside it.
            if (_viewModel.SoftKeyboardOn)
            {
                AmountEditText.AreaGrid = KeyboardGrid;
                // The chained assignment points all three numeric boxes at the same keyboard grid
                // as the amount box.
                UnitRatio.AreaGridNumeric = Price.AreaGridNumeric = TotalPrice.AreaGridNumeric = KeyboardGrid;
                UnitTitle.AreaGrid = TextKeyboardGrid;
            }
        }

        private static IObservable<TextChangedEventArgs> TextChangedOf(TextBox textBox)
        {
            // Subscribing adds a TextChanged handler and disposing the subscription removes it, so
            // the bind's lifetime controls the handler.
            return Observable.FromEventPattern<TextChangedEventHandler, TextChangedEventArgs>(
                                 h => textBox.TextChanged += h,
                                 h => textBox.TextChanged -= h)
                             .Select(pattern => pattern.EventArgs);
        }

        /// <summary>
        /// What the cashier types goes to the view model's commands; a value set by the view model
        /// is written to its box only when it differs, and the bind ignores the change it causes.
        /// </summary>
        private void SetupBinds()
        {
            // Every subscription and bind made by this builder is registered in _binds, and
            // Dispatcher.RunOnUiThread is handed to the builder for running the callbacks.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.ShowMessageRequested, ViewModelOnShowMessageRequested)
                .Subscribe(_viewModel.ConfirmDialogRequest, ViewModelOnConfirmDialogRequest)
                .Subscribe(_viewModel.AmountFocusRequested, () => AmountEditText.Focus())
                .ReadOnlyProperty(nameof(_viewModel.IsClosed), _ =>
                {
                    // Only a change to true raises WindowClosed; a change back to false does
                    // nothing.
                    if (_viewModel.IsClosed) WindowClosed?.Invoke(this, EventArgs.Empty);
                })
                .ReadOnlyProperty(nameof(_viewModel.UrlImage), _ => ProductImage.ImageUrl = _viewModel.UrlImage)
                .ReadOnlyProperty(nameof(_viewModel.ItemName), _ =>
                {
                    // The item name appears both as the page title and in the toolbar.
                    Title.Text = _viewModel.ItemName;
                    ToolBarTitle.Content = _viewModel.ItemName;
                })
                .ReadOnlyProperty(nameof(_viewModel.Article), _ => Article.Text = _viewModel.Article)
                .ReadOnlyProperty(nameof(_viewModel.UnitBlockTitle), _ => UnitBlockTitle.Text = _viewModel.UnitBlockTitle)
                .ReadOnlyProperty(nameof(_viewModel.AmountTitle), _ => AmountTitle.Text = _viewModel.AmountTitle)
                .ReadOnlyProperty(nameof(_viewModel.ScaleIconVisible), _ =>
                    ScaleIcon1.Visibility = ScaleIcon2.Visibility = _viewModel.ScaleIconVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.SoftKeyboardOn), OnSoftKeyboardOnChanged)
                .ReadOnlyProperty(nameof(_viewModel.PriceBlockVisible), _ =>
                    PriceGrid.Visibility = _viewModel.PriceBlockVisible ? Visibility.Visible : Visibility.Collapsed)
                .ReadOnlyProperty(nameof(_viewModel.CancelButtonText), _ => LeftButton.Content = _viewModel.CancelButtonText)
                .ReadOnlyProperty(nameof(_viewModel.ConfirmButtonText), _ => RightButton.Content = _viewModel.ConfirmButtonText)
                .ReadOnlyProperty(nameof(_viewModel.RightButtonBlocked), _ => RightButton.IsEnabled = !_viewModel.RightButtonBlocked)
                .TwoWay(nameof(_viewModel.Amount),
                        _ => { if (AmountEditText.Text != _viewModel.Amount) AmountEditText.Text = _viewModel.Amount; },
                        (TextChangedEventArgs _) =>
                        {
                            // An empty box counts as 0, which Confirm refuses with its own message.
                            ValuesConverter.TryParseAmount(AmountEditText.Text, out var amount);
                            // The parsed value goes to a command instead of a property, so the
                            // view model decides how Amount is formatted and written back.
                            _viewModel.AmountChangedCommand(amount);
                        },
                        TextChangedOf(AmountEditText))
                .TwoWay(nameof(_viewModel.UnitName),
                        _ => { if (UnitTitle.Text != _viewModel.UnitName) UnitTitle.Text = _viewModel.UnitName; },
                        (TextChangedEventArgs _) => _viewModel.UnitName = UnitTitle.Text,
                        TextChangedOf(UnitTitle))
                .TwoWay(nameof(_viewModel.UnitRatio),
                        _ => { if (UnitRatio.Text != _viewModel.UnitRatio) UnitRatio.Text = _viewModel.UnitRatio; },
                        (TextChangedEventArgs _) =>
                        {
                            // Stored in the view model's own format; an empty box leaves no ratio.
                            var parsed = ValuesConverter.TryParseAmount(UnitRatio.Text, out var ratio);
                            // Writing back to UnitRatio triggers the view-to-box side, which
                            // rewrites the box only when the formatted text differs from what was
                            // typed.
                            _viewModel.UnitRatio = parsed ? ValuesConverter.GetFormatCount(ratio, true) : string.Empty;
                            // The ratio command runs only for a parsed value, so clearing the box
                            // never sends a ratio.
                            if (parsed) _viewModel.UnitRatioChangedCommand(ratio);
                        },
                        TextChangedOf(UnitRatio))
                .TwoWay(nameof(_viewModel.Price),
                        _ => { if (Price.Text != _viewModel.Price) Price.Text = _viewModel.Price; },
                        (TextChangedEventArgs _) =>
                        {
                            // Unlike the ratio, the command is called even when parsing fails,
                            // with whatever value TryParsePrice leaves in price.
                            ValuesConverter.TryParsePrice(Price.Text, out var price);
                            _viewModel.PriceChangedCommand(price);
                        },
                        TextChangedOf(Price))
                .TwoWay(nameof(_viewModel.TotalPrice),
                        _ => { if (TotalPrice.Text != _viewModel.TotalPrice) TotalPrice.Text = _viewModel.TotalPrice; },
                        (TextChangedEventArgs _) =>
                        {
                            // Same as Price: the total price command runs on every text change,
                            // whether or not parsing succeeds.
                            ValuesConverter.TryParsePrice(TotalPrice.Text, out var totalPrice);
                            _viewModel.TotalPriceChangedCommand(totalPrice);
                        },
                        TextChangedOf(TotalPrice));
        }
    }
}
