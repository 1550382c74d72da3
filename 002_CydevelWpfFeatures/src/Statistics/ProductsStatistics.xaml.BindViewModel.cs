/*
 * Connects the view model to this control's elements. Each read-only property named with nameof
 * gets a callback that writes its current value into a named element. Four view model requests are
 * routed to handler methods in the other half of this partial class. Everything is registered on a
 * builder that is given _binds and the control's Dispatcher.RunOnUiThread, and OnUnloaded disposes
 * _binds.
 */
using System.Windows;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Statistics
{
	public partial class ProductsStatistics
	{
		private void BindViewModel()
		{
			Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
				.ReadOnlyProperty(nameof(_viewModel.Info), a =>
				{
					// A null Info hides the explanatory panel. Otherwise each field of Info is
					// passed to Show, with null as the fourth argument.
					if (_viewModel.Info != null)
					{
						ExplanatoryControl.Show(_viewModel.Info.Title, _viewModel.Info.Description, _viewModel.Info.ButtonText, null, _viewModel.Info.Tag, _viewModel.Info.MessageType);
					}
					else
						ExplanatoryControl.Visibility = Visibility.Collapsed;
				})
				.ReadOnlyProperty(nameof(_viewModel.ProgressBarInfo), a =>
				{
					// A null ProgressBarInfo hides the bar. Otherwise its Text becomes the bar's
					// description and the bar is shown.
					if (_viewModel.ProgressBarInfo == null)
					{
						ProgressBarControl.Visibility = Visibility.Collapsed;
					}
					else
					{
						ProgressBarControl.Description = _viewModel.ProgressBarInfo.Text;
						ProgressBarControl.Visibility = Visibility.Visible;
					}
				})
				.ReadOnlyProperty(nameof(_viewModel.Refreshing), a => ListProgressIndicator.Visibility = _viewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed)
				.ReadOnlyProperty(nameof(_viewModel.Inactive), a => Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
				.ReadOnlyProperty(nameof(_viewModel.SalesNamesLabel), a => SalesNamesLabelTextBlock.Text = _viewModel.SalesNamesLabel)
				.ReadOnlyProperty(nameof(_viewModel.SalesNamesCount), a => NumberOfTitlesTextBlock.Text = _viewModel.SalesNamesCount)
				.ReadOnlyProperty(nameof(_viewModel.SalesPrice), a => SumTextBlock.Text = _viewModel.SalesPrice)
				.Subscribe(_viewModel.RefreshListRequested, ViewModelOnRefreshListRequested)
				.Subscribe(_viewModel.RangeTypeDialogRequested, ViewModelOnRangeTypeDialogRequested)
				.Subscribe(_viewModel.ConfirmRequested, ViewModelOnConfirmRequested)
				.Subscribe(_viewModel.LaunchSalesDetailScreen, ViewModelLaunchDetailsScreen);
		}
	}
}
