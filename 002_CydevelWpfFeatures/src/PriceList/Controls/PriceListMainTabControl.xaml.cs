/*
 * Main price list tab: a sealed PriceListBasicTabControl whose view model is resolved as
 * IPriceListAllTabViewModel from the account context's resolver, adding no bindings of its own.
 */
using System;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.Tenant;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public sealed class PriceListMainTabControl : PriceListBasicTabControl
    {
        public PriceListMainTabControl(
            AccountContext accountContext,
            TenantContext tenantContext)
            : base(accountContext, tenantContext, accountContext.Resolver.Resolve<IPriceListAllTabViewModel>())
        {
            if (accountContext == null)
            {
                throw new ArgumentNullException(nameof(accountContext));
            }
        }
    }
}
