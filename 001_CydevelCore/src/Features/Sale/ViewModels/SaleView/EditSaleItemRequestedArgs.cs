/*
 * Carries the details needed to edit one sale item: its id, unit title, base-to-unit ratio and
 * component list. All values are set once in the constructor. Only an empty id is rejected; a null
 * title or component list is accepted as is.
 */
using System;
using System.Collections.Generic;

using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Sale.ViewModels.SaleView
{
    public sealed class EditSaleItemRequestedArgs : EventArgs
    {
        public Guid SaleItemId { get; }

        public string UnitTitle { get; }

        public decimal BaseToUnitRatio { get; }

        public List<SaleItemComponent> Components { get; }

        public EditSaleItemRequestedArgs(Guid saleItemId, string unitTitle, decimal baseToUnitRatio, List<SaleItemComponent> components)
        {
            if (saleItemId == Guid.Empty)
            {
                throw new ArgumentException("saleItemId");
            }

            this.SaleItemId = saleItemId;
            this.UnitTitle = unitTitle;
            this.BaseToUnitRatio = baseToUnitRatio;
            this.Components = components;
        }
    }
}
