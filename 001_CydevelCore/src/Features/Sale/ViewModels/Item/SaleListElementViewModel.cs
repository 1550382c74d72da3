/*
 * Turns one stored sale into the strings and item elements shown in a list row. Everything is
 * recomputed each time Sale is assigned. Clicked hands that sale back to the listener when the row
 * is tapped.
 */
using System;
using System.Linq;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Db = Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public sealed class SaleListElementViewModel : NotifyObject
    {
        private readonly ITimeConverter _timeConverter;
        private readonly IPriceList _priceList;
        /// <summary>
        /// When true, Date, Price, TransactionNumber and SendingError are never filled, and only
        /// the item elements are built.
        /// </summary>
        private readonly bool _notShowingDate;
        private readonly bool _noProductAlertVisible;
        private string _date;
        private string _price;
        private string _transactionNumber;
        private bool _isWarningImageVisible;
        private SaleItemElement[] _saleItems;
        private Db.Sale _sale;
        private string _sendingError;

        public SaleListElementViewModel(ITimeConverter timeConverter, IPriceList priceList, bool notShowingDate = false, bool noProductAlertVisible = false)
        {
            _notShowingDate = notShowingDate;
            _noProductAlertVisible = noProductAlertVisible;
            _timeConverter = timeConverter;
            _priceList = priceList;
        }

        public event EventHandler<Db.Sale> Clicked;

        public string Date
        {
            get => _date;
            set => Set(ref _date, value);
        }

        public string Price
        {
            get => _price;
            set => Set(ref _price, value);
        }

        public string TransactionNumber
        {
            get => _transactionNumber;
            set => Set(ref _transactionNumber, value);
        }

        public string SendingError
        {
            get { return _sendingError; }
            set { Set(ref _sendingError, value); }
        }

        public bool IsWarningImageVisible
        {
            get => _isWarningImageVisible;
            set => Set(ref _isWarningImageVisible, value);
        }

        public SaleItemElement[] SaleItems
        {
            get => _saleItems;
            set => Set(ref _saleItems, value);
        }

        /// <summary>
        /// Assigning Sale raises no change notice for Sale itself; the derived properties set below
        /// do.
        /// </summary>
        public Db.Sale Sale
        {
            get => _sale;
            set
            {
                _sale = value;

                if (!_notShowingDate)
                {
                    // Deferred sales show their defer time and others their sell time, both
                    // converted from UTC to local time.
                    Date = ValuesConverter.GetFormatDateTimeString(
                        _timeConverter.ToLocalTime(_sale.IsDeferred ? _sale.DeferTimeUtc : _sale.SellTimeUtc)
                    );
                    // Price shows the item count with the sum of the four payment parts. Example:
                    // cash 100 and cashless 50 give 150, with the tenant's currency symbol.
                    Price = ValuesConverter.GetItemsCountPriceString(_sale.GetItemsCount(),
                       _sale.CashPayment + _sale.CashlessPayment +
                       _sale.BonusPayment + _sale.OtherPayment,
                        _priceList.PartnerService.Tenant.GetCurrencySymbol());
                    // Sales without a number show an empty string rather than a bare number sign.
                    TransactionNumber = _sale.Number.HasValue ? CommonResources.common_number_symbol + _sale.Number.Value : string.Empty;
                    // A null or whitespace-only sending error is shown as an empty string.
                    SendingError = !string.IsNullOrWhiteSpace(_sale.SendingError) ? _sale.SendingError : string.Empty;
                }

                // Item elements are rebuilt on every assignment, even when the date and price
                // fields are hidden.
                SaleItems = _sale.Items.Select(x => new SaleItemElement(_priceList, x, _noProductAlertVisible)).ToArray(_sale.Items.Count);
            }
        }

        public void SetWarningImageVisibleCommand(bool visible)
        {
            IsWarningImageVisible = visible;
        }

        public void ClickedCommand()
        {
            Clicked?.Invoke(this, Sale);
        }
    }
}
