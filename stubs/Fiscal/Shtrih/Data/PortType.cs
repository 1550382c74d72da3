// Stand-in for the Fiscal library's Shtrih PortType (how a Shtrih register is connected).
namespace Fiscal.Shtrih.Data
{
    /// <summary>
    /// Each value equals its position, as the settings screen indexes by both.
    /// </summary>
    public enum PortType
    {
        Serial = 0,
        Bluetooth = 1,
        Socket = 2,
    }
}
