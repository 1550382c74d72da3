/*
 * Sends a forgot-password request for an email and tenant.
 */
using System.Threading.Tasks;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Login
{
    public interface IForgotPasswordService
    {
        Task<Result> Send(string email, string tenant);
    }
}
