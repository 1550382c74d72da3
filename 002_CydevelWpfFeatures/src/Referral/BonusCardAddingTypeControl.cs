/*
 * Lets the user choose one of three ways to add a bonus card, announcing the choice through
 * BonusCardAddingTypeSelected. When its MaterialDesign dialog closes, it raises DialogClosed with
 * a flag that is true if no button was clicked. The title depends on where the dialog was opened
 * from.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Wpf.Features.Referral
{
    /// <summary>
    /// Interaction logic for BonusCardAddingTypeControl.xaml
    /// </summary>
    public partial class BonusCardAddingTypeControl : UserControl
    {
        public enum BonusCardAddingType { ActivateNewCard, EnterCardNumber, EnterPhoneNumber }

        private Core.Features.Sale.ViewModels.SaleView.ReferralDialogOpenedFrom _openedFrom;

        public event EventHandler<BonusCardAddingType> BonusCardAddingTypeSelected;
        public event EventHandler<bool> DialogClosed;

        /// <summary>
        /// Starts true so closing without any button click reports cancellation; every button
        /// handler clears it.
        /// </summary>
        private bool _cancelled = true;

        public BonusCardAddingTypeControl(Core.Features.Sale.ViewModels.SaleView.ReferralDialogOpenedFrom openedFrom)
        {
            _openedFrom = openedFrom;
            // Must run before ApplyLocalization, which writes to the named XAML elements this call
            // creates.
            InitializeComponent();
            ApplyLocalization();
        }

        private void ApplyLocalization()
        {
            // Only FullSale gets the plain bonus card title; any other opened-from value shows the
            // reminder title.
            Title.Text = _openedFrom == Core.Features.Sale.ViewModels.SaleView.ReferralDialogOpenedFrom.FullSale ? ReferralResources.BonusCard : ReferralResources.BonusCardDontForgetTitle;
            ActivateNewCardButton.Content = ReferralResources.ActivateNewBonusCard;
            EnterCardNumberButton.Content = ReferralResources.EnterCardNumberButton;
            EnterPhoneNumberButton.Content = ReferralResources.EnterPhoneButton;
        }

        private void OnActivateNewCardClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            // Cleared before raising the event, so a subscriber that closes the dialog
            // synchronously gets false in DialogClosed.
            _cancelled = false;
            BonusCardAddingTypeSelected?.Invoke(this, BonusCardAddingType.ActivateNewCard);
        }

        private void OnEnterCardNumberClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            _cancelled = false;
            BonusCardAddingTypeSelected?.Invoke(this, BonusCardAddingType.EnterCardNumber);
        }

        private void OnEnterPhoneNumberClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            _cancelled = false;
            BonusCardAddingTypeSelected?.Invoke(this, BonusCardAddingType.EnterPhoneNumber);
        }

        private void Dialog_OnDialogClosing(object sender, MaterialDesignThemes.Wpf.DialogClosingEventArgs eventargs)
        {
            // Reports the flag, then the control removes itself from its parent only when that
            // parent is a Grid.
            DialogClosed?.Invoke(this, _cancelled);
            (Parent as Grid)?.Children.Remove(this);
        }
    }
}
