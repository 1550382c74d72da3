/*
 * Hosts the stocktake screen as a page. The page is its own data context and uses a view model
 * resolved from the account context. A non-empty store id starts that view model on the store's
 * stocktaking. The page embeds a store list page in one side and an added-items hub in the other.
 * Loading binds view-model changes to the column layout, the toolbar title and a return to the
 * stocktakes page once closed, then starts the view model. Unloading stops it and disposes those
 * bindings.
 */
using System;
using System.ComponentModel;
using System.Windows; using System.Windows.Controls; using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Stocktake;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StocktakeScreenPage : Page
    {
        readonly AccountContext _accountContext;
        readonly StocktakingScreenViewModel _viewModel;
        /// <summary>
        /// Holds the subscriptions made in CreatePropertyBinds so OnUnloaded can release them
        /// together.
        /// </summary>
        readonly Disposable _binds = new Disposable();

        NavigationWindow _navigationWindow;

        public StocktakeScreenPage(AccountContext accountContext, Guid storeId)
        {
            // XAML bindings such as the grid-column properties below resolve against the page
            // itself.
            DataContext = this;

            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<StocktakingScreenViewModel>();

            // An empty id leaves the view model without a stocktaking to load.
            if (storeId != Guid.Empty)
            {
                _viewModel.InitWithStocktaking(storeId);
            }
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // The named elements StocktakeListScreen and StocktakeItemScreen exist only after this
            // call.
            InitializeComponent();

            StocktakeListScreen.Navigate(new StocktakeStorePage(accountContext.Resolver.Resolve<StocktakeStoreViewModel>(), accountContext));
            StocktakeItemScreen.Children.Add(new StocktakeAddedItemsTabHubControl(accountContext));
        }

        public int StocktakeListScreenGridColumn
        {
            // The two getters always return opposite columns, 0 and 2, so the list and the items
            // swap sides and never share one.
            get { return _viewModel.LeftHandedMode ? 0 : 2; }
        }

        public int StocktakeItemScreenGridColumn
        {
            get { return _viewModel.LeftHandedMode ? 2 : 0; }
        }

        void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // A host window other than NavigationWindow makes the cast throw. A null result, when
            // the page has no window, is skipped.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            if (_navigationWindow != null)
                _navigationWindow.ToolbarSubtitle = "";

            CreatePropertyBinds();
            _viewModel.StartCommand();
        }

        private void OnIsClosedChanged(PropertyChangedEventArgs e)
        {
            // Only a change to closed acts; reopening does nothing here.
            if (_viewModel.IsClosed)
            {
                _navigationWindow.NavigationPanel.NavigateToStocktakesPage(_accountContext);
            }
        }

        private void OnColumnLayoutChanged(PropertyChangedEventArgs e)
        {
            if (_viewModel.LeftHandedMode)
            {
                // When the goods list sits on the left, its width is the left column's share: Medium
                // gives 1:1, otherwise 1.8:1 on work areas up to 1024 wide and 2:1 above, against
                // the counted items.
                LeftColumnColumnDefinition.Width = new GridLength(_viewModel.PriceListAreaWidth == Core.Features.PriceList.TabletModePriceListAreaWidth.Medium
                    ? 1.0
                    : SystemParameters.WorkArea.Width <= 1024 ? 1.8 : 2.0, GridUnitType.Star);
                RightColumnColumnDefinition.Width = new GridLength(1.0, GridUnitType.Star);
            }
            else
            {
                // Mirror of the branch above with the list on the right. For example, a 1280-wide
                // work area without Medium gives 2.0 to 1.0, so the list takes two thirds.
                RightColumnColumnDefinition.Width = new GridLength(_viewModel.PriceListAreaWidth == Core.Features.PriceList.TabletModePriceListAreaWidth.Medium
                    ? 1.0
                    : SystemParameters.WorkArea.Width <= 1024 ? 1.8 : 2.0, GridUnitType.Star);
                LeftColumnColumnDefinition.Width = new GridLength(1.0, GridUnitType.Star);
            }
        }

        private void OnTitleChanged(PropertyChangedEventArgs e)
        {
            _navigationWindow.ToolbarTitle = _viewModel.Title;
        }

        private void CreatePropertyBinds()
        {
            // Both layout properties share one handler, which recomputes both column widths
            // whichever one changed.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.PriceListAreaWidth), OnColumnLayoutChanged)
                .ReadOnlyProperty(nameof(_viewModel.LeftHandedMode), OnColumnLayoutChanged)
                .ReadOnlyProperty(nameof(_viewModel.IsClosed), OnIsClosedChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged);
        }
    }
}
