/*
 * Drivers numbered 1 to 5; the default value 0 names no driver.
 */
namespace Cydevel.Core.Database.ApplicationDatabase.Entities
{
    public enum PrinterDriver
    {
        Shtrih = 1,
        Multisoft = 2,
        Modulkassa = 3,
        Atol10 = 4,
        VikiPrint = 5,
    }
}
