using System;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Api
{
    /// <summary>
    /// Server calls made before an account is signed in (tenant, sign-in, password reset) and the
    /// device's connection state, shared by all accounts.
    /// </summary>
    public interface IApplicationNetworkManager
    {
        /// <summary>
        /// Raised when the device gains or loses its network.
        /// </summary>
        event EventHandler<NetworkConnectionStatusChangedArgs> NetworkConnectionStatusChanged;

        Task<bool> IsConnected();

        Task<Result<TenantModel>> GetTenantModel(string tenant);

        /// <summary>
        /// A refused sign-in whose answer names the reason (ErrorDescription) comes back as a
        /// success carrying that token, so the caller can tell the reason.
        /// </summary>
        Task<Result<Token>> Login(string tenant, string login, string password);

        Task<Result> ResetPassword(string email, string tenant);
    }
}
