/*
 * A card-lookup view model that reuses ReferralGetCardViewModel unchanged except for how the
 * session request is built, which here identifies the card by its typed number.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralGetCardByNumberViewModel : ReferralGetCardViewModel
    {
        public ReferralGetCardByNumberViewModel(IReferralService referralService,
                                                IUserService userService,
                                                IGlobalAlertDialogService globalAlertDialogService,
                                                IAnalyticsService analyticsService)
            : base(referralService, userService, globalAlertDialogService, analyticsService)
        { }

        /// <summary>
        /// Wraps the entered key in a session post typed as CardNumber and passes null as the first
        /// PostReferralArgs argument.
        /// </summary>
        protected override PostReferralArgs GetPostReferralSession(string cardKey)
            => new PostReferralArgs(null, new ReferralSessionPost { Key = cardKey, Type = ReferralKeyType.CardNumber });
    }
}
