/*
 * Presents one product row of the price list. Assigning PriceListItem copies the product's title,
 * article, stock, price, unit, picture and flags into bindable properties. The two commands raise
 * click events carrying the product and its Position. The constructor subscribes to favorite-state
 * changes so the favorite mark follows changes made elsewhere. Price visibility combines a
 * settable flag with whether the product has a price for its price-list unit.
 */
using System;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers.Mvvm;
using Tools;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	public sealed class PriceListItemViewModel : PriceListElementViewModel
	{
		private bool _amountBlockVisibile = true;
		private bool _priceBlockVisibile = true;
		private bool _canBeSold;
		private string _pictureUrl;
		private bool _isFavorite;
		private string _itemName;
		private string _article;
		private string _amount;
		private string _price;
		private string _unitTitle;
		private Product _priceListItem;
		private bool _isHidden;
		private bool _isSelected;
		private bool _priceExists = true;
		private int _position;

		public event EventHandler<PriceElementClickedEventArgs> Clicked;
		public event EventHandler<PriceElementClickedEventArgs> LongClicked;

		public PriceListItemViewModel(IFavoriteProductService favoriteProductService)
		{
			// The handler reads PriceListItem.Id without a null check, so PriceListItem must be
			// assigned before the service reports any favorite change.
			favoriteProductService.ProductFavoriteStateChanged += FavoriteProductService_ProductFavoriteStateChanged;
		}

		private void FavoriteProductService_ProductFavoriteStateChanged(object sender, ProductFavorite e)
		{
			// Only events for this row's product update IsFavorite; events for other products are
			// ignored.
			if (e.ProductId == PriceListItem.Id)
				IsFavorite = e.IsFavorite;
		}

		public bool AmountBlockVisibile
		{
			get => _amountBlockVisibile;
			set => Set(ref _amountBlockVisibile, value);
		}

		/// <summary>
		/// Set only from the PriceListItem setter. A change re-announces PriceBlockVisibile because
		/// that getter reads this value.
		/// </summary>
		private bool PriceExists
		{
			get => _priceExists;
			set
			{
				if (Set(ref _priceExists, value))
					OnPropertyChanged(nameof(PriceBlockVisibile));
			}
		}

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

		public bool PriceBlockVisibile
		{
			// True only when the flag is on and a price exists. For example, a true flag with no
			// price for the unit gives false.
			get => _priceBlockVisibile && PriceExists;
			set => Set(ref _priceBlockVisibile, value);
		}

		public bool CanBeSold
		{
			get => _canBeSold;
			set => Set(ref _canBeSold, value);
		}

		public string PictureUrl
		{
			get => _pictureUrl;
			set => Set(ref _pictureUrl, value);
		}

		public bool IsFavorite
		{
			get => _isFavorite;
			set => Set(ref _isFavorite, value);
		}

		/// <summary>
		/// These read the product directly and raise no change notice, so bindings see new values
		/// only when they re-read after PriceListItem changes.
		/// </summary>
		public bool IsComposite => _priceListItem.IsComposite;

		public bool IsService => _priceListItem.IsService;

		public bool IsArchived => _priceListItem.IsArchived;

		public string ItemName
		{
			get => _itemName;
			set => Set(ref _itemName, value);
		}

		public string Article
		{
			get => _article;
			set => Set(ref _article, value);
		}

		public string Amount
		{
			get => _amount;
			set => Set(ref _amount, value);
		}

		public string Price
		{
			get => _price;
			set => Set(ref _price, value);
		}

		public string UnitTitle
		{
			get => _unitTitle;
			set => Set(ref _unitTitle, value);
		}

		public int Position
		{
			get => _position;
			set => Set(ref _position, value);
		}

		public void ClickCommand()
		{
			// Both events pass the product together with Position; DoubleClickCommand raises
			// LongClicked, not a separate double-click event.
			Clicked?.Invoke(this, new PriceElementClickedEventArgs() { FolderElement = PriceListItem, Position = Position });
		}

		public void DoubleClickCommand()
		{
			LongClicked?.Invoke(this, new PriceElementClickedEventArgs() { FolderElement = PriceListItem, Position = Position });
		}

		public Product PriceListItem
		{
			get => _priceListItem;
			set
			{
				// The field is stored first because every following line reads it; value must not
				// be null.
				_priceListItem = value;
				// PriceExists must be set before UnitTitle below, because UnitTitle reads
				// PriceBlockVisibile, which depends on it.
				PriceExists = _priceListItem.TryGetPriceForUnit(_priceListItem.UnitForPriceListScreen).HasValue;
				CanBeSold = _priceListItem.CanBeSold;
				PictureUrl = _priceListItem.PictureUrlWithSmallSize();
				IsFavorite = _priceListItem.IsFavorite;
				ItemName = _priceListItem.Title;
				Article = _priceListItem.Article;
				// Stock is converted with the price-list unit's base-to-unit ratio before
				// formatting, so it is shown in that unit.
				Amount = ValuesConverter.GetFormatCount(_priceListItem.Amount(_priceListItem.UnitForPriceListScreen.BaseToUnitRatio), false);
				// With no price for that unit, the text falls back to the no-price resource string
				// instead of a formatted number.
				Price = _priceListItem.TryGetPriceForUnit(_priceListItem.UnitForPriceListScreen).Let(p => p.HasValue ? ValuesConverter.GetFormatPrice(p.Value, false) : Resources.Strings.CommonResources.common_no_price);
				// When the price block is hidden, the label shows the accounting unit's title
				// instead of the price-list unit's title.
				UnitTitle = PriceBlockVisibile ? _priceListItem.UnitForPriceListScreen.Title : _priceListItem.AccountingUnit.Title;
				IsHidden = _priceListItem.IsHidden;
				IsSelected = _priceListItem.IsSelected;
			}
		}
	}
}
