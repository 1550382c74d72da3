/*
 * Stores refunds in the account SQLite database. Writes (delete, insert-or-replace, delete-all)
 * each run in a transaction through an async decorator built over the same database. Reads use the
 * synchronous connection while holding its lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Database.Mobile.Sqlite;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase;
using SQLite.Net;

namespace Cydevel.Core.Features.Refund
{
    internal sealed class SqliteRefundRepository : IRefundRepository
    {
        #region Fields

        private readonly IAccountDatabase _accountDatabase;
        private readonly SQLiteDatabaseAsyncDecorator _accountDatabaseAsync;

        #endregion

        #region Constructor

        public SqliteRefundRepository(IAccountDatabase accountDatabase)
        {
            _accountDatabase = accountDatabase ?? throw new ArgumentNullException(nameof(accountDatabase));

            // The decorator wraps the same database object, so asynchronous writes and locked
            // synchronous reads reach the same tables.
            _accountDatabaseAsync = new SQLiteDatabaseAsyncDecorator(accountDatabase);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public async Task DeleteRefund(Api.Cydevel.Data.Refund refund)
        {
            // The row is found by SurrogateId as its primary key.
            if (refund == null) throw new ArgumentNullException(nameof(refund));

            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                connection.Delete<Api.Cydevel.Data.Refund>(refund.SurrogateId);
            }); 
        }

        /// <inheritdoc />
        public IReadOnlyCollection<Api.Cydevel.Data.Refund> GetUnsendedRefunds(Guid userServerId)
        {
            List<Api.Cydevel.Data.Refund> refunds;

            // The lock is held only while ToList materialises the query; the rows are then
            // returned as an array outside it. Every row with a matching UserServerId is returned,
            // and no other condition is applied.
            using (_accountDatabase.DatabaseConnection.Lock())
            {
                refunds = _accountDatabase.DatabaseConnection.Table<Api.Cydevel.Data.Refund>()
                    .Where(entity => entity.UserServerId == userServerId).ToList();
            }

            return refunds.ToArray();
        }

        /// <inheritdoc />
        public async Task InsertOrUpdateRefund(Api.Cydevel.Data.Refund refund)
        {
                if (refund == null) throw new ArgumentNullException(nameof(refund));

            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                // A row with the same primary key is replaced, so saving the same refund twice
                // does not duplicate it.
                connection.InsertOrReplace(refund);
            });
        }

        /// <inheritdoc />
        public async Task Clean()
        {
            await _accountDatabaseAsync.DatabaseConnection.RunInTransactionAsync(connection =>
            {
                // Removes refunds of every user, not just one.
                connection.DeleteAll<Api.Cydevel.Data.Refund>();
            });
        }

        #endregion
    }
}
