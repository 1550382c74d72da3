/*
 * Plain data holder for a category added to a stocktake: title, picture URL, identifier and
 * description.
 */
using System;

namespace Cydevel.Core.Features.Stocktake
{
    public class StocktakeAddedCategory
    {
        public string Title { get; set; }
        public string PictureUrl { get; set; }
        public Guid Id { get; set; }
        public string Description { get; set; }
    }
}
