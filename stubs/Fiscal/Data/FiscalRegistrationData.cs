// Stand-in for the Fiscal library's FiscalRegistrationData (what registering a register sends).
namespace Fiscal.Data
{
    public sealed class FiscalRegistrationData
    {
        public string Cashier { get; set; }
        public string Inn { get; set; }
        public string RegistrationNumber { get; set; }
        public TaxCode TaxSystem { get; set; }
        public OperatingMode OperatingMode { get; set; }
        public bool Gambling { get; set; }
        public bool Lottery { get; set; }
        public AgentTag Agent { get; set; }
        public CorrectionReason CorrectionReason { get; set; }
    }
}
