/*
 * Delegate that builds an IEditItemViewModel from a sale item id, a deferred sale id, a unit
 * title, a ratio and components. Unlike the add factories, it takes no unit price.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public delegate IEditItemViewModel EditItemViewModelFactory(
        string unitTitle,
        decimal baseToUnitRatio,
        Guid saleItemForEditingId,
        Guid deferredSaleId,
        List<SaleItemComponent> components
    );
}
