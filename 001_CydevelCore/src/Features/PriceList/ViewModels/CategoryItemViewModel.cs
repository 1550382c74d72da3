/*
 * Holds the bindable state of one category tile in the price list and reports taps on the tile and
 * on its up and down buttons as events. Each event carries the tile's Position. Every property
 * setter goes through Set, and ItemImage also re-announces the two image flags computed from it,
 * so exactly one of those flags is true at any time.
 */
using System;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	public sealed class CategoryItemViewModel : PriceListElementViewModel
	{
		private string _itemName;
		private string _itemImage;
		private int _position;
		private bool _isHidden;
		private bool _isSelected;
		private bool _categoriesOrderModeEnabled;
		private string _itemDescription;

		public event EventHandler<int> Clicked;
		public event EventHandler<int> UpClicked;
		public event EventHandler<int> DownClicked;

		public bool CategoryMarkerVisible => !string.IsNullOrWhiteSpace(ItemImage);

		public bool DefaultImageVisible => string.IsNullOrWhiteSpace(ItemImage);

		public bool IsHidden
		{
			get => _isHidden;
			set => Set(ref _isHidden, value);
		}

		public bool IsSelected
		{
			get => _isSelected;
			set => Set(ref _isSelected, value);
		}

		public bool CategoriesOrderModeEnabled
		{
			get => _categoriesOrderModeEnabled;
			set => Set(ref _categoriesOrderModeEnabled, value);
		}

		public string ItemName
		{
			get => _itemName;
			set => Set(ref _itemName, value);
		}

		public string ItemDescription
		{
			get => _itemDescription;
			set => Set(ref _itemDescription, value);
		}

		public string ItemImage
		{
			get => _itemImage;
			set
			{
				// Set returns true only when the value actually changed, and only then are the
				// derived flags re-announced; they have no backing fields and read ItemImage
				// directly.
				if (Set(ref _itemImage, value))
				{
					OnPropertyChanged(nameof(CategoryMarkerVisible));
					OnPropertyChanged(nameof(DefaultImageVisible));
				}
			}
		}

		public void ClickCommand()
		{
			// Listeners receive Position, not the view model, as the argument, so Position must
			// match the tile's place when tiles are reordered.
			Clicked?.Invoke(this, Position);
		}

		public void UpButtonClickCommand()
		{
			UpClicked?.Invoke(this, Position);
		}

		public void DownButtonClickCommand()
		{
			DownClicked?.Invoke(this, Position);
		}

		public int Position
		{
			get => _position;
			set => Set(ref _position, value);
		}
	}
}
