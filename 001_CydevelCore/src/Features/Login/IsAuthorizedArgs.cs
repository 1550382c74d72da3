/*
 * Pairs an authorization flag with the current account context it was computed from, as returned
 * by the account service's checks.
 */
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Login
{
    public struct IsAuthorizedArgs
    {
        public bool IsAuthorized { get; set; }
        public Maybe<AccountContext> AccountContext { get; set; }

        public IsAuthorizedArgs(bool isAuthorized, Maybe<AccountContext> accountContext)
        {
            IsAuthorized = isAuthorized;
            AccountContext = accountContext;
        }
    }
}
