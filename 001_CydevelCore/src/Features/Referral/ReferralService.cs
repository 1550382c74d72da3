/*
 * Exposes referral operations by passing each call straight to the network manager and returning
 * its task unchanged, with no caching, retries or validation here. Whether referrals are enabled
 * is read from the partner service's current tenant on each access. Every partner change is
 * re-raised as ReferralEnabledChanged, even when the flag itself did not change, so subscribers
 * re-read ReferralEnabled.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.User;

namespace Cydevel.Core.Features.Referral
{
    internal sealed class ReferralService : IReferralService
    {
        private readonly IPartnerService _partnerService;
        private readonly INetworkManager _networkManager;

        public ReferralService(IPartnerService partnerService, INetworkManager networkManager)
        {
            _partnerService = partnerService ?? throw new ArgumentNullException(nameof(partnerService));
            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            // Subscribing here keeps this instance referenced by the partner service.
            _partnerService.PartnerChanged += PartnerServiceOnPartnerChanged;
        }

        private void PartnerServiceOnPartnerChanged(object sender, PartnerChangedArgs partnerChangedArgs)
        {
            // Raised with empty args, so listeners get no old or new value and must read
            // ReferralEnabled.
            ReferralEnabledChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Not cached: reflects the tenant at the moment of the call.
        /// </summary>
        public bool ReferralEnabled => _partnerService.Tenant.ReferralEnabled;
        public event EventHandler ReferralEnabledChanged;

        /// <summary>
        /// This and every operation below return the network manager's DataPackage as is, leaving
        /// errors and codes for the caller to inspect.
        /// </summary>
        public Task<DataPackage<ReferralCode, ReferralCardStrategy[]>> GetReferralCardStrategies()
        {
            return _networkManager.GetReferralCardStrategies();
        }

        public Task<DataPackage<ReferralCode, ReferralClient>> GetReferralClient(ReferralSession referralSession)
        {
            return _networkManager.GetReferralClient(referralSession);
        }

        public Task<DataPackage<ReferralCode>> CreateReferralClient(ReferralProfilePost referralProfile)
        {
            return _networkManager.CreateReferralClient(referralProfile);
        }

        public Task<DataPackage<ReferralCode>> EditReferralCard(ReferralSession referralSession, ReferralCardPut referralCard)
        {
            return _networkManager.EditReferralCard(referralSession, referralCard);
        }

        public Task<DataPackage<ReferralCode, ReferralCard>> GetReferralCard(ReferralSession referralSession)
        {
            return _networkManager.GetReferralCard(referralSession);
        }

        public Task<DataPackage<ReferralCode>> IssueReferralCard(ReferralCardPost referralCard)
        {
            return _networkManager.IssueReferralCard(referralCard);
        }

        public Task<DataPackage<ReferralCode>> ConfirmReferralSession(ReferralSessionPut referralSession)
        {
            return _networkManager.ConfirmReferralSession(referralSession);
        }

        public Task<DataPackage<ReferralCode, ReferralSession>> CreateReferralSession(ReferralSessionPost referralSessionPost)
        {
            return _networkManager.CreateReferralSession(referralSessionPost);
        }

        public Task<DataPackage<ReferralCode, bool>> IsReferralProfileExists(string cardNumber)
        {
            return _networkManager.IsReferralProfileExists(cardNumber);
        }
    }
}
