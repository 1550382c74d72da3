/*
 * Tracks which price elements are hidden and holds a selection-mode flag. It sets the hidden state
 * for one element or many and raises an event on change.
 */
using System;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface IPriceElementHiddenService
    {
        bool SelectionModeEnabled { get; set; }

        bool GetIsPriceElementHidden(Guid priceElementId);

        void SetPriceElementHiddenState(PriceElementHidden priceElementHidden);

        event EventHandler PriceElementHiddenStateChanged;

        /// <summary>
        /// Bulk form that applies one hidden value to every id in the array.
        /// </summary>
        void SetPriceElementsHiddenState(Guid[] elementsIds, bool hidden);
    }
}
