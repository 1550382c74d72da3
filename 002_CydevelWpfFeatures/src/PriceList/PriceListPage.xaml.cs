/*
 * Hosts the price-list screen, which places a catalogue panel and an optional sale panel side by
 * side in a grid with a divider between them. The constructor resolves a PriceListViewModel,
 * connects its property changes and requests to handlers in BindViewModel, and inserts the tab
 * hub. Loaded starts the view model, and Unloaded stops it and disposes every binding. Property
 * handlers swap the panels' columns, set column weights, show or clear the sale window and update
 * the caption labels. Requests open a confirm dialog or read and reset the last printed sale id
 * kept in application settings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.PriceList.Controls;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Properties;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.PriceList
{
    /// <summary>
    /// Логика взаимодействия для PriceListPage.xaml
    /// </summary>
    public partial class PriceListPage : Page, INotifyPropertyChanged
    {
        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        private readonly PriceListViewModel _viewModel;
        private ToolTip _tooltip;

        public PriceListPage(AccountContext accountContext, TenantContext tenantContext)
        {
            // The page is its own DataContext, so the XAML can bind to PriceScreenGridColumn and
            // SaleScreenGridColumn declared below.
            DataContext = this;
            _accountContext = accountContext;
            _tenantContext = tenantContext;
            _viewModel = accountContext.Resolver.Resolve<PriceListViewModel>();

            InitializeComponent();

            // This runs after InitializeComponent because the registered handlers write to named
            // XAML elements such as Divider, SaleScreen and the column definitions.
            BindViewModel();

            PriceScreen.Children.Add(new PriceListTabHubControl(_accountContext,_tenantContext));

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            
            ApplyLocalization();
        }
        
        /// <summary>
        /// These are plain auto-properties that both default to 0, so bindings see a change only
        /// when OnLeftHandedModeChanged raises PropertyChanged for them.
        /// </summary>
        public int PriceScreenGridColumn { get; set; }
        public int SaleScreenGridColumn { get; set; }

        private void ApplyLocalization()
        {
            ReceiptTitleLabel.Content = CommonResources.pricelist_second_screen_title;
            ReceiptDescriptionLabel.Content = CommonResources.pricelist_second_screen_title;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Disposing _binds ends every registration made in BindViewModel, so no handler runs
            // against the page after it unloads.
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            _viewModel.StartCommand();
        }

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            // The dialog is added as an extra child of MainContainerGrid, which places it over the
            // page content.
            var dialog = new ConfirmDialog(e, null);
            MainContainerGrid.Children.Add(dialog);
        }

        private void ViewModelOnClearLastPrintedSaleIdRequested()
        {
            // Saving right away persists the reset id, so it holds across application restarts.
            Properties.Settings.Default.LastPrintedSaleId = Guid.Empty;
            Properties.Settings.Default.Save();
        }

        private void ViewModelOnGetLastPrintedSaleIdRequested()
        {
            try
            {
                // The stored id goes back to the view model, and any exception from reading the
                // settings or from the command is discarded so the page keeps running.
                _viewModel.LastPrintedSaleIdCommand(Properties.Settings.Default.LastPrintedSaleId);
            }
            catch
            {
                // ignored
            }
        }

        private void OnLeftHandedModeChanged(PropertyChangedEventArgs a)
        {
            // For example, LeftHandedMode true puts the price screen in column 0 and the sale
            // screen in column 2, while false reverses them.
            PriceScreenGridColumn = _viewModel.LeftHandedMode ? 0 : 2;
            SaleScreenGridColumn = _viewModel.LeftHandedMode ? 2 : 0;

            OnPropertyChanged(nameof(PriceScreenGridColumn));
            OnPropertyChanged(nameof(SaleScreenGridColumn));
        }

        private void OnCurrentSaleVisibleChanged(PropertyChangedEventArgs a)
        {
            // When this is true, a new SaleWindow with an empty Guid and false is appended. When
            // it is false, the sale screen is emptied and the divider follows SaleScreenEnabled
            // instead of hiding outright.
            if (_viewModel.CurrentSaleVisible)
            {
                Divider.Visibility = Visibility.Visible;
                SaleScreen.Children.Add(new SaleWindow(_accountContext, _tenantContext, Guid.Empty, false));
            }
            else if (!_viewModel.CurrentSaleVisible)
            {
                Divider.Visibility = _viewModel.SaleScreenEnabled ? Visibility.Visible : Visibility.Collapsed;
                SaleScreen.Children.Clear();
            }
        }

        private void OnPriceListAreaWidthChanged(PropertyChangedEventArgs a)
        {
            // In left-handed mode the catalogue sits in column 0, so the left column gets the
            // extra weight. Medium is 1:1 and wide is 2:1, or 1.8:1 on a work area 1024 wide or
            // less, giving the catalogue about 64% instead of 67%.
            if (_viewModel.LeftHandedMode)
            {
                LeftColumnColumnDefinition.Width = new GridLength(
                    _viewModel.PriceListAreaWidth == Core.Features.PriceList.TabletModePriceListAreaWidth.Medium
                        ? 1.000
                        : (SystemParameters.WorkArea.Width <= 1024) ? 1.8 : 2, GridUnitType.Star);
                RightColumnColumnDefinition.Width = new GridLength(1.000, GridUnitType.Star);
            }
            else
            {
                // Each branch resets the other column to 1 star, so a weight left by the opposite
                // branch is overwritten. For example, with wide width on a 1280 work area the
                // weight is 2 and the catalogue gets 2/3 of the width.
                RightColumnColumnDefinition.Width = new GridLength(
                    _viewModel.PriceListAreaWidth == Core.Features.PriceList.TabletModePriceListAreaWidth.Medium
                        ? 1.000
                        : (SystemParameters.WorkArea.Width <= 1024) ? 1.8 : 2, GridUnitType.Star);
                LeftColumnColumnDefinition.Width = new GridLength(1.000, GridUnitType.Star);
            }
        }

        private void OnExplanatoryInfoChanged(PropertyChangedEventArgs a)
        {
            // Null until StartCommand; the captions from ApplyLocalization stay until then.
            if (_viewModel.ExplanatoryInfo == null) return;
            ReceiptTitleLabel.Content = _viewModel.ExplanatoryInfo.Title;
            ReceiptDescriptionLabel.Content = _viewModel.ExplanatoryInfo.Description;
        }

        private void OnSaleScreenEnabledChanged(PropertyChangedEventArgs a)
        {
            // OnCurrentSaleVisibleChanged also sets Divider, so whichever of the two handlers runs
            // last decides its visibility.
            Divider.Visibility = _viewModel.SaleScreenEnabled ? Visibility.Visible : Visibility.Collapsed;
            SaleScreen.Visibility = _viewModel.SaleScreenEnabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void CatCheck_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The tooltip is created once and attached to CatCheck, and later clicks reuse that
            // instance.
            if (_tooltip == null)
            {
                _tooltip = new ToolTip
                {
                    Content = CommonResources.common_meow,
                    Placement = System.Windows.Controls.Primitives.PlacementMode.Mouse,
                    Background = Brushes.Crimson
                };
                CatCheck.ToolTip = _tooltip;
            }

            // A click while the tooltip is open closes it. Otherwise it opens and closes itself
            // 500 ms later, after the await resumes inside this async void handler.
            if (_tooltip.IsOpen)
            {
                _tooltip.IsOpen = false;
            }
            else
            {
                _tooltip.IsOpen = true;

                await Task.Delay(500);
                _tooltip.IsOpen = false;
            }
        }

        /// <summary>
        /// This holds every registration made in BindViewModel and is disposed in OnUnloaded.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void BindViewModel()
        {
            // Each ReadOnlyProperty pairs a view-model property name with its handler, and each
            // Subscribe pairs a view-model request with its handler. Dispatcher.RunOnUiThread is
            // given to the builder, and _binds collects the registrations for disposal.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.LeftHandedMode), OnLeftHandedModeChanged)
                .ReadOnlyProperty(nameof(_viewModel.CurrentSaleVisible), OnCurrentSaleVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.PriceListAreaWidth), OnPriceListAreaWidthChanged)
                .ReadOnlyProperty(nameof(_viewModel.SaleScreenEnabled), OnSaleScreenEnabledChanged)
                .ReadOnlyProperty(nameof(_viewModel.ExplanatoryInfo), OnExplanatoryInfoChanged)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.ClearLastPrintedSaleIdRequested, ViewModelOnClearLastPrintedSaleIdRequested)
                .Subscribe(_viewModel.GetLastPrintedSaleIdRequested, ViewModelOnGetLastPrintedSaleIdRequested);
        }
    }
}
