/*
 * Turns one StatisticSale into the strings and item elements for a list row, recomputing them
 * whenever Sale is assigned. The tenant context supplies the currency symbol and is passed to each
 * item element. Clicked hands the sale back to the listener.
 */
using System;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Database.AccountDatabase.Entities.Logic;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public sealed class StatisticSaleListElementViewModel : NotifyObject
    {
        private readonly ITimeConverter _timeConverter;
        private string _date;
        private string _price;
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly bool _notShowingDate;
        private readonly bool _noProductAlertVisible;
        private string _transactionNumber;
        private bool _isWarningImageVisible;
        private StatisticSaleItemElement[] _saleItems;
        private StatisticSale _sale;

        /// <summary>
        /// The account and tenant contexts are required, and a null for either throws
        /// ArgumentNullException. The time converter is stored without a check.
        /// </summary>
        public StatisticSaleListElementViewModel(AccountContext accountContext, ITimeConverter timeConverter, TenantContext tenantContext, bool notShowingDate = false, bool noProductAlertVisible = false)
        {
            _accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
            _notShowingDate = notShowingDate;
            _noProductAlertVisible = noProductAlertVisible;
            _timeConverter = timeConverter;
            _tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }

        public event EventHandler<StatisticSale> Clicked;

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

        public bool IsWarningImageVisible
        {
            get => _isWarningImageVisible;
            set => Set(ref _isWarningImageVisible, value);
        }

        public StatisticSaleItemElement[] SaleItems
        {
            get => _saleItems;
            set => Set(ref _saleItems, value);
        }

        /// <summary>
        /// Assigning Sale raises no change notice for Sale itself; the derived properties set below
        /// do.
        /// </summary>
        public StatisticSale Sale
        {
            get => _sale;
            set
            {
                _sale = value;

                if (!_notShowingDate)
                {
                    // SoldOn is converted to local time before formatting. Unlike the stored-sale
                    // row, there is no separate deferred time to choose.
                    Date = ValuesConverter.GetFormatDateTimeString(
                        _timeConverter.ToLocalTime(_sale.SoldOn)
                    );
                    // The count here is the number of item entries in the array. The amount is the
                    // sum of the four payment parts, e.g. cash 200 and bonus 30 give 230.
                    Price = ValuesConverter.GetItemsCountPriceString(_sale.Items.Length,
                        _sale.PaymentCash + _sale.PaymentCashless + _sale.PaymentBonus + _sale.PaymentOther,
                        _tenantContext.Tenant.GetCurrencySymbol());
                    // Without a number the field becomes empty. No sending-error text is kept for
                    // statistic sales.
                    TransactionNumber = _sale.Number.HasValue ? CommonResources.common_number_symbol + _sale.Number.Value : string.Empty;
                }

                // Item elements are rebuilt on every assignment, whether or not the date and price
                // fields are shown.
                SaleItems = _sale.Items.Select(x => new StatisticSaleItemElement(x, _noProductAlertVisible, _tenantContext)).ToArray();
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
