namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// A component of a composite item of a sold receipt, as the statistics return it.
    /// </summary>
    public class StatisticItemComponent : SaleItemComponent
    {
        public string Title { get; set; }
    }
}
