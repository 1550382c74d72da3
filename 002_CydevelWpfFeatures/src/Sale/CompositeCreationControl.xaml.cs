/*
 * Hosts a picker for composite sale items. The control resolves a CompositeCreationViewModel for
 * the given components and product id, copies its properties into the toolbar, progress bar and
 * item list, and passes clicks and button presses back to it as commands. The view model is
 * created in the constructor, bound and started on Loaded, then unbound, stopped and closed on
 * Unloaded, in that order. A nested selection opens another instance of this control in the
 * navigation window's HostGrid, closes this one's Dialog meanwhile, and feeds the nested result
 * back to the view model. An optional on-screen keyboard appears under the search box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Helpers;
using Wosk;

namespace Cydevel.Wpf.Features.Sale
{
       public partial class CompositeCreationControl
    {
        private readonly AccountContext _accountContext;
        private readonly CompositeCreationViewModel _viewModel;
        /// <summary>
        /// Holds every registration made in BindViewModel; disposing it on Unloaded releases them
        /// together.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();

        /// <summary>
        /// Created lazily and null whenever it is not shown; the focus, close and click handlers
        /// test it before touching SearchKeyboardGrid.
        /// </summary>
        private WoskKeyboard _keyboard;

        /// <summary>
        /// Read from the hosting window on Loaded; nested composite controls are added to and
        /// removed from its HostGrid.
        /// </summary>
        private NavigationWindow _navigationWindow;

        /// <summary>
        /// Rebuilt from the view model's CompositeItems, with one SaleItemElement per item.
        /// </summary>
        public ObservableCollection<object> Items2 { get; } = new ObservableCollection<object>();

        /// <summary>
        /// Carries the view model's close result (selected components, product, accessories); a
        /// parent instance listens to it when this control is shown as a nested selection.
        /// </summary>
        public event Action<( List<SaleItemComponent> components, Core.Api.Cydevel.Data.Product product, List<SaleItemComponent> accessories)> DialogCloseRequested;

        public CompositeCreationControl(AccountContext accountContext, Core.Api.Cydevel.Data.Component[] components, Guid productId)
        {
            _accountContext = accountContext;
            // A view model comes from the account's resolver, and CreateCommand gives it the
            // components and product id before any binding exists.
            _viewModel = accountContext.Resolver.Resolve<CompositeCreationViewModel>();
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The control is its own DataContext, so markup bindings resolve against members such
            // as Items2.
            DataContext = this;
            _viewModel.CreateCommand(components, productId);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            _navigationWindow = (NavigationWindow)Window.GetWindow(this);
            ToolbarSearchView.SearchTextBox.GotFocus += ToolbarSearchViewOnGotFocus;
            ToolbarSearchView.SearchTextBox.LostFocus += ToolbarSearchViewOnLostFocus;
            // PreviewMouseDown reuses the focus handler, so a click on the search box can show the
            // keyboard even when focus does not change.
            ToolbarSearchView.SearchTextBox.PreviewMouseDown += ToolbarSearchViewOnGotFocus;
            // Bindings are registered before StartCommand, so changes the view model makes while
            // starting reach the UI.
            BindViewModel();
            ApplyLocalization();
            _viewModel.StartCommand();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ToolbarSearchView.SearchTextBox.GotFocus -= ToolbarSearchViewOnGotFocus;
            ToolbarSearchView.SearchTextBox.LostFocus -= ToolbarSearchViewOnLostFocus;
            ToolbarSearchView.SearchTextBox.PreviewMouseDown -= ToolbarSearchViewOnGotFocus;
            // Registrations are released before StopCommand and CloseCommand, so changes raised
            // while the view model shuts down no longer touch the controls.
            _propertyBinds.Dispose();
            _viewModel.StopCommand();
            _viewModel.CloseCommand();
        }

        private void OnNewSearchTextRequested(string obj)
        {
            ToolbarSearchView.SetQuery(obj);
        }

        private void ViewModelOnCloseRequested((List<SaleItemComponent> components, Core.Api.Cydevel.Data.Product product, List<SaleItemComponent> accessories) obj)
        {
            DialogCloseRequested?.Invoke(obj);
        }

        private void ViewModelOnShowCompositeCreationRequested((Core.Api.Cydevel.Data.Component[] components, Guid productId) obj)
        {
            // The nested instance gets the same account and the components and product id from the
            // request.
            var compositeCreationControl = new CompositeCreationControl(_accountContext, obj.components, obj.productId);
            compositeCreationControl.Margin = new Thickness(0, 0, 0, -50);
            compositeCreationControl.DialogCloseRequested += tuple =>
            {
                // Components and accessories are merged into one list for the view model; a null
                // component list is passed on as null.
                _viewModel.CompositeCreationClosedCommand(tuple.components?.Concat(tuple.accessories).ToList(), tuple.product);
                _navigationWindow.HostGrid.Children.Remove(compositeCreationControl);
                Dialog.IsOpen = true;
            };
            // This control's Dialog stays closed while the nested control is in HostGrid, and the
            // close handler above reopens it.
            Dialog.IsOpen = false;
            _navigationWindow.HostGrid.Children.Add(compositeCreationControl);
        }

        private void ToolbarSearchViewOnLostFocus(object sender, RoutedEventArgs e)
        {
            // Only a shown keyboard needs removing; the reference is dropped so the next focus
            // builds a new one.
            if (_keyboard != null)
            {
                SearchKeyboardGrid.Children.Remove(_keyboard);
                SearchKeyboardGrid.Visibility = Visibility.Hidden;
                _keyboard = null;
            }
        }

        private void ToolbarSearchViewOnGotFocus(object sender, RoutedEventArgs e)
        {
            // With the soft keyboard setting off, focus changes leave the grid untouched.
            if (!_viewModel.SoftKeyboardOn)
            {
                return;
            }
            if (_keyboard == null)
            {
                _keyboard = new WoskKeyboard();
                // Closing from the keyboard moves focus to the search icon, away from the search
                // box.
                _keyboard.CloseClicked += (o, args) =>
                 {
                     SearchKeyboardGrid.Children.Remove(_keyboard);
                     SearchKeyboardGrid.Visibility = Visibility.Hidden;
                     _keyboard = null;
                     ToolbarSearchView.SearchIcon.Focus();
                 };
            }

            // Removing and then adding leaves the keyboard as a child of the grid with the grid
            // visible, whether or not it was there before.
            if (SearchKeyboardGrid.Children.Contains(_keyboard))
            {
                SearchKeyboardGrid.Children.Remove(_keyboard);
            }
            if (!SearchKeyboardGrid.Children.Contains(_keyboard))
            {
                SearchKeyboardGrid.Children.Add(_keyboard);
                SearchKeyboardGrid.Visibility = Visibility.Visible;
            }
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs e)
        {
            // The enqueue goes through the application dispatcher's RunOnUiThread helper, so the
            // snackbar is touched from the UI dispatcher.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                Snackbar.MessageQueue.Enqueue(e.Message);
            });
        }

        private void BindViewModel()
        {
            // Registers one update per view model property and one handler per view model event,
            // with _propertyBinds as owner and the dispatcher's RunOnUiThread passed in for
            // running them.
            Bind.CreateBuilder(_viewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.IsSynchronized), a =>
                {
                    // The progress bar stays visible until IsSynchronized becomes true.
                    ProgressBar.Visibility = _viewModel.IsSynchronized ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
                })
                // Click handlers are detached from the old elements before the list is rebuilt, so
                // discarded elements stop calling back.
                .ReadOnlyProperty(nameof(_viewModel.CompositeItems), a =>
                {
                    foreach (var item in Items2)
                    {
                        var oldElement = item as SaleItemElement;
                        if (oldElement != null)
                        {
                            oldElement.Clicked -= SaleItemElementOnClicked;
                        }
                    }

                    // When CompositeItems is null, Items2 keeps its old elements, whose handlers
                    // were already detached above.
                    if (_viewModel.CompositeItems != null)
                    {
                        Items2.Clear();

                        foreach (var item in _viewModel.CompositeItems)
                        {
                            // Each element receives the PriceList current at the time
                            // CompositeItems changes.
                            var model = new SaleItemElement(_viewModel.PriceList, item);
                            model.Clicked += SaleItemElementOnClicked;
                            Items2.Add(model);
                        }
                    }
                })
                .ReadOnlyProperty(nameof(_viewModel.Title), a => ToolBarTitle.Content = _viewModel.Title)
                .ReadOnlyProperty(nameof(_viewModel.Subtitle), a => SubTitle.Content = _viewModel.Subtitle)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), a =>
                    Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
                .TwoWay<SearchArgs>(nameof(_viewModel.SearchQuery),
                    a => ToolbarSearchView.SetQuery(_viewModel.SearchQuery),
                    arg => _viewModel.SearchQuery = ToolbarSearchView.Query,
                    handler => ToolbarSearchView.SearchCalled += handler,
                    handler => ToolbarSearchView.SearchCalled -= handler)
                .Subscribe(_viewModel.CloseRequested, ViewModelOnCloseRequested)
                .Subscribe(_viewModel.ShowCompositeCreationRequested, ViewModelOnShowCompositeCreationRequested)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.NewSearchTextRequested, OnNewSearchTextRequested);
        }

        /// <summary>
        /// Sends the clicked element's component to the view model, removes a visible keyboard and
        /// clears the search box for the next search.
        /// </summary>
        private void SaleItemElementOnClicked(object sender, SaleItemElement saleItemElement)
        {
            _viewModel.ItemClickedCommand(saleItemElement.Component);
            if (_keyboard != null && SearchKeyboardGrid.Visibility != Visibility.Hidden)
            {
                SearchKeyboardGrid.Children.Remove(_keyboard);
                SearchKeyboardGrid.Visibility = Visibility.Hidden;
                _keyboard = null;
            }
            ToolbarSearchView.SetQuery("");
        }

        private void ApplyLocalization()
        {
            // Only the progress bar label is localized here.
            ProgressBar.Label.Content = CommonResources.sync_in_process;
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.BackPressedCommand();
        }

        private void CloseButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ClosePressedCommand();
        }
    }
}
