/*
 * Code-behind that fills a sale item's detail view with a trade point name and an amount,
 * highlighting the case where the amount is zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cydevel.Core.Features.PriceList;

namespace Cydevel.Wpf.Features.Sale
{
    /// <summary>
    /// Interaction logic for SaleItemDetailsUserControl.xaml
    /// </summary>
    public partial class SaleItemDetailsUserControl : UserControl
    {
        public SaleItemDetailsUserControl()
        {
            InitializeComponent();
        }

        public void SetData(string tradePoint, FillItemsAmountResult amount)
        {
            TradePoint.Text = tradePoint;
            // Only an amount of exactly zero shows the common no-amount resource text; any other
            // value, negatives included, shows AmountWithUnit.
            Amount.Content =
                amount.Amount == 0
                    ? Core.Resources.Strings.CommonResources.common_amount_no
                    : amount.AmountWithUnit;
            // Zero uses the PrimaryHueMidBrush resource, and FindResource throws if no such key is
            // found; other amounts are black.
            Amount.Foreground =
                amount.Amount == 0
                    ? (SolidColorBrush)FindResource("PrimaryHueMidBrush")
                    : Brushes.Black;
        }
    }
}
