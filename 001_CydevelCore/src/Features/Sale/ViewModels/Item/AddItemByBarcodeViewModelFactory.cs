/*
 * Delegate that builds an IAddItemViewModel from a unit title, an optional unit price, a
 * base-to-unit ratio, a barcode string and components.
 */
using System.Collections.Generic;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public delegate IAddItemViewModel AddItemByBarcodeViewModelFactory(
      string unitTitle,
      decimal? unitPrice,
      decimal baseToUnitRatio,
      string productBarcode,
      List<SaleItemComponent> components
      );
}
