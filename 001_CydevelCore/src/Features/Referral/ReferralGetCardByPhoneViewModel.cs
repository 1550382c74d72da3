/*
 * Looks up a referral card by phone number. The base view model runs the lookup flow and calls
 * GetPostReferralSession, which this class implements by formatting the typed key through
 * IPhoneNumberService. A key the service cannot format becomes an InvalidPhone error. The base
 * class shows that error in a confirm dialog and does not call the referral service.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralGetCardByPhoneViewModel : ReferralGetCardViewModel
    {
        private readonly IPhoneNumberService _phoneNumberService;


        public ReferralGetCardByPhoneViewModel(IReferralService referralService, IPhoneNumberService phoneNumberService, IUserService userService, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService)
            : base(referralService, userService, globalAlertDialogService, analyticsService)
        {
            if (phoneNumberService == null) throw new ArgumentNullException(nameof(phoneNumberService));

            this._phoneNumberService = phoneNumberService;
        }


        protected override PostReferralArgs GetPostReferralSession(string cardKey)
        {
            string phoneNumber = this._phoneNumberService.FormatPhoneNumber(cardKey);
            // A null from FormatPhoneNumber is the only failure this code checks. Any non-null
            // result is accepted, and the formatted value, not the raw cardKey, becomes the
            // session Key with type Phone.
            if (phoneNumber == null)
            {
                return new PostReferralArgs(ReferralResources.InvalidPhone, null);
            }

            return new PostReferralArgs(
                error: null,
                postReferralSession: new ReferralSessionPost
                {
                    Key = phoneNumber,
                    Type = ReferralKeyType.Phone
                });
        }
    }
}
