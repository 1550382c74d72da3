/*
 * Fills one document-item row from a StoreDocumentItem data context and hands button clicks to
 * that item.
 */
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using Cydevel.Core.Features.Infrastructure;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class StoreDocumentItemUserControl
    {
        public StoreDocumentItemUserControl()
        {
            InitializeComponent();
            // The texts are set in code rather than bound, so the row is refilled whenever a new
            // item is assigned as its data context.
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Title and picture come from the item's price list; the total shows only where the
        /// document shows prices.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context, including null, leaves the texts as they were.
            if (!(DataContext is StoreDocumentItem item))
            {
                return;
            }

            // With no price list or no matching product, product is null, so the title and picture
            // are set to null.
            var product = item.PriceList?.GetPriceListItemByServerId(item.ProductId);
            ItemTitle.Text = product?.Title;
            ItemImage.ImageUrl = product?.PictureURL;
            ItemAmount.Text = ValuesConverter.GetFormatAmountWithUnit(item.Amount, item.UnitTitle);
            ItemTotal.Text = item.PriceVisible ? ValuesConverter.GetFormatPrice(item.Total) : string.Empty;
        }

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // A data context that is not a StoreDocumentItem makes the cast throw; the catch
                // drops that and any exception from ClickedCommand, so a click never raises an
                // error.
                var item = (StoreDocumentItem) DataContext;
                item.ClickedCommand();
            }
            catch
            {
                // ignored
            }
        }
    }
}
