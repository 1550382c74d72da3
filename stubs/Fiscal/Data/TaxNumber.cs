// Stand-in for the Fiscal library's TaxNumber (the register's VAT rate slot).
namespace Fiscal.Data
{
    /// <summary>
    /// Seven slots, numbered 0 to 6 as they are stored in the settings.
    /// </summary>
    public enum TaxNumber
    {
        TaxNumberByDepartment = 0,
        TaxNumber1 = 1,
        TaxNumber2 = 2,
        TaxNumber3 = 3,
        TaxNumber4 = 4,
        TaxNumber5 = 5,
        TaxNumber6 = 6,
    }
}
