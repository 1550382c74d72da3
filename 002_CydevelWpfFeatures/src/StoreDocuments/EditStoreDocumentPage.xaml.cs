/*
 * A page that shows two child screens side by side for one store document: a price list and an
 * edit tab hub, both built from the same account context and document id. The constructor resolves
 * the view model and initializes it with that id. On Loaded, the page caches the host
 * NavigationWindow, binds the view model's property changes to its handlers, and then starts the
 * view model. On Unloaded, it stops the view model and disposes those bindings. The handlers leave
 * the page when the document closes, copy the title to the toolbar and resize the two grid
 * columns.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class EditStoreDocumentPage : Page
    {
        private readonly AccountContext _accountContext;
        /// <summary>
        /// This collects the subscriptions made in SetupViewModel and is released in OnUnloaded.
        /// </summary>
        private readonly Disposable _binds = new Disposable();
        private readonly EditStoreDocumentScreenViewModel _viewModel;
        /// <summary>
        /// This is assigned only in OnLoaded. The IsClosed and Title handlers dereference it, which
        /// is why the bindings are created after it is set.
        /// </summary>
        private NavigationWindow _navigationWindow;

        public EditStoreDocumentPage(AccountContext accountContext, Guid storeDocumentId)
        {
            _accountContext = accountContext;
            _viewModel = accountContext.Resolver.Resolve<EditStoreDocumentScreenViewModel>();
            // The page itself is the binding source, so its own properties, such as the
            // grid-column ones, are what bindings resolve against.
            DataContext = this;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();

            PriceListScreen.Navigate(new StoreDocumentPriceListControl(accountContext, storeDocumentId));
            StoreDocumentScreen.Navigate(new StoreDocumentEditTabHubControl(accountContext, storeDocumentId));

            _viewModel.Init(storeDocumentId);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // GetWindow returns null while the page is not hosted in a window, which the following
            // check allows for.
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            if (_navigationWindow != null)
            {
                _navigationWindow.ToolbarSubtitle = "";
            }

            // Binding comes before StartCommand, so property changes raised once the view model
            // starts reach the handlers.
            SetupViewModel();

            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The view model is stopped first, and then the change subscriptions are dropped.
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        /// <summary>
        /// This returns column 2 normally and column 0 in left-handed mode.
        /// StoreDocumentScreenGridColumn mirrors it, so the two screens always sit in different
        /// columns.
        /// </summary>
        public int PriceListScreenGridColumn
        {
            get
            {
                if (!_viewModel.LeftHandedMode)
                {
                    return 2;
                }

                return 0;
            }
        }

        public int StoreDocumentScreenGridColumn
        {
            get
            {
                if (!_viewModel.LeftHandedMode)
                {
                    return 0;
                }

                return 2;
            }
        }
    }

    public partial class EditStoreDocumentPage : Page
    {
        private void IsClosedChanged(PropertyChangedEventArgs a)
        {
            if (_viewModel.IsClosed)
            {
                // Navigation happens only when IsClosed turns true. A change back to false does
                // nothing.
                _navigationWindow.NavigationPanel.NavigateToStoreDocumentsPage(_accountContext, false);
            }
        }

        private void TitleChanged(PropertyChangedEventArgs a)
        {
            _navigationWindow.ToolbarTitle = _viewModel.Title;
        }

        private void LeftHandedModeChanged(PropertyChangedEventArgs a)
        {
            if (!_viewModel.LeftHandedMode)
            {
                // Price-list share: Medium gives 1*, otherwise 1.8* when the work area is at
                // most 1024px wide, else 2*. For example, 1.8* against 1* gives the price list
                // about 64% of the star width.
                RightColumnColumnDefinition.Width = new GridLength(_viewModel.PriceListAreaWidth == Core.Features.PriceList.TabletModePriceListAreaWidth.Medium ? 1.0 : SystemParameters.WorkArea.Width <= 1024.0 ? 1.8 : 2.0, GridUnitType.Star);
                LeftColumnColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // In left-handed mode the same price-list share moves to the left column, matching
                // the price list's move to column 0.
                LeftColumnColumnDefinition.Width = new GridLength(_viewModel.PriceListAreaWidth == Core.Features.PriceList.TabletModePriceListAreaWidth.Medium? 1.0 : SystemParameters.WorkArea.Width <= 1024.0 ? 1.8 : 2.0, GridUnitType.Star);
                RightColumnColumnDefinition.Width = new GridLength(1, GridUnitType.Star);
            }
        }

        private void SetupViewModel()
        {
            // Changes are marshalled onto the UI thread. PriceListAreaWidth reuses
            // LeftHandedModeChanged because the column widths depend on both properties.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.IsClosed), IsClosedChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), TitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.LeftHandedMode), LeftHandedModeChanged)
                .ReadOnlyProperty(nameof(_viewModel.PriceListAreaWidth), LeftHandedModeChanged);
        }
    }
}
