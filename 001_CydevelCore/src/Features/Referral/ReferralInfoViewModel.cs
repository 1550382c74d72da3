/*
 * Shows a referral card and its client profile as display strings and reports how the user closed
 * the screen. Init, or an edit result, passes a Referral to SetData. SetData copies card, strategy
 * and client values into bindable properties and decides whether the client details or a no-client
 * message is visible. Results coming back from the edit and fill-client screens are kept in
 * _editedReferral, which every close reports. SaveStateCommand serializes that field, and Init
 * accepts such JSON as restoreData. The Inactive flag blocks repeated button presses until an edit
 * or fill-client result arrives.
 */
using System;
using System.Globalization;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;
using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralInfoViewModel : NotifyObject
    {
        private string _cardNumber;
        private string _ownerName;
        private string _discount;
        private string _balance;
        private string _cashflow;
        private string _phone;
        private string _clientAge;
        private string _issueDate;
        private string _city;
        private bool _clientInfoVisible;
        private NoClientInfoArgs _noClientInfoMessage;
        /// <summary>
        /// The Referral currently displayed, set by every SetData call. It is passed to the edit
        /// and fill-client requests.
        /// </summary>
        private Sale.Domain.Referral _referral;
        /// <summary>
        /// Stays null until an edit or fill-client result arrives, or until restore data
        /// deserializes to a referral. Null is what a close reports when neither has happened.
        /// </summary>
        private Sale.Domain.Referral _editedReferral;
        private bool _inactive;
        private string _cardLastPurchaseDate;
        private string _cardReferrerCardNumber;
        private string _cardType;
        private string _cardReferrerBonus;
        private string _cardCashback;
        private string _cardWelcomeBonus;
        private string _clientEmail;
        private string _clientGender;
        private bool _removeButtonEnabled;
        private string _totalBonusSpent;
        private string _invitedMembersCount;
        private string _saleCount;
        private string _subnetCashflow;
        private string _subnetBonusSpent;
        private string _subClientsCount;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly TenantContext _tenantContext;

        /// <summary>
        /// Requests raised to the view. The close request carries the outcome, and the other two
        /// carry the referral to edit.
        /// </summary>
        public ViewRequest<ReferralInfoCloseArgs> CloseRequest { get; } = new ViewRequest<ReferralInfoCloseArgs>();
        public ViewRequest<Sale.Domain.Referral> EditCardRequest { get; } = new ViewRequest<Sale.Domain.Referral>();
        public ViewRequest<Sale.Domain.Referral> FillClientInfoScreenRequest { get; } = new ViewRequest<Sale.Domain.Referral>();


        public ReferralInfoViewModel(IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService, TenantContext tenantContext)
        {
            this._globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            this._analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            this._tenantContext = tenantContext ?? throw new ArgumentNullException(nameof(tenantContext));
        }


        /// <summary>
        /// Logs and shows the exception and swallows failures of either call. The finally block
        /// then closes with removeButtonClicked false and whatever edited referral exists.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
        {
            try
            {
                this._analyticsService.Error(args.Exception, false);
                this._globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {
            }
            finally
            {
                this.CloseRequest.OnNext(new ReferralInfoCloseArgs(removeButtonClicked: false, this._editedReferral));
            }
        }


        public void Init(Sale.Domain.Referral bonusCard, bool removeButtonEnabled, string restoreData)
        {
            // This flag decides what LeftButtonCommand reports.
            this._removeButtonEnabled = removeButtonEnabled;

            // Blank restore data shows the passed card. Otherwise the JSON wins. If it
            // deserializes to null (the text "null", which SaveStateCommand writes when nothing
            // was edited), the passed card is shown and _editedReferral stays null.
            if (string.IsNullOrWhiteSpace(restoreData))
            {
                this.SetData(bonusCard);
            }
            else
            {
                this._editedReferral = JsonConvert.DeserializeObject<Sale.Domain.Referral>(restoreData);
                this.SetData(this._editedReferral ?? bonusCard);
            }
        }
        /// <summary>
        /// Taken from the tenant on each read.
        /// </summary>
        public string CurrencySymbol => this._tenantContext.Tenant.GetCurrencySymbol();
        /// <summary>
        /// Has a public setter. The button commands set it to true, and only the two result
        /// commands set it back to false.
        /// </summary>
        public bool Inactive
        {
            get => this._inactive;
            set => this.Set(ref this._inactive, value);
        }
        public bool ClientInfoVisible
        {
            get => this._clientInfoVisible;
            private set => this.Set(ref this._clientInfoVisible, value);
        }
        public NoClientInfoArgs NoClientInfoMessage
        {
            get => this._noClientInfoMessage;
            private set => this.Set(ref this._noClientInfoMessage, value);
        }


        public string CardNumber
        {
            get => this._cardNumber;
            private set => this.Set(ref this._cardNumber, value);
        }
        public string ClientName
        {
            get => this._ownerName;
            private set => this.Set(ref this._ownerName, value);
        }
        public string CardDiscount
        {
            get => this._discount;
            private set => this.Set(ref this._discount, value);
        }
        public string CardBalance
        {
            get => this._balance;
            private set => this.Set(ref this._balance, value);
        }
        public string CardCashflow
        {
            get => this._cashflow;
            private set => this.Set(ref this._cashflow, value);
        }
        public string ClientPhone
        {
            get => this._phone;
            private set => this.Set(ref this._phone, value);
        }
        public string ClientAge
        {
            get => this._clientAge;
            private set => this.Set(ref this._clientAge, value);
        }
        public string CardIssueDate
        {
            get => this._issueDate;
            private set => this.Set(ref this._issueDate, value);
        }
        public string ClientCity
        {
            get => this._city;
            private set => this.Set(ref this._city, value);
        }
        public string CardLastPurchaseDate { get => this._cardLastPurchaseDate;set=>this.Set(ref this._cardLastPurchaseDate,value); }
        public string CardReferrerCardNumber { get => this._cardReferrerCardNumber;set=>this.Set(ref this._cardReferrerCardNumber,value); }
        public string CardType { get => this._cardType;set=>this.Set(ref this._cardType,value); }
        public string CardReferrerBonus { get => this._cardReferrerBonus;set=>this.Set(ref this._cardReferrerBonus,value); }
        public string CardCashback { get => this._cardCashback;set=>this.Set(ref this._cardCashback,value); }
        public string CardWelcomeBonus { get => this._cardWelcomeBonus;set=>this.Set(ref this._cardWelcomeBonus,value); }
        public string TotalBonusSpent { get => this._totalBonusSpent;set=>this.Set(ref this._totalBonusSpent,value); }
        public string InvitedMembersCount { get => this._invitedMembersCount;set=>this.Set(ref this._invitedMembersCount,value); }
        public string SaleCount { get => this._saleCount;set=>this.Set(ref this._saleCount,value); }
        public string SubnetCashflow { get => this._subnetCashflow;set=>this.Set(ref this._subnetCashflow,value); }
        public string SubnetBonusSpent { get => this._subnetBonusSpent;set=>this.Set(ref this._subnetBonusSpent,value); }
        public string SubClientsCount { get => this._subClientsCount; set => this.Set(ref this._subClientsCount, value); }
        public string ClientEmail { get => this._clientEmail; set => this.Set(ref this._clientEmail, value); }
        public string ClientGender { get => this._clientGender; set => this.Set(ref this._clientGender, value); }
        /// <summary>
        /// The public setter writes the same field Init sets, so it also changes what
        /// LeftButtonCommand reports.
        /// </summary>
        public bool RemoveButtonEnabled { 
            get => this._removeButtonEnabled; 
            set => this.Set(ref this._removeButtonEnabled, value);
        }

        /// <summary>
        /// Reports removeButtonClicked equal to the remove-enabled flag. When that flag is false,
        /// this gives the same result as RightButtonCommand.
        /// </summary>
        public void LeftButtonCommand()
        {
            if (this.Inactive)
            {
                return;
            }

            // Set before the request is raised, so a second press is ignored. None of the close
            // commands resets it.
            this.Inactive = true;

            this.CloseRequest.OnNext(new ReferralInfoCloseArgs(
                removeButtonClicked: this._removeButtonEnabled,
                editedReferral: this._editedReferral));
        }
        /// <summary>
        /// Never reports removal, and gives the same result as CloseCommand.
        /// </summary>
        public void RightButtonCommand()
        {
            if (this.Inactive)
            {
                return;
            }

            this.Inactive = true;

            this.CloseRequest.OnNext(new ReferralInfoCloseArgs(
                removeButtonClicked: false,
                editedReferral: this._editedReferral));
        }
        public void CloseCommand()
        {
            if (this.Inactive)
            {
                return;
            }

            this.Inactive = true;

            this.CloseRequest.OnNext(new ReferralInfoCloseArgs(
                removeButtonClicked: false,
                editedReferral: this._editedReferral));
        }
        /// <summary>
        /// Passes the displayed referral, which after an earlier edit is the edited one.
        /// </summary>
        public void EditCardCommand()
        {
            if (this.Inactive)
            {
                return;
            }

            this.Inactive = true;

            this.EditCardRequest.OnNext(this._referral);
        }
        /// <summary>
        /// Inactive is cleared even on cancel, so the buttons work again. A non-cancelled result
        /// replaces both the edited copy and the display.
        /// </summary>
        public void EditCardResultCommand(bool cancelled, Sale.Domain.Referral editedReferral)
        {
            this.Inactive = false;

            if (cancelled)
            {
                return;
            }

            this._editedReferral = editedReferral;
            this.SetData(editedReferral);
        }
        /// <summary>
        /// Opens the fill-client screen for the displayed referral, and is blocked while Inactive.
        /// </summary>
        public void NoClientInfoClickCommand()
        {
            if (this.Inactive)
            {
                return;
            }

            this.Inactive = true;

            this.FillClientInfoScreenRequest.OnNext(this._referral);
        }
        /// <summary>
        /// Same handling as EditCardResultCommand, for the fill-client screen.
        /// </summary>
        public void FillClientInfoScreenResult(bool cancelled, Sale.Domain.Referral editedReferral)
        {
            this.Inactive = false;

            if (cancelled)
            {
                return;
            }

            this._editedReferral = editedReferral;
            this.SetData(editedReferral);
        }
        /// <summary>
        /// Gives the caller JSON of the edited referral only, never of the card passed to Init.
        /// With no edits, that JSON is the text null.
        /// </summary>
        public void SaveStateCommand(Action<string> saveStateFunc)
        {
            saveStateFunc(JsonConvert.SerializeObject(this._editedReferral));
        }


        /// <summary>
        /// Precondition: referral and its Card, Client and CardStrategy must be non-null, since
        /// each is dereferenced without a check. A missing Profile is handled below.
        /// </summary>
        private void SetData(Sale.Domain.Referral referral)
        {
            this._referral = referral;

            this.CardNumber = referral.Card.Number;

            this.CardBalance = ValuesConverter.GetFormatPrice(referral.Card.Balance);

            this.CardCashflow = ValuesConverter.GetFormatPrice(referral.Card.Cashflow);
            // Short date in the current culture. A null date leaves the text null.
            this.CardIssueDate = referral.Card.IssueDate?.ToString("d");
            this.CardLastPurchaseDate = referral.Card.LatestSaleDateTime?.ToString("d");
            this.CardReferrerCardNumber = referral.Client.ReferrerCardNumber;
            this.CardType = referral.CardStrategy.Title;
            this.CardReferrerBonus = ValuesConverter.GetFormatPrice(referral.CardStrategy.InviteBonus);
            this.CardCashback = ValuesConverter.GetFormatPrice(referral.CardStrategy.Cashback);
            this.CardWelcomeBonus = ValuesConverter.GetFormatPrice(referral.CardStrategy.WelcomeBonus);
            // The discount goes through the price formatter and then gets a percent sign appended.
            this.CardDiscount = ValuesConverter.GetFormatPrice(referral.CardStrategy.Discount) + "%";
            // Bonus totals use the invariant culture instead of the price formatter, so any
            // decimal separator is a dot. The counts below use the current culture.
            this.TotalBonusSpent = referral.Card.TotalBonusSpent.ToString(CultureInfo.InvariantCulture);
            this.InvitedMembersCount = referral.Card.InvitedMembersCount.ToString();
            this.SaleCount = referral.Card.SaleCount.ToString();
            this.SubnetCashflow =ValuesConverter.GetFormatPrice( referral.Card.SubnetCashflow);
            this.SubnetBonusSpent = referral.Card.SubnetBonusSpent.ToString(CultureInfo.InvariantCulture);
            this.SubClientsCount = referral.Card.SubClientsCount.ToString();

            if (referral.Client.Profile != null)
            {
                // The parts are joined with single spaces. A null part leaves an empty slot, so a
                // missing patronymic gives a trailing space.
                this.ClientName = $"{referral.Client.Profile.LastName} {referral.Client.Profile.FirstName} {referral.Client.Profile.Patronymic}";

                this.ClientPhone = referral.Client.Profile.Phone;

                // Age in whole years: elapsed time is added to year 1, and then 1 is subtracted.
                // Born 30 years and 2 days ago gives year 31, so "30". ClientAge is
                // empty when BirthDate is null.
                DateTime defaultDateTime = new DateTime();
                this.ClientAge = ((defaultDateTime + (DateTime.Now - referral.Client.Profile.BirthDate))?.Year - 1).ToString();
                this.ClientCity = referral.Client.Profile.City;
                this.ClientEmail = referral.Client.Profile.Email;
                // A null sex shows a not-selected label.
                if (referral.Client.Profile.Sex == null)
                {
                    this.ClientGender = CommonResources.NotSelectedItem;
                }
                else if (referral.Client.Profile.Sex.Value == ReferralSex.Female)
                {
                    this.ClientGender = CommonResources.FemaleGender;
                }
                else if (referral.Client.Profile.Sex.Value == ReferralSex.Male)
                {
                    this.ClientGender = CommonResources.MaleGender;
                }
                else
                {
                    // Any enum value other than Female or Male throws here.
                    throw new ArgumentOutOfRangeException(nameof(referral.Client.Profile.Sex));
                }
                // The client details and the no-client message are exclusive: one is visible and
                // the other hidden.
                this.ClientInfoVisible = true;
                this.NoClientInfoMessage = new NoClientInfoArgs(message: null, visible: false);
            }
            else
            {
                // Without a profile, no client field is assigned, and the no-client message is
                // shown instead.
                this.ClientInfoVisible = false;
                this.NoClientInfoMessage = new NoClientInfoArgs(message: ReferralResources.NoClientInfoMessage, visible: true);
            }
        }
    }

    /// <summary>
    /// Close result of the info screen: whether removal was chosen, plus the edited referral, which
    /// is null when nothing was edited or restored.
    /// </summary>
    public class ReferralInfoCloseArgs
    {
        public bool RemoveButtonClicked { get; set; }
        public Sale.Domain.Referral EditedReferral { get; set; }

        public ReferralInfoCloseArgs(bool removeButtonClicked, Sale.Domain.Referral editedReferral)
        {
            this.RemoveButtonClicked = removeButtonClicked;
            this.EditedReferral = editedReferral;
        }
    }
}
