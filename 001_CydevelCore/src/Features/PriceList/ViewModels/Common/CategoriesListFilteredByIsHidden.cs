/*
 * Passes on a category list with every hidden category removed, unless showing hidden price
 * elements is turned on in the settings or the hidden-element service is in selection mode. In
 * either of those two cases the source list is returned unchanged. The filter runs again when a
 * price element's hidden state changes or when the show-hidden setting changes. Each of those
 * events calls OnListChanged and then OnFiltered. Dispose ends both subscriptions made in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.PriceList.ViewModels.Common
{
    public sealed class CategoriesListFilteredByIsHidden : FilteredListData<Category>, IDisposable
    {
        private readonly IPriceElementHiddenService _priceElementHiddenService;
        private readonly IApplicationSettingsService _applicationSettingsService;
        /// <summary>
        /// Collects the settings subscription made in the constructor, so that disposing it in
        /// Dispose ends that subscription.
        /// </summary>
        private readonly Disposable _startDisposable = new Disposable();

        public CategoriesListFilteredByIsHidden(IListData<Category> sourceDataList, IPriceElementHiddenService priceElementHiddenService, 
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


            // Runs the filter once at construction, so the initial filtered state does not wait
            // for a change event.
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
        protected override IReadOnlyList<Category> Filter(IReadOnlyList<Category> source)
        {
            // Example: with the setting off and selection mode off, categories with IsHidden true
            // are dropped; if either flag is true, the same source instance is returned.
            if (!_applicationSettingsService.ApplicationSettings.ShowHiddenPriceElementsOn 
                && !_priceElementHiddenService.SelectionModeEnabled)
            {
                return source.Where(t => t.IsHidden == false).ToList();
            }

            return source;
        }

        public override bool FilteringEnabled => true;

        /// <summary>
        /// Disposes the settings subscription and detaches the hidden-state handler.
        /// </summary>
        public void Dispose()
        {
            _startDisposable.Dispose();

            _priceElementHiddenService.PriceElementHiddenStateChanged -= OnPriceElementHiddenStateChanged;
        }
    }

}
