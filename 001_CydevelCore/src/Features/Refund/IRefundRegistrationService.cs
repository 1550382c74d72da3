/*
 * Contract that pairs RegisterRefund and its RefundRegistered event with an UnsendedRefunds list
 * and ForceAllRefundsSending.
 */
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Helpers.DataList;
using System.Threading.Tasks;
using System;

namespace Cydevel.Core.Features.Refund
{
    public interface IRefundRegistrationService
    {
        event EventHandler RefundRegistered;
        IListData<Api.Cydevel.Data.Refund> UnsendedRefunds { get; }
        Task RegisterRefund(Api.Cydevel.Data.Refund refund);

        void ForceAllRefundsSending();
    }
}
