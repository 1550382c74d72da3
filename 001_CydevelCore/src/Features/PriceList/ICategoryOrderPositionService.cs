/*
 * Reports whether a category has a local position and what that position is. It also sets or
 * resets positions and announces changes through an event.
 */
using System;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    public interface ICategoryOrderPositionService
    {
        bool GetCategoryHasLocalPosition(Guid categoryId);

        decimal GetCategoryPosition(Guid categoryId);

        void SetCategoryPosition(CategoryOrderPosition categoryPosition);

        void ResetCategoriesOrder();

        event EventHandler CategoryOrderPositionChanged;
    }
}
