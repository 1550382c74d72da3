/*
 * Lists the available themes and holds the selected theme, which can be changed at runtime.
 */
using System.Collections.Generic;
using Cydevel.Core.Features.Settings;

namespace Cydevel.Core.Features.Infrastructure
{
    public interface IAppThemeService
    {
        List<AppTheme> Themes { get; }

        AppTheme SelectedTheme { get; set; }
    }
}
