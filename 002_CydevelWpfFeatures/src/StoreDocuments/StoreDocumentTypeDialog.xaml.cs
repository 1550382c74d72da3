/*
 * Offers a choice between placement and retrieval document types and reports it through events,
 * with localized texts set right after the XAML loads. Each button click raises
 * StoreDocumentTypeSelected with its type. Any closing of the host dialog raises DialogClosed.
 * Events with no subscribers are skipped.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.StoreDocuments.Models;
using Cydevel.Core.Resources.Strings;
using MaterialDesignThemes.Wpf;

namespace Cydevel.Wpf.Features.StoreDocuments
{
    /// <summary>
    /// Interaction logic for StoreDocumentTypeDialog.xaml
    /// </summary>
    public partial class StoreDocumentTypeDialog : UserControl
    {
        /// <summary>
        /// This control never closes the dialog itself, so subscribers decide what follows a
        /// choice.
        /// </summary>
        public event EventHandler<Core.Features.StoreDocuments.Models.StoreDocumentType> StoreDocumentTypeSelected;
        public event EventHandler DialogClosed;

        public StoreDocumentTypeDialog()
        {
            InitializeComponent();
            // Must run after InitializeComponent, since Title and both buttons exist only once the
            // XAML has loaded.
            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            Title.Text = CommonResources.select_document_type_title;
            PlacementButton.Content = CommonResources.document_type_placement;
            RetrievalButton.Content = CommonResources.document_type_retrieval;
        }

        private void Dialog_OnDialogClosing(object sender, DialogClosingEventArgs eventargs)
        {
            // Fires whether or not a type was chosen, and the closing is never cancelled here.
            DialogClosed?.Invoke(this, EventArgs.Empty);
        }

        private void OnPlacementClicked(object sender, RoutedEventArgs e)
        {
            StoreDocumentTypeSelected?.Invoke(this, Core.Features.StoreDocuments.Models.StoreDocumentType.Placement);
        }

        private void OnRetrievalClicked(object sender, RoutedEventArgs e)
        {
            StoreDocumentTypeSelected?.Invoke(this, Core.Features.StoreDocuments.Models.StoreDocumentType.Retrieval);
        }
    }
}
