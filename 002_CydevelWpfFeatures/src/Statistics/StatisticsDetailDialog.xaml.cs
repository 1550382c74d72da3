/*
 * A dialog that shows one sales statistic detail. The given info object becomes the DataContext
 * for the dialog's bindings, and BackOnMouseDown raises StatisticsDetailDialogResulted to tell the
 * owner.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Cydevel.Core.Features.Statistics;

namespace Cydevel.Wpf.Features.Statistics
{
    public partial class StatisticsDetailDialog : UserControl
    {
        public event System.Action StatisticsDetailDialogResulted;

        public StatisticsDetailDialog()
        {
            InitializeComponent();
        }

        public StatisticsDetailDialog(ProductsStatisticsViewModel.SalesStatisticDetailInfo info)
        {
            InitializeComponent();
            DataContext = info;
        }

        private void BackOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscriber, the null-conditional call does nothing.
            StatisticsDetailDialogResulted?.Invoke();
        }
    }
}
