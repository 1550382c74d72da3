// Stand-in for the Fiscal library's Shtrih BaudRate; each value is the speed itself.
namespace Fiscal.Shtrih.Data
{
    public enum BaudRate
    {
        B2400 = 2400,
        B4800 = 4800,
        B9600 = 9600,
        B19200 = 19200,
        B38400 = 38400,
        B57600 = 57600,
        B115200 = 115200,
    }
}
