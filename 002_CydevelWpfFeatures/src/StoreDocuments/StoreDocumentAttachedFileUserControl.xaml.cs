/*
 * A row control for one attachment that forwards clicks on its delete button, its button container
 * and its retry button to the matching command of the StoreDocumentAttachmentItemViewModel held in
 * DataContext. Each handler checks the DataContext type first, so with no data context or a
 * different one a click does nothing.
 */
using System.Windows.Controls;
using Cydevel.Core.Features.StoreDocuments.ViewModels;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    public partial class StoreDocumentAttachedFileUserControl : UserControl
    {
        public StoreDocumentAttachedFileUserControl()
        {
            InitializeComponent();
            // DataContext is read when the click happens, not cached, so a reused row acts on
            // whatever item it currently shows.
            DeleteButton.Click += (sender,args) =>
            {
                if (DataContext is StoreDocumentAttachmentItemViewModel viewModel)
                {
                    viewModel.DeleteCommand();
                }
            };
            ButtonContainer.Click += OnButtonContainerOnClick;
            // RetryButton shares column 2 with the progress bar, and the ErrorVisible and
            // ProgressVisible bindings decide which one shows.
            RetryButton.Click += (sender,args) =>
            {
                if (DataContext is StoreDocumentAttachmentItemViewModel viewModel)
                {
                    viewModel.ErrorButtonClickCommand();
                }
            };
        }
        
        private void OnButtonContainerOnClick(object sender, System.Windows.RoutedEventArgs args)
        {
            if (DataContext is StoreDocumentAttachmentItemViewModel viewModel)
            {
                viewModel.ClickCommand();
            }
        }
    }
}
