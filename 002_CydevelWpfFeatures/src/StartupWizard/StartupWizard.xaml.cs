/*
 * Code-behind for a multi-step startup wizard view. The constructor resolves the wizard view
 * model, sets it as the DataContext, and sets up one-way bindings that copy view-model property
 * changes into named controls, including swapping the hosted step content when CurrentVm changes.
 * Back and next clicks go to the wizard view model, while the option clicks go to the step view
 * model found in the clicked element's DataContext. The finished event fires on the close button
 * or on the view model's CloseDialogRequested signal, and Loaded and Unloaded start and stop the
 * view model.
 */
using System;
using System.Windows;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.StartupWizard;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.StartupWizard;

public partial class StartupWizard
{
    /// <summary>
    /// Raised with EventArgs.Empty from both the close button and the view model's close request,
    /// so subscribers cannot tell which path triggered it.
    /// </summary>
    public event EventHandler? StartupWizardFinishedEventHandler;
    private readonly StartupWizardViewModel _viewModel;
    /// <summary>
    /// Holds the binding subscriptions built in CreateBindings and is disposed when the control
    /// unloads.
    /// </summary>
    private readonly Disposable _disposable = new();
    
    // UI references are automatically available

    public StartupWizard()
    {
        InitializeComponent();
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

    private void FinishWizard(object e)
    {
        StartupWizardFinishedEventHandler?.Invoke(this, EventArgs.Empty);
    }
    
    private void CloseClick(object sender, RoutedEventArgs e)
    {
        StartupWizardFinishedEventHandler?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Each step handler requires the sender's DataContext to be that step's view model type, or
    /// the cast throws.
    /// </summary>
    private void LeftPlacementClick(object sender, RoutedEventArgs e)
    {
        ((StepCheckPlacementViewModel)((FrameworkElement)sender).DataContext).LeftPlacementClicked();
    }

    private void RightPlacementClick(object sender, RoutedEventArgs e)
    {
        ((StepCheckPlacementViewModel)((FrameworkElement)sender).DataContext).RightPlacementClicked();
    }

    private void AverageSizeClick(object sender, RoutedEventArgs e)
    {
        ((StepStoreTabSizeViewModel)((FrameworkElement)sender).DataContext).AverageSizeClicked();
    }

    private void LargeSizeClick(object sender, RoutedEventArgs e)
    {
        ((StepStoreTabSizeViewModel)((FrameworkElement)sender).DataContext).LargeSizeClicked();
    }

    private void WithIconsClick(object sender, RoutedEventArgs e)
    {
        ((StepCardWithIconsViewModel)((FrameworkElement)sender).DataContext).WithIconsClicked();
    }

    private void WithoutIconsClick(object sender, RoutedEventArgs e)
    {
        ((StepCardWithIconsViewModel)((FrameworkElement)sender).DataContext).WithoutIconsClicked();
    }

    private void CardsSelectedClick(object sender, RoutedEventArgs e)
    {
        ((StepSalePresentationViewModel)((FrameworkElement)sender).DataContext).CardsSelectedCommand();
    }

    private void ListSelectedClick(object sender, RoutedEventArgs e)
    {
        ((StepSalePresentationViewModel)((FrameworkElement)sender).DataContext).ListSelectedCommand();
    }

    private void SystemColorClick(object sender, RoutedEventArgs e)
    {
        // The Tag must be a string holding an integer, for example "2", which sets element 2 of
        // the mode array to true; a non-numeric Tag makes int.Parse throw.
        var radioButton = (FrameworkElement)sender;
        ((StepSystemColorViewModel)radioButton.DataContext).SetModeArrayElement(int.Parse((string)radioButton.Tag), true);
    }

    private void CreateBindings()
    {
        // Each ReadOnlyProperty pairs a view-model property name with a control update, and
        // updates run through Dispatcher.RunOnUiThread. BackButtonIcon.Cross shows the Close icon
        // and any other value shows ArrowLeft. The forward icon collapses on the last step.
        Bind.CreateBuilder(_viewModel, _disposable, Dispatcher.RunOnUiThread)
            .ReadOnlyProperty(nameof(_viewModel.StepCounterText), _ => StepCounterText.Text = _viewModel.StepCounterText)
            .ReadOnlyProperty(nameof(_viewModel.StepDescriptionText), _ => StepDescriptionText.Text = _viewModel.StepDescriptionText)
            .ReadOnlyProperty(nameof(_viewModel.CurrentVm), _ => ContentControl.Content = _viewModel.CurrentVm)
            .ReadOnlyProperty(nameof(_viewModel.IsGoBackButtonEnabled), _ => GoBackButton.IsEnabled = _viewModel.IsGoBackButtonEnabled)
            .ReadOnlyProperty(nameof(_viewModel.BackButtonIcon), _ => GoBackIcon.Kind = _viewModel.BackButtonIcon == BackButtonIcon.Cross ? PackIconKind.Close : PackIconKind.ArrowLeft)
            .ReadOnlyProperty(nameof(_viewModel.GoBackButtonText), _ => GoBackText.Text = _viewModel.GoBackButtonText)
            .ReadOnlyProperty(nameof(_viewModel.GoForwardButtonText), _ => GoForwardText.Text = _viewModel.GoForwardButtonText)
            .ReadOnlyProperty(nameof(_viewModel.IsNotLastStep), _ => GoForwardIcon.Visibility = _viewModel.IsNotLastStep ? Visibility.Visible : Visibility.Collapsed)
            .Subscribe<object>(_viewModel.CloseDialogRequested, FinishWizard);

        // StartCommand runs on every Loaded event, not only the first.
        Loaded += (o, a) => _viewModel.StartCommand();
        Unloaded += (o, a) =>
        {
            // StopCommand runs before the bindings are disposed, so changes it raises can still
            // reach the controls.
            _viewModel.StopCommand();
            _disposable.Dispose();
        };
        // Called after the bindings and lifecycle handlers are attached, so property changes it
        // raises reach the controls.
        _viewModel.CreateCommand();
    }
}
