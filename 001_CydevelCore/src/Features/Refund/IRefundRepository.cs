/*
 * Storage contract for refunds. Insert-or-update, delete and Clean are async, while the unsended
 * lookup for one user server id is synchronous.
 */
using Cydevel.Core.Api.Cydevel.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Refund
{
    public interface IRefundRepository
    {
        Task DeleteRefund(Api.Cydevel.Data.Refund refund);
        IReadOnlyCollection<Api.Cydevel.Data.Refund> GetUnsendedRefunds(Guid userServerId);
        Task InsertOrUpdateRefund(Api.Cydevel.Data.Refund refund);

        Task Clean();
    }
}
