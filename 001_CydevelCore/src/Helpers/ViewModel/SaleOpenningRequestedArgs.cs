/*
 * Event arguments carrying a sale and the account context to open it with; the constructor throws
 * ArgumentNullException if either is null, and both properties are get-only.
 */
using System;

using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.Domain;

namespace Cydevel.Core.Helpers.ViewModel
{
    public sealed class SaleOpenningRequestedArgs : EventArgs
    {
        public IReadOnlySale Sale { get; }

        public AccountContext AccountContext { get; }

        public SaleOpenningRequestedArgs(
            IReadOnlySale sale,
            AccountContext accountContext)
        {
            if (sale == null)
            {
                throw new ArgumentNullException(nameof(sale));
            }

            if (accountContext == null)
            {
                throw new ArgumentNullException(nameof(accountContext));
            }

            Sale = sale;
            AccountContext = accountContext;
        }
    }
}
