/*
 * Keeps an in-memory map from category id to its local ordering position, loads it from the
 * repository on first use, and mirrors each change to the repository. Setters compare against the
 * map first, so a write and the change event happen only when a position is new or different.
 * Resetting deletes every stored row and swaps in a fresh lazy map, which reloads, now empty, on
 * its next access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cydevel.Core.Database.TenantDatabase.Entities;

namespace Cydevel.Core.Features.PriceList
{
    internal sealed class CategoryOrderPositionService : ICategoryOrderPositionService
    {
        private readonly ICategoryOrderPositionRepository _categoryOrderPositionRepository;
        /// <summary>
        /// Not readonly because ResetCategoriesOrder replaces it; the dictionary is built only when
        /// Value is first read.
        /// </summary>
        private Lazy<Dictionary<Guid, CategoryOrderPosition>> _positions;

        public CategoryOrderPositionService(ICategoryOrderPositionRepository categoryOrderPositionRepository)
        {
            _categoryOrderPositionRepository = categoryOrderPositionRepository ?? throw new ArgumentNullException(nameof(categoryOrderPositionRepository));
            _positions = new Lazy<Dictionary<Guid, CategoryOrderPosition>>(() => _categoryOrderPositionRepository.GetAll().ToDictionary(x => x.CategoryId, x => x));
        }

        public void SetCategoryPosition(CategoryOrderPosition categoryPosition)
        {
            // A missing id leaves value null. Example: with 2.5 stored, an incoming 2.5 returns
            // early with no write or event, while an incoming 3 changes the stored entry in place.
            _positions.Value.TryGetValue(categoryPosition.CategoryId, out var value);
            if (value != null && value.Position == categoryPosition.Position)
            {
                return;
            }

            if (value == null)
            {
                value = new CategoryOrderPosition()
                {
                    Position = categoryPosition.Position,
                    CategoryId = categoryPosition.CategoryId
                };
                _positions.Value.Add(value.CategoryId, value);
            }
            else
            {
                value.Position = categoryPosition.Position;
            }

            // The repository task is not awaited, so the event below can fire before the row is
            // written.
            _categoryOrderPositionRepository.Update(categoryPosition.CategoryId, categoryPosition.Position);
            OnCategoryOrderPositionChanged();
        }

        public void ResetCategoriesOrder()
        {
            _categoryOrderPositionRepository.ResetCategoriesOrder();
            _positions = new Lazy<Dictionary<Guid, CategoryOrderPosition>>(() => _categoryOrderPositionRepository.GetAll().ToDictionary(x => x.CategoryId,
                x => x));
            OnCategoryOrderPositionChanged();
        }

        public bool GetCategoryHasLocalPosition(Guid categoryId)
        {
            return _positions.Value.TryGetValue(categoryId, out var _);
        }

        public decimal GetCategoryPosition(Guid categoryId)
        {
            _positions.Value.TryGetValue(categoryId, out var value);
            // Assumes the id has an entry: for a missing id value is null and reading Position
            // throws, and GetCategoryHasLocalPosition is the way to test for one first.
            return value.Position;
        }

        public event EventHandler CategoryOrderPositionChanged;

        private void OnCategoryOrderPositionChanged()
        {
            CategoryOrderPositionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
