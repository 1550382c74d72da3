/*
 * Reads and saves the settings of one user, identified by server Guid, with a synchronous and an
 * asynchronous save.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Database.AccountDatabase.Entities;

namespace Cydevel.Core.Features.User
{
    public interface IUserSettingsRepository
    {
        UserSettings GetUserSettings(Guid userServerId);

        /// <summary>
        /// One call serves both insert and update, so callers need not check whether settings
        /// already exist.
        /// </summary>
        Task InsertOrUpdateUserSettingsAsync(UserSettings userSettings);

        void InsertOrUpdateUserSettings(UserSettings userSettings);
    }
}
