/*
 * Shows a dialog that asks for marking codes for either one product name or a component request,
 * and passes the view model's results to callers as events. Each constructor resolves a new view
 * model from the account's resolver, calls CreateCommand with its input and labels the single
 * button. Bindings are built on Loaded, just before StartCommand, and disposed on Unloaded, just
 * before StopCommand. So the title, error and product name texts and the close requests only reach
 * the dialog while it is in the visual tree.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;

#endregion

namespace Cydevel.Wpf.Features.Sale
{
    public partial class ScanMarkingCodeDialog
    {
        private readonly AccountContext _accountContext;
        /// <summary>
        /// Passed to the bind builder, so disposing it in OnUnloaded ends every property and
        /// close-request subscription made in BindViewModel.
        /// </summary>
        private readonly Disposable _propertyBinds = new Disposable();
        private ScanMarkingCodeViewModel _viewModel;

        public ScanMarkingCodeDialog(AccountContext accountContext, string productName, bool canSkip = false)
        {
            _accountContext = accountContext;
            _viewModel = _accountContext.Resolver.Resolve<ScanMarkingCodeViewModel>();
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            // CreateCommand runs in the constructor, before Loaded, so the view model already has
            // its input when OnLoaded calls StartCommand.
            _viewModel.CreateCommand(productName);
            // With canSkip true the button reads skip, otherwise cancel; either label calls the
            // same OkClickedCommand.
            OkButton.Content = canSkip ? Core.Resources.Strings.CommonResources.common_skip
                : Core.Resources.Strings.CommonResources.common_cancel;
        }

        public ScanMarkingCodeDialog(AccountContext accountContext, ComponentMarkingCodesRequest request, bool canSkip = false)
        {
            _accountContext = accountContext;
            _viewModel = _accountContext.Resolver.Resolve<ScanMarkingCodeViewModel>();
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            _viewModel.CreateCommand(request);
            OkButton.Content = canSkip ? Core.Resources.Strings.CommonResources.common_skip
                : Core.Resources.Strings.CommonResources.common_cancel;
        }

        /// <summary>
        /// Raised with the single code from the view model's CloseRequest; the dialog does not
        /// close itself, so subscribers must do it.
        /// </summary>
        public event EventHandler<string> ScanDialogClosed;
        public event EventHandler<List<string>> ScanDialogMultipleClosed;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            BindViewModel();
            _viewModel.StartCommand();
        }

        private void BindViewModel()
        {
            // Handlers are passed through the dispatcher's RunOnUiThread helper because they write
            // to WPF text blocks.
            Bind.CreateBuilder(_viewModel, _propertyBinds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.Title), OnTitleChanged)
                .ReadOnlyProperty(nameof(_viewModel.ErrorName), OnErrorNameChanged)
                .ReadOnlyProperty(nameof(_viewModel.ProductName), OnProductNameChanged)
                .Subscribe(_viewModel.CloseRequest, ViewModelOnCloseRequest)
                .Subscribe(_viewModel.CloseMultipleRequest, ViewModelOnCloseMultipleRequest);
        }

        private void ViewModelOnCloseMultipleRequest(List<string> obj)
        {
            ScanDialogMultipleClosed?.Invoke(this, obj);
        }

        private void ViewModelOnCloseRequest(string obj)
        {
            ScanDialogClosed?.Invoke(this, obj);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Bindings are removed first so that changes made while the view model stops no longer
            // reach the controls.
            _propertyBinds.Dispose();
            _viewModel.StopCommand();
        }

        private void OkButtonClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.OkClickedCommand();
        }

        private void OnTitleChanged(PropertyChangedEventArgs e)
        {
            DialogTitle.Text = _viewModel.Title;
        }

        private void OnErrorNameChanged(PropertyChangedEventArgs e)
        {
            ErrorTitle.Text = _viewModel.ErrorName;
        }

        private void OnProductNameChanged(PropertyChangedEventArgs e)
        {
            ProductName.Text = _viewModel.ProductName;
        }
    }
}
