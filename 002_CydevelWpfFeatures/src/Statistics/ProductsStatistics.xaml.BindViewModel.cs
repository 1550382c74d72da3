using System.Windows;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Wpf.Features.Statistics
{
	public partial class ProductsStatistics
	{
		private void BindViewModel()
		{
			// These subscriptions go into _binds, which OnUnloaded disposes. Each Loaded adds them
			// again.
			_binds.Add(
				_viewModel.OnPropertyChanged(x => x.Info, a =>
				{
					// A null Info collapses the notice. Otherwise every shown field comes from
					// Info.
					if (_viewModel.Info != null)
					{
						ExplanatoryControl.Show(_viewModel.Info.Title, _viewModel.Info.Description, _viewModel.Info.ButtonText, null, _viewModel.Info.Tag, _viewModel.Info.MessageType);
					}
					else
						ExplanatoryControl.Visibility = Visibility.Collapsed;
				}),
				_viewModel.OnPropertyChanged(x => x.ProgressBarInfo, a =>
				{
					// A null ProgressBarInfo hides the bar. Otherwise its Text becomes the
					// description.
					if (_viewModel.ProgressBarInfo == null)
					{
						ProgressBarControl.Visibility = Visibility.Collapsed;
					}
					else
					{
						ProgressBarControl.Description = _viewModel.ProgressBarInfo.Text;
						ProgressBarControl.Visibility = Visibility.Visible;
					}
				}),
				_viewModel.OnPropertyChanged(x => x.Refreshing, a => ListProgressIndicator.Visibility = _viewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed),
				_viewModel.OnPropertyChanged(x => x.Refreshing, a => ListProgressIndicator.Visibility = _viewModel.Refreshing ? Visibility.Visible : Visibility.Collapsed),
				_viewModel.OnPropertyChanged(x => x.Inactive, a => Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed)
			);
		}
	}
}
