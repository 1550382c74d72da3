using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.StoreDocuments.Models.Post;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class StoreDocumentItemUserControl
    {
        public StoreDocumentItemUserControl()
        {
            InitializeComponent();
        }

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // DataContext is the StoreDocumentItem from the list's item template. A wrong
                // type, null, or an exception from ClickedCommand is swallowed.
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
