/*
 * Keeps one in-progress stock count in memory, ties it to the server through the network manager,
 * and mirrors it in the account database through the nested StocktakeRepository. A count is opened
 * by StartStocktake or reloaded from local storage by ContinueStocktake. It is then filled through
 * the add, update and remove item methods, and closed by FinishStocktake or CancelStocktake, which
 * send it to the server before deleting the local copy. The _currentStocktaking field is the
 * shared state: most public methods read or replace it under an AsyncLock, and the repository
 * edits its Items list in place as it writes rows. Each successful change raises StocktakeChanged
 * after the lock is released. The two list proxies are given functions that build item and
 * category views from the current count.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Partner;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Nito.AsyncEx;
using SQLite.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace Cydevel.Core.Features.Stocktake
{
    using Stocktake = Cydevel.Core.Api.Cydevel.Data.Stocktake;

    internal sealed class StocktakeService : IStocktakeService, IDisposable
    {
        private readonly INetworkManager _networkManager;
        private readonly IUserService _userService;
        private readonly IPartnerService _partnerService;
        private readonly IPriceList _priceList;
        private readonly IAccountService _accountService;
        private readonly ITransformedPriceListService _transformedPriceListService;
        private readonly StocktakeRepository _stocktakeRepository;
        /// <summary>
        /// Null while no count is open. Its Items list is the live in-memory copy that the
        /// repository reorders and edits alongside the database rows, so it must not be handed out
        /// directly.
        /// </summary>
        private Stocktake _currentStocktaking;

        /// <summary>
        /// Nito's AsyncLock is not reentrant. For that reason the StocktakeChanged event is raised
        /// only after the lock is released, so a handler that reads CurrentStocktaking or the list
        /// proxies can take the lock again.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();

        public StocktakeService(INetworkManager networkManager,
                                IPartnerService partnerService,
                                IUserService userService,
                                IAccountDatabase accountDatabase,
                                IPriceList priceList,
                                IAccountService accountService,
                                ITransformedPriceListService transformedPriceListService)
        {
            // The database is not stored on this class; it is only handed to the repository, which
            // does its own null check as well.
            if (accountDatabase == null)
                throw new ArgumentNullException(nameof(accountDatabase));

            _accountService = accountService ?? throw new ArgumentNullException(nameof(accountService));
            _transformedPriceListService = transformedPriceListService ?? throw new ArgumentNullException(nameof(transformedPriceListService));

            _networkManager = networkManager ?? throw new ArgumentNullException(nameof(networkManager));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _partnerService = partnerService ?? throw new ArgumentNullException(nameof(partnerService));
            _priceList = priceList ?? throw new ArgumentNullException(nameof(priceList));
            _stocktakeRepository = new StocktakeRepository(accountDatabase, userService);

            // The proxy gets a function that returns a snapshot of the current items, plus
            // delegates that attach and detach a handler on StocktakeChanged.
            CurrentStocktakeItems =
                new ListDataProxy<StocktakeItem, StocktakeChangedArgs>(
                    () =>
                    {
                        using (_lock.Lock())
                        {
                            // ToList copies the list under the lock, so callers never hold the
                            // Items list that the repository edits. With no open count, or with
                            // Items unset, the result is an empty list.
                            return _currentStocktaking?.Items?.ToList() ?? new List<StocktakeItem>();
                        }
                    }, h => StocktakeChanged += h, h => StocktakeChanged -= h);
            CurrentStocktakeCategories =
                new ListDataProxy<StocktakeAddedCategory, StocktakeChangedArgs>(
                    () =>
                    {
                        using (_lock.Lock())
                        {
                            // Maps each category id to every (product, item) pair counted under
                            // it. A product in two categories is counted in both groups.
                            var productsGroupedByCategories = new Dictionary<Guid, List<(Product product, StocktakeItem item)>>();
                            foreach (var item in _currentStocktaking?.Items ?? new List<StocktakeItem>())
                            {
                                // The price-list product supplies the category ids and the
                                // accounting unit that drive the grouping below.
                                var product = _priceList.GetPriceListItemByServerId(item.ProductId);
                                // Products with no category go to the shared WithoutCategoryId
                                // bucket, so they still appear in the summary.
                                if (product.Categories.Length == 0)
                                {
                                    if (productsGroupedByCategories.TryGetValue(Database.TenantDatabase.Entities.Category.WithoutCategoryId, out List<(Product, StocktakeItem)> xs))
                                    {
                                        xs.Add((product, item));
                                    }
                                    else
                                    {
                                        productsGroupedByCategories[Database.TenantDatabase.Entities.Category.WithoutCategoryId] = new List<(Product, StocktakeItem)> { (product, item) };
                                    }
                                }
                                else
                                {
                                    foreach (var categoryId in product.Categories)
                                    {
                                        if (productsGroupedByCategories.TryGetValue(categoryId, out List<(Product, StocktakeItem)> xs))
                                        {
                                            xs.Add((product, item));
                                        }
                                        else
                                        {
                                            productsGroupedByCategories[categoryId] = new List<(Product, StocktakeItem)> { (product, item) };
                                        }
                                    }
                                }
                            }
                            // Local iterator that turns each group into a display row. The ToList
                            // call at the end forces it to run while the lock is still held.
                            IEnumerable<StocktakeAddedCategory> ToAddedCategories()
                            {
                                foreach (var group in productsGroupedByCategories)
                                {
                                    // The placeholder id maps to the built-in WithoutCategory
                                    // entry. Any other id is looked up in the current price list
                                    // categories.
                                    var category = group.Key == Database.TenantDatabase.Entities.Category.WithoutCategoryId
                                        ? Database.TenantDatabase.Entities.Category.WithoutCategory
                                        : _priceList.Categories.FirstOrDefault(x => x.Id == group.Key);

                                    // Groups whose category id is no longer in the price list
                                    // produce no row at all.
                                    if (category != null)
                                    {
                                        // Amounts are summed per accounting unit, with units
                                        // matched by Title alone. For example, items of 2 and 3 in
                                        // one unit and an item of 1 in another give two parts, one
                                        // with 5 and one with 1, each formatted with its unit
                                        // title. The parts are joined with spaces after the
                                        // stocktake_added text.
                                        var descriptionParts = group.Value.GroupBy(x => x.product.AccountingUnit, new FuncEqualityComparer<ProductUnit>((a, b) => a.Title == b.Title, a => a.Title.GetHashCode()))
                                                                          .Select(b => Infrastructure.ValuesConverter.GetFormatAmountWithUnit(b.Sum(n => n.item.Amount), b.Key.Title))
                                                                          .ToList();

                                        yield return new StocktakeAddedCategory
                                        {
                                            Title = category.Title,
                                            Id = category.Id,
                                            PictureUrl = category.PictureUrl,
                                            Description = Resources.Strings.CommonResources.stocktake_added + " " + string.Join(" ", descriptionParts)
                                        };
                                    }
                                }
                            }

                            return ToAddedCategories().ToList();
                        }
                    }, h => StocktakeChanged += h, h => StocktakeChanged -= h);

            // A price list change can alter product categories, units or titles, so it raises
            // ItemChanged to let views rebuild. Dispose removes this handler.
            _priceList.CollectionChanged += PriceListOnCollectionChanged;
        }

        public void Dispose()
        {
            _priceList.CollectionChanged -= PriceListOnCollectionChanged;
        }

        private void PriceListOnCollectionChanged(object sender, EventArgs eventArgs)
        {
            StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.ItemChanged());
        }

        /// <summary>
        /// Returns a detached copy with only the header fields. Items and State are left unset, so
        /// editing the copy never touches the open count. Throws while no count is open.
        /// </summary>
        public Stocktake CurrentStocktaking
        {
            get
            {
                using (_lock.Lock())
                {
                    if (_currentStocktaking == null)
                    {
                        throw new InvalidOperationException("Start stocktaking first.");
                    }

                    return new Stocktake
                    {
                        Id = _currentStocktaking.Id,
                        StoreId = _currentStocktaking.StoreId,
                        StoreTitle = _currentStocktaking.StoreTitle,
                        TradePointServerId = _currentStocktaking.TradePointServerId,
                        InspectorId = _currentStocktaking.InspectorId,
                        IsPartial = _currentStocktaking.IsPartial
                    };
                }
            }
        }

        public IListData<StocktakeItem> CurrentStocktakeItems { get; }
        public IListData<StocktakeAddedCategory> CurrentStocktakeCategories { get; }

        /// <summary>
        /// Builds one row per department of the reloaded user, plus a reserve-store row for
        /// partners and senior sellers. Each row's State comes from the server list, or from the
        /// local database when the server has none.
        /// </summary>
        public async Task<Result<List<Stocktake>>> GetAvailableStoresForStocktake()
        {
            // The user is reloaded first, so the department list used below is current. On failure
            // the error is returned with an empty list as its value.
            var userLoadingResult = await _userService.LoadUser(_userService.User.Id, false);
            if (userLoadingResult.Failure)
            {
                return userLoadingResult.ChangeValue(new List<Stocktake>());
            }

            // Stores that do not appear in the returned data get State None below.
            var result = await _networkManager.GetStocktakes(1, 100, null, null, null);
            if (result.Failure)
            {
                return result.ChangeValue(new List<Stocktake>());
            }

            var stocktakes = result.Value;
            // Server stocktakes are matched to departments by StoreId, taking the first match. The
            // department's own Id becomes TradePointServerId.
            var stocktakeAll = _userService.Departments.Select(department => new
            {
                department,
                stocktake = stocktakes.Data.FirstOrDefault(t => t.StoreId == department.StoreId)
            })
                                                       .Select(
                                                           a =>
                                                               new Stocktake
                                                               {
                                                                   State = a.stocktake?.Status ?? StocktakingState.None,
                                                                   StoreTitle = a.department.Title,
                                                                   StoreId = a.department.StoreId,
                                                                   TradePointServerId = a.department.Id
                                                               })
                                                       .ToList();
            foreach (var storeStocktake in stocktakeAll)
            {
                if (storeStocktake.State == StocktakingState.None)
                {
                    // A store the server reports with no state stays None, free for a new count,
                    // unless this user has an unfinished local count for it: then it is shown as
                    // AwaitingAcceptance.
                    if (_stocktakeRepository.GetUnfinishedStocktaking(storeStocktake.StoreId).HasValue)
                    {
                        storeStocktake.State = StocktakingState.AwaitingAcceptance;
                    }
                }
            }

            // Only these two roles also get the partner's reserve store. It is appended last and
            // has no TradePointServerId.
            if (_userService.User.Role == UserRole.Partner ||
                _userService.User.Role == UserRole.SeniorSeller)
            {
                var reserveStoreId = _partnerService.Partner.ReserveStoreId;
                var reserveStocktake = stocktakes.Data.FirstOrDefault(stocktake => stocktake.StoreId == reserveStoreId);

                var reserveStoreStocktake = new Stocktake
                {
                    State = reserveStocktake?.Status ?? StocktakingState.None,
                    StoreId = reserveStoreId,
                    StoreTitle = Resources.Strings.CommonResources.stocktake_reserve,
                    TradePointServerId = null
                };
                // Applies the same rule as for department stores: no server state plus an
                // unfinished local count shows as AwaitingAcceptance.
                if (reserveStoreStocktake.State == StocktakingState.None)
                {
                    if (_stocktakeRepository.GetUnfinishedStocktaking(reserveStoreStocktake.StoreId).HasValue)
                    {
                        reserveStoreStocktake.State = StocktakingState.AwaitingAcceptance;
                    }
                }

                stocktakeAll.Add(reserveStoreStocktake);
            }

            return Result.Ok(stocktakeAll);
        }

        /// <summary>
        /// Registers the count on the server and, only if that succeeds, replaces the current count
        /// and its local record. The lock is held across the network call, so item edits wait until
        /// the start completes.
        /// </summary>
        public async Task<Result<Stocktake>> StartStocktake(Stocktake storeStocktake)
        {
            // Set only on the success path. The finally block then raises Started once the lock is
            // released, and never after a failure.
            bool shouldInvokeEvent = false;
            try
            {
                using (await _lock.LockAsync())
                {
                    var user = _userService.User;
                    var result = await _networkManager.SendStocktake(user.Id, storeStocktake.StoreId, storeStocktake.IsPartial);
                    if (result.Failure)
                        return result.ChangeValue<Stocktake>(null);

                    // The Id assigned by the server becomes the key for every item row
                    // (StocktakeId) and for the later finish, cancel and local removal.
                    _currentStocktaking = new Stocktake
                    {
                        Id = result.Value.Id,
                        StoreId = storeStocktake.StoreId,
                        TradePointServerId = storeStocktake.TradePointServerId,
                        StoreTitle = storeStocktake.StoreTitle,
                        InspectorId = user.Id,
                        IsPartial = storeStocktake.IsPartial
                    };
                    // Saving deletes every earlier local count for the same store, together with
                    // its item rows, so each store keeps at most one local record.
                    _stocktakeRepository.SaveStocktaking(_currentStocktaking);
                    // Items is assigned only after the save and starts empty, ready for
                    // AddStocktakeItem to fill.
                    _currentStocktaking.Items = new List<StocktakeItem>();
                    shouldInvokeEvent = true;
                    return Result.Ok(_currentStocktaking);
                }
            }
            finally
            {
                if (shouldInvokeEvent)
                {
                    StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.Started());
                }
            }
        }

        /// <summary>
        /// Requires an open count, because _currentStocktaking is dereferenced at once. Sends every
        /// counted item with state AwaitingAcceptance. The server's result is returned whether it
        /// succeeded or failed.
        /// </summary>
        public async Task<Result<StocktakeStateChangeResult>> FinishStocktake()
        {
            bool shouldInvokeEvent = false;
            try
            {
                using (await _lock.LockAsync())
                {
                    // Copies only ProductId and Amount into new objects, so the local StocktakeId
                    // and row data are not part of the request.
                    var items = _currentStocktaking.Items.Select(i => new StocktakeItem { ProductId = i.ProductId, Amount = i.Amount });
                    var stocktake = new Stocktake
                    {
                        State = StocktakingState.AwaitingAcceptance,
                        InspectorId = _userService.User.Id,
                        Items = items.ToList(),
                        IsPartial = _currentStocktaking.IsPartial
                    };

                    var result = await _networkManager.UpdateStocktake(_currentStocktaking.Id, stocktake);
                    if (result.Failure)
                    {
                        // On failure the current count and its local rows stay as they were, and
                        // no event is raised.
                        return result;
                    }

                    // Local data is deleted only after the server has accepted the update. The
                    // current count is then cleared, so HasUnfinishedStocktaking returns false.
                    _stocktakeRepository.RemoveStocktake(_currentStocktaking.Id);
                    _currentStocktaking = null;
                    shouldInvokeEvent = true;
                    return result;
                }
            }
            finally
            {
                if (shouldInvokeEvent)
                {
                    StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.Finished());
                }
            }
        }

        /// <summary>
        /// Follows the same steps as FinishStocktake but sends state Canceled and no items. Like
        /// it, this requires an open count.
        /// </summary>
        public async Task<Result<StocktakeStateChangeResult>> CancelStocktake()
        {
            bool shouldInvokeEvent = false;
            try
            {
                using (await _lock.LockAsync())
                {
                    var stocktake = new Stocktake
                    {
                        State = StocktakingState.Canceled,
                        InspectorId = _userService.User.Id
                    };

                    var result = await _networkManager.UpdateStocktake(_currentStocktaking.Id, stocktake);
                    if (result.Failure)
                    {
                        // On failure the count stays open locally and no Cancelled event is
                        // raised.
                        return result;
                    }

                    _stocktakeRepository.RemoveStocktake(_currentStocktaking.Id);
                    _currentStocktaking = null;
                    shouldInvokeEvent = true;
                    return result;
                }
            }
            finally
            {
                if (shouldInvokeEvent)
                {
                    StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.Cancelled());
                }
            }
        }

        public event EventHandler<StocktakeChangedArgs> StocktakeChanged;

        /// <summary>
        /// Requires an open count, since the repository reads its Items list. Because the method is
        /// async void, it returns to the caller at the first await, before the row is written, and
        /// the event follows once the lock is released.
        /// </summary>
        public async void AddStocktakeItem(Guid productServerId, decimal amount)
        {
            using (await _lock.LockAsync())
            {
                _stocktakeRepository.AddStocktakeItem(_currentStocktaking, productServerId, amount);
            }

            StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.ItemChanged());
        }

        /// <summary>
        /// Sets the amount of an item that is already counted. Nothing is written for a product not
        /// yet in the count, but ItemChanged is still raised.
        /// </summary>
        public async void UpdateStocktakeItem(Guid productServerId, decimal amount)
        {
            using (await _lock.LockAsync())
            {
                _stocktakeRepository.UpdateStocktakeItem(_currentStocktaking, productServerId, amount);
            }

            StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.ItemChanged());
        }

        /// <summary>
        /// Subtracts the given amount from an item that is already counted. ItemChanged is raised
        /// even when the product was not found.
        /// </summary>
        public async void RemoveStocktakeItem(Guid productServerId, decimal amount)
        {
            using (await _lock.LockAsync())
            {
                _stocktakeRepository.RemoveStocktakeItem(_currentStocktaking, productServerId, amount);
            }

            StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.ItemChanged());
        }

        public void ContinueStocktake(Guid storeId)
        {
            // When this user has no unfinished local count for the store, the current count becomes
            // null and HasUnfinishedStocktaking returns false. Started is raised in either case.
            _currentStocktaking = _stocktakeRepository.GetUnfinishedStocktaking(storeId).ValueOr(null);
            // Reads and replaces the current count without taking the lock.
            StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.Started());
        }

        /// <summary>
        /// True only while a count is held in memory, either after a successful start or after a
        /// continue that found a local record.
        /// </summary>
        public bool HasUnfinishedStocktaking()
        {
            using (_lock.Lock())
            {
                return _currentStocktaking != null;
            }
        }
        /// <summary>
        /// Only raises Saved. Each item change has already been written to the database when it was
        /// made.
        /// </summary>
        public void SaveCurrentStocktake()
        {
            StocktakeChanged?.Invoke(this, new StocktakeChangedArgs.Saved());
        }

        /// <summary>
        /// Stores counts and their item rows in the account database. Every public method holds the
        /// connection lock, and the write methods run in a transaction. It also keeps the Items
        /// list of the passed count in step with the rows.
        /// </summary>
        private sealed class StocktakeRepository
        {
            private readonly IAccountDatabase _accountDatabase;
            private readonly IUserService _userService;

            public StocktakeRepository(IAccountDatabase accountDatabase, IUserService userService)
            {
                _accountDatabase = accountDatabase ?? throw new ArgumentNullException(nameof(accountDatabase));
                _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            }

            /// <summary>
            /// Matches on both the current user and the store, so one inspector never picks up
            /// another's local count. When several rows match, the last one the query returns is
            /// used, and its item rows are loaded into Items.
            /// </summary>
            public Maybe<Stocktake> GetUnfinishedStocktaking(Guid storeId)
            {
                var user = _userService.User;
                using (_accountDatabase.DatabaseConnection.Lock())
                {
                    var stocktaking = _accountDatabase.DatabaseConnection.Table<Stocktake>()
                                                      .Where(x => x.InspectorId == user.Id && x.StoreId == storeId)
                                                      .LastOrDefault();
                    if (stocktaking != null)
                        stocktaking.Items = GetStocktakePositions(stocktaking.Id);
                    return stocktaking;
                }
            }

            /// <summary>
            /// Removes every local count for the store from any inspector, plus their item rows,
            /// before inserting the new one. All of this happens in one transaction.
            /// </summary>
            public void SaveStocktaking(Stocktake stocktaking)
            {
                using (_accountDatabase.DatabaseConnection.Lock())
                {
                    _accountDatabase.DatabaseConnection.RunInTransaction(
                        () =>
                        {
                            foreach (var s in _accountDatabase.DatabaseConnection
                                                              .Table<Stocktake>().Where(x => x.StoreId == stocktaking.StoreId)
                                                              .ToList())
                            {
                                _accountDatabase.DatabaseConnection.Delete(s);
                                foreach (var position in GetStocktakePositions(s.Id))
                                {
                                    _accountDatabase.DatabaseConnection.Delete(position);
                                }
                            }

                            _accountDatabase.DatabaseConnection.Insert(stocktaking);
                        });
                }
            }

            /// <summary>
            /// Deletes the item rows first and then the header. A missing header is skipped, so a
            /// repeated call does nothing more.
            /// </summary>
            public void RemoveStocktake(Guid stocktakingServerId)
            {
                using (_accountDatabase.DatabaseConnection.Lock())
                {
                    _accountDatabase.DatabaseConnection.RunInTransaction(
                        () =>
                        {
                            var positions = GetStocktakePositions(stocktakingServerId);
                            foreach (var position in positions)
                            {
                                _accountDatabase.DatabaseConnection.Delete(position);
                            }
                            var stocktaking = _accountDatabase.DatabaseConnection
                                                              .Find<Stocktake>(x => x.Id == stocktakingServerId);
                            if (stocktaking != null)
                            {
                                _accountDatabase.DatabaseConnection.Delete(stocktaking);
                            }
                        });
                }
            }

            /// <summary>
            /// Takes no lock of its own and is only called from methods that already hold the
            /// connection lock.
            /// </summary>
            private List<StocktakeItem> GetStocktakePositions(Guid stocktakeServerId)
            {
                return _accountDatabase.DatabaseConnection.Table<StocktakeItem>()
                                       .Where(x => x.StocktakeId == stocktakeServerId)
                                       .ToList();
            }

            /// <summary>
            /// Adding an amount for a product already counted increases that item instead of
            /// creating a duplicate. For example, an item at 2 plus 3 becomes 5. In both cases the
            /// item is moved or inserted at index 0, so Items lists the most recently touched
            /// product first.
            /// </summary>
            public void AddStocktakeItem(Stocktake stocktaking, Guid productServerId, decimal amount)
            {
                using (_accountDatabase.DatabaseConnection.Lock())
                {
                    _accountDatabase.DatabaseConnection.RunInTransaction(
                        () =>
                        {
                            var existingItem = stocktaking.Items.Find(x => x.ProductId == productServerId && x.StocktakeId == stocktaking.Id);
                            if (existingItem != null)
                            {
                                existingItem.Amount += amount;
                                stocktaking.Items.Remove(existingItem);
                                stocktaking.Items.Insert(0, existingItem);
                                _accountDatabase.DatabaseConnection.Update(existingItem);
                            }
                            else
                            {
                                var item = new StocktakeItem
                                {
                                    ProductId = productServerId,
                                    Amount = amount,
                                    StocktakeId = stocktaking.Id
                                };
                                // The row is inserted before the item is added to the list, so a
                                // failed insert leaves Items unchanged.
                                _accountDatabase.DatabaseConnection.Insert(item);
                                stocktaking.Items.Insert(0, item);
                            }
                        });
                }
            }

            /// <summary>
            /// Replaces the amount instead of adding to it, and moves the item to the front of the
            /// list. A product not in the count is ignored.
            /// </summary>
            public void UpdateStocktakeItem(Stocktake stocktaking, Guid productServerId, decimal amount)
            {
                using (_accountDatabase.DatabaseConnection.Lock())
                {
                    _accountDatabase.DatabaseConnection.RunInTransaction(
                        () =>
                        {
                            var existingItem = stocktaking.Items.Find(x => x.ProductId == productServerId && x.StocktakeId == stocktaking.Id);
                            if (existingItem != null)
                            {
                                existingItem.Amount = amount;
                                stocktaking.Items.Remove(existingItem);
                                stocktaking.Items.Insert(0, existingItem);
                                _accountDatabase.DatabaseConnection.Update(existingItem);
                            }
                        });
                }
            }

            /// <summary>
            /// Subtracts the amount. For example, 5 minus 2 leaves 3, and that row is updated in
            /// place without moving. 3 minus 3 reaches exactly 0, which deletes the row and removes
            /// the item from Items. Any other result, including a negative one, is kept and
            /// updated.
            /// </summary>
            public void RemoveStocktakeItem(Stocktake stocktaking, Guid productServerId, decimal amount)
            {
                using (_accountDatabase.DatabaseConnection.Lock())
                {
                    _accountDatabase.DatabaseConnection.RunInTransaction(
                        () =>
                        {
                            var existingItem = stocktaking.Items.Find(x => x.ProductId == productServerId && x.StocktakeId == stocktaking.Id);
                            if (existingItem != null)
                            {
                                existingItem.Amount -= amount;
                                if (existingItem.Amount != 0)
                                {
                                    _accountDatabase.DatabaseConnection.Update(existingItem);
                                }
                                else
                                {
                                    _accountDatabase.DatabaseConnection.Delete(existingItem);
                                    stocktaking.Items.Remove(existingItem);
                                }
                            }
                        });
                }
            }
        }
    }
}
