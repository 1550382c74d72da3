/*
 * Favorites tab of the price list. It builds a PriceListBasicTabControl on a view model resolved
 * as IPriceListFavoritesTabViewModel from the account context's resolver. It also shows or hides a
 * help panel from the view model's HelpText.
 */
using System;
using System.Windows;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.Tenant;
using static Cydevel.Core.Helpers.Mvvm.Bind;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public class PriceListFavoriteTabControl : PriceListBasicTabControl
    {
        public PriceListFavoriteTabControl(
            AccountContext accountContext,
            TenantContext tenantContext)
            : base(accountContext, tenantContext, accountContext.Resolver.Resolve<IPriceListFavoritesTabViewModel>())
        {
            if (accountContext == null)
            {
                throw new ArgumentNullException(nameof(accountContext));
            }
        }

        protected override void CreatePropertyBinds(Builder binder)
        {
            // The base binds are registered first, so this override adds to them instead of
            // replacing them.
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
                    // With no help text the panel is only collapsed and HelpText.Text keeps its
                    // last value, which the next value overwrites.
                    HelpPanel.Visibility = Visibility.Collapsed;
                }
            }, true);
        }
    }
}
