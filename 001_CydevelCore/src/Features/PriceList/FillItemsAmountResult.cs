namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Stock of one product at one outlet, in the product's accounting unit, and the same amount
    /// written with the unit for display.
    /// </summary>
    public sealed class FillItemsAmountResult
    {
        public FillItemsAmountResult(decimal amount, string amountWithUnit)
        {
            Amount = amount;
            AmountWithUnit = amountWithUnit;
        }

        public decimal Amount { get; }

        public string AmountWithUnit { get; }
    }
}
