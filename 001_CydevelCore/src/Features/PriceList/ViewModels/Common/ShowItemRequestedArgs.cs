/*
 * Carries the read-only event data for showing a sale item: the product's server id, the account
 * context, the unit title and price, the base-to-unit ratio, an optional amount, and optional
 * components. All of these are set once, in the constructor.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class ShowItemRequestedArgs : EventArgs
    {

        public Guid ProductServerId { get; }
        public AccountContext AccountContext { get; }
        /// <summary>
        /// Null when the caller omits the components argument; no empty list is substituted.
        /// </summary>
        public List<SaleItemComponent> Components { get; }
        public string UnitTitle { get; }
        /// <summary>
        /// Nullable, and stored exactly as passed; no default price is filled in.
        /// </summary>
        public decimal? UnitPrice { get; }
        public decimal BaseToUnitRatio { get; }
        /// <summary>
        /// Nullable as well, and stored without a default amount.
        /// </summary>
        public decimal? Amount { get; }

        public ShowItemRequestedArgs(Guid productServerId, 
            string unitTitle, 
            decimal? unitPrice,
            decimal baseToUnitRatio,
            AccountContext accountContext, 
            decimal? amount, 
            List<SaleItemComponent> components = null)
        {
            ProductServerId = productServerId;
            AccountContext = accountContext;
            Amount = amount;
            UnitTitle = unitTitle;
            UnitPrice = unitPrice;
            BaseToUnitRatio = baseToUnitRatio;
            Components = components;
        }
    }
}
