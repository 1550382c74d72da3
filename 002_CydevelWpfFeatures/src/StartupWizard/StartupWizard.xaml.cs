using System;
using System.Windows;
using Cydevel.Core.Features.StartupWizard;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.StartupWizard;

public partial class StartupWizard
{
    /// <summary>
    /// Raised both by the close button and by FinishWizard; the host treats either as setup being
    /// finished, so there is no separate cancel signal.
    /// </summary>
    public event EventHandler? StartupWizardFinishedEventHandler;
    private readonly StartupWizardViewModel _viewModel;
    private readonly Disposable _disposable = new();
    
    // UI references are automatically available

    public StartupWizard()
    {
        InitializeComponent();
        // Resolved after InitializeComponent so the named XAML elements exist before
        // CreateBindings wires them to the view model.
        _viewModel = App.Resolver.Resolve<StartupWizardViewModel>();
        DataContext = _viewModel;
        CreateBindings();
    }

    private void GoBackClick(object sender, RoutedEventArgs e)
    {
        _viewModel.GoBackCommand();
    }

    private void GoForwardClick(object sender, RoutedEventArgs e)
    {
        _viewModel.GoNextCommand();
    }

    /// <summary>
    /// The argument is ignored; finishing and closing raise the same event.
    /// </summary>
    private void FinishWizard(object e)
    {
        StartupWizardFinishedEventHandler?.Invoke(this, EventArgs.Empty);
    }
    
    private void CloseClick(object sender, RoutedEventArgs e)
    {
        StartupWizardFinishedEventHandler?.Invoke(this, EventArgs.Empty);
    }

    private void CreateBindings()
    {
        Bind.CreateBuilder(_viewModel, _disposable, Dispatcher.RunOnUiThread)
            .ReadOnlyProperty(nameof(_viewModel.StepCounterText), _ => StepCounterText.Text = _viewModel.StepCounterText)
            .ReadOnlyProperty(nameof(_viewModel.StepDescriptionText), _ => StepDescriptionText.Text = _viewModel.StepDescriptionText)
            .ReadOnlyProperty(nameof(_viewModel.CurrentVm), _ => ContentControl.Content = _viewModel.CurrentVm)
            .Subscribe<object>(_viewModel.CloseDialogRequested, FinishWizard);

        Loaded += (o, a) => _viewModel.StartCommand();
        Unloaded += (o, a) =>
        {
            _viewModel.StopCommand();
            _disposable.Dispose();
        };
        _viewModel.CreateCommand();
    }
}
