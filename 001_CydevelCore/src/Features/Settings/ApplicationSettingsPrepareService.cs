using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Base of the platforms' settings preparation: the settings as loaded need nothing more on
    /// their own, so they are handed back; platforms override to fill in what their devices tell.
    /// </summary>
    public abstract class ApplicationSettingsPrepareService : IApplicationSettingsPrepareService
    {
        public virtual Task<ApplicationSettings> PrepareApplicationSettings(ApplicationSettings applicationSettings)
        {
            return Task.FromResult(applicationSettings);
        }
    }
}
