namespace Cydevel.Wpf.Features.StoreDocuments {
    using System.Windows.Controls;
    using System.Windows;
    using Infrastructure;
    using Core.Database.ApplicationDatabase.Entities;
    using Core.Features.StoreDocuments.Models.Get;
    using Core.Features.StoreDocuments.ViewModels;
    using Sale;


    public partial class StoreDocumentUserControl {

        public StoreDocumentUserControl() {
            InitializeComponent();
        }

        private void ButtonContainer_OnClick(object sender, RoutedEventArgs e) {
            // If DataContext is not a StoreDocumentGet, the call throws NullReferenceException.
            // That exception, and any exception thrown by ClickedCommand, is swallowed.
            try {
                StoreDocumentGet documentGet = this.DataContext as StoreDocumentGet;
                documentGet.ClickedCommand();
            } catch {
                // Ignored
            }
        }
    }
}
