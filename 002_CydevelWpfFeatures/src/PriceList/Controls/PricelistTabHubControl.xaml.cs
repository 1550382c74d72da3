/*
 * Hosts three price-list tabs inside a navigation frame, fills the host window's toolbar, and
 * turns each view-model request into an overlay dialog added to the window's HostGrid. On load it
 * finds the host window, builds the toolbar, shows the remembered tab, binds view-model properties
 * and events, then starts the view model. On unload it saves the tab index, stops the view model,
 * disposes the bindings and clears the popup menu. Dialogs are removed from HostGrid by their own
 * close callbacks or by the two listener methods. Selection and category-order modes replace the
 * toolbar and disable the tabs until SetDefaultMenuItems restores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Web;
using System.Windows.Input;
using System.Windows.Navigation;
using Dragablz;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Features.PriceList.ViewModels;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.Sale;
using Cydevel.Wpf.Helpers;
using Cydevel.Wpf.Helpers.Controls;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.PriceList.Controls
{
    public partial class PriceListTabHubControl : UserControl,
        ConfirmDialog.IOnConfirmDialogResultListener,
        RadioDialog.IOnRadioDialogResultListener
    {
        /// <summary>
        /// Tags of camera-permission dialogs; OnDialogResult closes dialogs carrying either tag
        /// without passing their result to the view model.
        /// </summary>
        private const string _whenUserDenyCameraPermissinDialogTag = "_whenUserDenyCameraPermissinDialogTag";
        private const string _requestCameraPermissionRationalDialogTag = "_requestCameraPermissionRationalDialogTag";

        private readonly AccountContext _accountContext;
        private readonly TenantContext _tenantContext;
        /// <summary>
        /// Assigned on every load from the window that hosts this control; the handlers below use
        /// it directly.
        /// </summary>
        private Infrastructure.NavigationWindow NavigationWindow { get; set; }

        /// <summary>
        /// Owns every subscription made in CreatePropertyBinds, and is disposed on unload.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        private readonly IPriceListTabHubViewModel _viewModel;
        /// <summary>
        /// Each tab control is built on its first selection and the same instance is reused on
        /// later tab switches and reloads.
        /// </summary>
        private readonly Lazy<PriceListMainTabControl> _pricelistMainTabControl;
        private readonly Lazy<PriceListFavoriteTabControl> _pricelistFavoriteTabControl;
        private readonly Lazy<PriceListStoreTabControl> _pricelistStoreTabControl;
        
        #region Initialization

        public PriceListTabHubControl(AccountContext accountContext, TenantContext tenantContext)
        {
            _accountContext = accountContext;
            _tenantContext = tenantContext;

            _viewModel = accountContext.Resolver.Resolve<IPriceListTabHubViewModel>();

            _pricelistMainTabControl = new Lazy<PriceListMainTabControl>(() => new PriceListMainTabControl(_accountContext, _tenantContext));
            _pricelistFavoriteTabControl = new Lazy<PriceListFavoriteTabControl>(() => new PriceListFavoriteTabControl(_accountContext, _tenantContext));
            _pricelistStoreTabControl = new Lazy<PriceListStoreTabControl>(() => new PriceListStoreTabControl(_accountContext, _tenantContext));

            InitializeComponent();
            // Each toast in the snackbar stays visible for 1.5 seconds.
            Snackbar.MessageQueue = new SnackbarMessageQueue(TimeSpan.FromMilliseconds(1500));

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // CreateCommand runs once per control instance, while StartCommand and StopCommand run
            // on each load and unload.
            _viewModel.CreateCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Stored before stopping so the next load reopens the same tab.
            _viewModel.LastPriceWindowTabNumber = TabControl.SelectedIndex;
            _viewModel.StopCommand();
            // Ends the property and event subscriptions, so view-model changes no longer reach
            // this control after unload.
            _binds.Dispose();
            NavigationWindow.ToolbarPopupItems.Clear();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            SetupNavigationWindow();
            TabControl.SelectionChanged += TabControl_OnSelected;
            TabControl.SelectedIndex = _viewModel.LastPriceWindowTabNumber;
            // When a tab finishes loading in the frame, the current toolbar query is applied to
            // it, so a search carries over between tabs.
            ContentFrame.LoadCompleted += ContentFrameOnLoadCompleted;

            // Called directly because assigning a SelectedIndex equal to the current one raises no
            // SelectionChanged, and the frame would stay empty.
            TabControl_OnSelected(TabControl, new RoutedEventArgs());

            // Bindings are made before StartCommand so that state set while starting reaches this
            // control.
            CreatePropertyBinds();
            _viewModel.StartCommand();
        }

        private void ContentFrameOnLoadCompleted(object sender, NavigationEventArgs e)
        {
            if (NavigationWindow.ToolbarSearchView != null)
            {
                ProcessSearch(NavigationWindow.ToolbarSearchView.Query);
            }
        }

        private void SetupNavigationWindow()
        {
            // Window.GetWindow returns null while the control is not in a window; the toolbar is
            // then left untouched.
            NavigationWindow = (Infrastructure.NavigationWindow) Window.GetWindow(this);

            if (NavigationWindow == null)
                return;
            
            // Only the buttons are cleared here; the popup items were cleared on the previous
            // unload. The resulting toolbar matches the one built by SetDefaultMenuItems.
            NavigationWindow.ToolbarButtons.Clear();

            NavigationWindow.ToolbarButtons.Add(
                new ToolbarButtonModel((int)ToolbarItemId.Update, CommonResources.common_update,
                    MaterialDesignThemes.Wpf.PackIconKind.Refresh, () => _viewModel.RefreshCommand()));
            
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.Sort, CommonResources.price_menu_sort,
                    MaterialDesignThemes.Wpf.PackIconKind.Sort, () => _viewModel.OnSortClick()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.SelectingMode, CommonResources.selection_mode,
                    MaterialDesignThemes.Wpf.PackIconKind.CheckboxMarkedOutline, () => _viewModel.OnSelectionModeClick()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.SortingMode, CommonResources.categories_order_mode,
                    MaterialDesignThemes.Wpf.PackIconKind.CheckboxMarkedOutline, () => _viewModel.OnCategoriesOrderModeClick()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.Print, CommonResources.price_menu_print,
                    MaterialDesignThemes.Wpf.PackIconKind.Printer, () => _viewModel.OnPrintClick()));
        }


        /// <summary>
        /// When the scan dialog closes, the scanData from the original request and the dialog's
        /// result are passed back together before the overlay is removed.
        /// </summary>
        private void ViewModelOnScanMarkingCodeRequest((string title, string scanData) obj)
        {
            var dialog = new ScanMarkingCodeDialog(_accountContext, obj.title, false);
            dialog.ScanDialogClosed += (s, a) =>
            {
                _viewModel.MarkingCodeScannedCommand(obj.scanData, a);
                NavigationWindow.HostGrid.Children.Remove(dialog);
            };
            NavigationWindow.HostGrid.Children.Add(dialog);
        }

        private void ViewModelOnProductsByBarcodeSelectionRequest((Product[] Products, BarcodeArgs) arg)
        {
            // Buttons follow the array order, so the clicked index selects the matching product:
            // with products [A, B], clicking the second button sends Products[1].
            var dialog = new VerticalButtonsDialog(arg.Products.Select(t => t.Title).ToArray(), null) { CloseOnClickAway = true };
            dialog.VerticalButtonsDialogResulted += productIndex =>
            {
                _viewModel.ProductByBarcodeSelectedCommand(arg.Products[productIndex], arg.Item2);
                NavigationWindow.HostGrid.Children.Remove(dialog);
            };
            NavigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// Item1 holds the unit titles shown as buttons; the chosen index is passed back as is,
        /// together with the product (Item2) and the barcode args (Item3).
        /// </summary>
        private void ViewModelOnUnitSelectionRequest(Tuple<string[], Product, BarcodeArgs> arg)
        {
            var dialog = new VerticalButtonsDialog(arg.Item1, null) { CloseOnClickAway = true };
            dialog.VerticalButtonsDialogResulted += unitIndex =>
            {
                _viewModel.UnitIndexSelectedCommand(unitIndex, arg.Item2, arg.Item3);
                NavigationWindow.HostGrid.Children.Remove(dialog);
            };
            NavigationWindow.HostGrid.Children.Add(dialog);
        }

        /// <summary>
        /// When enabled, the toolbar holds only an OK button that leaves the mode, search is
        /// hidden, and the tabs and menu toggle are disabled so the tab cannot change during the
        /// mode. When disabled, the default toolbar returns. The current tab is told in both cases.
        /// </summary>
        private void ViewModelOnCategoriesOrderModeEnabledRequest(bool enabled)
        {
            if (enabled)
            {
                NavigationWindow.ToolbarButtons.Clear();
                NavigationWindow.ToolbarPopupItems.Clear();
                if (NavigationWindow?.ToolbarSearchView != null)
                {
                    NavigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
                }
                NavigationWindow.ToolbarButtons.Add(
                   new ToolbarButtonModel((int)ToolbarItemId.CancelSorting, CommonResources.common_ok,
                       MaterialDesignThemes.Wpf.PackIconKind.Check, () => _viewModel.CancelCategoriesOrderModeCommand()));

                // The disabled TabControl also marks an active mode for the ActionBarMenuVisible
                // handler, which then does not restore the default menu.
                TabControl.IsEnabled = false;
                NavigationWindow.MenuToggleButton.IsEnabled = false;
            }
            else
            {
                SetDefaultMenuItems();
            }

            (ContentFrame.Content as PriceListBasicTabControl)?.SetCategoriesOrderModeEnabled(enabled);
        }

        /// <summary>
        /// Restores the default toolbar and enabled tabs, ending selection mode on this side, then
        /// unhides the selected items in the current tab.
        /// </summary>
        private void ViewModelOnShowSelectedElementsRequest()
        {
            SetDefaultMenuItems();
            (ContentFrame.Content as PriceListBasicTabControl)?.SetSelectedItemsHidden(false);
           
        }

        /// <summary>
        /// Same as the show case, but the current tab hides the selected items.
        /// </summary>
        private void ViewModelOnHideSelectedElementsRequest()
        {
            SetDefaultMenuItems();
            (ContentFrame.Content as PriceListBasicTabControl)?.SetSelectedItemsHidden(true);
        }

        /// <summary>
        /// Selection mode replaces the toolbar with Cancel, Hide and Show buttons and locks the
        /// tabs and menu toggle; leaving it restores the defaults.
        /// </summary>
        private void ViewModelOnSelectionModeEnabledRequest(bool enabled)
        {
            if (enabled)
            {
                NavigationWindow.ToolbarButtons.Clear();
                NavigationWindow.ToolbarPopupItems.Clear();
                if (NavigationWindow?.ToolbarSearchView != null)
                {
                    NavigationWindow.ToolbarSearchView.Visibility = Visibility.Collapsed;
                }
                NavigationWindow.ToolbarButtons.Add(
                   new ToolbarButtonModel((int)ToolbarItemId.CancelSelecting, CommonResources.common_cancel,
                       MaterialDesignThemes.Wpf.PackIconKind.Close, () => _viewModel.CancelSelectionCommand()));
                NavigationWindow.ToolbarButtons.Add(
                    new ToolbarButtonModel((int)ToolbarItemId.Hide, CommonResources.menu_item_hide,
                        MaterialDesignThemes.Wpf.PackIconKind.EyeOff, () => _viewModel.HideSelectedElementsCommand()));
                NavigationWindow.ToolbarButtons.Add(
                    new ToolbarButtonModel((int)ToolbarItemId.Show, CommonResources.menu_item_show,
                        MaterialDesignThemes.Wpf.PackIconKind.Eye, () => _viewModel.UnHideSelectedElementsCommand()));

                TabControl.IsEnabled = false;
                NavigationWindow.MenuToggleButton.IsEnabled = false;
            }
            else
            {
                SetDefaultMenuItems();
            }


            (ContentFrame.Content as PriceListBasicTabControl)?.SetSelectionModeEnabled(enabled);
        }

        /// <summary>
        /// Undoes every change the two modes make: tabs and menu toggle enabled, search visible,
        /// and the toolbar rebuilt with Refresh plus the Sort, selection-mode, category-order and
        /// Print popup items.
        /// </summary>
        private void SetDefaultMenuItems()
        {
            TabControl.IsEnabled = true;
            NavigationWindow.MenuToggleButton.IsEnabled = true;
            NavigationWindow.ToolbarButtons.Clear();
            NavigationWindow.ToolbarPopupItems.Clear();

            if (NavigationWindow?.ToolbarSearchView != null)
            {
                NavigationWindow.ToolbarSearchView.Visibility = Visibility.Visible;
            }

            NavigationWindow.ToolbarButtons.Add(
                new ToolbarButtonModel((int)ToolbarItemId.Update, CommonResources.common_update,
                    MaterialDesignThemes.Wpf.PackIconKind.Refresh, () => _viewModel.RefreshCommand()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.Sort, CommonResources.price_menu_sort,
                    MaterialDesignThemes.Wpf.PackIconKind.Sort, () => _viewModel.OnSortClick()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.SelectingMode, CommonResources.selection_mode,
                    MaterialDesignThemes.Wpf.PackIconKind.CheckboxMarkedOutline, () => _viewModel.OnSelectionModeClick()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.SortingMode, CommonResources.categories_order_mode,
                    MaterialDesignThemes.Wpf.PackIconKind.CheckboxMarkedOutline, () => _viewModel.OnCategoriesOrderModeClick()));
            NavigationWindow.ToolbarPopupItems.Add(
                new ToolbarButtonModel((int)ToolbarItemId.Print, CommonResources.price_menu_print,
                    MaterialDesignThemes.Wpf.PackIconKind.Printer, () => _viewModel.OnPrintClick()));
        }

        private void ViewModelOnShowCompositeCreationRequested(Tuple<Cydevel.Core.Api.Cydevel.Data.Component[], Guid> obj)
        {
            var compositeCreationControl =
                new CompositeCreationControl(_accountContext, obj.Item1, obj.Item2);
            compositeCreationControl.DialogCloseRequested += tuple =>
            {
                // The first and third lists of the close result are concatenated, e.g. [a, b] and
                // [c] give [a, b, c]; if the first list is null, the ?. makes the whole argument
                // null.
                _viewModel.CompositeCreationClosedCommand(tuple.Item1?.Concat(tuple.Item3).ToList(), tuple.Item2);
                NavigationWindow.HostGrid.Children.Remove(compositeCreationControl);
            };
            NavigationWindow.HostGrid.Children.Add(compositeCreationControl);
        }

        private void ViewModelOnShowItemRequested(ShowItemRequestedArgs showItemRequestedArgs)
        {
            var saleItemWindow =
                             SaleItemWindow.CreateForAdding(_accountContext,
                                 _tenantContext,
                                 showItemRequestedArgs.UnitTitle,
                                 showItemRequestedArgs.BaseToUnitRatio,
                                 showItemRequestedArgs.UnitPrice,
                                 showItemRequestedArgs.ProductServerId,
                                 showItemRequestedArgs.Amount);
            // Closing only removes the overlay; nothing is reported back to the view model.
            saleItemWindow.SaleItemControlClosed += () =>
            {
                NavigationWindow.HostGrid.Children.Remove(saleItemWindow);
            };
            NavigationWindow.HostGrid.Children.Add(saleItemWindow);
        }

        private void ViewModelOnSingleChoiseRequested(SingleChoiseRequestedArgs e)
        {
            // This control is the listener, so the choice arrives in OnRadioDialogResult, which
            // also removes the dialog.
            NavigationWindow.HostGrid.Children.Add(new RadioDialog(e, this) { Dialog = { CloseOnClickAway = true } });
        }

        private void ViewModelOnRepeatActionDialogRequested(RepeatActionDialogRequestedArgs e)
        {
            // The result comes back through OnDialogResult, which removes the dialog.
            NavigationWindow.HostGrid.Children.Add(new ConfirmDialog(e, this));
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            // Enqueuing goes through the application dispatcher's RunOnUiThread helper.
            Application.Current.Dispatcher.RunOnUiThread(() => { Snackbar.MessageQueue.Enqueue(e.Message); });
        }

        private void ViewModelOnScannerRequested(AccountContext e)
        {
            OpenScannerWindow();
        }

        private void OpenScannerWindow() => throw new InvalidOperationException("ProceListTabHubControl OpenScannerWindow error. Please Implement scanner window");

        private void ViewModelOnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            NavigationWindow.HostGrid.Children.Add(new ConfirmDialog(e, this));
        }

        /// <summary>
        /// The explanatory control's button triggers the same refresh as the toolbar's Update
        /// button.
        /// </summary>
        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.RefreshCommand();
        }

        private void TabControl_OnSelected(object sender, RoutedEventArgs e)
        {
            // Index 0 shows the store tab, 1 favorites and 2 the main list; any other index, such
            // as -1, leaves the frame as it is. Reading .Value creates the tab control the first
            // time.
            switch (TabControl.SelectedIndex)
            {
                case 0:
                    ContentFrame.Navigate(_pricelistStoreTabControl.Value);
                    break;
                case 1:
                    ContentFrame.Navigate(_pricelistFavoriteTabControl.Value);
                    break;
                case 2:
                    ContentFrame.Navigate(_pricelistMainTabControl.Value);
                    break;
            }
        }

        private void ProcessSearch(string searchQuery)
        {
            // Ignored unless the frame shows a price-list tab, for example before the first
            // navigation has finished.
            var tab = ContentFrame.Content as PriceListBasicTabControl;
            if (tab == null)
            {
                return;
            }
            tab.SearchQuery = searchQuery;
        }

        private void ViewModelOnClearSearchRequest(object obj)
        {
            var searchView = NavigationWindow.ToolbarSearchView;
            if (searchView == null)
            {
                return;
            }
            searchView.SetQuery(string.Empty);
            // Moves keyboard focus out of the search box before the empty query is applied to the
            // current tab.
            searchView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            ProcessSearch(string.Empty);
        }

        private void OnSyncProgressChanged(PropertyChangedEventArgs e)
        {
            // Item1 is the visibility flag, Item2 the current value, Item3 the total and Item4 the
            // label.
            var progress = _viewModel.SyncProgress;
            HorizontalProgressGrid.Visibility = progress.Item1 ? Visibility.Visible : Visibility.Collapsed;
            // A total of 0 becomes a maximum of 1, so (true, 0, 0, text) shows an empty bar
            // instead of a zero-range one.
            ProgressBar.Maximum = progress.Item3 == 0 ? 1 : progress.Item3;
            ProgressBar.Value = progress.Item2;
            ProgressBarText.Content = progress.Item4;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs e)
        {
            var progressBar = _viewModel.ProgressBar;
            // A value shows the progress control with its text; null hides it.
            if (progressBar.HasValue)
            {
                ProgressBarControl.Description = progressBar.Value.Text;
                ProgressBarControl.Visibility = Visibility.Visible;
                return;
            }
            ProgressBarControl.Visibility = Visibility.Collapsed;
        }

        private void OnExplanatoryChanged(PropertyChangedEventArgs e)
        {
            var explanatory = _viewModel.Explanatory;
            // A value is handed to the control to display; null collapses it.
            if (explanatory.HasValue)
            {
                ExplanatoryControl.Show(explanatory);
                return;
            }
            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void OnWindowTitleChanged(PropertyChangedEventArgs e)
        {
            NavigationWindow.ToolbarTitle = _viewModel.WindowTitle;
        }

        private void OnWindowSubTitleChanged(PropertyChangedEventArgs e)
        {
            NavigationWindow.ToolbarSubtitle = _viewModel.WindowSubTitle;
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // For any other tag, only Negative and Positive are mapped to ConfirmDialogButton and
            // forwarded with the tag; other buttons are not forwarded. The dialog is removed in
            // every case.
            if (tag != _requestCameraPermissionRationalDialogTag && tag != _whenUserDenyCameraPermissinDialogTag)
            {
                switch (button)
                {
                    case DialogButton.Negative:
                        {
                            _viewModel.OnConfirmDialogResult(tag, ConfirmDialogButton.Negative);
                            break;
                        }
                    case DialogButton.Positive:
                        {
                            _viewModel.OnConfirmDialogResult(tag, ConfirmDialogButton.Positive);
                            break;
                        }
                }
            }
            NavigationWindow.HostGrid.Children.Remove(dialog);
        }

        public void OnRadioDialogResult(RadioDialog dialog, int which, string tag)
        {
            // The chosen index and the tag go to the view model before the dialog is removed.
            _viewModel.OnSingleChoiseResult(tag, which);
            NavigationWindow.HostGrid.Children.Remove(dialog);
        }

        #endregion

        private void CreatePropertyBinds()
        {
            // Handlers run through Dispatcher.RunOnUiThread, and _binds owns each subscription.
            // ReadOnlyProperty entries react to property changes, Subscribe entries to request
            // events.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.SyncProgress), OnSyncProgressChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), OnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.WindowTitle), OnWindowTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.WindowSubTitle), OnWindowSubTitleChanged)
                .Subscribe(_viewModel.ShowCompositeCreationRequested, ViewModelOnShowCompositeCreationRequested)
                .Subscribe(_viewModel.ShowItemRequested, ViewModelOnShowItemRequested)
                .Subscribe(_viewModel.SingleChoiseRequested, ViewModelOnSingleChoiseRequested)
                .Subscribe(_viewModel.RepeatActionDialogRequested, ViewModelOnRepeatActionDialogRequested)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.ScannerRequested, ViewModelOnScannerRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested)
                .Subscribe(_viewModel.SelectionModeEnabledRequest, ViewModelOnSelectionModeEnabledRequest)
                .Subscribe(_viewModel.HideSelectedElementsRequest, ViewModelOnHideSelectedElementsRequest)
                .Subscribe(_viewModel.ShowSelectedElementsRequest, ViewModelOnShowSelectedElementsRequest)
                .Subscribe(_viewModel.CategoriesOrderModeEnabledRequest, ViewModelOnCategoriesOrderModeEnabledRequest)
                .Subscribe(_viewModel.SelectUnitRequest, ViewModelOnUnitSelectionRequest)
                .Subscribe(_viewModel.ProductsByBarcodeSelectionRequest, ViewModelOnProductsByBarcodeSelectionRequest)
                .Subscribe(_viewModel.ScanMarkingCodeRequest, ViewModelOnScanMarkingCodeRequest)
                .Subscribe(_viewModel.ClearSearchRequest, ViewModelOnClearSearchRequest)
                .ReadOnlyProperty(nameof(_viewModel.TabNames), _ =>
                {
                    var names = _viewModel.TabNames;
                    // Names and tabs are paired up to the shorter count: four names with three
                    // tabs drop the fourth name, and two names leave the third header unchanged.
                    for (var i = 0; i < names.Length && i < TabControl.Items.Count; i++)
                        ((TabItem)TabControl.Items[i]).Header = names[i];
                })
                .ReadOnlyProperty(nameof(_viewModel.ActionBarMenuVisible), _ =>
                {
                    // Hidden while the list is empty or syncing; shown again unless a selection or
                    // category-order mode holds the toolbar (it disables the tabs).
                    if (!_viewModel.ActionBarMenuVisible)
                        NavigationWindow.ToolbarPopupItems.Clear();
                    else if (NavigationWindow.ToolbarPopupItems.Count == 0 && TabControl.IsEnabled)
                        SetDefaultMenuItems();
                });
        }
    }
}
