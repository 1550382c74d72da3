/*
 * Declares the login-side remote calls: EvotorLogin, Login and UpdateToken each yield a Token in a
 * DataPackage keyed by DataPackageCode, ResetPassword returns only a code, and GetTenantModel
 * returns a TenantModel; implementations also expose ApiKeyBase64 and a header name.
 */
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Api.Cydevel.Rest
{
    /*
     * Интерфейс удаленного вызова
     */
    public interface IApplicationRestApi
    {
        string ApiKeyBase64 { get; }
        string AuthorizationHeaderName { get; }

        Task<DataPackage<DataPackageCode, Token>> EvotorLogin(string evotorUserUuid);
        Task<DataPackage<DataPackageCode, Token>> Login(string tenant, string username, string password);
        Task<DataPackage<DataPackageCode, Token>> UpdateToken(string tenant, Token token);
        Task<DataPackage<DataPackageCode>> ResetPassword(string tenant, string email);
        Task<DataPackage<DataPackageCode, TenantModel>> GetTenantModel(string tenant);
    }
}
