/*
 * Keeps one current sale and a cached list of deferred sales for the logged-in user and
 * department, and applies every edit to them: items, payments, discounts, bonus card, comment,
 * transaction data, completion and deletion. Most edit methods follow one sequence: take the
 * shared async lock, stop if the sale has no items, change the sale, copy the same change onto the
 * cached deferred entity when the sale is not the current one, save through the sale repository,
 * release the lock, and then raise SaleChanged. The current sale sits in a Lazy, so the repository
 * loads or creates it only on first read after a reset, and login, logout and department changes
 * just replace that Lazy. Registration completes the sale, swaps in a new empty current sale or
 * drops the deferred entry, saves it, lowers price-list stock on a background task and passes the
 * sale to the registration service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Referral;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;
using Tools;
using Entities = Cydevel.Core.Database.AccountDatabase.Entities;
using DiscountType = Cydevel.Core.Features.Sale.Domain.DiscountType;
using OtherPaymentType = Cydevel.Core.Features.Sale.Domain.OtherPaymentType;
using SaleItem = Cydevel.Core.Features.Sale.Domain.SaleItem;

namespace Cydevel.Core.Features.Sale
{
    /// <summary>
    /// All mutable state here (the current-sale Lazy and the deferred cache) is changed under one
    /// non-reentrant AsyncLock, while SaleChanged is usually raised after the lock is released. A
    /// method that already holds the lock must not call another public method of this class that
    /// takes it, or it will wait forever on itself.
    /// </summary>
    public sealed class CurrentSaleService : ICurrentSaleService, IDisposable
    {
        
        /// <summary>
        /// One calculator instance is created per service and exposed read-only to callers.
        /// </summary>
        public Domain.SaleItemCalculator SaleItemCalculator { get; } = new Domain.SaleItemCalculator();

        #region Construction

        /// <summary>
        /// Only the nine injected services are null-checked; accountContext is dereferenced right
        /// away for its LoggedIn and LoggedOut streams and its Account. The SaleItems proxy is
        /// built before ResetSale, which is safe because the proxy reads the current sale only when
        /// it is queried, not when it is built.
        /// </summary>
        public CurrentSaleService(AccountContext accountContext,
            IUserService userService,
            IAnalyticsService analyticsService,
            ISaleRegistrationService saleRegistrationService,
            ISaleRepository saleRepository,
            ITimeConverter timeConverter,
            ILogger logger,
            IPriceList priceList,
            IReferralService referralService,
            IAppDeviceService appDeviceService
        )
        {
            // Each dependency is validated up front, so a missing service fails at construction
            // rather than on the first sale edit.
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            _saleRegistrationService = saleRegistrationService ?? throw new ArgumentNullException(nameof(saleRegistrationService));
            _saleRepository = saleRepository ?? throw new ArgumentNullException(nameof(saleRepository));
            _timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _referralService = referralService ?? throw new ArgumentNullException(nameof(referralService));
            _appDeviceService = appDeviceService ?? throw new ArgumentNullException(nameof(appDeviceService));

            // This handler and the price-list handler are removed again in Dispose; the two
            // account subscriptions are attached to _constructorDisposable and released when it is
            // disposed.
            userService.CurrentDepartmentChanged += UserServiceOnCurrentDepartmentChanged;
            accountContext.LoggedOut.Subscribe(AccountContextOnLoggedOut)
                .AttachTo(_constructorDisposable);

            accountContext.LoggedIn.Subscribe(AccountContextOnLoggedIn)
                .AttachTo(_constructorDisposable);

            // Subscribed before ResetSale has assigned _currentSale, which is why
            // PriceListOnListChanged checks the field for null.
            priceList.CollectionChanged += PriceListOnListChanged;

            // The getter reads the _currentSale field at query time and copies its items with
            // ToList, so each query sees whichever sale is current then and gets a snapshot that
            // later edits do not change. Subscribing to the proxy subscribes to SaleChanged.
            SaleItems = new ListDataProxy<SaleItem, SaleChangedArgs>(
                () => _currentSale.Value.Items.ToList(),
                (handler) => SaleChanged += handler,
                (handler) => SaleChanged -= handler
            );

            // Only installs a Lazy; no repository call happens until CurrentSale or the SaleItems
            // proxy is first read.
            ResetSale();

            // The lambda reads the _sales field on each query, so replacing the whole list (as the
            // login and department handlers do) is picked up without building a new proxy.
            _deferredSalesListData = new ListDataProxy<Entities.Sale>(
                () => _sales.ToList());
            // When nobody is logged in, _sales keeps its empty initial list until the LoggedIn
            // handler fills it.
            if (accountContext.Account.IsLoggedIn())
            {
                // Deferred sales are converted to entities and sorted newest defer time first;
                // DeferCurrentSale inserts at index 0 to keep the same order.
                _sales = _saleRepository
                    .GetDeferredSales(_userService.CurrentDepartment.Id,
                        _userService.User.Id)
                    .Select(t => EntityConverter.ToEntity(t, true))
                    .OrderByDescending(t => t.DeferTimeUtc)
                    .ToList();
                // Reset tells proxy listeners to re-read the whole list, since the list was
                // replaced rather than edited item by item.
                _deferredSalesListData?.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Reloads the deferred list for the user and department that are active after login, then
        /// resets the current sale. Building the SaleChangedArgs reads _currentSale.Value, and that
        /// read is what makes the repository load or create the current sale for the new user.
        /// </summary>
        private void AccountContextOnLoggedIn(object a)
        {
            _sales = 
                _saleRepository.GetDeferredSales(_userService.CurrentDepartment.Id,
                        _userService.User.Id)
                    .Select(t => EntityConverter.ToEntity(t, true))
                    .OrderByDescending(t => t.DeferTimeUtc)
                    .ToList();
            _deferredSalesListData?.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));

            ResetSale();
            OnCurrentSaleChanged(new SaleChangedArgs(_currentSale.Value));
        }

        /// <summary>
        /// The price list changing does not change any stored sale; the handler only makes
        /// listeners re-read the deferred list and recompute the current sale, for example prices
        /// shown from the new list.
        /// </summary>
        private void PriceListOnListChanged(object sender, EventArgs eventArgs)
        {
            _deferredSalesListData?.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            // _currentSale is null only during construction, between the price-list subscription
            // and the first ResetSale call.
            if (_currentSale != null)
            {
                OnCurrentSaleChanged(new SaleChangedArgs(_currentSale.Value));
            }
        }

        /// <summary>
        /// User and department may already be cleared at logout, so the log uses null-conditional
        /// access. ResetSale only swaps the Lazy, and the guard below keeps the repository factory
        /// from running with a missing user or department, because reading _currentSale.Value would
        /// run it.
        /// </summary>
        private void AccountContextOnLoggedOut(object a)
        {
            _logger.Log("AccountContextOnLoggedOut ",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["UserId"] = _userService?.User?.Id,
                    ["UserDepartmentId"] = _userService?.CurrentDepartment?.Id 
                    });
            ResetSale();
            if (_userService.User != null && _userService.CurrentDepartment != null)
                OnCurrentSaleChanged(new SaleChangedArgs(_currentSale.Value));
            _deferredSalesListData?.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// The log reads the user id from the event args, while the department id comes from the
        /// user service as it is after the change.
        /// </summary>
        private void UserServiceOnCurrentDepartmentChanged(object sender, AccountContext args)
        {
            _logger.Log("UserServiceOnCurrentDepartmentChanged ",
                objectParams: new System.Collections.Generic.Dictionary<string, object> 
                    {
                        ["UserId"] = args.Account.User.Id,
                        ["UserDepartmentId"] = _userService?.CurrentDepartment?.Id 
                    });
            // Reset comes first so the notification below loads the current sale of the new
            // department; the deferred list is then reloaded for the same department and user.
            ResetSale();
            _sales = _saleRepository.GetDeferredSales(_userService.CurrentDepartment.Id,
                _userService.User.Id)
                .Select(t => EntityConverter.ToEntity(t, true))
                .OrderByDescending(t => t.DeferTimeUtc)
                .ToList();
            _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            OnCurrentSaleChanged(new SaleChangedArgs(_currentSale.Value));
        }

        /// <summary>
        /// Unlike ResetSale, this always asks the repository for a brand new sale instead of
        /// reusing a stored current one. It is used after a sale is registered or deleted, so the
        /// finished sale is not picked up again. The factory reads user and department only when
        /// CurrentSale is first read, not when this method runs.
        /// </summary>
        private void ResetSaleToEmpty()
        {
            _currentSale = new Lazy<Domain.Sale>(() => _saleRepository.CreateSale(_userService.CurrentDepartment.Id,
                _userService.User.Id));
            _logger.Log("ResetSaleToEmpty ",
                objectParams: new System.Collections.Generic.Dictionary<string, object> { ["UserId"] = _userService?.User?.Id, ["UserDepartmentId"] = _userService?.CurrentDepartment?.Id });
        }

        /// <summary>
        /// GetOrCreateCurrentSale lets a sale that was in progress before logout, login or a
        /// department switch come back as current.
        /// </summary>
        private void ResetSale()
        {
            _currentSale = new Lazy<Domain.Sale>(() => _saleRepository.GetOrCreateCurrentSale(_userService.CurrentDepartment.Id,
                _userService.User.Id));
            _logger.Log("ResetSale ",
                objectParams: new System.Collections.Generic.Dictionary<string, object> { ["UserId"] = _userService?.User?.Id, ["UserDepartmentId"] = _userService?.CurrentDepartment?.Id });
        }
        #endregion

        #region Properties

        /// <summary>
        /// The first read after any reset runs the Lazy factory and so calls the repository; later
        /// reads return the same object until the next reset.
        /// </summary>
        public Domain.Sale CurrentSale => _currentSale.Value;


        /// <summary>
        /// volatile makes a Lazy swapped in on one thread visible to reads on another. A Lazy built
        /// from only a factory uses ExecutionAndPublication mode, so concurrent first reads run the
        /// factory only once.
        /// </summary>
        private volatile Lazy<Domain.Sale> _currentSale;
        /// <summary>
        /// Entity copies of the deferred sales, newest first. Domain objects taken from it are
        /// fresh conversions, so any change must be written back by replacing the entity at its
        /// index.
        /// </summary>
        private List<Entities.Sale> _sales = new List<Entities.Sale>();
        /// <summary>
        /// Nito.AsyncEx AsyncLock is not reentrant; code holding it may await but must not request
        /// it again.
        /// </summary>
        private readonly AsyncLock _objectMutex = new AsyncLock();
        private readonly IUserService _userService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ISaleRegistrationService _saleRegistrationService;
        private readonly ISaleRepository _saleRepository;
        private readonly ITimeConverter _timeConverter;
        private readonly ILogger _logger;
        private readonly ILoginHelper _loginHelper;
        private readonly IPriceList _priceList;
        private readonly IReferralService _referralService;
        private readonly IAppDeviceService _appDeviceService;
        /// <summary>
        /// Holds the LoggedIn and LoggedOut subscriptions so Dispose can release them together.
        /// </summary>
        private readonly Disposable _constructorDisposable = new Disposable();

        /// <summary>
        /// Proxy behind the Sales property; every change to _sales must be followed by a Reset
        /// SourceChanged call on it, or bound lists stay stale.
        /// </summary>
        private readonly ListDataProxy<Entities.Sale> _deferredSalesListData;

        #endregion

        #region Methods


        //No intent to register sale
        public async Task AddItemToSale(Domain.Sale sale, SaleItem saleItem)
        {
            // A line already in the sale is merged only when both lines have no discount and match
            // on product, price, unit, ratio, marking code and components; any other add becomes a
            // new line. Example: the sale has product P, amount 2, no discount; adding P with
            // amount 3 at the same price and unit raises that line to 5 and saves it, and no new
            // line is created.
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            if (saleItem == null) throw new ArgumentNullException(nameof(saleItem));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("AddItemToSale STARTED ",
                    objectParams: new System.Collections.Generic.Dictionary<string, object> {
                        ["SaleId"] = sale.Id,
                        ["ServerProductId"] = saleItem.ServerProductId,
                        ["SaleItemId"] = saleItem.Id,
                        ["Amount"] = saleItem.Amount,
                        ["UnitTitle"] = saleItem.UnitTitle,
                        ["InitialPricePerUnit"] = saleItem.InitialPricePerUnit,
                        ["DiscountType"] = saleItem.DiscountType.ToString(),
                        ["Discount"] = saleItem.Discount,
                        ["NetPrice"] = saleItem.NetPrice,
                        ["GrossPrice"] = saleItem.GrossPrice,
                        ["MarkingCode"] =  saleItem.MarkingCode ?? ""
                    });

                // Set before any other check, so it names the last product added even when that
                // product was merged into an existing line.
                LastUpdatedProductId = saleItem.ServerProductId;
                // An absolute sale-level discount is cleared whenever an item is added; a percent
                // discount is kept.
                if (sale.DiscountType == DiscountType.Absolute)
                    sale.Discount = 0;

                // Items listed as gift products by the attached bonus card's strategy get a
                // percent discount of 1 before the merge test. Because that discount is not zero,
                // gift items always go through AddItem as new lines.
                if (sale.Referral.HasValue)
                {
                    if (sale.Referral.Value.CardStrategy?.GiftProductsIds?.Length > 0)
                    {
                        if(sale.Referral.Value.CardStrategy.GiftProductsIds.Contains(saleItem.ServerProductId))
                        {
                            saleItem.SetDiscount(DiscountType.Percent, 1);
                        }
                    }
                }

                // update discount logic will work only if discount == 0
                if (Math.Abs(saleItem.Discount) < 0.00001m)
                {
                    _logger.Log("Math.Abs(saleItem.Discount) < ValuesConverter.DecimalEpsilon ");

                    // The search covers only existing lines with no discount. An incoming marked
                    // item, or one whose components are marked in the price list, never merges. An
                    // existing line with no components passes the component test whatever the
                    // incoming components are; otherwise ComponentsArraysEquals must hold.
                    var saleItemForUpdate = sale.Items
                        .FirstOrDefault(t => t.ServerProductId == saleItem.ServerProductId
                                            && Math.Abs(t.Discount) < 0.00001m
                                            && t.SellPricePerUnit == saleItem.SellPricePerUnit
                                            && t.BaseToUnitRatio == saleItem.BaseToUnitRatio
                                            && t.MarkingCode == saleItem.MarkingCode
                                            && t.UnitTitle == saleItem.UnitTitle
                                            && !saleItem.IsMarked
                                            && !saleItem.Components.Any(a => _priceList.GetPriceListItemByServerId(a.ProductId).IsMarked) 
                                            && (t.Components.Length == 0 || ComponentsArraysEquals(t.Components, saleItem.Components)));
                    if (saleItemForUpdate != null)
                    {
                        _logger.Log("saleItemForUpdate != null ");

                        // The incoming amount is added to the existing line, then the sale is told
                        // the line changed.
                        saleItemForUpdate.Amount += saleItem.Amount;
                        sale.UpdateItem(saleItemForUpdate);
                        // saleItem now points to the merged line, so the save, the log below and
                        // the analytics call all see the combined amount rather than the amount
                        // passed in.
                        saleItem = saleItemForUpdate;

                    }
                    else
                    {
                        _logger.Log("saleItemForUpdate == null ");

                        sale.AddItem(saleItem);
                    }
                }
                else
                {
                    _logger.Log("Math.Abs(saleItem.Discount) >= ValuesConverter.DecimalEpsilon ");
                    sale.AddItem(saleItem);
                }

                // The item is saved while the lock is still held, so another edit cannot
                // interleave between changing the sale in memory and writing it.
                await _saleRepository.InsertOrUpdateSaleItem(sale, saleItem);

                _logger.Log("AddItemToSale FINISHED",
                    objectParams: new System.Collections.Generic.Dictionary<string, object> {
                        ["SaleId"] = sale.Id,
                        ["ServerProductId"] = saleItem.ServerProductId,
                        ["SaleItemId"] = saleItem.Id,
                        ["Amount"] = saleItem.Amount,
                        ["UnitTitle"] = saleItem.UnitTitle,
                        ["InitialPricePerUnit"] = saleItem.InitialPricePerUnit,
                        ["DiscountType"] = saleItem.DiscountType.ToString(),
                        ["Discount"] = saleItem.Discount,
                        ["NetPrice"] = saleItem.NetPrice,
                        ["GrossPrice"] = saleItem.GrossPrice,
                        ["MarkingCode"] =  saleItem.MarkingCode ?? ""
                    });
            }

            // Raised after the lock is released, so a handler that calls back into a locking
            // method of this service does not wait on this call.
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
            ItemAddedToSale?.Invoke(this, EventArgs.Empty);
            _analyticsService.ItemAdded(sale.Id, saleItem);
        }

        /// <summary>
        /// Writes the sale without taking the lock and raises no SaleChanged. Being async void,
        /// callers cannot await it, and an exception from the repository goes to the
        /// synchronization context instead of back to the caller.
        /// </summary>
        public async void UpdateSaleInDatabase(Domain.Sale sale, bool rewriteSaleItems = false)
        {
            await _saleRepository.InsertOrUpdateSale(sale, rewriteSaleItems);
        }
        /// <summary>
        /// Returns true only when both arrays are non-empty, have the same length and match
        /// pairwise after sorting by SlotNumber. Example: [slot 2: A, slot 1: B] and [slot 1: B,
        /// slot 2: A] both sort to [B, A] and compare equal; two empty arrays return false.
        /// </summary>
        private bool ComponentsArraysEquals(SaleItemComponent[] array1, SaleItemComponent[] array2)
        {
            if (array1.Length != 0 && array2.Length != 0)
            {
                if (array1.Length != array2.Length)
                {
                    return false;
                }

                var firstArrayOrdered = array1.OrderBy(t => t.SlotNumber).ToArray();
                var secondArrayOrdered = array2.OrderBy(t => t.SlotNumber).ToArray();

                for (int i = 0; i < secondArrayOrdered.Length; i++)
                {
                    if (!firstArrayOrdered[i].EqualsToComponent(secondArrayOrdered[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the payment setters, this raises SaleChanged inside the lock and does not reset
        /// the deferred list proxy. It is async void, so callers cannot wait for the save.
        /// </summary>
        public async void SetCommentForSale(Domain.Sale sale, string comment)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                // A sale with no items is left unchanged, and nothing is saved or raised.
                if (IsCurrentSaleEmpty(sale)) return;

                sale.Comment = comment;
                // For a deferred sale the cached entity is a separate copy. It is turned into a
                // domain object, given the same change, converted back and stored at its old
                // index, which keeps the newest-first order.
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    if (deferredSale != null)
                    {
                        deferredSale.Comment = comment;
                        _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                    }
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                OnCurrentSaleChanged(new SaleChangedArgs(sale));
            }
        }

        /// <summary>
        /// Stores the receipt identifier and saves it. Only the sale object passed in is changed; a
        /// cached deferred entity is not updated here.
        /// </summary>
        public async void SetEvotorReceiptUuidForSale(Domain.Sale sale, string receiptUuid)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                if (IsCurrentSaleEmpty(sale)) return;

                sale.EvotorReceiptUuid = receiptUuid;
                await _saleRepository.InsertOrUpdateSale(sale);
                OnCurrentSaleChanged(new SaleChangedArgs(sale));
            }

        }

        /// <summary>
        /// The sale is looked up outside the lock, either as the current sale or by converting the
        /// matching deferred entity. An unknown id returns with nothing done. RestoreCompleteSale
        /// is used instead of CompleteSale, and IsCompleted is not checked, so an already completed
        /// sale can be sent through registration again.
        /// </summary>
        public async Task RestoreRegisterSale(Guid saleId)
        {
            Domain.Sale sale;
            if (CurrentSale.Id == saleId)
            {
                sale = CurrentSale;
            }
            else
            {
                var entSale = Sales.FirstOrDefault(t => t.Id == saleId);
                sale = entSale != null ? EntityConverter.ToDomain(entSale) : null;
            }

            if (sale == null) return;
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                // Set before the empty check, while LastSaleIdAfterSending is set only after
                // completion, so the two differ when registration stopped before the sale was
                // completed.
                LastSaleIdBeforeSending = sale.Id;
                _logger.Log("RestoreRegisterSale-begin", new System.Collections.Generic.Dictionary<string, object> { ["Id"] = sale.Id });

                if (IsCurrentSaleEmpty(sale)) return;

                // The local clock is converted to UTC through the time converter before it is
                // stamped on the sale.
                var utcNow = _timeConverter.ToUtc(DateTime.Now);
                sale.RestoreCompleteSale(utcNow);
                LastSaleIdAfterSending = sale.Id;

                _logger.Log("RegisterSale-CompleteSale",
                    objectParams: new System.Collections.Generic.Dictionary<string, object> { ["sale"] = EntityConverter.ToApiData(sale) });

                // A current sale is replaced by a new empty one; a deferred sale is removed from
                // the cache and the list proxy is reset right away.
                if (sale.Id == CurrentSale.Id)
                {
                    ResetSaleToEmpty();
                }
                else
                {
                    _sales.RemoveAll(t => t.Id == sale.Id);
                    _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
                // Saved after the swap, so the completed sale is written even though it is no
                // longer current.
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("RestoreRegisterSale-end", new System.Collections.Generic.Dictionary<string, object> { ["Id"] = sale.Id });
            }
            // Listeners are notified first; the background stock decrease is then started and is
            // not awaited before registration.
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
            LocalUpdateStoreAmounts(sale);
            await _saleRegistrationService.RegisterSale(sale);
        }


        /// <summary>
        /// Sets the cash amount on the sale and saves it. For a deferred sale the cached entity
        /// gets the same amount, and the deferred list is reset after the lock so views show the
        /// new value. An empty sale returns early without saving or notifying.
        /// </summary>
        public async Task SetCashPaymentForSale(Domain.Sale sale, decimal cashPayment)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("SetCashPaymentForSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["cashPayment"] = cashPayment
                });
                // The STARTED entry is logged even when this check ends the call.
                if (IsCurrentSaleEmpty(sale)) return;

                sale.SetCashPayment(cashPayment);
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale?.SetCashPayment(cashPayment);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetCashPaymentForSale FINISHED", null);

            }
            // CurrentSale is read again here, after the lock, to choose whether the deferred list
            // needs a reset.
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));

        }

        /// <summary>
        /// Same sequence as the cash setter: log, skip an empty sale, set, copy onto the cached
        /// deferred entity if needed, save, then notify outside the lock.
        /// </summary>
        public async Task SetCashlessPaymentForSale(Domain.Sale sale, decimal cashlessPayment)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("SetCashlessPaymentForSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["cashlessPayment"] = cashlessPayment
                });
                if (IsCurrentSaleEmpty(sale)) return;
                sale.SetCashlessPayment(cashlessPayment);
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale?.SetCashlessPayment(cashlessPayment);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetCashlessPaymentForSale FINISHED", null);

            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));


        }
        

        /// <summary>
        /// Same sequence as the cash setter, applied to the bonus payment amount.
        /// </summary>
        public async Task SetBonusPaymentForSale(Domain.Sale sale, decimal bonusPayment)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {

                _logger.Log("SetBonusPaymentForSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["bonusPayment"] = bonusPayment
                });

                if (IsCurrentSaleEmpty(sale)) return;

                sale.SetBonusPayment(bonusPayment);
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale?.SetBonusPayment(bonusPayment);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetBonusPaymentForSale FINISHED", null);

            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));


        }

        /// <summary>
        /// The payment type is passed on to the sale together with the amount; only the amount is
        /// logged.
        /// </summary>
        public async Task SetOtherPaymentForSale(Domain.Sale sale, decimal otherPayment, OtherPaymentType otherPaymentType)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {

                _logger.Log("SetOtherPaymentForSale STARTED",
               objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["otherPayment"] = otherPayment
               });

                if (IsCurrentSaleEmpty(sale)) return;

                sale.SetOtherPayment(otherPayment, otherPaymentType);
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale?.SetOtherPayment(otherPayment, otherPaymentType);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetOtherPaymentForSale FINISHED", null);

            }

            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }

            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// Sets the sale-level discount value; how it is applied depends on the sale's
        /// DiscountType, which is logged with it. AddItemToSale, UpdateItemInSale and
        /// RemoveItemFromSale clear this value when the type is Absolute.
        /// </summary>
        public async Task SetDiscountForSale(Domain.Sale sale, decimal discount)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {

                _logger.Log("SetDiscountForSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["discount"] = discount,
                    ["DiscountType"] = sale.DiscountType.ToString()
                });

                if (IsCurrentSaleEmpty(sale)) return;

                sale.Discount = discount;
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale.Discount = discount;
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetDiscountForSale FINISHED", null);

            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// Changes only the discount type; the stored discount value stays the same and is read
        /// under the new type.
        /// </summary>
        public async Task SetDiscountTypeForSale(Domain.Sale sale, DiscountType discountType)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("SetDiscountTypeForSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["discountType"] = discountType.ToString()
                });

                if (IsCurrentSaleEmpty(sale)) return;

                sale.DiscountType = discountType;
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale.DiscountType = discountType;
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetDiscountTypeForSale FINISHED", null);
            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));

        }




        /// <summary>
        /// Replaces an existing line with saleItem, then saves the sale with its items rewritten,
        /// and reports the edit to analytics after the lock.
        /// </summary>
        public async Task UpdateItemInSale(Domain.Sale sale, SaleItem saleItem)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            if (saleItem == null) throw new ArgumentNullException(nameof(saleItem));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("UpdateItemInSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["ServerProductId"] = saleItem.ServerProductId,
                    ["SaleItemId"] = saleItem.Id,
                    ["Amount"] = saleItem.Amount,
                    ["UnitTitle"] = saleItem.UnitTitle,
                    ["InitialPricePerUnit"] = saleItem.InitialPricePerUnit,
                    ["DiscountType"] = saleItem.DiscountType.ToString(),
                    ["Discount"] = saleItem.Discount,
                    ["NetPrice"] = saleItem.NetPrice,
                    ["GrossPrice"] = saleItem.GrossPrice
                });

                // This runs before the empty check, so for a sale with no items the absolute
                // discount is cleared in memory and the method then returns without saving that
                // change.
                if (sale.DiscountType == DiscountType.Absolute)
                {
                    sale.Discount = 0;
                    if (sale.Id != CurrentSale.Id)
                    {
                        var deferredSaleEntity = _sales.FirstOrDefault(t => t.Id == sale.Id);
                        var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                        deferredSale.Discount = 0;
                        _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                    }
                }

                if (IsCurrentSaleEmpty(sale)) return;

                // The same item object is applied to the current sale and to the converted
                // deferred copy.
                sale.UpdateItem(saleItem);
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale?.UpdateItem(saleItem);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                // The save is awaited, so the database write has finished before the lock is
                // released.
                await _saleRepository.InsertOrUpdateSale(sale, true).ConfigureAwait(false);

                _logger.Log("UpdateItemInSale FINISHED", null);

            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
            _analyticsService.RegisterItemEdited(sale.Id, saleItem);

        }

        /// <summary>
        /// Removes one line, saves the sale, then deletes the item row. When a deferred sale loses
        /// its last line, the whole sale is removed from the cache and from the repository; the
        /// current sale stays in place even when it becomes empty. An empty Guid is rejected with
        /// ArgumentException.
        /// </summary>
        public async Task RemoveItemFromSale(Domain.Sale sale, Guid saleItemId)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            if (saleItemId == Guid.Empty) throw new ArgumentException(nameof(saleItemId));
            bool saleRemoved;
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {

                _logger.Log("RemoveItemFromSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["saleItemId"] = saleItemId
                });
                // Same absolute-discount clearing as in UpdateItemInSale, also done before the
                // empty check.
                if (sale.DiscountType == DiscountType.Absolute)
                {
                    sale.Discount = 0;
                    if (sale.Id != CurrentSale.Id)
                    {
                        var deferredSaleEntity = _sales.FirstOrDefault(t => t.Id == sale.Id);
                        var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                        deferredSale.Discount = 0;
                        _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                    }
                }

                if (IsCurrentSaleEmpty(sale)) return;

                sale.RemoveItem(saleItemId);
                // Read right after the removal; the SaleChangedArgs below carry it so listeners
                // can tell the sale now has no items.
                saleRemoved = sale.Items.Count == 0; 
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale.RemoveItem(saleItemId);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                // The sale is rewritten first and the item row is deleted afterwards, both while
                // the lock is held.
                await _saleRepository.InsertOrUpdateSale(sale, true).ConfigureAwait(false);
                await _saleRepository.DeleteSaleItem(sale, saleItemId);
                // Applies only to deferred sales; the cache entry and the stored sale are both
                // removed.
                if (saleRemoved && sale.Id != CurrentSale.Id)
                {
                    _sales.RemoveAll(t => t.Id == sale.Id);
                    await _saleRepository.DeleteSale(sale);
                }
                _logger.Log("RemoveItemFromSale FINISHED", null);

            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale, saleRemoved));
            _analyticsService.RegisterItemRemovedFromReport(sale.Id, saleItemId);
        }

        /// <summary>
        /// Stores the customer contact string as given and saves it; the value is logged in full.
        /// </summary>
        public async Task SetCustomerEmailOrPhone(Domain.Sale sale, string customerEmailOrPhone)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {

                _logger.Log("SetCustomerEmailOrPhone STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                    ["SaleId"] = sale.Id,
                    ["customerEmailOrPhone"] = customerEmailOrPhone
                });

                if (IsCurrentSaleEmpty(sale)) return;

                sale.CustomerEmailOrPhone = customerEmailOrPhone;
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale.CustomerEmailOrPhone = customerEmailOrPhone;
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetCustomerEmailOrPhone FINISHED", null);

            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// Passing a Maybe with no value removes the card. When the card being removed lists gift
        /// products, each matching line has its discount set to absolute 0, and the sale is saved
        /// after each gift. Attaching a card gives no gift discount here; SetBonusCardGiftProducts
        /// does that.
        /// </summary>
        public async Task SetBonusCardForSale(Domain.Sale sale, Maybe<Domain.Referral> bonusCard)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("SetBonusCardForSale STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                        ["SaleId"] = sale.Id,
                    ["BonusCardNumber"] = bonusCard.Let(t => t.HasValue ? t.Value.Card.Number : "remove bonus card")
                });

                if (IsCurrentSaleEmpty(sale)) return;

                // Gift discounts are reset only when a card is being removed, not when one card
                // replaces another.
                if (sale.Referral.HasValue && bonusCard.HasNoValue)
                {
                    if (sale.Referral.Value.CardStrategy?.GiftProductsIds?.Length > 0)
                    {
                        var gifts = sale.Items.Where(saleItem => sale.Referral.Value.CardStrategy.GiftProductsIds.Contains(saleItem.ServerProductId)).ToArray();
                        foreach (var gift in gifts)
                        {
                            gift.SetDiscount(DiscountType.Absolute, 0);
                            sale.UpdateItem(gift);
                            if (sale.Id != CurrentSale.Id)
                            {
                                var deferredSaleEntity = _sales.FirstOrDefault(t => t.Id == sale.Id);
                                var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                                deferredSale?.UpdateItem(gift);
                                _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                            }
                            await _saleRepository.InsertOrUpdateSale(sale, true);
                        }
                    }
                }
                    

                // The new card, or its absence, is applied to both the sale and the cached
                // deferred copy before one final save.
                sale.Referral = bonusCard;
                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale.Referral = bonusCard;
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("SetBonusCardForSale FINISHED", null);
            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// Gives a percent discount of 1 to every line whose product is among the card's gift
        /// products, then saves with items rewritten. If there are no matching lines, or every
        /// matching line already has exactly that discount, it returns from inside the lock, so
        /// nothing is saved and SaleChanged is not raised.
        /// </summary>
        public async Task SetBonusCardGiftProducts(Domain.Sale sale, Maybe<Domain.Referral> bonusCard)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                _logger.Log("SetBonusCardGiftProducts STARTED",
                objectParams: new System.Collections.Generic.Dictionary<string, object> {
                        ["SaleId"] = sale.Id,
                    ["BonusCardNumber"] = bonusCard.Let(t => t.HasValue ? t.Value.Card.Number : "remove bonus card")
                });
                if (IsCurrentSaleEmpty(sale)) return;
                if (bonusCard.HasValue)
                {
                    if (bonusCard.Value.CardStrategy.GiftProductsIds?.Length > 0)
                    {
                        var gifts = sale.Items.Where(saleItem => bonusCard.Value.CardStrategy.GiftProductsIds.Contains(saleItem.ServerProductId)).ToArray();
                        // FirstOrDefault returns null when no gift line differs from percent
                        // discount 1. That includes the case where no line is a gift at all.
                        if (gifts.FirstOrDefault(t => t.DiscountType != DiscountType.Percent || t.Discount != 1) == null) return;

                        foreach (var gift in gifts)
                        {
                            gift.SetDiscount(DiscountType.Percent, 1);
                            sale.UpdateItem(gift);
                            if (sale.Id != CurrentSale.Id)
                            {
                                var deferredSaleEntity = _sales.FirstOrDefault(t => t.Id == sale.Id);
                                var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                                deferredSale?.UpdateItem(gift);
                                _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                            }
                        }
                        await _saleRepository.InsertOrUpdateSale(sale, true).ConfigureAwait(false);
                    }
                }
                _logger.Log("SetBonusCardGiftProducts FINISHED", null);
            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }

            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// Opens a referral session for the attached card by its number and stores the session on
        /// the sale's referral. The referral service call is awaited while the lock is held, so
        /// every other edit waits for it. A sale with no items, with no card, or a response code
        /// other than Ok leaves the sale unchanged.
        /// </summary>
        public async Task SetBonusCardSession(Domain.Sale sale)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                if (IsCurrentSaleEmpty(sale)) return;
                if (sale.Referral.HasNoValue) return;
                var referralSessionResponse = await _referralService.CreateReferralSession(
                    new PostReferralArgs(null, new ReferralSessionPost
                    {
                        Key = sale.Referral.Value.Card.Number,
                        Type = ReferralKeyType.CardNumber
                    }).PostReferralSession);

                if (referralSessionResponse.Code != ReferralCode.Ok) return;

                sale.Referral.Value.Session = referralSessionResponse.Response;

                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale.Referral.Value.Session = referralSessionResponse.Response;
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
            }

            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// The whole body runs inside LogMethodAsync while the lock is held, and SaleChanged,
        /// marked as removed, is raised inside the lock. Deleting the current sale installs a new
        /// empty sale; deleting a deferred one drops it from the cache. Either way the stored sale
        /// is deleted.
        /// </summary>
        public async Task DeleteSale(Domain.Sale sale)
        {
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                await _logger.LogMethodAsync(nameof(DeleteSale),
                    new Dictionary<string, object>() {["Id"] = sale.Id}, null, async () =>
                    {
                        if (IsCurrentSaleEmpty(sale)) return;

                        if (sale.Id == CurrentSale.Id)
                        {
                            ResetSaleToEmpty();
                        }
                        else
                        {
                            _sales.RemoveAll(t => t.Id == sale.Id);
                        }

                        await _saleRepository.DeleteSale(sale);

                        OnCurrentSaleChanged(new SaleChangedArgs(sale, true));
                    });
            }

            // After the current sale is deleted, CurrentSale reads the new sale, whose id differs,
            // so the deferred list is reset in that case too; reading it here also makes the
            // repository create that new sale.
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Attaches transaction data to a sale that is not completed yet. A completed sale throws
        /// InvalidOperationException, while a sale with no items returns without error.
        /// </summary>
        public async Task SetTransactionInfoForSale(Domain.Sale sale, TransactionInfo transactionInfo)
        {
            if (sale == null) throw new ArgumentNullException(nameof(sale));
            if (transactionInfo == null) throw new ArgumentNullException(nameof(transactionInfo));
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                if (IsCurrentSaleEmpty(sale)) return;
                if (sale.IsCompleted) throw new InvalidOperationException();
                sale.SetTransactionInfo(transactionInfo);

                if (sale.Id != CurrentSale.Id)
                {
                    var deferredSaleEntity = _sales.FirstOrDefault(x => x.Id == sale.Id);
                    var deferredSale = deferredSaleEntity != null ? EntityConverter.ToDomain(deferredSaleEntity) : null;
                    deferredSale?.SetTransactionInfo(transactionInfo);
                    _sales[_sales.IndexOf(deferredSaleEntity)] = EntityConverter.ToEntity(deferredSale, true);
                }
                await _saleRepository.InsertOrUpdateSale(sale);
            }
            if (sale.Id != CurrentSale.Id)
            {
                _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
        }

        /// <summary>
        /// Completes and registers a sale. The lock covers completion, the swap to a new empty
        /// current sale or removal from the cache, and the save. A sale with no items returns
        /// silently; a completed one throws InvalidOperationException before any change.
        /// Notification, stock decrease and the registration call come after the lock.
        /// </summary>
        public async Task RegisterSale(Domain.Sale sale)
        {
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                LastSaleIdBeforeSending = sale.Id;
                _logger.Log("RegisterSale-begin", new System.Collections.Generic.Dictionary<string, object> { ["Id"] = sale.Id });

                if (IsCurrentSaleEmpty(sale)) return;
                if (sale.IsCompleted) throw new InvalidOperationException();

                var utcNow = _timeConverter.ToUtc(DateTime.Now);
                sale.CompleteSale(utcNow);
                LastSaleIdAfterSending = sale.Id;

                _logger.Log("RegisterSale-CompleteSale",
                    objectParams: new System.Collections.Generic.Dictionary<string, object> { ["sale"] = EntityConverter.ToApiData(sale) });

                if (sale.Id == CurrentSale.Id)
                {
                    ResetSaleToEmpty();
                }
                else
                {
                    _sales.RemoveAll(t => t.Id == sale.Id);
                    _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                }
                await _saleRepository.InsertOrUpdateSale(sale);
                _logger.Log("RegisterSale-end", new System.Collections.Generic.Dictionary<string, object> { ["Id"] = sale.Id });
            }
            OnCurrentSaleChanged(new SaleChangedArgs(sale));
            LocalUpdateStoreAmounts(sale);
            await _saleRegistrationService.RegisterSale(sale);
        }

        /// <summary>
        /// Despite its name, this checks the sale passed in, which may be a deferred one, not the
        /// current sale.
        /// </summary>
        private bool IsCurrentSaleEmpty(Domain.Sale sale)
        {
            return sale.Items.Count == 0;
        }

        #endregion

        #region ICurrentSale members

        /// <summary>
        /// Entity snapshots of the deferred sales, newest first.
        /// </summary>
        public IListData<Entities.Sale> Sales => _deferredSalesListData;

        /// <summary>
        /// Moves the current sale into the deferred list and starts a new empty current sale. The
        /// move waits for the lock, so it never runs between the steps of another sale edit.
        /// </summary>
        public async void DeferCurrentSale()
        {
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                // Flag and time are set on the live current sale before it is saved and copied
                // into the cache.
                CurrentSale.IsDeferred = true;
                CurrentSale.DeferTimeUTC = _timeConverter.ToUtc(DateTime.Now);
                _saleRepository.InsertOrUpdateSale(CurrentSale, true, true);
                // Inserting at index 0 keeps the cache in newest-first order, the same order as
                // the repository load.
                _sales.Insert(0, EntityConverter.ToEntity(CurrentSale, true));
                // A brand new sale replaces the deferred one, so GetOrCreateCurrentSale cannot
                // bring the deferred sale back as current.
                ResetSaleToEmpty();
            }
            // The args carry the new empty current sale, read through CurrentSale, which makes the
            // repository create it.
            OnCurrentSaleChanged(new SaleChangedArgs(CurrentSale, false, true));

            _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Makes a deferred sale current. An unknown id is ignored. The move waits for the lock, as
        /// DeferCurrentSale does.
        /// </summary>
        public async void MoveDeferSaleToCurrent(Guid saleId)
        {
            using (await _objectMutex.LockAsync().ConfigureAwait(false))
            {
                // The domain sale is a fresh conversion of the cached entity, not an object that
                // is shared elsewhere.
                var entSale = _sales.FirstOrDefault(t => t.Id == saleId);
                var sale = entSale != null ? EntityConverter.ToDomain(entSale) : null;
                if (sale == null)
                {
                    return;
                }

                // DateTime.MinValue is the defer time stored for a sale that is no longer
                // deferred.
                sale.IsDeferred = false;
                sale.DeferTimeUTC = DateTime.MinValue;

                _saleRepository.InsertOrUpdateSale(sale, true, false);
                // The Lazy wraps the already built sale, so no repository call happens. The sale
                // that was current is replaced here without being deferred or saved by this
                // method.
                _currentSale = new Lazy<Domain.Sale>(() => sale);

                // Removal goes by id and comes after the swap; the proxy reset after the lock
                // updates bound lists.
                _sales.RemoveAll(t => t.Id == saleId);
            }

            OnCurrentSaleChanged(new SaleChangedArgs(CurrentSale));

            _deferredSalesListData.SourceChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }


        /// <summary>
        /// Raised only by AddItemToSale, after the save and after SaleChanged.
        /// </summary>
        public event EventHandler ItemAddedToSale;

        #region Events 

        /// <summary>
        /// Snapshot view of the current sale's items that is refreshed through SaleChanged.
        /// </summary>
        public IListData<SaleItem> SaleItems { get; }
        public event EventHandler<SaleChangedArgs> SaleChanged;
        /// <summary>
        /// Set at the start of RegisterSale and RestoreRegisterSale, before the empty check.
        /// </summary>
        public Guid? LastSaleIdBeforeSending { get; private set; }
        /// <summary>
        /// Set only once the sale has been completed in memory, before it is saved or sent.
        /// </summary>
        public Guid? LastSaleIdAfterSending { get; private set; }
        /// <summary>
        /// Product id of the last item passed to AddItemToSale, stored even when it was merged into
        /// an existing line.
        /// </summary>
        public Guid LastUpdatedProductId { get; private set; }
        #endregion

        #region Metods

        /// <summary>
        /// Handlers run synchronously on the caller's thread. After the ConfigureAwait(false)
        /// awaits this is often a thread-pool thread, so UI handlers must dispatch to their own
        /// thread themselves.
        /// </summary>
        private void OnCurrentSaleChanged(SaleChangedArgs e)
        {
            SaleChanged?.Invoke(this, e);
        }

        #endregion


        #region IDisposable Implementation
        /// <summary>
        /// Releases the account subscriptions and detaches the department and price-list handlers;
        /// after this, login, logout and price-list changes no longer reset or notify.
        /// </summary>
        public void Dispose()
        {
            _constructorDisposable.Dispose();
            _userService.CurrentDepartmentChanged -= UserServiceOnCurrentDepartmentChanged;
            _priceList.CollectionChanged -= PriceListOnListChanged;
        }
        #endregion

        #region Amounts


        /// <summary>
        /// For each sold line, the price-list product with the same id has its stock lowered by
        /// that line; lines whose product is not in the list are skipped. The work runs on a task
        /// that is not awaited, so callers go on, including the registration call, before the
        /// amounts change.
        /// </summary>
        private void LocalUpdateStoreAmounts(Domain.IReadOnlySale sale)
        {
            Task.Factory.StartNew(() =>
            {
                var pricelist = _priceList.GetList();
                foreach (var saleItem in sale.Items)
                {
                    var item = pricelist.FirstOrDefault(product => product.Id == saleItem.ServerProductId);
                    item?.DecreaseAmount(EntityConverter.ToEntity(saleItem, sale.Id));
                }
            });
        }


        #endregion
        #endregion
    }
}
