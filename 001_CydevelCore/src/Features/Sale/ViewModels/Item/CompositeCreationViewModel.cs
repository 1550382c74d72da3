/*
 * Guides the user through building a composite product one slot at a time. CreateCommand loads the
 * product's component list from the price list and splits it by slot. Slots offering a choice, or
 * holding one multi-component composite, become ordered steps; slots with one plain option are
 * added automatically at the end. Each pick, whether by tap, by scan or on return from a nested
 * creation, is stored in ResultCompositeItems at the current step index, any sub-component
 * expansion goes into _additionalComponents under the same index, and the step advances. After the
 * last step CloseRequested carries the picks, the product and the flattened expansions, while a
 * default tuple means the creation was cancelled.
 */
namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    using Api.Cydevel.Data;

    using Features.Analytics;
    using Features.Fiscal;
    using Features.Infrastructure;
    using Features.PriceList;
    using Features.Settings;
    using Features.User;

    using MethodBoundaryAspect.Fody.Attributes;

    using Helpers;
    using Helpers.DataList;
    using Helpers.Mvvm;
    using Helpers.ViewModel;

    using Resources.Strings;

    [SafeInvoke]
    public class CompositeCreationViewModel : NotifyObject
    {
        private Guid _itemServerId;
        /// <summary>
        /// Options of the current step as shown in the list, possibly narrowed by SearchQuery. The
        /// proxy built in FillCompositeItems reads this field on every access, so reassigning it
        /// and calling OnCompositeItemsChanged updates the view.
        /// </summary>
        private List<SaleItemComponent> _compositeItems;
        /// <summary>
        /// Keyed by step index; holds the scaled sub-components of a composite picked at that step.
        /// An entry is replaced when its step is answered again and removed when the user goes back
        /// to that step.
        /// </summary>
        private Dictionary<int, List<SaleItemComponent>> _additionalComponents;
        /// <summary>
        /// Index into _groupedCompositeItems; a value equal to its Length means every step has been
        /// answered.
        /// </summary>
        private int _currentStep;
        private string _title;
        private Product _item;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IUserService _userService;
        private string _subtitle;
        private string _searchHint;
        /// <summary>
        /// One group per slot that needs a choice, ordered by slot number, so step n is the
        /// nth-lowest such slot.
        /// </summary>
        private IGrouping<int, SaleItemComponent>[] _groupedCompositeItems;
        private Product _product;
        /// <summary>
        /// Slots with exactly one option that is not a multi-component composite; never shown to
        /// the user, appended by ProcessStep once all steps are done.
        /// </summary>
        private IGrouping<int, SaleItemComponent>[] _singleComponents;
        private ICydevelFiscalService _cydevelFiscalService;
        private IApplicationSettingsService _applicationSettingsService;

        public IPriceList PriceList { get; }
        /// <summary>
        /// Tuple of picks, the composite product and the flattened sub-component expansions; a
        /// default tuple with all three null signals cancel.
        /// </summary>
        public ViewRequest<(List<SaleItemComponent> components, Product product, List<SaleItemComponent> singleComponents)> CloseRequested { get; } = new ViewRequest<(List<SaleItemComponent> components, Product product, List<SaleItemComponent> singleComponents)>();
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();
        /// <summary>
        /// Raised when the picked option is itself a composite with several components; the
        /// matching return path in this class is CompositeCreationClosedCommand.
        /// </summary>
        public ViewRequest<(Component[] components, Guid productId)> ShowCompositeCreationRequested { get; } = new ViewRequest<(Component[] components, Guid productId)>();
        /// <summary>
        /// Pushes text into the search box: an empty string on each new step, or a scanned barcode
        /// value that did not match exactly one option.
        /// </summary>
        public ViewRequest<string> NewSearchTextRequested { get; } = new ViewRequest<string>();

        public CompositeCreationViewModel(IPriceList priceList, IGlobalAlertDialogService globalAlertDialogService, IAnalyticsService analyticsService, IUserService userService, ICydevelFiscalService cydevelFiscalService, IApplicationSettingsService applicationSettingsService)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _cydevelFiscalService = cydevelFiscalService ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
            PriceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
        }

        public bool SoftKeyboardOn => _applicationSettingsService.ApplicationSettings.SoftKeyboardOn;

        private string _searchQuery;

        public string SearchQuery
        {
            get => _searchQuery;
            set
            {
                if (value == _searchQuery)
                {
                    return;
                }

                _searchQuery = value;
                if (string.IsNullOrEmpty(_searchQuery))
                {
                    // Clearing the query restores the full option list of the current step.
                    _compositeItems = _groupedCompositeItems[_currentStep].ToList();
                    OnCompositeItemsChanged();
                }
                else
                {
                    // Filtering always starts from the full group of the current step, not from
                    // the last filtered list, so widening a query brings options back. The query
                    // is lowercased before being matched against the name, the article and each
                    // barcode; a match on any one keeps the option.
                    _compositeItems = _groupedCompositeItems[_currentStep].Where(t =>
                    {
                        var item = PriceList.GetPriceListItemByServerId(t.ProductId);
                        if (item.ItemName.CydevelSearch(_searchQuery.ToLower())
                            || item.Article.CydevelSearch(_searchQuery.ToLower())
                            || item.Barcodes.Any(bc => bc.Value.CydevelSearch(_searchQuery.ToLower())))
                        {
                            return true;
                        }

                        return false;
                    }).ToList();
                    OnCompositeItemsChanged();
                }
            }
        }

        /// <summary>
        /// Logs the exception and shows it in a dialog, swallowing any error from either. The
        /// finally block always emits the default tuple, so the screen closes as cancelled after
        /// any failure handled here.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch
            {

            }
            finally
            {
                CloseRequested.OnNext(default((List<SaleItemComponent> components, Product product, List<SaleItemComponent> singleComponents)));
            }
        }

        public void CreateCommand(Component[] components, Guid productId)
        {
            // _product is the composite being built; it supplies the title and is returned in
            // CloseRequested.
            _product = PriceList.GetPriceListItemByServerId(productId);
            Init(components);
        }

        private void Init(Component[] components)
        {
            ResultCompositeItems = new List<SaleItemComponent>();
            _additionalComponents = new Dictionary<int, List<SaleItemComponent>>();
            // Example: slot 1 has two options, slot 2 one plain product and slot 3 one
            // multi-component composite; slots 1 and 3 become steps and slot 2 goes to
            // _singleComponents. Unit title and ratio come from the product unit whose id matches
            // the component unit, otherwise from the product's own UnitTitle with ratio 1.
            var compositeItems = components
                            .Select(q =>
                            {
                                var productData = (PriceList.GetPriceListItemByServerId(q.ProductId));
                                return new SaleItemComponent
                                {
                                    Amount = q.Amount,
                                    ProductId = q.ProductId,
                                    SlotNumber = q.SlotNumber,
                                    UnitTitle = productData.Units?.FirstOrDefault(w => w.Id == q.Unit.Id)?.Title ?? productData.UnitTitle,
                                    BaseToUnitRatio = productData.Units?.FirstOrDefault(w => w.Id == q.Unit.Id)?.BaseToUnitRatio ?? 1,
                                    IsMarked = productData.IsMarked,
                                    IsExcisable = productData.IsExcisable,
                                };
                            })
                            .GroupBy(t => t.SlotNumber)
                            .Where(x => x.Count() > 1
                                        || (x.Count() == 1
                                            && PriceList.GetPriceListItemByServerId(x.ToArray()[0].ProductId)
                                                        .IsCompositeWithMultipleComponents()))
                            .ToArray();
            // This filter is the exact complement of the one above, so every slot lands in exactly
            // one of the two arrays.
            _singleComponents = components
                .Select(q =>
                {
                    var productData = (PriceList.GetPriceListItemByServerId(q.ProductId));
                    return new SaleItemComponent
                    {
                        Amount = q.Amount,
                        ProductId = q.ProductId,
                        SlotNumber = q.SlotNumber,
                        UnitTitle = productData.Units?.FirstOrDefault(w => w.Id == q.Unit.Id)?.Title ??
                                    productData.UnitTitle,
                        BaseToUnitRatio = productData.Units?.FirstOrDefault(w => w.Id == q.Unit.Id)?.BaseToUnitRatio ??
                                          1,
                        IsMarked = productData.IsMarked,
                        IsExcisable = productData.IsExcisable,
                    };
                })
                .GroupBy(t => t.SlotNumber)
                .Where(x => x.Count() == 1
                            && (!PriceList.GetPriceListItemByServerId(x.ToArray()[0].ProductId)
                                .IsCompositeWithMultipleComponents()))
                .ToArray();

            _groupedCompositeItems = compositeItems.OrderBy(x => x.Key).ToArray();
            _compositeItems = _groupedCompositeItems[_currentStep].ToList();
            // These subscriptions stay in place until CloseCommand removes them.
            PriceList.SynchronizeStarted += PriceListOnSynchronizeStarted;
            PriceList.SynchronizeFinished += PriceListOnSynchronizeFinished;
            Title = _product.Title;
            Subtitle = $"{CommonResources.composite_select_item}:";
            SearchHint = CommonResources.price_menu_search;
            // While the price list is not synchronized, CompositeItems stays unset until
            // PriceListOnSynchronizeFinished builds it.
            if (IsSynchronized)
            {
                FillCompositeItems();
            }
        }

        private void ProcessStep()
        {
            if (_currentStep >= _groupedCompositeItems.Length)
            {
                foreach (var singleComponent in _singleComponents)
                {
                    var components = singleComponent.ToList()
                                            .Select(t =>
                                            {
                                                // A plain single component is kept as it is. A
                                                // single composite, which here can only have one
                                                // component because multi-component ones became
                                                // steps, is replaced by its sub-components scaled by
                                                // the slot amount.
                                                if (!PriceList.GetPriceListItemByServerId(t.ProductId).IsComposite)
                                                {
                                                    return new[] { t }.ToList();
                                                }

                                                return ScaledComponentsWithoutSubComposites(
                                                    PriceList.GetPriceListItemByServerId(t.ProductId), t.Amount);
                                            });

                    ResultCompositeItems.AddRange(components
                                                .SelectMany(t => t));
                }

                Inactive = false;
                // The third element joins the expansions of every answered step in dictionary
                // enumeration order.
                CloseRequested.OnNext((ResultCompositeItems,
                    _product, _additionalComponents.Values.SelectMany(x => x).ToList()));
            }
            else
            {
                _compositeItems = _groupedCompositeItems[_currentStep].ToList();
                // Clears the search box so each new step starts unfiltered.
                NewSearchTextRequested?.OnNext("");
                OnCompositeItemsChanged();
                // Releases the input lock set in ItemClickedCommand.
                Inactive = false;
            }
        }

        /// <summary>
        /// Undoes the subscriptions made in Init.
        /// </summary>
        public void CloseCommand()
        {
            PriceList.SynchronizeStarted -= PriceListOnSynchronizeStarted;
            PriceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;
        }

        public void StartCommand()
        {
            // Registers at PriceListItem priority; StopCommand must remove the same handler.
            _cydevelFiscalService.AddBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned, FiscalBarcodeHandlerPriority.PriceListItem);
        }

        public void StopCommand()
        {
            _cydevelFiscalService.RemoveBarcodeScannedHandler(CydevelFiscalServiceOnBarcodeScanned);
        }

        private void CydevelFiscalServiceOnBarcodeScanned(object sender, BarcodeArgs barcodeScannedArgs)
        {
            // A handler that ran earlier already consumed the scan. Marking it handled here stops
            // later handlers even when no option matches.
            if (barcodeScannedArgs.Handled)
            {
                return;
            }

            barcodeScannedArgs.Handled = true;
            // Matches against the full option group of the current step, ignoring any active
            // search filter.
            var matchingComponents = _groupedCompositeItems[_currentStep].Where(t =>
            {
                if (PriceList.GetPriceListItemByServerId(t.ProductId).Barcodes.FirstOrDefault(a => barcodeScannedArgs.Barcode.AreSame(a)) != null)
                {
                    return true;
                }

                return false;
            }).ToList();
            // Exactly one match takes the same path as a tap, including the stock check. With zero
            // or several matches, the barcode becomes the search text so the list narrows instead.
            if (matchingComponents.Count == 1)
            {
                ItemClickedCommand(matchingComponents[0]);
            }
            else
            {
                NewSearchTextRequested?.OnNext(barcodeScannedArgs.Barcode.BarcodeValue.Value);
            }
        }

        public void BackPressedCommand()
        {
            // Going back from the first step cancels the whole creation.
            if (_currentStep == 0)
            {
                CloseRequested.OnNext(default((List<SaleItemComponent> components, Product product, List<SaleItemComponent> singleComponents)));
            }
            else
            {
                // Dropping the expansion of the step returned to keeps _additionalComponents in
                // step with the steps still answered.
                _currentStep--;
                if (_additionalComponents.TryGetValue(_currentStep, out _))
                {
                    _additionalComponents.Remove(_currentStep);
                }

                // Earlier picks stay in ResultCompositeItems; answering this step again overwrites
                // its entry.
                ProcessStep();
            }
        }

        public void ClosePressedCommand()
        {
            // Explicit cancel, emitting the same default tuple as other exits.
            CloseRequested.OnNext(default((List<SaleItemComponent> components, Product product, List<SaleItemComponent> singleComponents)));
        }

        public void ItemClickedCommand(SaleItemComponent component)
        {
            // Inactive blocks a second pick while one is in progress. Every path that does not
            // open a nested creation clears it; a nested creation leaves it set until
            // CompositeCreationClosedCommand.
            if (Inactive)
            {
                return;
            }

            Inactive = true;
            var priceListItem = PriceList.GetPriceListItemByServerId(component.ProductId);
            if (priceListItem == null)
            {
                Inactive = false;
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.error_product_not_found));
                return;
            }

            // A multi-component composite opens its own creation for its components, and the step
            // does not advance here.
            if (PriceList.GetPriceListItemByServerId(component.ProductId).IsCompositeWithMultipleComponents())
            {
                ShowCompositeCreationRequested.OnNext((priceListItem.Components, priceListItem.Id));
                return;
            }

            // Stock is checked only when the department forbids subzero sales, comparing the
            // product amount in accounting units with the amount the slot needs. Example: stock 2
            // and slot amount 3 gives the toast and leaves the step unchanged.
            if (!_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem)
                && priceListItem?.Amount(priceListItem.AccountingUnit.BaseToUnitRatio) < component.Amount)
            {
                Inactive = false;
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.not_enough_component_amount));
                return;
            }

            // The entry for a step sits at index _currentStep. It is replaced when present, as
            // after going back, and appended otherwise; this relies on the list holding one entry
            // per answered step.
            if (ResultCompositeItems.Count > _currentStep && ResultCompositeItems[_currentStep] != null)
            {
                ResultCompositeItems[_currentStep] = component;
            }
            else
            {
                ResultCompositeItems?.Add(component);
            }

            // Only a composite without multiple components reaches this point, since
            // multi-component ones returned earlier; its expansion is kept for the final result.
            if (priceListItem.IsComposite)
            {
                var expanded = ScaledComponentsWithoutSubComposites(priceListItem, component.Amount).ToList();
                if (_additionalComponents.TryGetValue(_currentStep, out _))
                {
                    _additionalComponents[_currentStep] = expanded;
                }
                else
                {
                    _additionalComponents.Add(_currentStep, expanded);
                }
            }

            _currentStep++;
            ProcessStep();
        }

        /// <summary>
        /// The composite's sub-components for one unit, multiplied by the amount taken of it.
        /// </summary>
        private static IEnumerable<SaleItemComponent> ScaledComponentsWithoutSubComposites(Product composite, decimal amount)
        {
            // Builds new components rather than changing the ones returned. Example: a
            // sub-component of 0.25 per unit with amount 4 gives 1.
            return composite.ComponentsWithoutSubComposites()
                .Select(x => new SaleItemComponent
                {
                    Amount = x.Amount * amount,
                    ProductId = x.ProductId,
                    SlotNumber = x.SlotNumber,
                    UnitTitle = x.UnitTitle,
                    BaseToUnitRatio = x.BaseToUnitRatio,
                    IsMarked = x.IsMarked,
                    IsExcisable = x.IsExcisable,
                });
        }

        private void FillCompositeItems()
        {
            // The proxy reads _compositeItems through the lambda on each access, so later
            // reassignments appear after CompositeItemsChanged fires. Each finished
            // synchronization builds a fresh proxy.
            CompositeItems = new ListDataProxy<SaleItemComponent>(
                () => _compositeItems,
                h => CompositeItemsChanged += h,
                h => CompositeItemsChanged -= h);
            OnCompositeItemsChanged();
        }

        private void OnCompositeItemsChanged()
        {
            // Raised with null arguments as a bare signal to reload the list.
            CompositeItemsChanged?.Invoke(this, null);
            OnPropertyChanged(nameof(CompositeItems));
        }
        public NotifyCollectionChangedEventHandler CompositeItemsChanged { get; set; }

        private void PriceListOnSynchronizeStarted(object sender, EventArgs eventArgs) => OnPropertyChanged(nameof(IsSynchronized));
        /// <summary>
        /// Rebuilds the list source once the price list has finished synchronizing.
        /// </summary>
        private void PriceListOnSynchronizeFinished(object sender, ResultEventArgs resultEventArgs)
        {
            FillCompositeItems();
            OnPropertyChanged(nameof(IsSynchronized));
        }

        public bool IsSynchronized => PriceList.IsSynchronized;
        public string Title { get => _title; set => Set(ref _title, value); }
        public string Subtitle { get => _subtitle; set => Set(ref _subtitle, value); }
        public string SearchHint { get => _searchHint; set => Set(ref _searchHint, value); }
        public bool Inactive { get => _inactive; set => Set(ref _inactive, value); }
        public IListData<SaleItemComponent> CompositeItems { get; private set; }
        private bool _inactive;
        public List<SaleItemComponent> ResultCompositeItems { get; private set; }

        /// <summary>
        /// Return point of a nested creation. A null list or product means the nested creation was
        /// cancelled, so only the input lock is released.
        /// </summary>
        public void CompositeCreationClosedCommand(List<SaleItemComponent> components, Product product)
        {
            Inactive = false;
            if (components == null || product == null)
            {
                return;
            }

            // Looks in the current, possibly search-filtered option list. If the option is no
            // longer there, nothing is recorded and the step stays.
            var resultCompositeItem = _compositeItems.FirstOrDefault(t => t.ProductId == product.Id);

            if (resultCompositeItem == null)
            {
                return;
            }

            // Nested amounts are per unit of the sub-composite and are multiplied by that option's
            // slot amount: nested 0.5 with option amount 2 gives 1.
            components = components.Select(t => new SaleItemComponent
            {
                Amount = t.Amount * resultCompositeItem.Amount,
                ProductId = t.ProductId,
                SlotNumber = t.SlotNumber,
                UnitTitle = t.UnitTitle,
                BaseToUnitRatio = t.BaseToUnitRatio,
                IsMarked = t.IsMarked,
                IsExcisable = t.IsExcisable,
            }).ToList();

            if (_additionalComponents.TryGetValue(_currentStep, out _))
            {
                _additionalComponents[_currentStep] = components;
            }
            else
            {
                _additionalComponents.Add(_currentStep, components);
            }


            // Same replace-or-append rule as in ItemClickedCommand, keeping one entry per step.
            if (ResultCompositeItems.Count > _currentStep && ResultCompositeItems[_currentStep] != null)
            {
                ResultCompositeItems[_currentStep] = resultCompositeItem;
            }
            else
            {
                ResultCompositeItems?.Add(resultCompositeItem);
            }

            _currentStep++;
            ProcessStep();
        }
    }
}
