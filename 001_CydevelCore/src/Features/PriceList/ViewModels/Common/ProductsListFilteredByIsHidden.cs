/*
 * Passes on a product list with every hidden product removed, unless showing hidden price elements
 * is turned on in the settings or the hidden-element service is in selection mode. The filter runs
 * again when a price element's hidden state changes or when the show-hidden setting changes. Both
 * events call OnListChanged and then OnFiltered. Dispose ends both subscriptions made in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class ProductsListFilteredByIsHidden : FilteredListData<Product>, IDisposable
    {
        private readonly IPriceElementHiddenService _priceElementHiddenService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        /// <summary>
        /// Holds the settings subscription made in the constructor; it is disposed in Dispose.
        /// </summary>
        private readonly Disposable _startDisposable = new Disposable();

        public ProductsListFilteredByIsHidden(IListData<Product> sourceDataList, IPriceElementHiddenService priceElementHiddenService, 
            IApplicationSettingsService applicationSettingsService) : base(sourceDataList)
        {
            if (sourceDataList == null) throw new ArgumentNullException(nameof(sourceDataList));

            _priceElementHiddenService = priceElementHiddenService
                ?? throw new ArgumentNullException(nameof(priceElementHiddenService));
            _applicationSettingsService = applicationSettingsService
                ?? throw new ArgumentNullException(nameof(applicationSettingsService));

            _priceElementHiddenService.PriceElementHiddenStateChanged += OnPriceElementHiddenStateChanged;

            _applicationSettingsService.ShowHiddenElementsChanged.Subscribe(OnShowHiddenElementsChanged)
                .AttachTo(_startDisposable);

            // Runs the filter once at construction, as the change handlers do after OnListChanged.
            OnFiltered();
        }

        private void OnShowHiddenElementsChanged(object value)
        {
            OnListChanged();
            OnFiltered();
        }

        private void OnPriceElementHiddenStateChanged(object sender, EventArgs e)
        {
            OnListChanged();
            OnFiltered();
        }

        protected override IReadOnlyList<Product> Filter(IReadOnlyList<Product> source)
        {
            // Example: with the setting off and selection mode off, only products with IsHidden
            // false remain; with either flag on, the source instance itself is returned.
            if (!_applicationSettingsService.ApplicationSettings.ShowHiddenPriceElementsOn &&
                !_priceElementHiddenService.SelectionModeEnabled)
            {
                return source.Where(t => t.IsHidden == false).ToList();
            }

            return source;
        }

        public override bool FilteringEnabled => true;

        /// <summary>
        /// Ends the settings subscription and detaches the hidden-state handler; the handlers keep
        /// firing until this is called.
        /// </summary>
        public void Dispose()
        {
            _startDisposable.Dispose();

            _priceElementHiddenService.PriceElementHiddenStateChanged -= OnPriceElementHiddenStateChanged;
        }

    }
}
