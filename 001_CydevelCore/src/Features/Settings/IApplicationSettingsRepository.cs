/*
 * Declares reading application settings and changing them through callbacks that receive the
 * settings object. A separate callback receives common fiscal settings.
 */
using System;
using Database.Mobile;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Helpers;

namespace Cydevel.Core.Features.Settings
{
    public interface IApplicationSettingsRepository
    {
        ApplicationSettings Get();
        void Modify(Action<ApplicationSettings> modificator);
        void SaveFiscalSetting(Action<CommonFiscalSettings> modificator);
    }
}
