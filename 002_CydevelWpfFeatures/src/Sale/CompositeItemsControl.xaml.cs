/*
 * Shows the components of a composite sale item by driving a CompositeItemsViewModel resolved from
 * the account's resolver. The constructor starts the view model with the given components. On
 * Loaded, the view model's IsSynchronized, CompositeItems and Title changes and its CloseRequested
 * signal are wired to handlers. On Unloaded, those bindings are disposed and the view model's
 * close command runs. Component changes become SaleItemElement objects in Items2, which the XAML
 * reaches because the control is its own DataContext. Both the back button and the view model's
 * close request surface as DialogCloseRequested.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class CompositeItemsControl : UserControl
    {
        public event Action DialogCloseRequested;

        private CompositeItemsViewModel ViewModel { get; }
        /// <summary>
        /// Collects the bindings made in BindViewModel so that Unloaded can release them all in one
        /// call.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();

        public ObservableCollection<object> Items2 { get; } = new ObservableCollection<object>();

        public CompositeItemsControl(AccountContext accountContext, List<SaleItemComponent> components)
        {
            ViewModel = accountContext.Resolver.Resolve<CompositeItemsViewModel>();
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // The control binds to itself rather than to the view model, so XAML paths resolve
            // against Items2 and other members of this control.
            this.DataContext = this;

            ViewModel.CreateCommand(components);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel();
            ApplyLocalization();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Bindings are released first, so changes raised while the view model closes no longer
            // reach this control's handlers.
            _propertyBinds.Dispose();
            ViewModel.CloseCommand();
        }

        private void ApplyLocalization()
        {
            ProgressBar.Label.Content = CommonResources.sync_in_process;
        }

        private void ViewModelOnCloseRequested()
        {
            DialogCloseRequested?.Invoke();
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            DialogCloseRequested?.Invoke();
        }

        private void OnIsSynchronizedChanged(PropertyChangedEventArgs args)
        {
            // Hidden, rather than Collapsed, keeps the bar's layout space after syncing finishes,
            // so the content around it does not shift.
            ProgressBar.Visibility = ViewModel.IsSynchronized ? Visibility.Hidden : Visibility.Visible;
        }

        private void OnCompositeItemsChanged(PropertyChangedEventArgs args)
        {
            // A null list leaves the last shown items in place instead of clearing them.
            if (ViewModel.CompositeItems == null)
                return;

            // The rebuild runs on the UI thread because Items2 is an ObservableCollection the view
            // is bound to. Each component is wrapped with the PriceList current at that moment, so
            // a later price-list change alone does not refresh the elements.
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                Items2.Clear();
                foreach (SaleItemComponent component in ViewModel.CompositeItems)
                {
                    var element = new SaleItemElement(ViewModel.PriceList, component);
                    Items2.Add(element);
                }
            });
        }

        private void OnTitleChanged(PropertyChangedEventArgs args)
        {
            ToolBarTitle.Content = ViewModel.Title;
        }

        private void BindViewModel()
        {
            // Each handler is dispatched through RunOnUiThread and registered into _propertyBinds.
            Bind.CreateBuilder(ViewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(ViewModel.IsSynchronized), OnIsSynchronizedChanged)
                .ReadOnlyProperty(nameof(ViewModel.CompositeItems), OnCompositeItemsChanged)
                .ReadOnlyProperty(nameof(ViewModel.Title), OnTitleChanged)
                .Subscribe(ViewModel.CloseRequested, ViewModelOnCloseRequested);
        }
    }
}
