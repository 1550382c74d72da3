/*
 * Keeps every row of table T in memory as an immutable-by-convention list, loaded from SQLite by
 * InitLoadToCache and then edited only through InsertOrUpdate, Delete and ClearAll. Each edit
 * copies the current list, changes the copy, swaps it in and raises Changed, and queues a matching
 * database operation instead of writing at once. Save later replays that queue against the
 * database in FIFO order. _changeMutex serialises loading, edits and saving as whole steps, while
 * _cacheMutex only guards reading and swapping the list reference. The load must finish before any
 * edit or Save, which otherwise throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Models.Exceptions;
using Nito.AsyncEx;
using SQLite.Net;
using SQLite.Net.Async;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// Rows are matched only by the key returned from the extract delegate, compared with
    /// EqualityComparer&lt;TKey&gt;.Default, never by reference.
    /// </summary>
    public sealed class DatabaseCache<T, TKey> where T : class where TKey : IEquatable<TKey>
    {
        public delegate TKey ExtractCustomPkDelegate(T entity);

        /// <summary>
        /// Merges a stored row (old) with incoming data (new); the returned object replaces the
        /// stored one, both in the cache and in Save.
        /// </summary>
        public delegate T GetUpdatedEntityDelegate(T old, T @new);

        /// <summary>
        /// Set only at the end of a complete load and never reset, including by ClearAll.
        /// </summary>
        public bool Inited { get; private set; }

        private readonly SQLiteConnectionWithLock _database;
        private readonly ExtractCustomPkDelegate _extractPrimaryKey;
        /// <summary>На UI. Обновить данные одной записи по ссылке из списка видимых на UI. Нужен для VirtualEntityCollection</summary>
        private readonly GetUpdatedEntityDelegate _getUpdated;

        /// <summary>
        /// Null or a value of 0 or less loads the whole table in one query instead of two.
        /// </summary>
        private readonly int? _initLoadFirstBlock;
        private readonly CommonTask<IReadOnlyList<T>> _initLoadToCacheCommonTask;
        private readonly AsyncLock _cacheMutex = new AsyncLock();
        private readonly AsyncLock _changeMutex = new AsyncLock();
        /// <summary>
        /// The code here never modifies a list once it is assigned, so a list already handed to a
        /// caller or event handler stays a stable snapshot.
        /// </summary>
        private IReadOnlyList<T> _cache = new List<T>();
        /// <summary>
        /// Pending database writes, filled by the edit methods and drained by Save, touched only
        /// while _changeMutex is held.
        /// </summary>
        private readonly Queue<DatabaseOperation> _operations = new Queue<DatabaseOperation>();

        public DatabaseCache(SQLiteConnectionWithLock database, int? initLoadFirstBlock, ExtractCustomPkDelegate extractCustomPk, GetUpdatedEntityDelegate getUpdatedEntity)
        {
            _database = database;
            _extractPrimaryKey = extractCustomPk;
            _getUpdated = getUpdatedEntity;
            _initLoadFirstBlock = initLoadFirstBlock;
            _initLoadToCacheCommonTask = new CommonTask<IReadOnlyList<T>>(InitLoadToCacheImpl);
        }

        public Task<IReadOnlyList<T>> InitLoadToCache()
        {
            return _initLoadToCacheCommonTask.StartOrGetTask();
        }
        
        private async Task<IReadOnlyList<T>> InitLoadToCacheImpl()
        {
            // Holding _changeMutex for the whole load makes edits and Save wait until loading has
            // finished.
            using (await _changeMutex.LockAsync().ConfigureAwait(false))
            {
                // A later call after a completed load returns the existing list without querying
                // again.
                if (Inited)
                    using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                        return _cache;
                
                var connection = new SQLiteAsyncConnection(() => _database);
                
                var query = connection.Table<T>();

                // With a first block of 50, the first 50 rows are published and announced right
                // away; the second query then skips those 50 and appends the rest.
                if (_initLoadFirstBlock != null && _initLoadFirstBlock > 0)
                {
                    var firstBlock = await query.Take(_initLoadFirstBlock.Value).ToListAsync().ConfigureAwait(false);
                    using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                    {
                        _cache = firstBlock;
                        OnChanged(_cache);
                    }
                }
                
                var otherBlock = await (_initLoadFirstBlock != null && _initLoadFirstBlock > 0
                    ? query.Skip(_initLoadFirstBlock.Value).ToListAsync().ConfigureAwait(false)
                    : query.ToListAsync().ConfigureAwait(false));
                using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                {
                    // Appending to a copy leaves the first-block list that was already published
                    // unchanged.
                    var newCache = new List<T>(_cache);
                    newCache.AddRange(otherBlock);
                    _cache = newCache;
                    OnChanged(_cache);
                    Inited = true;
                    return _cache;
                }
            }
        }

        public IReadOnlyList<T> GetAll()
        {
            // Blocks the calling thread while a swap is in progress; before loading ends this can
            // return an empty list or only the first block.
            using (_cacheMutex.Lock())
                return _cache;
        }

        public async Task<IReadOnlyList<T>> GetAllAsync()
        {
            using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                return _cache;
        }

        /// <summary>
        /// Unlike GetAll, waits for the complete load to finish.
        /// </summary>
        public Task<IReadOnlyList<T>> GetReadyAllAsync()
        {
            return InitLoadToCache();
        }

        public async Task InsertOrUpdate(IReadOnlyCollection<T> entities)
        {
            // An empty batch returns before the Inited check, so it does not throw even before
            // loading.
            if (entities.Count == 0)
                return;

            using (await _changeMutex.LockAsync().ConfigureAwait(false))
            {
                if (!Inited) throw new InvalidOperationException();

                var updated = new List<T>();
                var inserted = new List<T>();
                List<T> newCache;
                using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                    newCache = new List<T>(_cache);

                // Matching runs off the calling thread; each entity costs a linear scan of the
                // copied list.
                await Task.Factory.StartNew(() =>
                {
                    foreach (var entity in entities)
                    {
                        var entityPrimaryKey = _extractPrimaryKey(entity);
                        // Duplicate keys in one batch: the first is appended and counted as
                        // inserted, the second then finds it and is merged and counted as updated.
                        var index = newCache.FindIndex(t => EqualityComparer<TKey>.Default.Equals(_extractPrimaryKey(t), entityPrimaryKey));
                        /* добавляем никак не обрабатывая */
                        if (index == -1)
                        {
                            newCache.Add(entity);
                            inserted.Add(entity);
                            continue;
                        }

                        /* обновляем и сохраняем на обновление */
                        newCache[index] = _getUpdated(newCache[index], entity);
                        updated.Add(newCache[index]);
                    }
                }).ConfigureAwait(false);

                // Inserts are queued before updates, so Save writes new rows before updating rows
                // from the same batch.
                if (inserted.Count != 0)
                    _operations.Enqueue(new DatabaseOperation.InsertOperation {Inserted = inserted});

                if (updated.Count != 0)
                    _operations.Enqueue(new DatabaseOperation.UpdateOperation {Updated = updated});

                // Changed is raised while _cacheMutex is still held; handlers receive the new list
                // through the event arguments.
                using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                {
                    _cache = newCache;
                    OnChanged(newCache);
                }
            }
        }

        /// <summary>Delete entities by keys</summary>
        public async Task Delete(IEnumerable<TKey> keys)
        {
            using (await _changeMutex.LockAsync().ConfigureAwait(false))
            {
                if (!Inited) throw new InvalidOperationException();
                
                List<T> newCache;
                using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                    newCache = new List<T>(_cache);

                // The keys are enumerated once so the same list drives both the cache removal and
                // the queued delete.
                var keysList = keys.ToList();
                await Task.Factory.StartNew(() =>
                {
                    foreach (var key in keysList)
                        newCache.RemoveAll(t => EqualityComparer<TKey>.Default.Equals(_extractPrimaryKey(t), key));
                }).ConfigureAwait(false);

                // Only the keys are queued; Save looks each row up in the database again before
                // deleting it.
                _operations.Enqueue(new DatabaseOperation.DeleteOperation {Deleted = keysList});
                
                using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                {
                    _cache = newCache;
                    OnChanged(newCache);
                }
            }
        }


        /// <summary>Удалить все элементы из кэша и базы. Нужен для открытия / закрытия смены</summary>
        public async Task ClearAll()
        {
            using (await _changeMutex.LockAsync().ConfigureAwait(false))
            {
                if (!Inited) throw new InvalidOperationException();
                
                // Pending inserts, updates and deletes are dropped because the queued clear
                // removes all rows anyway.
                _operations.Clear();
                _operations.Enqueue(new DatabaseOperation.ClearOperation());

                using (await _cacheMutex.LockAsync().ConfigureAwait(false))
                {
                    _cache = new List<T>();
                    OnChanged(_cache);
                }
            }
        }

        public event EventHandler<CacheChangedArgs<T>> Changed;

        private void OnChanged(IReadOnlyList<T> newList)
        {
            Changed?.Invoke(this, new CacheChangedArgs<T>(newList));
        }

        /// <summary>
        /// Works on a fresh async wrapper over the shared locked connection and holds _changeMutex,
        /// so no edit can change the queue while it is being replayed.
        /// </summary>
        public async Task Save()
        {
            var connection = new SQLiteAsyncConnection(() => _database);
            using (await _changeMutex.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    while (true)
                    {
                        // Checked on every pass, so Save before loading throws, and that exception
                        // is wrapped like any other.
                        if (!Inited)
                            throw new InvalidOperationException();
                        if (_operations.Count == 0)
                            break;
                        // Each operation is removed from the queue before its database calls run.
                        var op = _operations.Dequeue();
                        if (op is DatabaseOperation.ClearOperation)
                        {
                            // A clear removes every row of table T.
                            await connection.DeleteAllAsync<T>().ConfigureAwait(false);
                            continue;
                        }

                        if (op is DatabaseOperation.DeleteOperation deleteOperation)
                        {
                            foreach (var key in deleteOperation.Deleted)
                            {
                                var item = await connection
                                    .GetAsync<T>(t => EqualityComparer<TKey>.Default.Equals(key, _extractPrimaryKey(t))).ConfigureAwait(false);
                                await connection.DeleteAsync(item).ConfigureAwait(false);
                            }

                            continue;
                        }

                        // Inserted rows are written in one batch call.
                        if (op is DatabaseOperation.InsertOperation insertOperation)
                        {
                            await connection.InsertAllAsync(insertOperation.Inserted).ConfigureAwait(false);
                            continue;
                        }

                        if (op is DatabaseOperation.UpdateOperation updateOperation)
                            foreach (var item in updateOperation.Updated)
                            {
                                var dataItem = await connection
                                    .GetAsync<T>(t => EqualityComparer<TKey>.Default.Equals(_extractPrimaryKey(t), _extractPrimaryKey((item)))).ConfigureAwait(false);
                                // The database row is passed as old and the cached merged object
                                // as new, so the cached values are merged over what is stored.
                                var updatedItem = _getUpdated(dataItem, item);
                                await connection.UpdateAsync(updatedItem).ConfigureAwait(false);
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including the Inited check, is rethrown as
                    // DatabaseCacheException carrying the connection and the original exception.
                    throw new DatabaseCacheException(_database, ex);
                }
            }
        }

        /// <summary>
        /// Records of queued database writes; Save tells them apart by type test.
        /// </summary>
        private abstract class DatabaseOperation
        {
            public sealed class DeleteOperation : DatabaseOperation
            {
                public IReadOnlyList<TKey> Deleted { get; set; }
            }

            public sealed class InsertOperation : DatabaseOperation
            {
                public IReadOnlyList<T> Inserted { get; set; }
            }

            public sealed class UpdateOperation : DatabaseOperation
            {
                public IReadOnlyList<T> Updated { get; set; }
            }

            public sealed class ClearOperation : DatabaseOperation
            {
            }
        }
    }
}
