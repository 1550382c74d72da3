/*
 * Drives the screen for one stocktake product. Init must run first: it looks the product up in
 * IPriceList by server id, sets the starting amount and resets the flags, and every other member
 * reads the _mode and _product it leaves. Amount is held as text and parsed with ValuesConverter
 * at each use, so the button state, confirming and the plus and minus steps all read the same
 * field. Confirming, cancelling, removing and going back each end by setting IsClosed. Results go
 * to IStocktakeService as add, update or remove calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Stocktake
{
    /// <summary>
    /// One product of the stocktake: its card and the counted amount. In Add mode the amount is
    /// added to what was counted before; in Edit mode it replaces it, and zero removes the product.
    /// </summary>
    public sealed class StocktakeItemInfoViewModel : NotifyObject
    {
        public enum Mode
        {
            Add,
            Edit
        }

        /// <summary>
        /// Tag that ConfirmDialogResult checks to recognise the remove dialog.
        /// </summary>
        private const string _removeItemDialogTag = "_removeItemDialogTag";

        private readonly IStocktakeService _stocktakeService;
        private readonly IPriceList _priceList;
        private readonly IApplicationSettingsService _applicationSettingsService;
        private Mode _mode;
        private Product _product;
        /// <summary>
        /// Amount passed to Init; StopCommand restores it and confirming compares against it to
        /// detect an unchanged edit.
        /// </summary>
        private decimal _initialAmount;
        private string _amount;
        /// <summary>
        /// Set by confirm, cancel in Add mode, back and removal; StopCommand reads it to decide
        /// whether to reset the field.
        /// </summary>
        private bool _isClosed;
        /// <summary>
        /// Set by typing or by the plus and minus buttons; in Edit mode it forces an update even
        /// when the amount ends equal to the initial one, e.g. 2, then +1, then -1.
        /// </summary>
        private bool _amountChangedByUser;

        public StocktakeItemInfoViewModel(IStocktakeService stocktakeService, IPriceList priceList, IApplicationSettingsService applicationSettingsService)
        {
            _stocktakeService = stocktakeService ?? throw new ArgumentNullException(nameof(stocktakeService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
        }

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();

        public ViewRequest<ToastRequestedArgs> ShowMessageRequested { get; } = new ViewRequest<ToastRequestedArgs>();

        public ViewRequest AmountFocusRequested { get; } = new ViewRequest();

        public ViewRequest<List<SaleItemComponent>> CompositeItemsScreenRequest { get; } = new ViewRequest<List<SaleItemComponent>>();

        public bool SoftKeyboardOn => _applicationSettingsService.ApplicationSettings.SoftKeyboardOn;

        /// <summary>
        /// In Edit mode the left button removes the product, so it is labelled as delete.
        /// </summary>
        public string CancelButtonText => _mode == Mode.Edit ? CommonResources.common_delete : CommonResources.common_cancel;

        public string ConfirmButtonText => _mode == Mode.Edit ? CommonResources.common_apply : CommonResources.common_ADD_CAPS;

        public string AmountLabel => _product == null ? CommonResources.common_amount : $"{CommonResources.common_amount}, {_product.AccountingUnit.Title}";

        public string Article => _product?.Article;

        public string ItemName => _product?.Title;

        public string UrlImage => _product?.PictureURL;

        public bool ScaleIconVisible => _product?.IsWeighted ?? false;

        public bool CompositeMarkerVisibility => _product?.IsComposite ?? false;

        /// <summary>
        /// Only the first barcode is shown; a null or empty list gives null, and BarcodeVisible
        /// then hides it.
        /// </summary>
        public string ProductBarcode => _product?.Barcodes?.FirstOrDefault()?.Value;

        public bool BarcodeVisible => !string.IsNullOrEmpty(ProductBarcode);

        public bool IsClosed
        {
            get => _isClosed;
            private set => Set(ref _isClosed, value);
        }

        /// <summary>
        /// The amount as typed, in the edit form of the current culture.
        /// </summary>
        public string Amount
        {
            get => _amount;
            set
            {
                // RightButtonBlocked depends on Amount, so its change is raised together with it
                // when Set reports an update.
                if (Set(ref _amount, value))
                    OnPropertyChanged(nameof(RightButtonBlocked));
            }
        }

        /// <summary>
        /// Confirming needs an amount that parses; adding also needs it above zero.
        /// </summary>
        public bool RightButtonBlocked
            => !ValuesConverter.TryParseAmount(Amount, out var amount) || (_mode == Mode.Add && amount <= decimal.Zero);

        public void Init(Mode mode, Guid itemServerId, decimal? amount)
        {
            _mode = mode;
            // An unknown id throws here, after _mode has already been set.
            _product = _priceList.GetPriceListItemByServerId(itemServerId)
                       ?? throw new ArgumentException("No product with this id in the price list", nameof(itemServerId));
            // Without an amount, Add starts at 1 and Edit at 0; e.g. Init(Add, id, null) shows 1.
            _initialAmount = amount ?? (mode == Mode.Add ? decimal.One : decimal.Zero);
            _amountChangedByUser = false;
            Amount = ValuesConverter.GetFormatCount(_initialAmount, true);
            IsClosed = false;
            // An empty property name tells bindings that every property may have changed, which
            // covers the labels that depend on _mode and _product.
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The view is asked to focus the amount field each time the screen starts.
        /// </summary>
        public void StartCommand() => AmountFocusRequested.OnNext();

        /// <summary>
        /// A screen closed without confirming keeps nothing typed.
        /// </summary>
        public void StopCommand()
        {
            // After confirm, cancel or back the text is left alone; otherwise it goes back to the
            // amount Init received.
            if (!IsClosed)
                Amount = ValuesConverter.GetFormatCount(_initialAmount, true);
        }

        public void AmountChangedByUserCommand() => _amountChangedByUser = true;

        /// <summary>
        /// Accepts the field's text as it will be (the second argument) when it reads as an amount.
        /// </summary>
        public bool ValidateAmountTextField(string currentText, string input)
            => ValuesConverter.TryParseAmount(input ?? string.Empty, out _);

        public void IncreaseAmountClickedCommand() => ChangeAmount(decimal.One);

        public void DecreaseAmountClickedCommand() => ChangeAmount(-decimal.One);

        public void CompositeButtonClickedCommand()
        {
            // A product with no component list ignores the click.
            if (_product?.Components == null)
                return;

            // A component's unit may be null; then UnitTitle is null and BaseToUnitRatio is 1.
            CompositeItemsScreenRequest.OnNext(_product.Components
                .Select(t => new SaleItemComponent
                {
                    ProductId = t.ProductId,
                    Amount = t.Amount,
                    UnitTitle = t.Unit?.Title,
                    BaseToUnitRatio = t.Unit?.BaseToUnitRatio ?? decimal.One,
                    SlotNumber = t.SlotNumber
                })
                .ToList());
        }

        /// <summary>
        /// Cancels an addition; for a counted product, asks whether to remove it from the count.
        /// </summary>
        public void CancelButtonClickedCommand()
        {
            // Nothing has been stored yet in Add mode, so cancelling only closes the screen.
            if (_mode == Mode.Add)
            {
                IsClosed = true;
                return;
            }

            // The answer comes back through ConfirmDialogResult with this tag.
            ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(_removeItemDialogTag, CommonResources.common_delete + "?",
                ItemName, CommonResources.common_yes_yes, CommonResources.common_no_no));
        }

        public void ConfirmButtonClickedCommand()
        {
            // The second parse supplies the value; e.g. in Add mode, 0 or text that does not parse
            // makes this do nothing.
            if (RightButtonBlocked || !ValuesConverter.TryParseAmount(Amount, out var amount))
                return;

            if (_mode == Mode.Add)
            {
                // The typed amount goes to AddStocktakeItem as a new addition, not as a total.
                _stocktakeService.AddStocktakeItem(_product.Id, amount);
                ShowMessageRequested.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_item_added));
            }
            else if (amount == decimal.Zero)
            {
                // In Edit mode, confirming 0 removes the product at once, without the dialog that
                // the cancel button shows.
                RemoveItem();
                return;
            }
            else if (_amountChangedByUser || amount != _initialAmount)
            {
                // Example: with an initial 3, confirming 3 without touching the field or buttons
                // skips the call but still closes; any typing, or a change to 5, sends the update.
                _stocktakeService.UpdateStocktakeItem(_product.Id, amount);
                ShowMessageRequested.OnNext(new ToastRequestedArgs(StocktakeResources.stocktaking_item_edited));
            }

            IsClosed = true;
        }

        public void BackClickedCommand() => IsClosed = true;

        public void ConfirmDialogResult(string tag, ConfirmDialogButton button)
        {
            if (tag == _removeItemDialogTag && button == ConfirmDialogButton.Positive)
                RemoveItem();
        }

        private void RemoveItem()
        {
            // Removes the whole amount now recorded for the product; if the product is not in the
            // current list, nothing is sent, but the screen still closes.
            var item = _stocktakeService.CurrentStocktakeItems.FirstOrDefault(t => t.ProductId == _product.Id);
            if (item != null)
                _stocktakeService.RemoveStocktakeItem(_product.Id, item.Amount);
            IsClosed = true;
        }

        /// <summary>
        /// The plus and minus buttons step by one; the amount never goes below zero.
        /// </summary>
        private void ChangeAmount(decimal delta)
        {
            ValuesConverter.TryParseAmount(Amount, out var amount);
            _amountChangedByUser = true;
            // Example: 0.5 minus 1 is clamped to 0, and 2 plus 1 gives 3.
            Amount = ValuesConverter.GetFormatCount(Math.Max(decimal.Zero, amount + delta), true);
        }
    }
}
