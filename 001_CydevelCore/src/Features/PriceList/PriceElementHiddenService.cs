/*
 * Keeps an in-memory map from price element id to its hidden flag, loads it from the repository on
 * first use, and pushes each change both to that map and to the repository. The single and batch
 * setters skip entries whose flag already matches. The setters and the selection-mode toggle raise
 * PriceElementHiddenStateChanged so listeners can refresh.
 */
using Cydevel.Core.Database.TenantDatabase.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cydevel.Core.Features.PriceList
{
    internal sealed class PriceElementHiddenService : IPriceElementHiddenService
    {
        private readonly IPriceElementHiddenRepository _priceElementHiddenRepository;
        private readonly Lazy<Dictionary<Guid, PriceElementHidden>> _hiddens;
        private bool _selectionModeEnabled;

        public PriceElementHiddenService(IPriceElementHiddenRepository priceElementHiddenRepository)
        {
            _priceElementHiddenRepository = priceElementHiddenRepository ?? throw new ArgumentNullException(nameof(priceElementHiddenRepository));
            // The map is built lazily, so the repository's GetAll runs once, at the first read or
            // write, not at construction; duplicate ids from the repository would make
            // ToDictionary throw.
            _hiddens = new Lazy<Dictionary<Guid, PriceElementHidden>>(() => 
                        _priceElementHiddenRepository.GetAll().ToDictionary(x => x.PriceElementId, x => x));
        }

        public void SetPriceElementHiddenState(PriceElementHidden priceElementHidden)
        {
            _hiddens.Value.TryGetValue(priceElementHidden.PriceElementId, out var hidden);

            // For example, a stored IsHidden of true and a requested true returns here with no
            // repository write and no event.
            if (hidden != null && hidden.IsHidden == priceElementHidden.IsHidden)
                return;

            if(hidden == null)
            {
                hidden = new PriceElementHidden
                {
                    IsHidden = priceElementHidden.IsHidden,
                    PriceElementId = priceElementHidden.PriceElementId
                };

                _hiddens.Value.Add(hidden.PriceElementId, hidden);
            }
            else
            {
                hidden.IsHidden = priceElementHidden.IsHidden;
            }
            
            // The returned task isn't awaited, so the map already holds the new value while the
            // database write may still be running.
            _priceElementHiddenRepository.Update(priceElementHidden.PriceElementId, priceElementHidden.IsHidden);
            OnPriceElementHiddenStateChanged();
        }

        public void SetPriceElementsHiddenState(Guid[] elementsIds, bool hidden)
        {
            foreach (var elementId in elementsIds)
            {
                _hiddens.Value.TryGetValue(elementId, out var hiddenElement);

                // Only new ids or ids whose flag differs get a map update and a repository write;
                // matching ones are left alone.
                if (hiddenElement == null || hiddenElement.IsHidden != hidden)
                {
                    if (hiddenElement == null)
                    {
                        hiddenElement = new PriceElementHidden
                        {
                            IsHidden = hidden,
                            PriceElementId = elementId
                        };

                        _hiddens.Value.Add(hiddenElement.PriceElementId, hiddenElement);
                    }
                    else
                    {
                        hiddenElement.IsHidden = hidden;
                    }

                    _priceElementHiddenRepository.Update(elementId, hidden);
                }
            }

            OnPriceElementHiddenStateChanged();

            OnPriceElementHiddenStateChanged();
        }

        public bool SelectionModeEnabled
        {
            get
            {
                return _selectionModeEnabled;
            }
            set
            {
                // Assigning the current value returns early, so the event fires only when the mode
                // actually flips.
                if (_selectionModeEnabled == value)
                    return;

                _selectionModeEnabled = value;
                OnPriceElementHiddenStateChanged();
            }
        }

        public bool GetIsPriceElementHidden(Guid priceElementId)
        {
            _hiddens.Value.TryGetValue(priceElementId, out var priceElementHidden);
            // An id with no stored entry counts as visible, so an element stays shown until it is
            // explicitly hidden.
            return priceElementHidden != null && priceElementHidden.IsHidden;
        }

        public event EventHandler PriceElementHiddenStateChanged;

        private void OnPriceElementHiddenStateChanged()
        {
            PriceElementHiddenStateChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
