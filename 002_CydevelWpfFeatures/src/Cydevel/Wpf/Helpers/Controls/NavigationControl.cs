using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Fiscal;
using Cydevel.Wpf.Features.PriceList;
using Cydevel.Wpf.Features.Referral;
using Cydevel.Wpf.Features.Refund;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Features.Settings;
using Cydevel.Wpf.Features.Statistics;
using Cydevel.Wpf.Features.Stocktake;
using Cydevel.Wpf.Features.StoreDocuments;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// The navigation drawer's menu: one button for each screen. A click asks for the screen
    /// through <see cref="ScreenSelected"/>; <see cref="Navigate"/> then opens its page in
    /// <see cref="FrameContainer"/>, marks its button and closes the drawer.
    /// </summary>
    public class NavigationControl : UserControl
    {
        private readonly Dictionary<CydevelScreenId, ToggleButton> _buttons = new Dictionary<CydevelScreenId, ToggleButton>();
        private CydevelScreenId? _currentScreen;

        public event Action<CydevelScreenId> ScreenSelected;

        public NavigationControl()
        {
            var menu = new StackPanel { MinWidth = 240 };

            foreach (var screen in new[]
                     {
                         CydevelScreenId.PriceList, CydevelScreenId.DeferredSales, CydevelScreenId.UnsentSales,
                         CydevelScreenId.MySales, CydevelScreenId.TradePointSales, CydevelScreenId.Checks,
                         CydevelScreenId.Statistics, CydevelScreenId.Refund, CydevelScreenId.Referral,
                         CydevelScreenId.Stocktake, CydevelScreenId.StoreDocuments, CydevelScreenId.Fiscal,
                         CydevelScreenId.UcsAcquiring, CydevelScreenId.Preferences
                     })
            {
                var button = new ToggleButton
                {
                    Content = GetTitle(screen),
                    HorizontalContentAlignment = HorizontalAlignment.Left,
                    Padding = new Thickness(16, 12, 16, 12),
                    Background = null,
                    BorderThickness = new Thickness(0)
                };
                button.Click += (sender, args) =>
                {
                    // The button shows as pressed only once the screen is open.
                    UpdateCurrentNavigationButton();
                    ScreenSelected?.Invoke(screen);
                };
                _buttons[screen] = button;
                menu.Children.Add(button);
            }

            Content = menu;
        }

        public Frame FrameContainer { get; set; }

        public DrawerHost DrawerHost { get; set; }

        /// <summary>
        /// Opens the page of <paramref name="screen"/> for the account.
        /// </summary>
        public void Navigate(CydevelScreenId screen, AccountContext accountContext)
        {
            if (accountContext == null) throw new ArgumentNullException(nameof(accountContext));

            var page = CreatePage(screen, accountContext);
            if (page == null)
            {
                return;
            }

            _currentScreen = screen;
            FrameContainer.Navigate(page);
            UpdateCurrentNavigationButton();

            if (DrawerHost != null)
            {
                DrawerHost.IsLeftDrawerOpen = false;
            }
        }

        public void NavigateToStocktakesPage(AccountContext accountContext)
        {
            Navigate(CydevelScreenId.Stocktake, accountContext);
        }

        /// <summary>
        /// <paramref name="reload"/> builds the list anew; otherwise the list page already in the
        /// frame's history is shown again.
        /// </summary>
        public void NavigateToStoreDocumentsPage(AccountContext accountContext, bool reload)
        {
            if (!reload && FrameContainer.CanGoBack)
            {
                FrameContainer.GoBack();
                _currentScreen = CydevelScreenId.StoreDocuments;
                UpdateCurrentNavigationButton();
                return;
            }

            Navigate(CydevelScreenId.StoreDocuments, accountContext);
        }

        /// <summary>
        /// Marks the button of the screen open now, and only it.
        /// </summary>
        public void UpdateCurrentNavigationButton()
        {
            foreach (var pair in _buttons)
            {
                pair.Value.IsChecked = pair.Key == _currentScreen;
            }
        }

        private static object CreatePage(CydevelScreenId screen, AccountContext accountContext)
        {
            var tenantContext = accountContext.Resolver.Resolve<TenantContext>();

            switch (screen)
            {
                case CydevelScreenId.PriceList:
                    return new PriceListPage(accountContext, tenantContext);
                case CydevelScreenId.Fiscal:
                    return new FiscalPage(accountContext);
                case CydevelScreenId.UcsAcquiring:
                    return new UcsAcquiringPage(accountContext);
                case CydevelScreenId.Referral:
                    return new ReferralScreenPage(accountContext);
                case CydevelScreenId.DeferredSales:
                    return new DeferredSalesPage(accountContext, tenantContext);
                case CydevelScreenId.UnsentSales:
                    return new UnsentSalesPage(accountContext);
                case CydevelScreenId.Refund:
                    return new RefundsPage(accountContext, tenantContext);
                // The statistics hub carries the period choice (toolbar button and dialogs of
                // StatisticsViewModel) around the same statistics panel; its title follows the type.
                case CydevelScreenId.MySales:
                    return new StatisticsTabHubControl(accountContext, tenantContext, SalesType.SalesByMe);
                case CydevelScreenId.TradePointSales:
                    return new StatisticsTabHubControl(accountContext, tenantContext, SalesType.SalesByTradePoint);
                case CydevelScreenId.Checks:
                    return new ChecksUserControl(accountContext, tenantContext);
                case CydevelScreenId.Statistics:
                    return new StatisticsTabHubControl(accountContext, tenantContext, SalesType.SalesByTradePoint);
                case CydevelScreenId.Preferences:
                    return new PreferencesPage(accountContext);
                case CydevelScreenId.Stocktake:
                    return new StocktakesPage(accountContext);
                case CydevelScreenId.StoreDocuments:
                    return new StoreDocumentListPage(accountContext, SearcherProvider.Default);
                default:
                    // Orders and the guide have no desktop page.
                    return null;
            }
        }

        private static string GetTitle(CydevelScreenId screen)
        {
            switch (screen)
            {
                case CydevelScreenId.PriceList: return CommonResources.left_drawer_price_list_button;
                case CydevelScreenId.DeferredSales: return CommonResources.left_drawer_deferred_button;
                case CydevelScreenId.UnsentSales: return CommonResources.left_drawer_unsent_button;
                case CydevelScreenId.MySales: return CommonResources.left_drawer_mysales_button;
                case CydevelScreenId.TradePointSales: return CommonResources.left_drawer_trade_point_sales;
                case CydevelScreenId.Checks: return CommonResources.left_drawer_checks_button;
                case CydevelScreenId.Statistics: return CommonResources.left_drawer_statistics;
                case CydevelScreenId.Refund: return CommonResources.left_drawer_refund_button;
                case CydevelScreenId.Referral: return CommonResources.left_drawer_bonus_button;
                case CydevelScreenId.Stocktake: return CommonResources.left_drawer_stocktaking_button;
                case CydevelScreenId.StoreDocuments: return CommonResources.left_drawer_store_documents_button;
                case CydevelScreenId.Fiscal: return CommonResources.left_drawer_fiscal_button;
                case CydevelScreenId.UcsAcquiring: return CommonResources.left_drawer_ucs_button;
                case CydevelScreenId.Preferences: return CommonResources.left_drawer_options_button;
                default: return screen.ToString();
            }
        }
    }
}
