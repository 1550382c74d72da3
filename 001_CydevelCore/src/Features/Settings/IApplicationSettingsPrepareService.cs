/*
 * Declares one async step that takes application settings and returns a prepared settings object.
 */
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Settings
{
    public interface IApplicationSettingsPrepareService
    {
        Task<ApplicationSettings> PrepareApplicationSettings(ApplicationSettings applicationSettings);
    }
}
