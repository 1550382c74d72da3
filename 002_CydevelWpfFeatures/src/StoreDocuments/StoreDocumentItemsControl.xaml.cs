/*
 * Hosts the item list of one store document and routes its events between the view model and the
 * window. The constructor resolves and initializes the view model and takes its item collection.
 * Loaded finds the hosting navigation window, hooks collection changes and view-model requests,
 * then starts the view model; Unloaded detaches, stops and releases in turn. Item clicks go to the
 * view model, which may request an editing panel or a confirm dialog; both are added to the
 * window's HostGrid and removed when they close. Requests are only subscribed in Loaded, after
 * _navigationWindow is set.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;
using Cydevel.Wpf.Features.Helpers.Dialogs;
using Cydevel.Wpf.Helpers.Controls;
using Cydevel.Wpf.Properties;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class StoreDocumentItemsControl : UserControl, INotifyPropertyChanged, ConfirmDialog.IOnConfirmDialogResultListener
    {
        private readonly AccountContext _accountContext;
        private readonly Guid _storeDocumentId;
        /// <summary>
        /// The view model's own collection, exposed for XAML binding; its items are hooked for
        /// Clicked when it is taken and again after each change.
        /// </summary>
        public IListData<StoreDocumentItem> Items2 { get; private set; }

        private Infrastructure.NavigationWindow _navigationWindow;
        private StoreDocumentItemListViewModel _viewModel;
        /// <summary>
        /// Holds the view-model subscriptions made in SetupBinds; disposed on Unloaded.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        public StoreDocumentItemsControl(AccountContext accountContext, Guid storeDocumentId)
        {
            _accountContext = accountContext;
            _storeDocumentId = storeDocumentId;

            _viewModel = accountContext.Resolver.Resolve<StoreDocumentItemListViewModel>();
            _viewModel.Init(_storeDocumentId);
            InitItemsList();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // DataContext is set before InitializeComponent so bindings to Items2 resolve as the
            // XAML is built.
            DataContext = this;
            InitializeComponent();
        }

        private void InitItemsList()
        {
            Items2 = _viewModel.StoreDocumentItems;

            foreach (var item in Items2)
            {
                // Removing first keeps exactly one handler per item, since callers may run this
                // over items already hooked.
                item.Clicked -= DocumentItemOnClicked;
                item.Clicked += DocumentItemOnClicked;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Undoes OnLoaded: detach the collection handler, stop the view model, then release
            // the request subscriptions.
            Items2.CollectionChanged -= Items2OnCollectionChanged;
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The cast throws if the control sits in any other window type; the panels and dialogs
            // below need its HostGrid.
            _navigationWindow =
                (Infrastructure.NavigationWindow) Window.GetWindow(this);

            Items2.CollectionChanged += Items2OnCollectionChanged;

            // Subscriptions come before StartCommand so requests raised once the view model starts
            // reach the handlers.
            SetupBinds();

            _viewModel.StartCommand();
        }

        private void Items2OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Walks every item, not just new ones, so the unsubscribe-then-subscribe pair keeps
            // one handler each after any add, remove or reset.
            foreach (var item in Items2)
            {
                item.Clicked -= DocumentItemOnClicked;
                item.Clicked += DocumentItemOnClicked;
            }
        }

        private void ViewModelOnItemDialogRequested(StoreDocumentItem obj)
        {
            Application.Current.Dispatcher.RunOnUiThread(() =>
            {
                // The editing panel is built from the clicked item's product id, amount and id
                // plus this control's document id.
                var itemInfoControl = StoreDocumentItemInfoControl.NewInstanceForEditing(_accountContext, obj.ProductId, _storeDocumentId, obj.Amount, obj.Id);

                // The close handler is attached before the panel is shown; it removes the panel
                // from the host grid and tells the view model the item dialog has ended.
                itemInfoControl.WindowClosed += (o, e) =>
                {
                    _navigationWindow.HostGrid.Children.Remove(itemInfoControl);
                    _viewModel.ItemClosedCommand();
                };

                _navigationWindow.HostGrid.Children.Add(itemInfoControl);
            });
        }

        private void ViewModelOnConfirmDialogRequested(Core.Helpers.ViewModel.ConfirmDialogRequestedArgs obj)
        {
            // This control is passed as the result listener, so OnDialogResult receives the
            // outcome.
            var dialog = new ConfirmDialog(obj, this);
            dialog.Dialog.CloseOnClickAway = true;

            _navigationWindow.HostGrid.Children.Add(dialog);
        }

        private void DocumentItemOnClicked(object sender, StoreDocumentItem e)
        {
            _viewModel.StoreDocumentItemClicked(e);
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button)
        {
            // Whatever button was chosen, the dialog is only removed; tag and button are not used
            // here.
            _navigationWindow.HostGrid.Children.Remove(dialog);
        }

        private void SetupBinds()
        {
            // Handlers are marshalled through Dispatcher.RunOnUiThread and their subscriptions are
            // held by _binds.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .Subscribe(_viewModel.ItemDialogRequested, ViewModelOnItemDialogRequested)
                .Subscribe(_viewModel.ConfirmDialogRequested, ViewModelOnConfirmDialogRequested);
        }
    }
}
