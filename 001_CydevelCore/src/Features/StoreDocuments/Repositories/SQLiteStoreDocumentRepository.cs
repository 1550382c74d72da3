/*
 * Stores the documents being edited and their items in the tenant database. Every method that
 * touches the database holds the connection lock for that access. Whole-document saves and
 * removals run in one transaction, so a document row and its item rows change together. The
 * per-item methods first update the document's ItemsList in memory, then write or delete a single
 * item row. Reading all documents runs on the thread pool and is the only asynchronous call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.TenantDatabase;
using Cydevel.Core.Features.StoreDocuments.Models.Post;
using SQLite.Net;

namespace Cydevel.Core.Features.StoreDocuments.Repositories
{
    /// <summary>
    /// Keeps the documents being edited in the tenant database: one StoreDocument row each and
    /// their items in the StoreDocumentItem table, linked by StoreDocumentId. Item changes are
    /// made on the document's ItemsList as well, so the caller's document stays in step.
    /// </summary>
    internal sealed class SQLiteStoreDocumentRepository : IStoreDocumentRepository
    {
        /// <summary>
        /// One tenant database is shared with other code, so each access below locks its
        /// connection.
        /// </summary>
        private readonly ITenantDatabase _database;

        public SQLiteStoreDocumentRepository(ITenantDatabase database)
        {
            _database = database ?? throw new ArgumentNullException(nameof(database));
        }

        /// <summary>
        /// Task.Run keeps the blocking reads off the caller's thread; each document's items are
        /// then loaded by a separate query while the same lock is held.
        /// </summary>
        public Task<List<StoreDocument>> GetStoreDocuments()
            => Task.Run(() =>
            {
                using (_database.DatabaseConnection.Lock())
                {
                    var documents = _database.DatabaseConnection.Table<StoreDocument>().ToList();
                    foreach (var document in documents)
                        document.ItemsList = LoadItems(document.Id);
                    return documents;
                }
            });

        public StoreDocument GetStoreDocument(Guid id)
        {
            using (_database.DatabaseConnection.Lock())
            {
                // Find returns null for an unknown id; then no items are loaded and null is
                // returned.
                var document = _database.DatabaseConnection.Find<StoreDocument>(id);
                if (document != null)
                    document.ItemsList = LoadItems(id);
                return document;
            }
        }

        public void SaveStoreDocument(StoreDocument storeDocument, bool saveItems)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            using (_database.DatabaseConnection.Lock())
            {
                // If any insert throws, the transaction rolls back, leaving the document row and
                // its old items as they were.
                _database.DatabaseConnection.RunInTransaction(() =>
                {
                    _database.DatabaseConnection.InsertOrReplace(storeDocument);
                    // With saveItems false, only the document row is written and its item rows
                    // stay as they are.
                    if (!saveItems)
                        return;

                    var documentId = storeDocument.Id;
                    // Existing rows are deleted before reinserting, so an item dropped from
                    // ItemsList also leaves the table; a null ItemsList deletes every item of the
                    // document.
                    _database.DatabaseConnection.Table<StoreDocumentItem>().Delete(t => t.StoreDocumentId == documentId);
                    foreach (var item in storeDocument.ItemsList ?? new List<StoreDocumentItem>())
                    {
                        // Relinks each item to this document before writing it.
                        item.StoreDocumentId = documentId;
                        _database.DatabaseConnection.InsertOrReplace(item);
                    }
                });
            }
        }

        public void RemoveStoreDocument(Guid storeDocumentId)
        {
            using (_database.DatabaseConnection.Lock())
            {
                _database.DatabaseConnection.RunInTransaction(() =>
                {
                    // Items are deleted before the document inside one transaction; an unknown id
                    // deletes nothing.
                    _database.DatabaseConnection.Table<StoreDocumentItem>().Delete(t => t.StoreDocumentId == storeDocumentId);
                    _database.DatabaseConnection.Delete<StoreDocument>(storeDocumentId);
                });
            }
        }

        /// <summary>
        /// Adds the item, or replaces the one with the same id in place. Returns the item's index
        /// in ItemsList before (-1 for a new item) and after the save.
        /// </summary>
        public (int oldIndex, int newIndex) SaveStoreDocumentItem(StoreDocument storeDocument, StoreDocumentItem storeDocumentItem)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));
            if (storeDocumentItem == null)
                throw new ArgumentNullException(nameof(storeDocumentItem));

            storeDocumentItem.StoreDocumentId = storeDocument.Id;
            // A null ItemsList is replaced by a new list stored on the document, so the caller
            // sees the added item.
            var items = storeDocument.ItemsList ?? (storeDocument.ItemsList = new List<StoreDocumentItem>());
            // Example: with items [A, B, C], saving an edited B gives (1, 1), while a new D is
            // appended and gives (-1, 3).
            var oldIndex = items.FindIndex(t => t.Id == storeDocumentItem.Id);
            int newIndex;
            if (oldIndex >= 0)
            {
                items[oldIndex] = storeDocumentItem;
                newIndex = oldIndex;
            }
            else
            {
                items.Add(storeDocumentItem);
                newIndex = items.Count - 1;
            }

            // Writes only the item row; the document row is left untouched.
            using (_database.DatabaseConnection.Lock())
                _database.DatabaseConnection.InsertOrReplace(storeDocumentItem);

            return (oldIndex, newIndex);
        }

        /// <summary>
        /// Returns the index the item had in ItemsList and the item itself; (-1, null) when the
        /// document has no such item.
        /// </summary>
        public (int index, StoreDocumentItem removedItem) RemoveStoreDocumentItem(StoreDocument storeDocument, Guid storeDocumentItemId)
        {
            if (storeDocument == null)
                throw new ArgumentNullException(nameof(storeDocument));

            // A null ItemsList is searched as an empty throwaway list, giving index -1.
            var items = storeDocument.ItemsList ?? new List<StoreDocumentItem>();
            var index = items.FindIndex(t => t.Id == storeDocumentItemId);
            var item = index >= 0 ? items[index] : null;
            if (index >= 0)
                items.RemoveAt(index);

            // The row is deleted by id even when the item was not in ItemsList; a missing row
            // deletes nothing.
            using (_database.DatabaseConnection.Lock())
                _database.DatabaseConnection.Delete<StoreDocumentItem>(storeDocumentItemId);

            return (index, item);
        }

        public bool HasEditingDocuments()
        {
            // True as soon as one document row exists.
            using (_database.DatabaseConnection.Lock())
                return _database.DatabaseConnection.Table<StoreDocument>().Take(1).Any();
        }

        /// <summary>
        /// Called under the connection lock.
        /// </summary>
        private List<StoreDocumentItem> LoadItems(Guid storeDocumentId)
            => _database.DatabaseConnection.Table<StoreDocumentItem>().Where(t => t.StoreDocumentId == storeDocumentId).ToList();
    }
}
