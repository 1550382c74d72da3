/*
 * Declares asynchronous referral operations. Every method returns a DataPackage typed on
 * ReferralCode, with the fetched data as a second type argument where one is read.
 * ReferralSession, the type CreateReferralSession returns, is what the client and card lookups and
 * EditReferralCard take. ReferralEnabled and its change event let callers follow the feature's
 * state.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Referral
{
    public interface IReferralService
    {
        bool ReferralEnabled { get; }

        event EventHandler ReferralEnabledChanged;

        Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies();

        Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(ReferralSession referralSession);

        Task<DataPackage<ReferralCode>> CreateReferralClient(ReferralProfilePost referralProfile);

        Task<DataPackage<ReferralCode>> EditReferralCard(ReferralSession referralSession, ReferralCardPut referralCard);

        Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(ReferralSession referralSession);

        Task<DataPackage<ReferralCode>> IssueReferralCard(ReferralCardPost referralCard);

        Task<DataPackage<ReferralCode>> ConfirmReferralSession(ReferralSessionPut referralSession);

        Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(ReferralSessionPost referralSessionPost);

        Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber);
    }
}
