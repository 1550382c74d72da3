/*
 * Forwards a password reset request for an email and tenant to the application network manager and
 * returns its Result as it comes back.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Helpers;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Login
{
    class ForgotPasswordService : IForgotPasswordService
    {
        private readonly IApplicationNetworkManager _applicationNetworkManager;

        public ForgotPasswordService(IApplicationNetworkManager applicationNetworkManager)
        {
            _applicationNetworkManager = applicationNetworkManager;
        }


        public async Task<Result> Send(string email, string tenant)
        {
            return await _applicationNetworkManager.ResetPassword(email, tenant);
        }
    }
}
