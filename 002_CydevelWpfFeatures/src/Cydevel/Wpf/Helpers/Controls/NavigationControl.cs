/*
 * Builds the navigation drawer's menu in code: a header with the account, outlet and price list
 * and their pick lists, then one toggle button per screen. BindViewModel wires the header buttons
 * to the drawer view model's commands and keeps labels, lists, visibility and counters in step
 * with its properties. A screen button click only raises ScreenSelected. Navigate, given an
 * account context, creates the page, shows it in FrameContainer, records it in _currentScreen,
 * re-checks the matching toggle and closes the drawer. FrameContainer must be set before any
 * navigation; DrawerHost may stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Fiscal;
using Cydevel.Wpf.Features.Helpers;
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
        /// <summary>
        /// Filled once in the constructor, one toggle per listed screen. UpdateMenuVisibility,
        /// ShowCount and UpdateCurrentNavigationButton all work through it, and ShowCount indexes
        /// it directly, so it throws KeyNotFoundException for a screen without a button.
        /// </summary>
        private readonly Dictionary<CydevelScreenId, ToggleButton> _buttons = new Dictionary<CydevelScreenId, ToggleButton>();
        /// <summary>
        /// Null until the first Navigate that finds a page, so no toggle is checked before then; a
        /// screen with no page never becomes current.
        /// </summary>
        private CydevelScreenId? _currentScreen;
        /// <summary>
        /// These field initializers may call CreateButton because it is static and touches no
        /// instance state.
        /// </summary>
        private readonly Button _userButton = CreateButton();
        private readonly Button _addUserButton = CreateButton();
        private readonly Button _logoutButton = CreateButton();
        /// <summary>
        /// The outlet title stands alone, while the price list title and button share
        /// _pricesListHeader so that one Visibility switch hides both.
        /// </summary>
        private readonly TextBlock _tradePointTitle = new TextBlock { Margin = new Thickness(16, 8, 16, 0) };
        private readonly Button _tradePointButton = CreateButton();
        private readonly StackPanel _pricesListHeader = new StackPanel();
        private readonly TextBlock _pricesListTitle = new TextBlock { Margin = new Thickness(16, 8, 16, 0) };
        private readonly Button _pricesListButton = CreateButton();
        /// <summary>
        /// These three panels are cleared and rebuilt by FillList each time the view model reports
        /// a new list.
        /// </summary>
        private readonly StackPanel _accounts = new StackPanel();
        private readonly StackPanel _tradePoints = new StackPanel();
        private readonly StackPanel _pricesLists = new StackPanel();

        /// <summary>
        /// Raised with the clicked screen; the control does not navigate on its own.
        /// </summary>
        public event Action<CydevelScreenId> ScreenSelected;

        public NavigationControl()
        {
            var menu = new StackPanel { MinWidth = 240 };

            // Above the screen buttons: the account, outlet and price list of the drawer view
            // model, and the lists to choose them from (see BindViewModel).
            _addUserButton.Content = CommonResources.left_drawer_add_user;
            _logoutButton.Content = CommonResources.left_drawer_logout_button;
            _pricesListHeader.Children.Add(_pricesListTitle);
            _pricesListHeader.Children.Add(_pricesListButton);
            // The order of this array is the top-to-bottom order of the header.
            foreach (var element in new UIElement[]
                     {
                         _userButton, _addUserButton, _logoutButton, _tradePointTitle, _tradePointButton,
                         _pricesListHeader, new Separator(), _accounts, _tradePoints, _pricesLists
                     })
            {
                menu.Children.Add(element);
            }

            // Only these screens get a button, in this order; a screen missing here has no entry
            // in _buttons.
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
                // A ToggleButton flips IsChecked itself before Click is raised. Calling
                // UpdateCurrentNavigationButton first resets it to match _currentScreen, so a
                // click that opens nothing leaves no button pressed.
                button.Click += (sender, args) =>
                {
                    // The button shows as pressed only once the screen is open.
                    UpdateCurrentNavigationButton();
                    ScreenSelected?.Invoke(screen);
                };
                // Each foreach iteration has its own screen variable, so each button's handler
                // reports its own screen.
                _buttons[screen] = button;
                menu.Children.Add(button);
            }

            Content = menu;
        }

        /// <summary>
        /// Used without a null check by Navigate and NavigateToStoreDocumentsPage, so it must be
        /// set before either is called.
        /// </summary>
        public Frame FrameContainer { get; set; }

        /// <summary>
        /// When null, navigation leaves the drawer as it is.
        /// </summary>
        public DrawerHost DrawerHost { get; set; }

        /// <summary>
        /// Shows the drawer view model's user, outlet and price list and the lists to switch them,
        /// calls its commands, and shows the screen buttons its menu flags allow.
        /// </summary>
        public void BindViewModel(DrawerViewModel viewModel, Disposable disposable)
        {
            // The header buttons call the view model's commands directly; whatever those change
            // reaches the menu only through the property bindings below.
            _userButton.Click += (sender, args) => viewModel.ChangeUserLayoutClickCommand();
            _addUserButton.Click += (sender, args) => viewModel.AddUserSelectedCommand();
            _logoutButton.Click += (sender, args) => viewModel.LogoutCommand();
            _tradePointButton.Click += (sender, args) => viewModel.TradePointLayoutClickCommand();
            _pricesListButton.Click += (sender, args) => viewModel.PricesListsLayoutClickCommand();
            // These two titles are read once, when binding, and are not bound, so later changes to
            // them are not shown.
            _tradePointTitle.Text = viewModel.TradePointsTitle;
            _pricesListTitle.Text = viewModel.TradePointPriceListsTitle;

            // Each ReadOnlyProperty registers a handler for the named property, runs it through
            // Dispatcher.RunOnUiThread, and ties it to the lifetime of disposable.
            Bind.CreateBuilder(viewModel, disposable, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(viewModel.UserName), _ => _userButton.Content = viewModel.UserName)
                .ReadOnlyProperty(nameof(viewModel.AddUserVisible), _ => _addUserButton.Visibility = ToVisibility(viewModel.AddUserVisible))
                .ReadOnlyProperty(nameof(viewModel.CurrentTradePoint), _ => _tradePointButton.Content = viewModel.CurrentTradePoint)
                .ReadOnlyProperty(nameof(viewModel.CurrentTradePointPricesList), _ => _pricesListButton.Content = viewModel.CurrentTradePointPricesList)
                .ReadOnlyProperty(nameof(viewModel.TradePointPricesListsVisible), _ => _pricesListHeader.Visibility = ToVisibility(viewModel.TradePointPricesListsVisible))
                // Accounts[0] is the current account; SelectUserActionCommand counts it as 1.
                .ReadOnlyProperty(nameof(viewModel.Accounts), _ => FillList(_accounts, viewModel.Accounts?.Select(a => a.User?.FullName ?? a.AccountId.Login), index => viewModel.SelectUserActionCommand(index + 1)))
                .ReadOnlyProperty(nameof(viewModel.TradePoints), _ => FillList(_tradePoints, viewModel.TradePoints?.Select(t => t.Title), viewModel.SelectOutletCommand))
                .ReadOnlyProperty(nameof(viewModel.TradePointPricesLists), _ => FillList(_pricesLists, viewModel.TradePointPricesLists?.Select(p => p.Title), viewModel.SelectOutletPricesList))
                .ReadOnlyProperty(nameof(viewModel.ChangeUserMenuVisible), _ => _accounts.Visibility = ToVisibility(viewModel.ChangeUserMenuVisible))
                .ReadOnlyProperty(nameof(viewModel.TradePointsMenuVisible), _ => _tradePoints.Visibility = ToVisibility(viewModel.TradePointsMenuVisible))
                .ReadOnlyProperty(nameof(viewModel.PricesListsMenuVisible), _ => _pricesLists.Visibility = ToVisibility(viewModel.PricesListsMenuVisible))
                .ReadOnlyProperty(nameof(viewModel.MainMenuVisible), _ => UpdateMenuVisibility(viewModel))
                .ReadOnlyProperty(nameof(viewModel.CashboxMenuItemVisible), _ => UpdateMenuVisibility(viewModel))
                .ReadOnlyProperty(nameof(viewModel.UcsAcquiringMenuItemVisible), _ => UpdateMenuVisibility(viewModel))
                .ReadOnlyProperty(nameof(viewModel.ReferralMenuItemVisible), _ => UpdateMenuVisibility(viewModel))
                .ReadOnlyProperty(nameof(viewModel.DeferredCount), _ => ShowCount(CydevelScreenId.DeferredSales, viewModel.DeferredCountVisible, viewModel.DeferredCount))
                .ReadOnlyProperty(nameof(viewModel.DeferredCountVisible), _ => ShowCount(CydevelScreenId.DeferredSales, viewModel.DeferredCountVisible, viewModel.DeferredCount))
                .ReadOnlyProperty(nameof(viewModel.UnsendCount), _ => ShowCount(CydevelScreenId.UnsentSales, viewModel.UnsendCountVisible, viewModel.UnsendCount))
                .ReadOnlyProperty(nameof(viewModel.UnsendCountVisible), _ => ShowCount(CydevelScreenId.UnsentSales, viewModel.UnsendCountVisible, viewModel.UnsendCount));
        }

        /// <summary>
        /// Recomputes every screen button from all four flags at once, which is why each flag's
        /// binding calls it. A button shows only when MainMenuVisible is true and, for Fiscal,
        /// UcsAcquiring and Referral, their own flag is also true. For example, MainMenuVisible
        /// true and CashboxMenuItemVisible false hides only Fiscal.
        /// </summary>
        private void UpdateMenuVisibility(DrawerViewModel viewModel)
        {
            foreach (var pair in _buttons)
            {
                pair.Value.Visibility = ToVisibility(viewModel.MainMenuVisible
                    && (pair.Key != CydevelScreenId.Fiscal || viewModel.CashboxMenuItemVisible)
                    && (pair.Key != CydevelScreenId.UcsAcquiring || viewModel.UcsAcquiringMenuItemVisible)
                    && (pair.Key != CydevelScreenId.Referral || viewModel.ReferralMenuItemVisible));
            }
        }

        /// <summary>
        /// Both the count and its visibility flag are bound here, so the label is rebuilt from both
        /// whichever one changes. For example, visible with count "3" gives the title, a space and
        /// "3"; not visible gives the plain title.
        /// </summary>
        private void ShowCount(CydevelScreenId screen, bool visible, string count)
        {
            _buttons[screen].Content = visible ? GetTitle(screen) + " " + count : GetTitle(screen);
        }

        /// <summary>
        /// One button per title; a click passes the title's index to <paramref name="select"/>.
        /// </summary>
        private static void FillList(StackPanel list, IEnumerable<string> titles, Action<int> select)
        {
            list.Children.Clear();
            // Null titles clear the list and add no buttons.
            foreach (var title in titles ?? Enumerable.Empty<string>())
            {
                // The index is the number of buttons already added, so the first title gets 0. It
                // is copied into a local so that each click handler keeps its own value.
                var index = list.Children.Count;
                var button = CreateButton();
                button.Content = title;
                button.Click += (sender, args) => select(index);
                list.Children.Add(button);
            }
        }

        private static Button CreateButton()
        {
            return new Button
            {
                HorizontalContentAlignment = HorizontalAlignment.Left,
                Padding = new Thickness(16, 12, 16, 12),
                Background = null,
                BorderThickness = new Thickness(0)
            };
        }

        /// <summary>
        /// Collapsed rather than Hidden, so hidden items take no room in the menu.
        /// </summary>
        private static Visibility ToVisibility(bool visible)
        {
            return visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the page of <paramref name="screen"/> for the account.
        /// </summary>
        public void Navigate(CydevelScreenId screen, AccountContext accountContext)
        {
            // Checked before CreatePage, which resolves TenantContext from the account's resolver.
            if (accountContext == null) throw new ArgumentNullException(nameof(accountContext));

            var page = CreatePage(screen, accountContext);
            // A screen without a desktop page leaves the frame, the current screen, the toggles
            // and the drawer unchanged.
            if (page == null)
            {
                return;
            }

            // _currentScreen is set before UpdateCurrentNavigationButton so that it checks the new
            // screen's toggle.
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
            // Same path as any other screen, through CreatePage.
            Navigate(CydevelScreenId.Stocktake, accountContext);
        }

        /// <summary>
        /// <paramref name="reload"/> builds the list anew; otherwise the list page already in the
        /// frame's history is shown again.
        /// </summary>
        public void NavigateToStoreDocumentsPage(AccountContext accountContext, bool reload)
        {
            // When reload is false and the frame has history, the previous journal entry is shown,
            // whatever page it is. The drawer is not closed on this path.
            if (!reload && FrameContainer.CanGoBack)
            {
                FrameContainer.GoBack();
                // Set by hand because this path skips Navigate, which would otherwise record the
                // screen and re-check the toggle.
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
            // Comparing with a null _currentScreen is false for every key, so all toggles end up
            // unchecked until something has been opened.
            foreach (var pair in _buttons)
            {
                pair.Value.IsChecked = pair.Key == _currentScreen;
            }
        }

        private static object CreatePage(CydevelScreenId screen, AccountContext accountContext)
        {
            // Resolved once here for the pages that take it; the others get only the account
            // context.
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
                // Opens the same hub with the same sales type as TradePointSales; only the button
                // and its title differ.
                case CydevelScreenId.Statistics:
                    return new StatisticsTabHubControl(accountContext, tenantContext, SalesType.SalesByTradePoint);
                case CydevelScreenId.Preferences:
                    return new PreferencesPage(accountContext);
                case CydevelScreenId.Stocktake:
                    return new StocktakesPage(accountContext);
                case CydevelScreenId.StoreDocuments:
                    // The document list page is the only one here that also takes a searcher
                    // provider, the default one.
                    return new StoreDocumentListPage(accountContext, SearcherProvider.Default);
                default:
                    // Orders and the guide have no desktop page.
                    return null;
            }
        }

        /// <summary>
        /// Gives the button labels from the shared string resources, and is also used by ShowCount
        /// to rebuild a label without its count.
        /// </summary>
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
                // Every screen given a button in the constructor has a case above, so this
                // fallback to the enum name is reached only for other screens.
                default: return screen.ToString();
            }
        }
    }
}
