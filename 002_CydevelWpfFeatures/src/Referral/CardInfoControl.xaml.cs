/*
 * Shows one referral (bonus) card and its owner's details in a WPF user control, driven by a
 * ReferralInfoViewModel resolved from the account's resolver. The constructor initialises the view
 * model with the card. The Loaded handler then sets the localised captions and binds view-model
 * properties and requests to handlers that copy values into named elements; those binds are
 * disposed on Unloaded. Card-edit and client-info requests stack an editor over the screen in
 * MainContainerGrid, and its result goes back to the view model. A close request reaches the host
 * through OnClose with the edited referral and whether the remove button was clicked.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using Cydevel.Wpf.Features.Helpers;

namespace Cydevel.Wpf.Features.Referral
{
    public partial class CardInfoControl : 
        UserControl
    {
        /// <summary>
        /// Kept so the card and client editors opened from this screen are built with the same
        /// account context.
        /// </summary>
        private readonly AccountContext _accountContext;
        private readonly Core.Features.Sale.Domain.Referral _bonusCard;
        private readonly ReferralInfoViewModel _viewModel;

        /// <summary>
        /// Collects every subscription made by the bind builder so one Dispose on Unloaded detaches
        /// them all.
        /// </summary>
        private readonly Disposable _binds = new Disposable();

        /// <summary>
        /// Set by the host to learn the outcome: the referral as edited here and whether the remove
        /// (left) button closed the screen. It is invoked directly, so the host must assign it
        /// before the view model can raise a close request.
        /// </summary>
        public System.Action<Core.Features.Sale.Domain.Referral, bool> OnClose;

        public CardInfoControl(AccountContext accountContext, Core.Features.Sale.Domain.Referral bonusCard, bool removeButtonEnabled)
        {
            _accountContext = accountContext;
            _bonusCard = bonusCard;
            // The view model comes from the account's resolver rather than being constructed here,
            // so its dependencies are the ones registered for this account.
            _viewModel = accountContext.Resolver.Resolve<ReferralInfoViewModel>();

            // Subscribed before InitializeComponent, but the handler runs only when the control
            // enters the visual tree, by which time the named elements exist.
            Loaded += OnLoaded;

            InitializeComponent();

            // Init runs before any binds exist, since those are only created in OnLoaded.
            _viewModel.Init(bonusCard, removeButtonEnabled, null);
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ToolBarTitle.Content = ReferralResources.BonusCardInfo;
            
            // Captions are set before the binds are created, so the static labels are in place
            // before the value handlers start filling the fields.
            ApplyLocalization();
            CreatePropertyBinds();
        }

        private void CreatePropertyBinds()
        {
            // The dispatcher's RunOnUiThread is passed to the builder as the way handlers are
            // dispatched, because every handler below writes to UI elements. Each ReadOnlyProperty
            // pairs a view-model property name with the handler that refreshes its element; each
            // Subscribe connects a view-model request to the method that reacts to it.
            Bind.CreateBuilder(_viewModel, _binds, Dispatcher.RunOnUiThread)
                .ReadOnlyProperty(nameof(_viewModel.ClientInfoVisible), ViewModelOnClientInfoVisibleChanged)
                .ReadOnlyProperty(nameof(_viewModel.NoClientInfoMessage), ViewModelOnNoClientInfoMessageChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardReferrerCardNumber), ViewModelOnCardReferrerCardNumberChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardType), ViewModelOnCardTypeChanged)
                .ReadOnlyProperty(nameof(_viewModel.ClientEmail), ViewModelOnClientEmailChanged)
                .ReadOnlyProperty(nameof(_viewModel.ClientGender), ViewModelOnClientGenderChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardBalance), ViewModelOnCardBalanceChanged)
                .ReadOnlyProperty(nameof(_viewModel.ClientAge), ViewModelOnClientAgeChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardNumber), ViewModelOnCardNumberChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardCashflow), ViewModelOnCardCashflowChanged)
                .ReadOnlyProperty(nameof(_viewModel.ClientCity), ViewModelOnClientCityChanged)
                .ReadOnlyProperty(nameof(_viewModel.ClientName), ViewModelOnClientNameChanged)
                .ReadOnlyProperty(nameof(_viewModel.ClientPhone), ViewModelOnClientPhoneChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardDiscount), ViewModelOnCardDiscountChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardCashback), ViewModelOnCardCashbackChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardReferrerBonus), ViewModelOnCardReferrerBonusChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardWelcomeBonus), ViewModelOnCardWelcomeBonusChanged)
                .ReadOnlyProperty(nameof(_viewModel.TotalBonusSpent), ViewModelOnTotalBonusSpentChanged)
                .ReadOnlyProperty(nameof(_viewModel.SaleCount), ViewModelOnSaleCountChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardLastPurchaseDate), ViewModelOnCardLastPurchaseDateChanged)
                .ReadOnlyProperty(nameof(_viewModel.InvitedMembersCount), ViewModelOnInvitedMembersCountChanged)
                .ReadOnlyProperty(nameof(_viewModel.SubClientsCount), ViewModelOnSubClientsCountChanged)
                .ReadOnlyProperty(nameof(_viewModel.SubnetCashflow), ViewModelOnSubnetCashflowChanged)
                .ReadOnlyProperty(nameof(_viewModel.SubnetBonusSpent), ViewModelOnSubnetBonusSpentChanged)
                .ReadOnlyProperty(nameof(_viewModel.CardIssueDate), ViewModelOnCardIssueDateChanged)
                .ReadOnlyProperty(nameof(_viewModel.Inactive), ViewModelOnInactiveChanged)
                .ReadOnlyProperty(nameof(_viewModel.RemoveButtonEnabled), ViewModelOnRemoveButtonEnabledChanged)
                .Subscribe(_viewModel.CloseRequest, ViewModelOnWindowCloseRequested)
                .Subscribe(_viewModel.EditCardRequest, ViewModelOnEditCardRequest)
                .Subscribe(_viewModel.FillClientInfoScreenRequest, ViewModelOnFillClientInfoRequest);

            // Disposing on Unloaded stops the view model from calling handlers of a control that
            // is no longer shown.
            Unloaded += (o, a) => _binds.Dispose();
        }

        /// <summary>
        /// The editor is built from the referral the request hands over (the one shown now, with
        /// any earlier edit), not from the card given to the constructor.
        /// </summary>
        private void ViewModelOnEditCardRequest(Core.Features.Sale.Domain.Referral obj)
        {
            EditCardControl editCardControl = new EditCardControl(_accountContext, obj);

            // The editor reports through this handler. Its cancel flag and result go to the view
            // model first, then the editor is taken out of the grid so the card info underneath is
            // visible again.
            editCardControl.OnCloseRequested += (o, args) =>
            {
                _viewModel.EditCardResultCommand(args.Cancelled, args.Result);

                MainContainerGrid.Children.Remove(editCardControl);
            };

            // Added as the last child of the grid, so at the same z-index it draws over the card
            // details until it is removed.
            MainContainerGrid.Children.Add(editCardControl);
        }

        private void ViewModelOnWindowCloseRequested(ReferralInfoCloseArgs obj)
        {
            // Hands the host the referral carried by the close request, not the one given to the
            // constructor.
            OnClose.Invoke(obj.EditedReferral, obj.RemoveButtonClicked);
        }

        /// <summary>
        /// Sets every static caption from the resource classes. Button captions are upper-cased
        /// with ToUpper, which follows the current culture.
        /// </summary>
        private void ApplyLocalization()
        {
            OwnerLabel.Text = ReferralResources.OwnerName;
            AgeLabel.Text = ReferralResources.Age;
            PhoneLabel.Text = ReferralResources.Phone;
            MailLabel.Text = ReferralResources.Email;
            CityLabel.Text = ReferralResources.City;
            GenderLabel.Text = CommonResources.Gender;
            CardNumberLabel.Text = ReferralResources.CardNumber;
            CardStrategyLabel.Text = ReferralResources.CardType;
            BalanceLabel.Text = ReferralResources.Balance;
            CashflowLabel.Text = ReferralResources.Cashflow;
            RegistrationDateLabel.Text = ReferralResources.RegistrationDate;
            ReferrerCardNumberLabel.Text = ReferralResources.ReferrerCardNumber;
            DiscountLabel.Text = ReferralResources.Discount;
            CashbackLabel.Text = ReferralResources.Cashback;
            InviteBonusLabel.Text = ReferralResources.ReferrerBonus;
            HelloBonusLabel.Text = ReferralResources.WelcomeBonus;
            BonusSpendLabel.Text = ReferralResources.TotalBonusSpent;
            SellCountLabel.Text = ReferralResources.SaleCount;
            LastSaleDateLabel.Text = ReferralResources.LastPurchaseDate;
            InvitedMembersCountLabel.Text = ReferralResources.InvitedMembersCount;
            SubClientsCountLabel.Text = ReferralResources.SubClientsCount;
            SubClientsCashflowLabel.Text = ReferralResources.SubnetCashflow;
            SubClientsBonusSpentLabel.Text = ReferralResources.SubnetBonusSpent;
            RefillButton.Content = ReferralResources.refill_client_info.ToUpper();
            ReissueButton.Content = ReferralResources.reissue_card.ToUpper();
            LeftButton.Content = ReferralResources.DetachBonusCardButton.ToUpper();
            // The right button's caption is a close caption; what the click does is decided by the
            // view model's RightButtonCommand.
            RightButton.Content = FromAndroidResources.whats_new_close_button.ToUpper();
        }

        private void LeftButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The left button is the detach button; it is only visible while RemoveButtonEnabled
            // is true.
            _viewModel.LeftButtonCommand();
        }

        private void RightButtonOnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.RightButtonCommand();
        }

        private void BackButtonOnClick(object sender, RoutedEventArgs e)
        {
            // The back button goes through the same close path as the view model's other closes,
            // ending in ViewModelOnWindowCloseRequested.
            _viewModel.CloseCommand();
        }
        
        private void NoClientInfoButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Both the no-client-info button and the refill button call this same command, so both
            // lead to the same client-info flow.
            _viewModel.NoClientInfoClickCommand();
        }

        private void RefillClientButtonClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.NoClientInfoClickCommand();
        }
        
        private void ReissueCardButtonClicked(object sender, RoutedEventArgs e)
        {
            // Reissuing goes through the view model rather than opening the editor here; the
            // editor opens only when the view model raises EditCardRequest.
            _viewModel.EditCardCommand();
        }

        /// <summary>
        /// Like the card editor, this is built from the request's referral. It stacks over the
        /// screen in MainContainerGrid until it reports back.
        /// </summary>
        private void ViewModelOnFillClientInfoRequest(Core.Features.Sale.Domain.Referral referral)
        {
            EditClientControl editClientControl = new EditClientControl(_accountContext, referral);

            editClientControl.OnCloseRequested += (o, args) =>
            {
                // The result is reported before the editor is removed, in the same order as for
                // the card editor.
                _viewModel.FillClientInfoScreenResult(args.Cancelled, args.Result);

                MainContainerGrid.Children.Remove(editClientControl);
            };

            MainContainerGrid.Children.Add(editClientControl);
        }
        private void ViewModelOnClientInfoVisibleChanged(PropertyChangedEventArgs args)
        {
            // Collapsed, unlike Hidden, also gives up the layout space, so the no-client-info
            // block can take the place of the details.
            ClientInfoLayout.Visibility = _viewModel.ClientInfoVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        private void ViewModelOnNoClientInfoMessageChanged(PropertyChangedEventArgs args)
        {
            // NoClientInfoMessage carries both the visibility and the button caption, so one
            // change notification updates both.
            NoClientInfoLayout.Visibility = _viewModel.NoClientInfoMessage.Visible ? Visibility.Visible : Visibility.Collapsed;
            NoClientInfoButton.Content = _viewModel.NoClientInfoMessage.Message;
        }
        private void ViewModelOnCardReferrerCardNumberChanged(PropertyChangedEventArgs args)
        {
            ReferrerCardNumber.Text = _viewModel.CardReferrerCardNumber;
        }
        private void ViewModelOnCardTypeChanged(PropertyChangedEventArgs args)
        {
            CardStrategy.Text = _viewModel.CardType;
        }
        private void ViewModelOnClientEmailChanged(PropertyChangedEventArgs args)
        {
            Mail.Text = _viewModel.ClientEmail;
        }
        private void ViewModelOnClientGenderChanged(PropertyChangedEventArgs args)
        {
            Gender.Text = _viewModel.ClientGender;
        }
        private void ViewModelOnCardBalanceChanged(PropertyChangedEventArgs args)
        {
            // The amount and the currency symbol are joined with a space: CardBalance "150" with
            // symbol "$" shows "150 $". CurrencySymbol is read here but not bound, so this text is
            // refreshed only when CardBalance changes.
            Balance.Text = _viewModel.CardBalance + " " + _viewModel.CurrencySymbol;
        }
        private void ViewModelOnClientAgeChanged(PropertyChangedEventArgs args)
        {
            Age.Text = _viewModel.ClientAge;
        }
        private void ViewModelOnCardNumberChanged(PropertyChangedEventArgs args)
        {
            CardNumber.Text = _viewModel.CardNumber;
        }
        private void ViewModelOnCardCashflowChanged(PropertyChangedEventArgs args)
        {
            // Same amount-plus-symbol format as the balance.
            Cashflow.Text = _viewModel.CardCashflow + " " + _viewModel.CurrencySymbol;
        }
        private void ViewModelOnClientCityChanged(PropertyChangedEventArgs args)
        {
            City.Text = _viewModel.ClientCity;
        }
        private void ViewModelOnClientNameChanged(PropertyChangedEventArgs args)
        {
            Owner.Text = _viewModel.ClientName;
        }
        private void ViewModelOnClientPhoneChanged(PropertyChangedEventArgs args)
        {
            Phone.Text = _viewModel.ClientPhone;
        }
        private void ViewModelOnCardDiscountChanged(PropertyChangedEventArgs args)
        {
            // The discount is shown exactly as the view model gives it, with no suffix added here.
            Discount.Text = _viewModel.CardDiscount;
        }
        private void ViewModelOnCardCashbackChanged(PropertyChangedEventArgs args)
        {
            // A percent sign is appended here: CardCashback "5" shows "5%".
            Cashback.Text = _viewModel.CardCashback + "%";
        }
        private void ViewModelOnCardReferrerBonusChanged(PropertyChangedEventArgs args)
        {
            // Referrer and welcome bonuses are money amounts and get the currency symbol, like the
            // balance.
            InviteBonus.Text = _viewModel.CardReferrerBonus + " " + _viewModel.CurrencySymbol;
        }
        private void ViewModelOnCardWelcomeBonusChanged(PropertyChangedEventArgs args)
        {
            HelloBonus.Text = _viewModel.CardWelcomeBonus + " " + _viewModel.CurrencySymbol;
        }
        private void ViewModelOnTotalBonusSpentChanged(PropertyChangedEventArgs args)
        {
            // Shown without a currency symbol, unlike the balance and bonus amounts.
            BonusSpend.Text = _viewModel.TotalBonusSpent;
        }
        private void ViewModelOnSaleCountChanged(PropertyChangedEventArgs args)
        {
            SellCount.Text = _viewModel.SaleCount;
        }
        private void ViewModelOnCardLastPurchaseDateChanged(PropertyChangedEventArgs args)
        {
            LastSaleDate.Text = _viewModel.CardLastPurchaseDate;
        }
        private void ViewModelOnInvitedMembersCountChanged(PropertyChangedEventArgs args)
        {
            InvitedMembersCount.Text = _viewModel.InvitedMembersCount;
        }
        private void ViewModelOnSubClientsCountChanged(PropertyChangedEventArgs args)
        {
            SubClientsCount.Text = _viewModel.SubClientsCount;
        }
        private void ViewModelOnSubnetCashflowChanged(PropertyChangedEventArgs args)
        {
            // The subnet cashflow gets the currency symbol; SubnetBonusSpent below is shown as
            // given.
            SubClientsCashflow.Text = _viewModel.SubnetCashflow + " " + _viewModel.CurrencySymbol;
        }
        private void ViewModelOnSubnetBonusSpentChanged(PropertyChangedEventArgs args)
        {
            SubClientsBonusSpent.Text = _viewModel.SubnetBonusSpent;
        }
        private void ViewModelOnCardIssueDateChanged(PropertyChangedEventArgs args)
        {
            // The card issue date fills the element captioned as the registration date.
            RegistrationDate.Text = _viewModel.CardIssueDate;
        }
        private void ViewModelOnInactiveChanged(PropertyChangedEventArgs args)
        {
            // Visible only for an inactive card; collapsed otherwise so it takes no space.
            Inactive.Visibility = _viewModel.Inactive ? Visibility.Visible : Visibility.Collapsed;
        }
        private void ViewModelOnRemoveButtonEnabledChanged(PropertyChangedEventArgs args)
        {
            // The button and its column change together so the button row lays out well either
            // way.
            if (_viewModel.RemoveButtonEnabled)
            {
                LeftButton.Visibility = Visibility.Visible;
                // A star column shares the row width with the other star-sized columns, so the
                // left button gets a proportional share.
                LeftButtonColumn.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                LeftButton.Visibility = Visibility.Collapsed;
                // With the button collapsed, an Auto column has no content to measure and shrinks
                // to zero width, leaving the row to the other buttons.
                LeftButtonColumn.Width = GridLength.Auto;
            }
        }
    }
}
