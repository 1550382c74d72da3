/*
 * Shows one stocktake category item: once the control has loaded it waits 300 ms and sets its
 * image from the view model's PictureUrl, and a click calls the view model's ClickCommand.
 */
using System.Windows.Controls;
using System.Windows;
using System.Threading.Tasks;
using Cydevel.Core.Features.Stocktake;

namespace Cydevel.Wpf.Features.Stocktake
{
    public partial class StocktakeCategoryItemControl : UserControl
    {
        public StocktakeCategoryItemControl()
        {
            InitializeComponent();

            // Any exception is swallowed. This includes a DataContext that is not a
            // StocktakeAddedCategoryViewModel, which fails the cast, and a null DataContext, which
            // fails on reading PictureUrl.
            Loaded += async (sender, args) =>
            {
                try
                {
                    await Task.Delay(300);
                    // The null assignment comes first, so the next assignment is a change from
                    // null even when the same URL was already set.
                    ItemImage.ImageUrl = null;
                    ItemImage.ImageUrl =
                        ((StocktakeAddedCategoryViewModel)(DataContext)).PictureUrl;
                }
                catch
                {
                }

            };
        }

        /// <summary>
        /// A wrong or missing DataContext is ignored here in the same way as in the Loaded handler.
        /// </summary>
        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ((StocktakeAddedCategoryViewModel)DataContext).ClickCommand();
            }
            catch
            {
            }
        }
    }
}
