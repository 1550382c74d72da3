using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydevel.Core.Features.Sale
{
    /// <summary>
    /// Suggests the cash a customer is likely to hand over for the current sale: the amount due
    /// rounded up to the next multiple of 10, 50, 100, 500, 1000 and 5000, keeping the first three
    /// distinct amounts above the amount due. The amount due is the sale total less the part paid
    /// with bonuses. Nothing is suggested for an empty sale.
    /// </summary>
    internal sealed class CashAmountSuggestionsService : ICashAmountSuggestionsService, IDisposable
    {
        private static readonly decimal[] _roundingSteps = { 10M, 50M, 100M, 500M, 1000M, 5000M };

        private readonly ICurrentSaleService _currentSaleService;
        private readonly object _locker = new object();
        private Tuple<decimal?, decimal?, decimal?> _currentSuggestions = Tuple.Create<decimal?, decimal?, decimal?>(null, null, null);

        public CashAmountSuggestionsService(ICurrentSaleService currentSaleService)
        {
            _currentSaleService = currentSaleService ?? throw new ArgumentNullException(nameof(currentSaleService));
            _currentSaleService.SaleChanged += CurrentSaleServiceOnSaleChanged;
            Update(_currentSaleService.CurrentSale);
        }

        public Tuple<decimal?, decimal?, decimal?> CurrentSuggestions
        {
            get
            {
                lock (_locker)
                {
                    return _currentSuggestions;
                }
            }
        }

        public event EventHandler CurrentSuggestionsChanged;

        private static Tuple<decimal?, decimal?, decimal?> GetSuggestions(decimal amountDue)
        {
            if (amountDue <= 0)
            {
                return Tuple.Create<decimal?, decimal?, decimal?>(null, null, null);
            }

            var suggestions = new List<decimal>(3);
            foreach (var step in _roundingSteps)
            {
                var rounded = Math.Ceiling(amountDue / step) * step;
                if (rounded > amountDue && !suggestions.Contains(rounded))
                {
                    suggestions.Add(rounded);
                }

                if (suggestions.Count == 3)
                {
                    break;
                }
            }

            return Tuple.Create(
                suggestions.Count > 0 ? suggestions[0] : (decimal?)null,
                suggestions.Count > 1 ? suggestions[1] : (decimal?)null,
                suggestions.Count > 2 ? suggestions[2] : (decimal?)null);
        }

        private void CurrentSaleServiceOnSaleChanged(object sender, SaleChangedArgs e)
        {
            // Only the current sale is paid on the payment screen; changes to deferred sales are
            // ignored.
            var currentSale = _currentSaleService.CurrentSale;
            if (e.Sale.Id != currentSale.Id)
            {
                return;
            }

            Update(currentSale);
        }

        private void Update(Domain.Sale sale)
        {
            var amountDue = sale.Items.Count == 0 ? 0M : sale.Payment.Total - sale.Payment.Bonus;
            var suggestions = GetSuggestions(amountDue);

            lock (_locker)
            {
                if (Equals(_currentSuggestions, suggestions))
                {
                    return;
                }

                _currentSuggestions = suggestions;
            }

            CurrentSuggestionsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _currentSaleService.SaleChanged -= CurrentSaleServiceOnSaleChanged;
        }
    }
}
