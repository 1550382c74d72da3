/*
 * Backs a screen that adds one product line to a store document being edited, or edits or removes
 * an existing line. Init loads the product from the price list and the document from the store
 * document service, then fills the text fields from the existing line or from the product's
 * accounting unit. The commands keep Amount, Price and TotalPrice consistent as formatted strings,
 * which the private decimal properties parse back when needed. For weighted products with the
 * scale setting on, StartCommand polls the scale every two seconds and writes the weight into
 * Amount until the user edits the amount or the scale reports an error. StopCommand ends that
 * polling and the document-change subscription, and every closing path sets IsClosed. The expected
 * order of calls is Init, then StartCommand, then StopCommand.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.Services;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

using Scale1CConnector;

namespace Cydevel.Core.Features.StoreDocuments.ViewModels
{
    public sealed class StoreDocumentItemViewModel : NotifyObject
    {
        /// <summary>
        /// Holds the StoreDocumentChanged subscription made in StartCommand; StopCommand disposes
        /// it.
        /// </summary>
        private readonly Disposable _disposable = new Disposable();

        public ViewRequest<ToastRequestedArgs> ShowMessageRequested { get; } =
            new ViewRequest<ToastRequestedArgs>();

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } =
            new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest AmountFocusRequested { get; } = new ViewRequest();

        #region Variables

        private string _cancelButtonText;
        private string _confirmButtonText;
        private Mode _mode;
        private Guid _productServerId;
        private decimal _initAmountDecimal;

        private Product _item;
        private bool _isClosed;

        /// <summary>
        /// Drives scale polling; the constructor sets its interval to 2000 ms, and TimerOnElapsed
        /// is attached only while polling is wanted.
        /// </summary>
        private readonly Timer _timer;
        private readonly IPriceList _priceList;
        private readonly TenantContext _tenantContext;
        private readonly IUserService _userService;
        private readonly IScale1CService _scaleService;
        private readonly IStoreDocumentService _storeDocumentService;

        private bool _scaleIconVisible;
        /// <summary>
        /// Derived from Amount: true while the parsed amount is zero or less, for example for "0"
        /// or an empty field.
        /// </summary>
        private readonly ReactiveProperty<bool> _rightButtonBlocked;

        #endregion

        #region Properties

        public bool RightButtonBlocked => _rightButtonBlocked.Value;
        public string UnitBlockTitle => CommonResources.common_unit;
        public string UnitBlockDescription => CommonResources.common_unit_description;
        public string UnitNameTitle => CommonResources.common_unit_name.ToUpper();
        public string UnitRatioTitle => CommonResources.common_unit_ratio_title.ToUpper();
        public string AmountTitle => FromAndroidResources.amount_caps;
        public string PriceTitle => CommonResources.price.ToUpper() +
                                    ", " + _tenantContext.Tenant.GetCurrencySymbol();

        public string TotalPriceTitle => CommonResources.summ.ToUpper() +
                                         ", " + _tenantContext.Tenant.GetCurrencySymbol();

        public string UrlImage
        {
            get { return _productPictureUrl; }
            set { Set(ref _productPictureUrl, value); }
        }

        public string Article
        {
            get { return _article; }
            set { Set(ref _article, value); }
        }

        public string ItemName
        {
            get { return _itemName; }
            set { Set(ref _itemName, value); }
        }

        public string Amount
        {
            get { return _amount; }
            set { Set(ref _amount, value); }
        }

        public string Price
        {
            get { return _price; }
            set { Set(ref _price, value); }
        }

        public string TotalPrice
        {
            get { return _totalPrice; }
            set { Set(ref _totalPrice, value); }
        }

        public string UnitName
        {
            get { return _unitName; }
            set { Set(ref _unitName, value); }
        }

        public string UnitRatio
        {
            get { return _unitRatio; }
            set { Set(ref _unitRatio, value); }
        }

        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set { Set(ref _cancelButtonText, value); }
        }

        public string ConfirmButtonText
        {
            get { return _confirmButtonText; }
            set { Set(ref _confirmButtonText, value); }
        }

        public bool IsClosed
        {
            get { return _isClosed; }
            private set { Set(ref _isClosed, value); }
        }

        public bool PriceBlockVisible
        {
            get { return _priceBlockVisible; }
            private set { Set(ref _priceBlockVisible, value); }
        }

        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

        #endregion

        #region Private properties

        /// <summary>
        /// Parses the bound text with decimal.Parse, which uses the current culture, and treats
        /// null or whitespace as 0. Text that doesn't parse throws, so every writer of Amount
        /// stores formatted numbers.
        /// </summary>
        private decimal AmountDecimal
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Amount))
                {
                    return decimal.Parse(Amount);
                }

                return 0;
            }
        }

        private decimal PriceDecimal
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Price))
                {
                    return decimal.Parse(Price);
                }

                return 0;
            }
        }

        private decimal TotalPriceDecimal
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(TotalPrice))
                {
                    return decimal.Parse(TotalPrice);
                }

                return 0;
            }
        }

        private decimal UnitRatioDecimal
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(UnitRatio))
                {
                    return decimal.Parse(UnitRatio);
                }

                return 0;
            }
        }

        /// <summary>
        /// Divides the unit price by the unit ratio and rounds through the price format: a price of
        /// 120 with ratio 12 gives 10. A ratio of 0 would divide by zero, so
        /// ConfirmButtonClickedCommand rejects a ratio of zero or less before reading this.
        /// </summary>
        private decimal PricePerBaseUnitDecimal
        {
            get
            {
                return decimal.Parse(ValuesConverter.GetFormatPrice(PriceDecimal / UnitRatioDecimal, true));
            }
        }

        #endregion

        /// <summary>
        /// All dependencies except the price list are null-checked here.
        /// </summary>
        public StoreDocumentItemViewModel(IPriceList priceList,
            IUserService userService,
            IScale1CService scaleService,
            IStoreDocumentService storeDocumentService,
            TenantContext tenantContext)
        {
            _priceList = priceList;
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _scaleService = scaleService ?? throw new ArgumentNullException(nameof(scaleService));
            _storeDocumentService = storeDocumentService ?? throw new ArgumentNullException(nameof(storeDocumentService));
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));

            _timer = new Timer(2000);

            // The last argument names Amount as the property this value depends on.
            _rightButtonBlocked =
                CreateReactiveProperty(nameof(RightButtonBlocked)
                    , () => { return AmountDecimal <= 0; }, nameof(Amount));
        }

        public void Init(Mode mode,
            Guid storeDocumentId,
            Guid productServerId,
            decimal? amountDecimal,
            Guid? storeDocumentItemId)
        {
            _mode = mode;
            _productServerId = productServerId;
            // A missing amount defaults to 1 when editing and to 0 when adding; a given amount
            // such as 2.5 is used as is in both modes.
            _initAmountDecimal = mode == Mode.Editing ? amountDecimal ?? 1 : amountDecimal ?? 0;
            Amount = ValuesConverter.GetFormatCount(_initAmountDecimal, true);

            _item = _priceList.GetPriceListItemByServerId(productServerId);
            // The document is fetched before the product check, but nothing reads it on the
            // early-return path.
            _storeDocument = _storeDocumentService.GetEditingStoreDocument(storeDocumentId);

            // An unknown product ends initialisation at once with a toast and a closed screen,
            // leaving the other fields unset.
            if (_item == null)
            {
                ShowMessageRequested?.OnNext(new ToastRequestedArgs(FromAndroidResources.item_not_found));
                IsClosed = true;
                return;
            }

            // With a line id, unit, ratio, price and total come from that line. If no line in the
            // document has that id, these fields stay null and UnitRatioDecimal reads 0.
            if (storeDocumentItemId != null)
            {
                _storeDocumentItem = _storeDocument.ItemsList
                    .FirstOrDefault(t => t.Id == storeDocumentItemId);

                if (_storeDocumentItem != null)
                {
                    UnitName = _storeDocumentItem.UnitTitle;
                    UnitRatio = ValuesConverter.GetFormatCount(_storeDocumentItem.BaseToUnitRatio, true);
                    Price = ValuesConverter.GetFormatPrice(_storeDocumentItem.PricePerUnit, true);
                    TotalPrice = ValuesConverter.GetFormatPrice(_storeDocumentItem.Total, true);
                }
            }
            else
            {
                // A new line starts with the product's accounting unit and a zero price and total.
                UnitName = _item.AccountingUnit.Title;
                UnitRatio = ValuesConverter.GetFormatCount(_item.AccountingUnit.BaseToUnitRatio, true);
                Price = ValuesConverter.GetFormatPrice(0, true);
                TotalPrice = ValuesConverter.GetFormatPrice(0, true);
            }

            Article = _item.Article;

            // In editing mode the left button deletes the line (see CancelButtonClickedCommand)
            // rather than just closing.
            CancelButtonText = _mode == Mode.Adding
                ? CommonResources.common_cancel.ToUpper()
                : CommonResources.common_delete.ToUpper();
            ConfirmButtonText = _mode == Mode.Adding
                ? CommonResources.common_ADD_CAPS
                : CommonResources.itemfragment_edit_button;

            ItemName = _item.Title;
            UrlImage = _item.PictureUrlWithBigSize();

            // Prices are shown only for placement documents.
            PriceBlockVisible = _storeDocument.Type == StoreDocumentType.Placement;
        }

        /// <summary>
        /// A ratio of 1 leaves the amount alone. Any other ratio drops the fractional part, e.g.
        /// 2.75 becomes 2, matching AmountFilter, which rejects a decimal separator when the ratio
        /// isn't 1.
        /// </summary>
        public void UnitRatioChangedCommand(decimal unitRatio)
        {
            if (unitRatio == 1)
            {
                return;
            }

            AmountChangedCommand(Math.Truncate(AmountDecimal));
        }

        /// <summary>
        /// Stops scale polling first, so even an amount rejected by the 0 to 1,000,000 range check
        /// ends polling; on success it stores the formatted amount and recomputes the total.
        /// </summary>
        public void AmountChangedCommand(decimal amount)
        {
            AmountChangedByUserCommand();

            if (!ValidateAmountTextField(string.Empty, ValuesConverter.GetFormatCount(amount, false)))
            {
                return;
            }

            Amount = ValuesConverter.GetFormatCount(amount, true);

            RefreshTotalPriceWithAmount(amount);
        }

        /// <summary>
        /// Keyboard input filter: the one-argument validator checks the text the field would hold
        /// after the keystroke.
        /// </summary>
        public FilterFieldData AmountFilter(FilterFieldData filterFieldData)
        {
            return filterFieldData.AmountInputFilter()
                .ValidateInputFilter((now, will) => ValidateAmountTextField(will));
        }

        /// <summary>
        /// Besides the 0 to 1,000,000 range, rejects any text with the current culture's decimal
        /// separator when the unit ratio isn't 1, so only whole counts can be typed for such units.
        /// </summary>
        private bool ValidateAmountTextField(string amountText)
        {
            if (UnitRatioDecimal != 1 && amountText.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
            {
                return false;
            }

            var parsed = string.IsNullOrEmpty(amountText) ? 0 : decimal.Parse(amountText);

            return parsed >= 0 && parsed <= 1000000;
        }

        /// <summary>
        /// Total is amount times unit price, e.g. 3 at 12.50 gives 37.50; with no positive price it
        /// is 0. A result outside the price range leaves TotalPrice unchanged.
        /// </summary>
        private void RefreshTotalPriceWithAmount(decimal amount)
        {
            var totalPriceFormated = PriceDecimal > 0
                ? ValuesConverter.GetFormatPrice(amount * PriceDecimal, true)
                : ValuesConverter.GetFormatPrice(0, true);

            if (ValidatePriceTextField(TotalPrice, totalPriceFormated))
            {
                TotalPrice = totalPriceFormated;
            }
        }

        /// <summary>
        /// The price is stored even when the resulting total is out of range; in that case only the
        /// total keeps its old value.
        /// </summary>
        public void PriceChangedCommand(decimal price)
        {
            Price = ValuesConverter.GetFormatPrice(price, true);

            var totalPriceFormated = price > 0
                ? ValuesConverter.GetFormatPrice(AmountDecimal * price, true)
                : ValuesConverter.GetFormatPrice(0, true);

            if (ValidatePriceTextField(TotalPrice, totalPriceFormated))
            {
                TotalPrice = totalPriceFormated;
            }
        }

        public void TotalPriceChangedCommand(decimal totalPrice)
        {
            TotalPrice = ValuesConverter.GetFormatPrice(totalPrice, true);

            // Derives the unit price back from the total: 30 over an amount of 4 gives 7.50. With
            // a zero amount the whole total becomes the price, and a non-positive total gives 0.
            var priceFormated = totalPrice > 0
                ? ValuesConverter.GetFormatPrice(AmountDecimal > 0 ? totalPrice / AmountDecimal : totalPrice, true)
                : ValuesConverter.GetFormatPrice(0, true);

            if (ValidatePriceTextField(Price, priceFormated))
            {
                Price = priceFormated;
            }
        }

        /// <summary>
        /// Reads the scale once straight away so the amount updates before the first two-second
        /// tick.
        /// </summary>
        public void StartCommand()
        {
            if (_userService.ApplicationSettings.ScaleOn && _item.IsWeighted)
            {
                GetWeightFromScale();

                _timer.Elapsed += TimerOnElapsed;

                if (!_timer.Enabled)
                {
                    _timer.Start();
                }
            }

            // Keeps _storeDocument in step with local changes to the same document, so later add,
            // replace or remove calls get the current instance; other documents and non-local
            // changes are ignored.
            _storeDocumentService.StoreDocumentChanged
                .Subscribe(e =>
                {
                    if (e.DocumentId != _storeDocument.Id || !(e is StoreDocumentChangedArgs.LocalDocumentChanged localChange))
                    {
                        return;
                    }

                    _storeDocument = localChange.Document;
                })
                .AttachTo(_disposable);

            // Asks the view to focus the amount field once setup is done.
            AmountFocusRequested.OnNext();
        }

        public void StopCommand()
        {
            // Mirrors the StartCommand condition, so the timer is stopped only where it was
            // started.
            if (_userService.ApplicationSettings.ScaleOn && _item.IsWeighted)
            {
                _timer.Elapsed -= TimerOnElapsed;
                if (_timer.Enabled)
                {
                    _timer.Stop();
                }
            }

            // Ends the document-change subscription started in StartCommand.
            _disposable.Dispose();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so each scale read starts
        /// off the UI thread.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            GetWeightFromScale();
        }

        public bool ScaleIconVisible
        {
            get { return _scaleIconVisible; }
            // Raises a change notification only when the value actually changes.
            private set
            {
                if (_scaleIconVisible == value)
                {
                    return;
                }

                _scaleIconVisible = value;
                OnPropertyChanged(nameof(ScaleIconVisible));
            }
        }

        /// <summary>
        /// The scale is read inside a background task; because of ConfigureAwait(false) the rest of
        /// the method also runs on a pool thread.
        /// </summary>
        private async void GetWeightFromScale()
        {
            double weight = 0;

            await Task.Factory
                .StartNew(() => weight = _scaleService.Weight)
                .ConfigureAwait(false);

            if (weight < 0)
            {
                // A reading of -9 is ignored, and polling continues with the next tick.
                if (weight == -9)
                {
                    return;
                }

                // Any other negative reading ends polling. The dialog is raised only if the timer
                // was still running, so repeated failing reads show it once.
                ScaleIconVisible = false;

                _timer.Elapsed -= TimerOnElapsed;

                if (_timer.Enabled)
                {
                    _timer.Stop();
                    ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_errorGettingScaleTag,
                        CommonResources.error_getting_data_from_scale,
                        null,
                        CommonResources.common_disable,
                        CommonResources.common_cancel,
                        true));
                }

                return;
            }

            // Compares the current amount with the reading: if they match, the icon is hidden;
            // otherwise, while polling is active, the reading becomes the amount and the icon
            // marks it as coming from the scale.
            if (decimal.Parse(Amount) == Convert.ToDecimal(weight))
            {
                ScaleIconVisible = false;
            }
            else
            {
                if (_timer.Enabled)
                {
                    Amount = ValuesConverter.GetFormatCount(Convert.ToDecimal(weight), true);
                    ScaleIconVisible = true;
                }
            }
        }

        /// <summary>
        /// Tag that links the scale error dialog to ConfirmDialogResult.
        /// </summary>
        private const string _errorGettingScaleTag = "_errorGettingScaleTag";

        public void ConfirmDialogResult(string tag, ConfirmDialogButton button)
        {
            // Only the confirming (disable) button of the scale error dialog turns the scale off in
            // the settings.
            if (tag == _errorGettingScaleTag && button == ConfirmDialogButton.Positive)
            {
                _userService.SetScaleOn(false);
            }
        }

        /// <summary>
        /// Any manual change to the amount stops polling so the scale can't overwrite what the user
        /// entered. Removing a handler that isn't attached has no effect, so repeated calls are
        /// harmless.
        /// </summary>
        public void AmountChangedByUserCommand()
        {
            ScaleIconVisible = false;

            _timer.Elapsed -= TimerOnElapsed;

            if (_timer.Enabled)
            {
                _timer.Stop();
            }
        }

        /// <summary>
        /// Adds one to the amount unless the result would exceed 1,000,000, and recomputes the
        /// total.
        /// </summary>
        public void IncreaseAmountClickedCommand()
        {
            AmountChangedByUserCommand();

            var amount = AmountDecimal;

            if (!ValidateAmountTextField(string.Empty, ValuesConverter.GetFormatCount(amount + 1, false)))
            {
                return;
            }

            Amount = ValuesConverter.GetFormatCount(amount + 1, true);

            RefreshTotalPriceWithAmount(amount + 1);
        }

        public void DecreaseAmountClickedCommand()
        {
            AmountChangedByUserCommand();

            var amount = AmountDecimal;

            // Amounts below 1 are left alone, so the amount never goes negative; e.g. 0.4 stays
            // 0.4, while 1.5 becomes 0.5.
            if (amount < 1)
            {
                return;
            }

            Amount = ValuesConverter.GetFormatCount(amount - 1, true);

            RefreshTotalPriceWithAmount(amount - 1);
        }

        /// <summary>
        /// Accepts empty text as 0 and any value from 0 to 1,000,000 inclusive; the current text is
        /// not consulted.
        /// </summary>
        public bool ValidateAmountTextField(string now, string willBe)
        {
            decimal parsed = string.IsNullOrEmpty(willBe) ? 0 : decimal.Parse(willBe);

            const decimal max = 1000000;

            return parsed >= 0 && parsed <= max;
        }

        /// <summary>
        /// Same inclusive 0 to 1,000,000 range as the amount check, applied to prices and totals.
        /// </summary>
        public bool ValidatePriceTextField(string now, string willBe)
        {
            decimal parsed = string.IsNullOrEmpty(willBe) ? 0 : decimal.Parse(willBe);

            const decimal max = 1000000;

            return parsed >= 0 && parsed <= max;
        }

        /// <summary>
        /// Closes without saving any change to the document.
        /// </summary>
        public void BackClickedCommand()
        {
            IsClosed = true;
        }

        /// <summary>
        /// In editing mode the existing line is removed from the document before closing; in adding
        /// mode this only closes.
        /// </summary>
        public void CancelButtonClickedCommand()
        {
            if (_mode == Mode.Editing && _storeDocumentItem != null)
            {
                _storeDocumentService.RemoveItemFromEditingStoreDocument(_storeDocument, _storeDocumentItem.Id);
            }

            IsClosed = true;
        }

        public void ConfirmButtonClickedCommand()
        {
            // Only an amount of exactly 0 is caught here; RightButtonBlocked covers amounts of
            // zero or less.
            if (AmountDecimal == 0)
            {
                ShowMessageRequested?.OnNext(new ToastRequestedArgs(CommonResources.error_zero_amount));

                return;
            }

            if (string.IsNullOrWhiteSpace(UnitName))
            {
                ShowMessageRequested?.OnNext(new ToastRequestedArgs(CommonResources.error_empty_unit_name));

                return;
            }

            if (UnitRatioDecimal <= 0)
            {
                ShowMessageRequested?.OnNext(new ToastRequestedArgs(CommonResources.error_empty_unit_ratio));

                return;
            }

            // Editing keeps the line's id so the service can replace that line; adding gets a
            // fresh id. Total is recomputed from the unit price times the amount rather than taken
            // from the TotalPrice field, so 3 at 12.50 is stored as 37.50 even if the field was
            // typed differently.
            var storeDocumentItem = new StoreDocumentItem
            {
                Amount = AmountDecimal,
                BaseToUnitRatio = UnitRatioDecimal,
                Id = _storeDocumentItem?.Id ?? Guid.NewGuid(),
                PricePerBaseUnit = PricePerBaseUnitDecimal,
                PricePerUnit = PriceDecimal,
                ProductId = _productServerId,
                StoreDocumentId = _storeDocument.Id,
                Total = string.IsNullOrWhiteSpace(ValuesConverter.GetFormatPrice(PriceDecimal * AmountDecimal, false))
                    ? 0
                    : decimal.Parse(ValuesConverter.GetFormatPrice(PriceDecimal * AmountDecimal, false)),
                UnitTitle = UnitName,
                PriceList = _priceList
            };

            // The mode decides whether the service replaces the existing line or appends a new
            // one.
            if (_mode == Mode.Editing)
            {
                _storeDocumentService.ReplaceItemInEditingStoreDocument(_storeDocument, storeDocumentItem);
            }
            else
            {
                _storeDocumentService.AddItemToEditingStoreDocument(_storeDocument, storeDocumentItem);
            }

            IsClosed = true;
        }

        /// <summary>
        /// A scan of one of this product's own barcodes counts as pressing the plus button; any
        /// other barcode is ignored.
        /// </summary>
        public void BarcodeScanned(string barCode)
        {
            if (_item.Barcodes.Select(t => t.Value).Contains(barCode))
            {
                IncreaseAmountClickedCommand();
            }
        }

        private string _price;
        private string _totalPrice;
        private string _unitName;
        private string _unitRatio;
        private string _amount;
        private string _itemName;
        private string _article;
        private string _productPictureUrl;
        private StoreDocument _storeDocument;
        private StoreDocumentItem _storeDocumentItem;
        private bool _priceBlockVisible;

        /// <summary>
        /// Picks how Init defaults the amount, what the left and right buttons say, whether cancel
        /// deletes the line, and whether confirm adds or replaces it.
        /// </summary>
        public enum Mode
        {
            Adding, Editing
        }
    }
}
