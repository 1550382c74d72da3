namespace Cydevel.Core.Features.PriceList
{
    /// <summary>
    /// Width the price list area takes on screen. Medium and Wide share their values with the
    /// stored setting's Medium and Large, so the setting converts by a cast; Full is used wherever
    /// the sale panel is not shown beside the price list.
    /// </summary>
    public enum TabletModePriceListAreaWidth
    {
        Medium = 0,
        Wide = 1,
        Full = 2
    }
}
