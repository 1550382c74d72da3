/*
 * Looks up a product's amounts across outlets and returns a fill result for each outlet.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.PriceList
{
    public interface IProductAmountOnTradePointsService
    {
        Task<Dictionary<Outlet, FillItemsAmountResult>> FillItemsAmount(Guid itemServerId);
    }
}
