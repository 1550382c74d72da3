/*
 * Gives the instance of service T for a given account context, and for the current context as a
 * Maybe and as a reactive property.
 */
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.Login
{
    public interface IAccountContextService<T> where T : class
    {
        T GetService(AccountContext accountContext);

        Maybe<T> GetCurrentService();

        ReactiveProperty<Maybe<T>> CurrentService { get; }
    }
}
