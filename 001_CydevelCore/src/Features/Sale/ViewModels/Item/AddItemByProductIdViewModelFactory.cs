/*
 * Same shape as the barcode factory, except that the product is identified by its server Guid
 * instead of a barcode string.
 */
using System;
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public delegate IAddItemViewModel AddItemByProductIdViewModelFactory(
        string unitTitle,
        decimal? unitPrice,
        decimal baseToUnitRatio,
        Guid productServerId,
        List<SaleItemComponent> components
    );
}
