/*
 * Dialog for choosing between two acquiring types: each button click raises AcquiringTypeSelected
 * with the matching enum value, and the button captions come from localized resources.
 */
using System;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Sale.ViewModels;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Sale
{
    public partial class SelectAcuiringDialog : UserControl
    {
        /// <summary>
        /// Raised with the chosen type; if nothing is subscribed, a click has no effect.
        /// </summary>
        public event EventHandler<AcquiringType> AcquiringTypeSelected;

        public SelectAcuiringDialog()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the buttons exist only once the markup has
            // loaded.
            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            SberbankButton.Content = CommonResources.common_sberbank;
            UcsButton.Content = CommonResources.common_ucs;
        }

        private void UcsClicked(object sender, RoutedEventArgs e)
        {
            AcquiringTypeSelected?.Invoke(this, AcquiringType.Ucs);
        }

        private void SberbankClicked(object sender, RoutedEventArgs e)
        {
            AcquiringTypeSelected?.Invoke(this, AcquiringType.Sberbank);
        }
    }
}
