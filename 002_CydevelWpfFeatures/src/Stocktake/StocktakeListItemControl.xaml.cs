/*
 * Row view for one stocktake item whose DataContext is expected to be a StocktakeItemViewModel. A
 * click forwards to its ClickCommand, and on load the amount is shown with its unit. A null or
 * differently typed DataContext throws inside each handler, and the exception is swallowed.
 */
namespace Cydevel.Wpf.Features.Stocktake
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for StocktakeListItemControl.xaml
    /// </summary>
    public partial class StocktakeListItemControl
    {
        public StocktakeListItemControl()
        {
            InitializeComponent();

            this.ButtonContainer.Click += (sender, args) =>
            {
                try
                {
                    ((Cydevel.Core.Features.Stocktake.StocktakeItemViewModel)this.DataContext).ClickCommand();
                }
                catch
                {
                }
            };

            this.Loaded += (o, a) =>
            {
                ShowAmountWithUnit();
            };
        }

        private void ShowAmountWithUnit()
        {
            // Runs once per Loaded, so later DataContext or Amount changes do not refresh the
            // text.
            try
            {
                var item = (Cydevel.Core.Features.Stocktake.StocktakeItemViewModel)this.DataContext;
                CountUnits.Text = Cydevel.Core.Features.Infrastructure.ValuesConverter.GetFormatAmountWithUnit(item.Amount, item.UnitTitle);
            }
            catch
            {
            }
        }
    }
}
