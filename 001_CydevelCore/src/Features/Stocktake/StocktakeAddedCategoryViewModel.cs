/*
 * List row model for a stocktake category, with name, description, picture and list position. Rows
 * with a non-blank picture URL show the category marker; rows without one show the default image.
 * ClickCommand raises Clicked with the row's Position.
 */
using System;
using Cydevel.Core.Helpers.Mvvm;
using JetBrains.Annotations;

namespace Cydevel.Core.Features.Stocktake
{
    public sealed class StocktakeAddedCategoryViewModel: NotifyObject
    {
        private string _itemName;
        private int _position;
        private string _itemDescription;
        private string _pictureUrl;

        /// <summary>
        /// Exactly one of the marker and the default image is visible for any PictureUrl value.
        /// </summary>
        public bool CategoryMarkerVisible => !string.IsNullOrWhiteSpace(PictureUrl);
        public bool DefaultImageVisible => string.IsNullOrWhiteSpace(PictureUrl);

        public event EventHandler<int> Clicked;

        public string ItemName { get => _itemName; set => Set(ref _itemName, value); }
        public string ItemDescription { get => _itemDescription; set => Set(ref _itemDescription, value); }

        public string PictureUrl { get => _pictureUrl; set => Set(ref _pictureUrl, value); }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public void ClickCommand()
        {
            // Passes Position, not the row, so listeners need the owner to have set Position to
            // the row's index.
            Clicked?.Invoke(this, Position);
        }

        public int Position
        {
            get => _position;
            set => Set(ref _position, value);
        }
    }
}
