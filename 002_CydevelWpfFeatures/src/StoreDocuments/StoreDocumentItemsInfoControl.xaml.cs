/*
 * Shows the full items of one store document together with an explanatory message and a progress
 * indicator driven by the view model. The constructor resolves the view model, initializes it with
 * the document id and exposes its item list for binding. On Loaded it subscribes to the view
 * model's Explanatory and ProgressBar properties and starts the view model; on Unloaded it
 * releases those subscriptions. Snapshot changes and the explanatory button are forwarded to the
 * view model as commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.StoreDocuments.Models.Get;
using Cydevel.Core.Features.StoreDocuments.ViewModels;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Properties;
using System.Windows;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class StoreDocumentItemsInfoControl
    {
        private StoreDocumentItemInfoListViewModel _viewModel;

        /// <summary>
        /// Taken once in the constructor; the XAML binds to it through DataContext = this.
        /// </summary>
        public IListData<StoreDocumentItemFullGet> Items2 { get; }
        /// <summary>
        /// Owns the property subscriptions made in SetupBinds; disposed on Unloaded.
        /// </summary>
        private readonly Disposable _binds;

        /// <summary>
        /// Shows the items of one store document; the list is the view model's own.
        /// </summary>
        public StoreDocumentItemsInfoControl(AccountContext accountContext, Guid storeDocumentId)
        {
            // Checked first because its Resolver is read on the next line.
            if (accountContext == null) throw new ArgumentNullException(nameof(accountContext));
            _viewModel = accountContext.Resolver.Resolve<StoreDocumentItemInfoListViewModel>();
            _viewModel.Init(storeDocumentId);
            _binds = new Disposable();
            Items2 = _viewModel.StoreDocumentItems;
            DataContext = this;

            // Items2 and DataContext are set before this, so bindings resolve as the XAML loads.
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SetupBinds();
            // Binds are set up first so property changes made on start reach the handlers.
            _viewModel.StartCommand();
        }


        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _binds.Dispose();
        }

        public void SnapshotChanged(Guid? snapshotId)
        {
            // A null id is passed on as it is; the view model decides what it selects.
            _viewModel.SnapshotChangedCommand(snapshotId);
        }

        private void ExplanatoryControl_OnButtonClicked(object sender, EventArgs e)
        {
            // The tag currently held by the control is sent back with the command.
            _viewModel.ExplanatoryActionButtonClickCommand(ExplanatoryControl.ExplanatoryTag);
        }

        private IReadOnlyList<StoreDocumentItemFullGet> CreateItems(IReadOnlyList<StoreDocumentItemFullGet> source)
        {
            var items = new List<StoreDocumentItemFullGet>(source.Count);
            items.AddRange(_viewModel.StoreDocumentItems);
            return items;
        }

        private void OnExplanatoryChanged(PropertyChangedEventArgs e)
        {
            // With a value, Show fills the control from its title, description, button text, tag
            // and message type, passing null as the fourth argument; with none, the control is
            // collapsed.
            if (_viewModel.Explanatory.HasValue)
            {
                var explanatory = _viewModel.Explanatory.Value;
                ExplanatoryControl.Show(explanatory.Title, explanatory.Description, explanatory.ButtonText, null, explanatory.Tag, explanatory.MessageType);
                return;
            }

            ExplanatoryControl.Visibility = Visibility.Collapsed;
        }

        private void OnProgressBarChanged(PropertyChangedEventArgs e)
        {
            // No value hides the bar; otherwise its text becomes the description and the bar is
            // shown.
            if (_viewModel.ProgressBar.HasNoValue)
            {
                ProgressBarControl.Visibility = Visibility.Collapsed;
                return;
            }

            ProgressBarControl.Description = _viewModel.ProgressBar.Value.Text;
            ProgressBarControl.Visibility = Visibility.Visible;
        }

        private void SetupBinds()
        {
            // Each handler runs when the named property changes, on the UI thread through
            // Dispatcher.RunOnUiThread.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Explanatory), OnExplanatoryChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProgressBar), OnProgressBarChanged);
        }
    }
}
