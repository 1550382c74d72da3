namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The shop account (tenant) as the server describes it: its currency and whether the loyalty
    /// programme is on.
    /// </summary>
    public class TenantModel
    {
        public string Name { get; set; }

        /// <summary>
        /// ISO currency code, such as "RUB"; null when the server sets none.
        /// </summary>
        public string Currency { get; set; }

        public bool UseReferral { get; set; }

        public TenantState State { get; set; }
    }
}
