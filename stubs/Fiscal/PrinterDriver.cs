// Stand-in for the Fiscal library's PrinterDriver (which driver talks to the register).
namespace Fiscal
{
    /// <summary>
    /// Atol = 0 and Shtrih..VikiPrint = 1..5 keep the numbers the stored settings use.
    /// </summary>
    public enum PrinterDriver
    {
        Atol = 0,
        Shtrih = 1,
        Multisoft = 2,
        Modulkassa = 3,
        Atol10 = 4,
        VikiPrint = 5,
        PilotNt = 6,
        Sigma = 7,
        KassaModulBzz = 8,
    }
}
