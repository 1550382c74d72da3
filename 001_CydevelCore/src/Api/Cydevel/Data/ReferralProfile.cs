namespace Cydevel.Core.Api.Cydevel.Data
{
    /// <summary>
    /// The client's personal data as the server returns it.
    /// </summary>
    public class ReferralProfile : ReferralProfilePut
    {
    }
}
