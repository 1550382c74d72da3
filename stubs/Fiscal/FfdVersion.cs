// Stand-in for the Fiscal library's FfdVersion (fiscal data format version).
namespace Fiscal
{
    public enum FfdVersion
    {
        Auto,
        Ffd_1_00,
        Ffd_1_05,
    }
}
