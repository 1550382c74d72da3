/*
 * Hosts the info and items views of one store document under a tab control, loading the child
 * control that matches the selected tab into ContentFrame. Both children are built once in the
 * constructor for the same account and document id, and are reused on every tab switch. A version
 * picked in the info view is forwarded to the items view as a snapshot change. The hub's own
 * StoreDocumentInfoTabHubViewModel drives the toolbar title, totals, edit button, explanatory
 * panel, progress bar, toasts, closing and edit navigation. It follows the same order as the
 * children: init and create in the constructor, start on load, stop on unload.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Infrastructure;
using Cydevel.Wpf.Features.StoreDocuments;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    /// <summary>
    /// Interaction logic for StoreDocumentInfoTabHubControl.xaml
    /// </summary>
    public partial class StoreDocumentInfoTabHubControl : UserControl
    {
        private StoreDocumentInfoTabHubViewModel _viewModel;
        /// <summary>
        /// Kept for the hub's lifetime, so switching tabs navigates back to the same instance
        /// instead of a new control.
        /// </summary>
        private StoreDocumentInfoControl _documentInfoControl;
        private StoreDocumentItemsInfoControl _documentItemsControl;
        
        private readonly AccountContext _accountContext;
        private Guid _storeDocumentId;

        public event EventHandler Closed;
        /// <summary>
        /// Set on load from the hosting window; ViewModelOnEditDocument navigates through it.
        /// </summary>
        private NavigationWindow NavigationWindow { get; set; }

        private readonly Disposable _binds = new Disposable();

        public StoreDocumentInfoTabHubControl(AccountContext accountContext, Guid documentId)
        {
            _viewModel = accountContext.Resolver.Resolve<StoreDocumentInfoTabHubViewModel>();
            
            _accountContext = accountContext;
            _storeDocumentId = documentId;
            
            // Both children receive the same account context and document id, so they show the
            // same document.
            _documentInfoControl = new StoreDocumentInfoControl(accountContext, documentId);
            _documentItemsControl = new StoreDocumentItemsInfoControl(accountContext, documentId);
            _documentInfoControl.Closed += DocumentInfoControlOnClosed;
            // Version selections in the info view reach the items view only through this hub.
            _documentInfoControl.DocumentVersionSelected += DocumentInfoControlOnDocumentVersionSelected;

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            InitializeComponent();

            // The view model is initialised for the document before the control loads;
            // StartCommand waits for OnLoaded.
            _viewModel.InitCommand(_storeDocumentId);
            _viewModel.CreateCommand();
        }


        private void DocumentInfoControlOnDocumentVersionSelected(object sender, Guid? e)
        {
            // Passes the selected snapshot id, including null, to the items view.
            _documentItemsControl?.SnapshotChanged(e);
        }
        
        private void DocumentInfoControlOnClosed(object sender, EventArgs e)
        {
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached before selecting tab 0 and then invoked directly. Setting
            // SelectedIndex to a value it already holds raises no SelectionChanged, and without
            // the direct call the frame would stay empty.
            TabControl.SelectionChanged += TabControl_OnSelected;
            TabControl.SelectedIndex = 0;
            TabControl_OnSelected(TabControl, new RoutedEventArgs());
            SetupNavigationWindow();
            BindViewModel();

            _viewModel.StartCommand();
        }

        private void TabControl_OnSelected(object sender, RoutedEventArgs e)
        {
            // Index 0 shows the document info and index 1 the items; any other index leaves the
            // frame's current content.
            switch (TabControl.SelectedIndex)
            {
                case 0:
                    ContentFrame.Navigate(_documentInfoControl);
                    break;
                case 1:
                    ContentFrame.Navigate(_documentItemsControl);
                    break;
            }
        }

        private void ViewModelOnEditDocument(Guid documentId)
        {
            // Opens the store document page for the id the view model supplies, in the window
            // captured on load.
            NavigationWindow.OpenStoreDocumentPage(_accountContext, documentId);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaching here keeps a later load from attaching the tab handler a second time.
            TabControl.SelectionChanged -= TabControl_OnSelected;
            _viewModel.StopCommand();
            _binds.Dispose();
        }

        private void SetupNavigationWindow()
        {
            NavigationWindow = (NavigationWindow)Window.GetWindow(this);
        }

        private void EditButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.EditDocumentCommand();
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            _viewModel.ExplanatoryActionButtonClickCommand(ExplanatoryControl.ExplanatoryTag);
        }

        private void ViewModelOnToastRequested(ToastRequestedArgs obj)
        {
            // Queues the view model's message text on the snackbar.
            Snackbar.MessageQueue.Enqueue(obj.Message);
        }

        private void ViewModelOnCloseRequested()
        {
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.BackPressedCommand();
        }

        private void OnEditButtonTitleChanged(PropertyChangedEventArgs args)
        {
            EditButton.Content = _viewModel.EditButtonTitle;
        }

        private void OnExplanatoryChanged(PropertyChangedEventArgs args)
        {
            if (_viewModel.Explanatory.HasValue)
            {
                var explanatory = _viewModel.Explanatory.Value;
                ExplanatoryControl.Show(explanatory.Title, explanatory.Description, explanatory.ButtonText, null, explanatory.Tag, explanatory.MessageType);
                return;
            }

            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs args)
        {
            if (_viewModel.ProgressBar.HasNoValue)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        private void OnEditButtonContentChanged(PropertyChangedEventArgs args)
        {
            EditButton.Content = _viewModel.EditButtonTitle;
        }

        private void OnTotalTitleChanged(PropertyChangedEventArgs args)
        {
            TotalTitle.Text = _viewModel.TotalTitle;
        }

        private void OnTotalAmountChanged(PropertyChangedEventArgs args)
        {
            TotalAmount.Text = _viewModel.TotalAmount;
        }

        private void OnTotalMoneyChanged(PropertyChangedEventArgs args)
        {
            TotalMoney.Text = _viewModel.TotalMoney;
        }

        private void OnTitleChanged(PropertyChangedEventArgs args)
        {
            ToolbarTitle.Text = _viewModel.Title;
        }

        private void OnEditDocumentButtonVisibleChanged(PropertyChangedEventArgs args)
        {
            // The edit controls are collapsed whenever the view model reports the edit button as
            // not visible.
            EditGrid.Visibility = _viewModel.EditDocumentButtonVisible ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BindViewModel()
        {
            // Registers property handlers and request subscriptions against the view model; they
            // are tracked in _binds and released in OnUnloaded.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.EditButtonTitle), OnEditButtonContentChanged)
                .ReadOnlyProperty(nameof(_viewModel.EditButtonTitle), OnEditButtonTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), OnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalTitle), OnTotalTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalAmount), OnTotalAmountChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalMoney), OnTotalMoneyChanged)
                .ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.EditDocumentButtonVisible), OnEditDocumentButtonVisibleChanged)
                .Subscribe(_viewModel.ToastRequested, ViewModelOnToastRequested)
                .Subscribe(_viewModel.CloseRequested, ViewModelOnCloseRequested)
                .Subscribe(_viewModel.EditDocumentDialogRequested, ViewModelOnEditDocument);
        }
    }
}
