/*
 * Store tab of the price list. It builds a PriceListBasicTabControl on a view model resolved as
 * IPriceListStoreTabViewModel and binds the view model's optional HelpText to the visibility and
 * text of a help panel.
 */
using System;
using System.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.Tenant;
using static Cydevel.Core.Helpers.Mvvm.Bind;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public class PriceListStoreTabControl : PriceListBasicTabControl
    {
        public PriceListStoreTabControl(
            AccountContext accountContext,
            TenantContext tenantContext)
            : base(accountContext, tenantContext, accountContext.Resolver.Resolve<IPriceListStoreTabViewModel>())
        {
            if (accountContext == null)
            {
                throw new ArgumentNullException(nameof(accountContext));
            }
        }

        protected override void CreatePropertyBinds(Builder binder)
        {
            // Calling the base first keeps the shared tab bindings in place before the help-text
            // binding is added.
            base.CreatePropertyBinds(binder);
            binder.ReadOnlyProperty(nameof(ViewModel.HelpText), _ =>
            {
                var helpText = ViewModel.HelpText;
                if (helpText.HasValue)
                {
                    HelpPanel.Visibility = Visibility.Visible;
                    HelpText.Text = helpText.Value;
                }
                else
                {
                    // Only the panel is hidden here; the stale text stays in HelpText until a
                    // later value replaces it.
                    HelpPanel.Visibility = Visibility.Collapsed;
                }
            }, true);
        }
    }
}
