/*
 * Contract for registering sales. RegisterSale takes a Domain Sale, while UnsendedSales lists
 * database Sale entities. Events mark registration and manual deletion, and ForceAllSalesSending
 * starts sending.
 */
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Helpers.DataList;
using System;
using System.Threading.Tasks;

namespace Cydevel.Core.Features.Sale
{
    public interface ISaleRegistrationService
    {
        event EventHandler SaleRegistered;
        event EventHandler SaleDeletedManually;
        IListData<Core.Database.AccountDatabase.Entities.Sale> UnsendedSales { get; }

        Task RegisterSale(Domain.Sale sale);

        void ForceAllSalesSending();

        void DeleteSale(Domain.Sale sale);
    }
}
