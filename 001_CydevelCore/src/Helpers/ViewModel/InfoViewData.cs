using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Tenant;

namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Texts of the small info bar: a count and, optionally, a sum.
    /// </summary>
    public sealed class InfoViewData
    {
        public InfoViewData(string count, string sum = null)
        {
            Count = count;
            Sum = sum;
        }

        public string Count { get; }
        public string Sum { get; }

        /// <summary>
        /// The number of lines of the sale and its total with the tenant's currency.
        /// </summary>
        public static InfoViewData FromSale(Features.Sale.Domain.Sale sale, TenantContext tenantContext)
        {
            return new InfoViewData(ValuesConverter.GetFormatCount(sale.Items.Count),
                                    ValuesConverter.GetFormatPriceWithCurrency(sale.Payment.Total, tenantContext.Tenant.GetCurrencySymbol()));
        }
    }
}
