/*
 * Displays one store document row: when its DataContext becomes a StoreDocumentGet it fills the
 * Details text, and a click is passed on to that document's ClickedCommand.
 */
namespace Cydevel.Wpf.Features.StoreDocuments {
    using System.Windows.Controls;
    using System.Windows;
    using Infrastructure;
    using Core.Database.ApplicationDatabase.Entities;
    using Core.Features.StoreDocuments.Models.Get;
    using Core.Features.StoreDocuments.ViewModels;
    using Core.Features.StoreDocuments;
    using Core.Features.StoreDocuments.Models;
    using Core.Features.Infrastructure;
    using Core.Resources.Strings;
    using Sale;


    public partial class StoreDocumentUserControl {

        public StoreDocumentUserControl() {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Type, status, local date of the last edit and total of the row's document.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // A DataContext of any other type, including null, leaves the text as it was.
            if (!(DataContext is StoreDocumentGet document)) {
                return;
            }

            // The parts are joined with ", ". Applied and Deleted get their own labels, any other
            // status reads as draft, and a missing tenant passes a null currency symbol.
            Details.Text = string.Join(", ",
                document.DocumentType.GetTypeName(),
                document.Status == StoreDocumentStatus.Applied ? CommonResources.document_applied
                    : document.Status == StoreDocumentStatus.Deleted ? CommonResources.document_deleted
                    : CommonResources.document_draft,
                document.GetLocalLastEditDatetime(document.TimeConverter).ToShortDateString(),
                ValuesConverter.GetFormatPriceWithCurrency(document.TotalCostOfSales, document.Tenant?.GetCurrencySymbol()));
        }

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e) {
            // A DataContext that is not a StoreDocumentGet leaves documentGet null; that
            // exception, like any thrown by ClickedCommand, is caught and dropped, so the click
            // does nothing.
            try {
                StoreDocumentGet documentGet = this.DataContext as StoreDocumentGet;
                documentGet.ClickedCommand();
            } catch {
                // Ignored
            }
        }
    }
}
