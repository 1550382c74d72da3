/*
 * Declares the startup wizard's layout and theme choices as settable properties. It also declares
 * a parameterless SaveToService and a SetFirstStart flag setter.
 */
using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.StartupWizard
{
    public interface IStartupWizardService
    {
        void SaveToService();

        void SetFirstStart(bool firstStart);

        bool LeftHandedMode { get; set; }

        PriceListAreaWidth PriceListAreaWidth { get; set; }

        ProductsViewMode ProductsViewMode { get; set; }

        ThumbnailItemsCount SelectedThumbnailItemsCount { get; set; }

        PriceListView PriceListView { get; set; }

        AppThemeEnum CurrentTheme { get; set; }
    }
}
