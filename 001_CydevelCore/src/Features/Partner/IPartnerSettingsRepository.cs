/*
 * Reads partner settings by partner id and inserts or updates them, synchronously or
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.Partner
{
    public interface IPartnerSettingsRepository
    {
        PartnerSettings Get(Guid partnerId);

        Task InsertOrUpdateAsync(PartnerSettings partnerSettings);

        void InsertOrUpdate(PartnerSettings partnerSettings);
    }
}
