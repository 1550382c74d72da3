/*
 * Runs the login and logout flows; logout targets a given account context.
 */
namespace Cydevel.Core.Features.Login
{
    public interface ILoginHelper
    {
        void Login(LoginMode.Login loginMode);

        void Logout(LoginMode.Logout logoutMode, AccountContext logoutFromAccountContext);
    }
}
