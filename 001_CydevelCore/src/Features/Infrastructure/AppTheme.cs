using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Infrastructure
{
    /// <summary>
    /// One colour theme as offered in the settings: its title, the stored value, a platform
    /// resource id (-1 where the platform has none) and its primary colours as "#AARRGGBB" strings.
    /// </summary>
    public sealed class AppTheme
    {
        public AppTheme(string title, AppThemeEnum appThemeValue, int resourceId, string primaryColor, string primaryColorDark)
        {
            Title = title;
            AppThemeValue = appThemeValue;
            ResourceId = resourceId;
            PrimaryColor = primaryColor;
            PrimaryColorDark = primaryColorDark;
        }

        public string Title { get; }

        public AppThemeEnum AppThemeValue { get; }

        public int ResourceId { get; }

        public string PrimaryColor { get; }

        public string PrimaryColorDark { get; }

        /// <summary>
        /// Lists show the title.
        /// </summary>
        public override string ToString()
        {
            return Title;
        }
    }
}
