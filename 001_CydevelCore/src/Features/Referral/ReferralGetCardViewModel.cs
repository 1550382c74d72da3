/*
 * Drives a screen that looks up a referral card from a typed key and closes with the assembled
 * Referral. Init stores the key and then either starts GetCardCommand at once or asks the view for
 * a keyboard. GetCardCommand turns the key into a session request through the subclass's
 * GetPostReferralSession, creates the session, and hands an unconfirmed session to the view for
 * confirmation. A confirmed session reaches GetCardImpl, either directly or through
 * ConfirmSessionResultCommand, and GetCardImpl loads the card, the client and the strategy list in
 * turn. Service and lookup failures stop the flow with a ConfirmDialogRequest message, and only
 * the end of GetCardImpl closes with cancelled false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Referral
{
    public abstract class ReferralGetCardViewModel : NotifyObject
    {
        private readonly IReferralService _referralService;
        private readonly IUserService _userService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private string _cardKey;
        private ReferralProgressBarArgs _progressBar;
        private bool _inactive;

        /// <summary>
        /// Subclasses turn the raw key into either an error message or the ReferralSessionPost to
        /// send. A non-blank Error wins, and the post is then not used.
        /// </summary>
        protected abstract PostReferralArgs GetPostReferralSession(string cardKey);

        /// <summary>
        /// Closes the screen. Every close with cancelled true carries a null referral.
        /// </summary>
        public ViewRequest<ReferralViewModelCloseArgs> CloseRequest { get; } = new ViewRequest<ReferralViewModelCloseArgs>();
        /// <summary>
        /// ConfirmSessionResultCommand acts only on the tag nameof(GetCardCommand), which is the
        /// tag this request sends.
        /// </summary>
        public ViewRequest<ConfirmSessionArgs> ConfirmSessionRequest { get; } = new ViewRequest<ConfirmSessionArgs>();
        /// <summary>
        /// Carries error messages. The tag names the step that failed, but AlertDialogResultCommand
        /// ignores it.
        /// </summary>
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        /// <summary>
        /// Raised with null by Init when no usable key was supplied.
        /// </summary>
        public ViewRequest<object> ShowKeyboardRequest { get; } = new ViewRequest<object>();


        protected ReferralGetCardViewModel(IReferralService referralService, IUserService userService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService)
        {
            this._globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            this._analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            this._referralService = referralService ?? throw new ArgumentNullException(nameof(referralService));
            this._userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }


        /// <summary>
        /// Reports the exception held in MethodExecutionArgs: it logs it to analytics and shows its
        /// text, and swallows any failure of those two calls. The finally block then closes the
        /// screen as cancelled.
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
                this.CloseRequest.OnNext(new ReferralViewModelCloseArgs(cancelled: true, referral: null));
            }
        }


        /// <summary>
        /// Busy flag, true while GetCardCommand runs. Its outer finally resets it on every exit,
        /// including early returns and exceptions. Change notification fires only when the value
        /// actually changes.
        /// </summary>
        public bool Inactive
        {
            get => this._inactive;
            private set
            {
                if (this._inactive == value)
                {
                    return;
                }

                this._inactive = value;

                this.OnPropertyChanged(nameof(Inactive));
            }
        }
        /// <summary>
        /// Read from the user's application settings on each access. No change notification is
        /// raised for it here.
        /// </summary>
        public bool SoftKeyboardOn => this._userService.ApplicationSettings.SoftKeyboardOn;


        /// <summary>
        /// A non-blank key starts the lookup immediately, without awaiting the returned Task. A
        /// null, empty or whitespace key (for example "  ") requests the keyboard instead.
        /// </summary>
        public void Init(string cardKey)
        {
            this.CardKey = cardKey;

            if (!string.IsNullOrWhiteSpace(this.CardKey))
            {
                this.GetCardCommand();

                return;
            }

            this.ShowKeyboardRequest.OnNext(null);
        }
        public string CardKey
        {
            get => this._cardKey;
            set => this.Set(ref this._cardKey, value);
        }
        public ReferralProgressBarArgs ProgressBar
        {
            get => this._progressBar;
            private set => this.Set(ref this._progressBar, value);
        }


        public void CancelCommand()
        {
            this.CloseRequest.OnNext(new ReferralViewModelCloseArgs(cancelled: true, referral: null));
        }
        public async Task GetCardCommand()
        {
            try
            {
                this.Inactive = true;

                // A blank key at this point closes the screen as cancelled rather than showing an
                // error.
                if (string.IsNullOrWhiteSpace(this.CardKey))
                {
                    this.CloseRequest.OnNext(new ReferralViewModelCloseArgs(cancelled: true, referral: null));

                    return;
                }

                // Example: in the phone subclass, an unformattable key yields Error =
                // InvalidPhone, the dialog below is shown, and the service is never called.
                PostReferralArgs postReferralArgs = this.GetPostReferralSession(this.CardKey);
                if (!string.IsNullOrWhiteSpace(postReferralArgs.Error))
                {
                    this.ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(nameof(GetCardCommand), postReferralArgs.Error));

                    return;
                }


                // The progress bar is shown only once a valid post exists, so the early returns
                // above never show it. The inner finally hides it on every path after this point,
                // including the hand-off for confirmation.
                this.ProgressBar = new ReferralProgressBarArgs(
                    visible: true,
                    message: ReferralResources.ObtainingCardInformation);

                try
                {
                    DataPackage<ReferralCode, ReferralSession> createReferralSessionResult = await this._referralService.CreateReferralSession(postReferralArgs.PostReferralSession);

                    // A non-Ok code shows the server's message and ends the command.
                    if (createReferralSessionResult.Code != ReferralCode.Ok)
                    {
                        this.ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(
                            tag: nameof(GetCardCommand),
                            message: createReferralSessionResult.Message));

                        return;
                    }


                    // A session that needs confirmation goes to the view, and the command returns,
                    // which clears Inactive and the progress bar. The lookup continues later in
                    // ConfirmSessionResultCommand.
                    if (createReferralSessionResult.Response.Status == ReferralSessionStatus.NotConfirmed)
                    {
                        this.ConfirmSessionRequest.OnNext(new ConfirmSessionArgs(
                            tag: nameof(GetCardCommand),
                            session: createReferralSessionResult.Response));

                        return;
                    }


                    // A session that is already confirmed continues straight into the card lookup
                    // while the progress bar is still visible.
                    await this.GetCardImpl(createReferralSessionResult.Response);
                }
                finally
                {
                    this.ProgressBar = new ReferralProgressBarArgs(visible: false, message: null);
                }
            }
            finally
            {
                this.Inactive = false;
            }
        }


        /// <summary>
        /// A cancelled confirmation does nothing and leaves the screen open. A result is acted on
        /// only when the tag matches GetCardCommand. This path runs GetCardImpl without setting
        /// Inactive or showing the progress bar.
        /// </summary>
        public async Task ConfirmSessionResultCommand(string tag, bool cancelled, ReferralSession result)
        {
            if (cancelled)
            {
                return;
            }

            if (tag == nameof(GetCardCommand))
            {
                await this.GetCardImpl(result);
            }
        }
        /// <summary>
        /// Dialog results are ignored, and nothing here closes the screen.
        /// </summary>
        public void AlertDialogResultCommand(string tag)
        {
        }


        /// <summary>
        /// Loads the card, then the client, then the strategy list, each only after the previous
        /// call returned Ok. The first non-Ok code shows its message, tagged GetCardImpl, and stops
        /// the lookup.
        /// </summary>
        private async Task GetCardImpl(ReferralSession session)
        {
            DataPackage<ReferralCode, ReferralCard> getCardResult = await this._referralService.GetReferralCard(session);

            if (getCardResult.Code != ReferralCode.Ok)
            {
                this.ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(
                    tag: nameof(GetCardImpl),
                    message: getCardResult.Message));

                return;
            }

            DataPackage<ReferralCode, ReferralClient> getClientResult = await this._referralService.GetReferralClient(session);

            if (getClientResult.Code != ReferralCode.Ok)
            {
                this.ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(
                    tag: nameof(GetCardImpl),
                    message: getClientResult.Message));

                return;
            }


            DataPackage<ReferralCode, ReferralCardStrategy[]> getReferralCardStrategiesResult = await this._referralService.GetReferralCardStrategies();

            if (getReferralCardStrategiesResult.Code != ReferralCode.Ok)
            {
                this.ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(
                    tag: nameof(GetCardImpl),
                    message: getReferralCardStrategiesResult.Message));

                return;
            }

            // The card refers to its strategy by id. Example: with strategy ids 1, 2 and 3, a
            // CardStrategyId of 2 matches. A CardStrategyId of 5 finds no match, and a generic
            // server-error message is shown.
            ReferralCardStrategy referralCardStrategy = getReferralCardStrategiesResult.Response.FirstOrDefault(t => t.Id == getCardResult.Response.CardStrategyId);

            if (referralCardStrategy == null)
            {
                this.ConfirmDialogRequest.OnNext(new ConfirmDialogRequestedArgs(
                    tag: nameof(GetCardImpl),
                    message: ApiResponseResources.internal_server_error));

                return;
            }


            // The Referral receives the whole strategy array, not only the matched entry. The
            // match above only confirms that the card's strategy exists.
            Sale.Domain.Referral referral = new Sale.Domain.Referral(
                session: session,
                card: getCardResult.Response,
                cardStrategies: getReferralCardStrategiesResult.Response,
                client: getClientResult.Response);

            // The only successful exit: closes with cancelled false and the assembled referral.
            this.CloseRequest.OnNext(new ReferralViewModelCloseArgs(cancelled: false, referral: referral));
        }
    }
}
