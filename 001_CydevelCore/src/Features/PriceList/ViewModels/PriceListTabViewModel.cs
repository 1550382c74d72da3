/*
 * View model behind a price-list tab. It shows the tab's search-filtered products, or its category
 * folders, through one list wrapper, and tracks the current category, selection mode and display
 * layout. It turns taps on products into sale items for the current sale. StartCommand subscribes
 * to sync, filter, folder, sale and user-setting events and then applies the current state, and
 * StopCommand undoes those subscriptions, so the two are meant to be paired. A product tap flows
 * through the click commands into SelectUnitRequestResult, which either adds the item directly or
 * asks the view for a unit, a composite, an item dialog or a marking code; the view's answers come
 * back through the other public commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Newtonsoft.Json;
using Cydevel.Core.Resources.Strings;
using Nito.AsyncEx;
using Cydevel.Core.Helpers.DataList;
using Tools;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
	internal abstract class PriceListTabViewModel : NotifyObject, IPriceListTabViewModel
	{
		/// <summary>
		/// Serializes SelectUnitRequestResult, so two quick taps can't build and add sale items at
		/// the same time. It is an async lock, so the holder can await adding the item while still
		/// holding it.
		/// </summary>
		private readonly AsyncLock _lock = new AsyncLock ();
		/// <summary>
		/// Collects the observable subscriptions and the sale-changed unsubscription made in
		/// StartCommand; StopCommand disposes it.
		/// </summary>
		private readonly Disposable _startCommandDisposable = new Disposable ();
		private Maybe<string> _helpText;
		private readonly AccountContext _accountContext;
		private readonly ITimeConverter _timeConverter;
		private readonly ISynchronizationTimeRepository _synchronizationTimeRepository;
		private readonly IPriceList _priceList;
		private readonly ICurrentSaleService _currentSaleService;
		private readonly IUserService _userService;
		private readonly IBeepService _beepService;
		private readonly IAppDeviceService _appDeviceService;
		private readonly IPriceElementHiddenService _priceElementHiddenService;
		private Maybe<ExplanatoryInfo> _explanatory;
		private string _lastSyncTimeString;
		private string _categoryTitle;
		private bool _categoryUpButtonVisible;
		/// <summary>
		/// Id of the last completed sale already handled, so repeated SaleChanged events for the
		/// same completed sale reset search and category only once.
		/// </summary>
		private Guid _lastCompletedSaleId = Guid.Empty;
		private PriceListView _priceListView;
		private ProductsViewMode _productsViewMode;
		private PriceListView _categoryListView;
		private bool _categoryTitleVisible;
		/// <summary>
		/// Ids of products and category folders ticked in selection mode. SaveData and RestoreData
		/// persist it, and it is replaced with a new empty list when selection mode is toggled or
		/// after hiding.
		/// </summary>
		private List<Guid> _selectedPriceElements;
		private bool _selectionModeEnabled;
		private string _categoryName;
		private bool _categoriesOrderModeEnabled;
		private string _categoryAmountTitle;
		private bool _amountTitleVisible;
		/// <summary>
		/// True while an item dialog opened through OnShowItemRequested is open;
		/// ItemWindowClosedCommand clears it.
		/// </summary>
		private bool _inactive;
		private readonly IAppThemeService _themeService;

		public ViewRequest ScrollToTopRequest { get; } = new ViewRequest ();
		public ViewRequest ReloadRecyclerViewRequest { get; } = new ViewRequest ();

		/// <summary>
		/// The one list the view binds to. CategoriesOrderModeEnabledCommand switches what it wraps
		/// between search-filtered products and category folders, and SuspendListChanged batches
		/// several changes into one update.
		/// </summary>
		private readonly ListDataWrapper<IFolderElement> _listDataWrapper = new ListDataWrapper<IFolderElement> ();

		protected abstract ITab Tab { get; }
		protected ITransformedPriceListService TransformedPriceListService { get; }
		protected IFullSynchronizationByUserService FullSynchronizationByUserService { get; }

		public ViewRequest<ShowItemRequestedArgs> ShowItemRequested { get; } = new ViewRequest<ShowItemRequestedArgs> ();
		public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs> ();
		/// <summary>
		/// Carries the display titles of the sale units, whether the item dialog must be forced,
		/// and the product; the chosen index is expected back through SelectUnitRequestResult.
		/// </summary>
		public ViewRequest<Tuple<string[], bool, Product>> SelectUnitRequest { get; } = new ViewRequest<Tuple<string[], bool, Product>> ();
		public ViewRequest<(Component[], Guid)> ShowCompositeCreationRequested { get; } = new ViewRequest<(Component[], Guid)> ();
		public ViewRequest<int> UpdateItemInPositionRequested { get; } = new ViewRequest<int> ();
		/// <summary>
		/// Carries the sale item title and the sale item serialized with Json.NET;
		/// MarkingCodeScannedCommand gets that string back together with the scanned code.
		/// </summary>
		public ViewRequest<(string title, string serializedSaleItem)> ScanMarkingCodeRequest { get; } = new ViewRequest<(string title, string serializedSaleItem)> ();

		protected PriceListTabViewModel (
			AccountContext accountContext,
			ITimeConverter timeConverter,
			ISynchronizationTimeRepository synchronizationTimeRepository, 
			IPriceList priceList, 
			ITransformedPriceListService transformedPriceListService,
			IFullSynchronizationByUserService fullSynchronizationByUserService, 
			ICurrentSaleService currentSaleService,
			IUserService userService, 
			IBeepService beepService,
			IAppDeviceService appDeviceService,
			IPriceElementHiddenService priceElementHiddenService,
			IAppThemeService themeService
		)
		{
			// Every dependency except transformedPriceListService is null-checked; that one is
			// stored as given.
			_accountContext = accountContext ?? throw new ArgumentNullException(nameof(accountContext));
			_timeConverter = timeConverter ?? throw new ArgumentNullException(nameof(timeConverter));
			_synchronizationTimeRepository = synchronizationTimeRepository ?? throw new ArgumentNullException (nameof (synchronizationTimeRepository));
			_priceList = priceList ?? throw new ArgumentNullException (nameof (priceList));
			TransformedPriceListService = transformedPriceListService;
			FullSynchronizationByUserService = fullSynchronizationByUserService ?? throw new ArgumentNullException (nameof (fullSynchronizationByUserService));
			_currentSaleService = currentSaleService ?? throw new ArgumentNullException (nameof (currentSaleService));
			_userService = userService ?? throw new ArgumentNullException (nameof (userService));
			_beepService = beepService ?? throw new ArgumentNullException (nameof (beepService));
			_appDeviceService = appDeviceService ?? throw new ArgumentNullException (nameof (appDeviceService));
			_priceElementHiddenService = priceElementHiddenService ?? throw new ArgumentNullException (nameof (priceElementHiddenService));
			_themeService = themeService ?? throw new ArgumentNullException (nameof (themeService));
		}

		public void CreateCommand ()
		{
			// Points the wrapper at the search-filtered products, which is what PriceListElements
			// shows until category-order mode swaps it.
			_listDataWrapper.SetWrappedList (Tab.ProductsFilteredBySearch);
		}

		public virtual void StartCommand ()
		{
			// Plain .NET event handlers attached here are removed one by one in StopCommand.
			FullSynchronizationByUserService.FullSyncByUserFinished += OnFullSyncByUserFinished;
			FullSynchronizationByUserService.FullSyncByUserStarted += OnFullSyncByUserStarted;
			Tab.ProductsFilteredBySearchFiltered += PriceProductListFilteredBySearchOnFiltered;
			_priceList.SynchronizeFinished += PriceListOnSynchronizeFinished;
			Tab.ProductsGroupBy.Folders.CollectionChanged += FoldersOnCollectionChanged;

			// Observable subscriptions are attached to _startCommandDisposable, so StopCommand
			// releases them all with a single Dispose.
			_accountContext.LoggedOut
				.Subscribe (AccountContextOnLoggedOut)
				.AttachTo (_startCommandDisposable);

			_userService.PhoneModePriceListViewChanged
				.Subscribe (UserServiceOnPriceListViewChanged)
				.AttachTo (_startCommandDisposable);
			_userService.TabletModePriceListViewChanged
				.Subscribe (UserServiceOnPriceListViewChanged)
				.AttachTo (_startCommandDisposable);
			_userService.ThumbnailItemsCountChanged
				.Subscribe (UserServiceOnThumbnailItemsCountChanged)
				.AttachTo (_startCommandDisposable);
			_userService.ProductsViewModeChanged
				.Subscribe (UserServiceOnProductsViewModeChanged)
				.AttachTo (_startCommandDisposable);

			PriceListElements.CollectionChanged += PriceListElementsOnCollectionChanged;

			_currentSaleService.SaleChanged += CurrentSaleServiceOnSaleChanged;
			// SaleChanged is wrapped in a Block whose dispose action unsubscribes, so it is
			// removed when _startCommandDisposable is disposed rather than in StopCommand's own
			// list.
			new Block (() => { }, () => {
					_currentSaleService.SaleChanged -= CurrentSaleServiceOnSaleChanged;
				})
				.AttachTo (_startCommandDisposable);

			// No events were handled while stopped, so every derived value is recomputed here.
			// RefreshSelectedElements runs last so that restored selections are marked on the
			// elements now shown.
			UpdateLastSyncTimeString ();
			ApplyProductsViewMode ();
			ApplyPriceListView ();
			ApplyCategory ();
			ApplyCategoryTitle ();
			ApplyExplanatory ();
			RefreshSelectedElements ();
		}

		/// <summary>
		/// Sets IsSelected on shown elements whose ids are in SelectedPriceElements, for example
		/// after RestoreData or after the shown list changes. Ids with no matching element stay in
		/// the selection but mark nothing.
		/// </summary>
		private void RefreshSelectedElements ()
		{
			if (SelectionModeEnabled && SelectedPriceElements != null && SelectedPriceElements.Count > 0 && PriceListElements != null) {
				var priceListElements = PriceListElements.GetList ();
				foreach (var selectedPriceElement in SelectedPriceElements) {
					var element = priceListElements.FirstOrDefault (t => t.Id == selectedPriceElement);
					if (element != null) {
						element.IsSelected = true;
					}
				}
			}
		}

		private void CurrentSaleServiceOnSaleChanged (object sender, SaleChangedArgs e)
		{
			// When a sale completes, the search is cleared and the list returns to the root
			// category with a view reload. In selection mode CategoryRootCommand returns early, so
			// only the search is cleared.
			if (e.Sale.IsCompleted && e.Sale.Id != _lastCompletedSaleId) {
				_lastCompletedSaleId = e.Sale.Id;
				SearchQuery = string.Empty;
				CategoryRootCommand (true);
			}
		}

		private void PriceListElementsOnCollectionChanged (object sender, EventArgs eventArgs)
		{
			ApplyExplanatory ();
			ApplyCategory ();
			RefreshSelectedElements ();
		}

		private void FoldersOnCollectionChanged (object sender, EventArgs eventArgs)
		{
			ApplyCategory ();
		}

		private void UserServiceOnPriceListViewChanged (object a)
		{
			// Both phone-mode and tablet-mode changes land here; ApplyPriceListView picks
			// whichever one matches split-screen mode.
			ApplyPriceListView ();
		}

		private void UserServiceOnThumbnailItemsCountChanged (object a)
		{
			OnPropertyChanged (nameof (ThumbnailItemsCount));
		}

		private void UserServiceOnProductsViewModeChanged (object a)
		{
			ApplyProductsViewMode ();
		}

		public virtual void StopCommand ()
		{
			// Disposing first removes the observable subscriptions and the sale handler; the rest
			// are plain events detached by hand.
			_startCommandDisposable.Dispose ();
			FullSynchronizationByUserService.FullSyncByUserFinished -= OnFullSyncByUserFinished;
			FullSynchronizationByUserService.FullSyncByUserStarted -= OnFullSyncByUserStarted;
			Tab.ProductsFilteredBySearchFiltered -= PriceProductListFilteredBySearchOnFiltered;
			_priceList.SynchronizeFinished -= PriceListOnSynchronizeFinished;
			Tab.ProductsGroupBy.Folders.CollectionChanged -= FoldersOnCollectionChanged;
			PriceListElements.CollectionChanged -= PriceListElementsOnCollectionChanged;
		}

		private void AccountContextOnLoggedOut (object a)
		{
			Tab.SearchQuery = string.Empty;
		}

		public void CategorySelectedCommand (Guid id)
		{
			// positionForUpdate is the id's index among the folder items of the shown list, or -1
			// if it isn't there.
			var shownElements = Tab.ProductsFilteredBySearch.GetList ();
			var positionForUpdate = Array.IndexOf (shownElements.OfType<IFolder> ().Select (t => t.Id).ToArray (), id);
			// In selection mode, tapping a category folder toggles its selection instead of
			// navigating, and only that row is asked to redraw.
			if (SelectionModeEnabled) {
				if (shownElements.FirstOrDefault (t => t.Id == id) is IFolder element && element.FolderType == FolderType.Category) {
					element.IsSelected = !element.IsSelected;
					if (element.IsSelected) {
						if (!SelectedPriceElements.Contains (id)) {
							SelectedPriceElements.Add (id);
						}
					} else if (SelectedPriceElements.Contains (id)) {
						SelectedPriceElements.Remove (id);
					}
					UpdateItemInPositionRequested.OnNext (positionForUpdate);
					return;
				}
			}
			// Change notifications are held while the criterion and the titles are updated, so the
			// view sees one change; then it scrolls to the top.
			using (_listDataWrapper.SuspendListChanged ()) {
				Tab.ProductsGroupBy.CurrentCriterion = id;
				ApplyCategory ();
				ApplyCategoryTitle ();
			}
			ScrollToTopRequest.OnNext(null);
		}

		public void CategoryUpCommand ()
		{
			// Ignored in selection mode. When grouping by category, a top-level category (ParentId
			// is Guid.Empty) or an unknown current id leads to RootCategoryId, and anything else
			// goes to its ParentId. When grouping by unit there is one level, so it always goes to
			// RootUnitId.
			if (SelectionModeEnabled) {
				return;
			}
			var group = Tab.ProductsGroupBy;
			if (_userService.PartnerSettings.ProductsGroupByMode != ProductsGroupByMode.ByUnit) {
				var currentCategoryParentId = _priceList.Categories
					.FirstOrDefault (t => t.Id == Tab.ProductsGroupBy.CurrentCriterion)?.ParentId;
				if (currentCategoryParentId.HasValue && currentCategoryParentId == Guid.Empty) {
					group.CurrentCriterion = Category.RootCategoryId;
				} else {
					var currentCategory = _priceList.Categories
						.FirstOrDefault (t => t.Id == Tab.ProductsGroupBy.CurrentCriterion);
					group.CurrentCriterion = currentCategory == null ? Category.RootCategoryId : currentCategory.ParentId;
				}
			} else {
				group.CurrentCriterion = ProductUnit.RootUnitId;
			}
			ApplyCategory ();
			ApplyCategoryTitle ();
			ScrollToTopRequest.OnNext(null);
		}

		public void CategoryRootCommand (bool needReload)
		{
			if (SelectionModeEnabled) {
				return;
			}
			// needReload asks the view to reload its recycler view inside the same suspension,
			// before the criterion goes back to root.
			using (_listDataWrapper.SuspendListChanged ()) {
				if (needReload) {
					ReloadRecyclerViewRequest.OnNext (null);
				}
				Tab.ProductsGroupBy.CurrentCriterion = Category.RootCategoryId;
				ApplyCategory ();
				ApplyCategoryTitle ();
			}
			ScrollToTopRequest.OnNext(null);
		}

		public void GcReferencesCountCommand ()
		{
		}

		public void SwipeToRefresh ()
		{
			// Refreshing and the explanatory text follow the sync through the started and finished
			// handlers.
			FullSynchronizationByUserService.FullSynchronizationByUser ();
		}

		public void ProductItemClickCommand (Guid id)
		{
			// Looks for the product in the search-filtered list first and then in the tab-filtered
			// list. If neither has it, the tap does nothing.
			var item = Tab.ProductsFilteredBySearch
				.GetList ()
				.OfType<Product> ()
				.FirstOrDefault (t => t.Id == id) ??
				Tab.ProductsFilteredByTab?.GetList ()?.FirstOrDefault (t => t.Id == id);

			if (item == null) return;

			// In selection mode the tap only toggles the product's selection and redraws its row,
			// found by its index in PriceListElements.
			if (SelectionModeEnabled) {
				if (item != null) {
					item.IsSelected = !item.IsSelected;
					var position = Array.IndexOf (
						PriceListElements.GetList ().Select (t => t.Id).ToArray (),
						id
					);
					if (item.IsSelected) {
						if (!SelectedPriceElements.Contains (id)) {
							SelectedPriceElements.Add (id);
						}
					} else if (SelectedPriceElements.Contains (id)) {
						SelectedPriceElements.Remove (id);
					}
					UpdateItemInPositionRequested.OnNext (position);
				}
				return;
			}

			// When grouping by unit, a sale unit whose title matches the current unit criterion is
			// used without asking the user.
			if (Tab.ProductsGroupBy.Mode == ProductsGroupByMode.ByUnit) {
				var unit = Tab.ProductsGroupBy.AllCriteria.FirstOrDefault (t => t.Id == Tab.ProductsGroupBy.CurrentCriterion);
				var selectedUnitIndex = Array.FindIndex (item.SaleUnits, t => t.Title == unit?.Title);
				if (selectedUnitIndex >= 0) {
					SelectUnitRequestResult (selectedUnitIndex, false, item);
					return;
				}
			}

			// A product with a single sale unit is added with that unit; with several units the
			// view is asked to let the user pick one.
			if (item.SaleUnits.Length == 1) {
				SelectUnitRequestResult (0, false, item);
				return;
			}

			SelectUnitRequest.OnNext (Tuple.Create (
				item.SaleUnits.Select (t => t.GetLongestTitleWithAccountingUnitAndPrice (item)).ToArray (),
				false,
				item
			));
		}

		public void UpCategoryCommand (Guid id)
		{
			// The index counts only folder items in PriceListElements; the first folder can't move
			// up.
			var index = Array.IndexOf (PriceListElements.GetList ().OfType<IFolder> ().Select (t => t.Id).ToArray(), id);
			if (index == 0) {
				return;
			}
			PutCategoryToPositionCommand (index, index - 1);
		}

		public void DownCategoryCommand (Guid id)
		{   
			// Returns when the index is at or past the last element of PriceListElements.
			var index = Array.IndexOf (PriceListElements.GetList ().OfType<IFolder>().Select (t => t.Id).ToArray(), id);
			if (index >= PriceListElements.Count - 1) {
				return;
			}
			PutCategoryToPositionCommand (index, index + 1);
		}

		/// <summary>
		/// Categories are ordered by a fractional TruePosition, so moving one changes only its own
		/// value. Reordering is allowed only when grouping by category and the list has more than
		/// one element.
		/// </summary>
		private void PutCategoryToPositionCommand (int fromPosition, int toPosition)
		{
			// Step used when a category is moved before the first folder or after the last.
			const int positionShift = 1;

			// Reordering happens only in category grouping with more than one element; other
			// grouping modes ignore it.
			if (_userService.PartnerSettings.ProductsGroupByMode != ProductsGroupByMode.ByCategory || PriceListElements.Count <= 1) {
				return;
			}
			// Positions index the Categories folder list, while TruePosition values are read from
			// the price-list categories plus Category.WithoutCategory, so that folder can be found
			// by id as well.
			var folders = Categories.GetList ();
			var selectedCategoryId = folders[fromPosition].Id;
			var categories = _priceList.Categories.ToList ();
			categories.Add (Category.WithoutCategory);
			var category = categories.FirstOrDefault (t => t.Id == selectedCategoryId);
			if (category == null) {
				return;
			}

			// Moving to the front takes one less than the first folder's TruePosition; for
			// example, a first folder at 2 gives 1. If that category isn't found the value is 0.
			if (toPosition == 0) {
				//first element
				category.TruePosition = categories.FirstOrDefault (t => t.Id == folders[0].Id)?.TruePosition - positionShift ?? 0;
				return;
			}
			// Moving to the end takes one more than the last folder's TruePosition, or 99 if that
			// category isn't found.
			if (toPosition >= folders.Count - 1) {
				//last element
				category.TruePosition = (categories.FirstOrDefault (t => t.Id == folders[folders.Count - 1].Id)?.TruePosition + positionShift) ?? 99;
				return;
			}

			// Otherwise the category goes between two neighbours. When moving up the neighbours
			// are folders[to-1] and folders[to]; when moving down they are folders[to] and
			// folders[to+1], because the moved folder itself sits on the other side. Moving from 4
			// to 2 between values 1 and 2 gives 1.5.
			var previous = categories.FirstOrDefault (t => t.Id == folders[toPosition < fromPosition ? toPosition - 1 : toPosition].Id)?.TruePosition;
			var next = categories.FirstOrDefault (t => t.Id == folders[toPosition < fromPosition ? toPosition : toPosition + 1].Id)?.TruePosition;
			if (!previous.HasValue || !next.HasValue) {
				return;
			}
			// Any exception from computing the midpoint is shown to the user as a toast.
			try {
				category.TruePosition = (previous.Value + next.Value) / 2;
			} catch (Exception ex) {
				ToastRequested.OnNext (new ToastRequestedArgs (CommonResources.order_categories_catch_exception));
			}
		}

		public string SaveData ()
		{
			// Saves the selected ids as JSON; RestoreData reads this string back.
			return SelectedPriceElements.JsonSerialize ();
		}

		public void RestoreData (string data)
		{
			// Blank or unparsable data leaves the current selection as it is. Restoring doesn't
			// mark elements itself; RefreshSelectedElements does that on the next start or list
			// change.
			if (string.IsNullOrWhiteSpace (data)) {
				return;
			}
			try {
				SelectedPriceElements = data.JsonDeserialize<List<Guid>> ();
			} catch (Exception ex) {
			}
		}

		public void ProductItemLongClickCommand (Guid id)
		{
			// On Windows in split-screen mode, a long press behaves exactly like a click.
			if (_appDeviceService.Platform == Platform.Windows && _appDeviceService.IsSplitScreenMode) {
				ProductItemClickCommand (id);
				return;
			}
			// Unlike a click, this looks only in the search-filtered list, and every add below
			// passes forceShowItemDialog as true, so the item dialog opens even where direct
			// adding would apply.
			var item = Tab.ProductsFilteredBySearch.GetList ().OfType<Product> ().FirstOrDefault (t => t.Id == id);
			if (item == null) {
				return;
			}

			if (SelectionModeEnabled) {
				var position = Array.IndexOf (
					PriceListElements.GetList ().Select (t => t.Id).ToArray (),
					id
				);
				item.IsSelected = !item.IsSelected;
				if (item.IsSelected) {
					if (!SelectedPriceElements.Contains (id)) {
						SelectedPriceElements.Add (id);
					}
				} else if (SelectedPriceElements.Contains (id)) {
					SelectedPriceElements.Remove (id);
				}
				UpdateItemInPositionRequested.OnNext (position);
				return;
			}

			// When grouping by unit, the current criterion is matched against sale unit ids here,
			// while a click matches unit titles.
			if (Tab.ProductsGroupBy.Mode == ProductsGroupByMode.ByUnit) {
				var selectedUnitIndex = Array.FindIndex (item.SaleUnits, u => u.Id == Tab.ProductsGroupBy.CurrentCriterion);
				if (selectedUnitIndex >= 0) {
					SelectUnitRequestResult (selectedUnitIndex, true, item);
					return;
				}
			}

			if (item.SaleUnits.Length == 1) {
				SelectUnitRequestResult (0, true, item);
				return;
			}

			SelectUnitRequest.OnNext (Tuple.Create (item.SaleUnits.Select (t => t.GetLongestTitleWithAccountingUnitAndPrice (item)).ToArray (), true, item));
		}


		public void SelectionModeEnabledCommand (bool enabled)
		{
			// Selection is cleared whether the mode is turned on or off, and both product and
			// folder flags are reset.
			SelectedPriceElements = new List<Guid>();
			foreach (var element in Tab.ProductsFilteredBySearch.GetList()) {
				element.IsSelected = false;
			}

			foreach (var folder in Categories.GetList()) {
				folder.IsSelected = false;
			}

			SelectionModeEnabled = enabled;
		}

		public void CategoriesOrderModeEnabledCommand (bool enabled)
		{
			// Order mode shows the category folders in the main list, so the up and down commands
			// act on category rows.
			_listDataWrapper.SetWrappedList (enabled ? Tab.ProductsGroupBy.Folders : Tab.ProductsFilteredBySearch);
			CategoriesOrderModeEnabled = enabled;
		}

		public void SetSelectedItemsHiddenCommand (bool hidden)
		{
			// Leaves selection mode, passes every collected id to the hidden-state service in one
			// call, and then starts a new empty selection.
			foreach (var element in Tab.ProductsFilteredBySearch.GetList()) {
				element.IsSelected = false;
			}

			foreach (var folder in Categories.GetList()) {
				folder.IsSelected = false;
			}

			SelectionModeEnabled = false;

			_priceElementHiddenService.SetPriceElementsHiddenState (SelectedPriceElements.ToArray (), hidden);

			SelectedPriceElements = new List<Guid> ();
		}

		public async void SelectUnitRequestResult (int selectedUnitIndex, bool forceShowItemDialog, Product priceListItem)
		{
			// The unit is picked before the lock is taken, so an index outside SaleUnits throws
			// before locking.
			var selectedUnit = priceListItem.SaleUnits.ElementAt (selectedUnitIndex);
			using (await _lock.LockAsync ().ConfigureAwait (false)) {
				// A product whose suppliers fail HasAllValidSuppliers is refused with a toast.
				if (!priceListItem.HasAllValidSuppliers ()) {
					ToastRequested.OnNext (new ToastRequestedArgs (CommonResources.error_composite_items_no_supplier));
					return;
				}
				// Amount that AmountForAddingToSale reports for the default sale unit against the
				// current sale. It gates composites below and is the first amount test for the
				// item dialog.
				var currentSaleAmountOfPriceListItem = priceListItem.AmountForAddingToSale (priceListItem.DefaultUnitForSale.BaseToUnitRatio, _currentSaleService.CurrentSale);
				// A composite with several components is refused when subzero sales aren't allowed
				// for it and that amount is below 1. Otherwise the view opens composite creation,
				// whose result returns through CompositeCreationClosedCommand.
				if (priceListItem.IsCompositeWithMultipleComponents ()) {
					if (!_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct (priceListItem) && currentSaleAmountOfPriceListItem < 1) {
						ToastRequested.OnNext (new ToastRequestedArgs (CommonResources.subzero_sales_not_allowed));
						return;
					}
					ShowCompositeCreationRequested.OnNext ((priceListItem.Components, priceListItem.Id));
					return;
				}

				var unitPrice = priceListItem.TryGetPriceForUnit (selectedUnit);

				// The item dialog replaces direct adding when any of these holds: it is forced;
				// the device is not in split-screen mode and fast phone adding is off; a composite
				// has a marked component; the base unit of a weighted product is chosen; or the
				// unit has no price. It also replaces direct adding when subzero sales are not
				// allowed for the product and either the amount is at or below 0, or the chosen
				// unit's ratio is not 1 and the amount for that ratio is below 1.
				if (forceShowItemDialog ||
				  ((!_appDeviceService.IsSplitScreenMode && !_userService.ApplicationSettings.FastPhoneItemAdding) ||
				  (priceListItem.IsComposite && priceListItem.Components?.Any (t => _priceList.GetPriceListItemByServerId (t.ProductId).IsMarked) == true) ||
				  (selectedUnit.IsBaseUnit () && priceListItem.IsWeighted) ||
				  (!unitPrice.HasValue || (!_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) &&
				  (currentSaleAmountOfPriceListItem <= 0 ||
				  (selectedUnit.BaseToUnitRatio != decimal.One && priceListItem.AmountForAddingToSale (selectedUnit.BaseToUnitRatio, _currentSaleService.CurrentSale) < decimal.One))))))
				{
					// The sixth argument is 1 when subzero sales are allowed and the product isn't
					// weighted, otherwise null. The last argument passes only non-composite
					// components, and only for composites that contain sub-composites.
					OnShowItemRequested (new ShowItemRequestedArgs (
						priceListItem.Id,
						selectedUnit.Title,
						unitPrice,
						selectedUnit.BaseToUnitRatio,
						_accountContext,
						_userService.CurrentDepartment.IsAllowSubzeroSalesForProduct(priceListItem) && !priceListItem.IsWeighted ? 1 : (decimal?) null,
						priceListItem.IsComposite && priceListItem.ContainsSubComposites ()
							? priceListItem.ComponentsWithoutSubComposites().Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToList ()
							: null));
					return;
				}

				// Direct adding uses the unit price as both price and overridden price, with an
				// absolute discount of zero.
				var saleItemId = Guid.NewGuid ();
				var productId = priceListItem.Id;
				var productTitle = priceListItem.Title;
				var unitPriceValue = unitPrice.Value;
				var overridenUnitPrice = unitPrice.Value;
				var discountType = DiscountType.Absolute;
				var relativeDiscountAmount = decimal.Zero;
				// A fraction between 0 and 1 is kept only for a unit with ratio 1; for example 0.4
				// stays 0.4. Anything else, such as 2.5, 0, or 0.4 with a ratio of 12, becomes 1.
				var amount = priceListItem.AmountForAddingToSale (selectedUnit.BaseToUnitRatio, _currentSaleService.CurrentSale).Let(a => a > 0 && a < 1 && selectedUnit.BaseToUnitRatio == 1M ? a : 1);
				var unitTitle = selectedUnit.Title;
				var baseToUnitRatio = selectedUnit.BaseToUnitRatio;

				// For composites with sub-composites, the components are the flattened
				// non-composite ones. Otherwise each component becomes a SaleItemComponent that
				// takes its unit title and ratio from the component product's matching unit,
				// falling back to the product's UnitTitle and a ratio of 1.
				var saleItem = new SaleItem (saleItemId, productId, productTitle, unitPriceValue, overridenUnitPrice, discountType, relativeDiscountAmount,
					amount, unitTitle, baseToUnitRatio, (priceListItem.IsComposite && priceListItem.ContainsSubComposites ()
					? priceListItem.ComponentsWithoutSubComposites().Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToArray()
					: priceListItem.Components.Select (c => new {
						component = c,
						product = _priceList.GetPriceListItemByServerId (c.ProductId)
					}).Select(a => new SaleItemComponent {
						ProductId = a.component.ProductId,
						Amount = a.component.Amount,
						UnitTitle = a.product?.Units.FirstOrDefault (u => u.Id == a.component.Unit.Id)?.Title ?? a.product.UnitTitle,
						SlotNumber = a.component.SlotNumber,
						BaseToUnitRatio = a.product?.Units.FirstOrDefault(u => u.Id == a.component.Unit.Id)?.BaseToUnitRatio ?? 1.0M,
						IsMarked = a.product.IsMarked,
						IsExcisable = a.product.IsExcisable
					}).ToArray ()), priceListItem.Barcodes, priceListItem.Article,
					false, priceListItem.IsMarked, priceListItem.IsExcisable);

				// Marked products aren't added here. The item is serialized and the view asks for
				// a marking code scan, and MarkingCodeScannedCommand finishes the add.
				if(priceListItem.IsMarked) {
					ScanMarkingCodeRequest.OnNext((saleItem.Title, JsonConvert.SerializeObject(saleItem)));
					return;
				}

				if (_userService.ApplicationSettings.ItemAddedAlertOn) {
					_beepService.ItemAddedBeep(false);
				}
				// The add is awaited inside the lock, so the next tap waits until this item is in
				// the sale.
				await _currentSaleService.AddItemToSale(_currentSaleService.CurrentSale, saleItem);
			}
		}

		public async void MarkingCodeScannedCommand(string saleItemSerialized, string markingCode) {

			// Blank input is ignored. A code already on a marked item of the current sale is
			// refused, and so is a code that BarcodeParser doesn't accept as DataMatrix.
			if (string.IsNullOrWhiteSpace(markingCode) || string.IsNullOrWhiteSpace(saleItemSerialized))
				return;

			if(_currentSaleService.CurrentSale.Items.Any(t => t.IsMarked && t.MarkingCode == markingCode)) {
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_already_in_sale));
				return;
			}

			if(!BarcodeParser.IsDataMatrixCode(markingCode)) {
				ToastRequested?.OnNext(new ToastRequestedArgs(CommonResources.marking_code_invalid_format));
				return;
			}

			var saleItem = JsonConvert.DeserializeObject<SaleItem>(saleItemSerialized);
			saleItem.SetMarkingCode(markingCode);

			if (_userService.ApplicationSettings.ItemAddedAlertOn) {
				_beepService.ItemAddedBeep(false);
			}

			// This runs outside _lock. The add is started before the confirmation toast and
			// awaited after it.
			var addItemTask = _currentSaleService.AddItemToSale(_currentSaleService.CurrentSale, saleItem);
			ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.element_added_to_report));
			await addItemTask;
		}

		public async void CompositeCreationClosedCommand (List<SaleItemComponent> components, Product product)
		{
			// With a null component list or product, nothing happens.
			if (components == null || product == null) {
				return;
			}

			// Components whose products are composites themselves are dropped, leaving only plain
			// products.
			components = components.Where(t => !_priceList.GetPriceListItemByServerId(t.ProductId).IsComposite).ToList ();
			var unitPrice = product.TryGetPriceForUnit (product.AccountingUnit);

			// Fast adding needs a price for the accounting unit plus split-screen mode or fast
			// phone adding. The subzero check here uses the department's AllowSubzeroSales flag
			// rather than the per-product check.
			if (unitPrice.HasValue && (_appDeviceService.IsSplitScreenMode || _userService.ApplicationSettings.FastPhoneItemAdding)) {
				//fast adding
				var currentSaleAmountOfPriceListItem = product.AmountForAddingToSale (product.AccountingUnit.BaseToUnitRatio, _currentSaleService.CurrentSale, components);
				if (!_userService.CurrentDepartment.AllowSubzeroSales && currentSaleAmountOfPriceListItem < 1) {
					ToastRequested.OnNext (new ToastRequestedArgs (CommonResources.subzero_sales_not_allowed));
					return;
				}
				if (_userService.ApplicationSettings.ItemAddedAlertOn) {
					_beepService.ItemAddedBeep(false);
				}
				var saleItemId = Guid.NewGuid ();
				var productId = product.Id;
				var productTitle = product.Title;
				var unitPriceValue = unitPrice.Value;
				var overridenUnitPrice = unitPrice.Value;
				var discountType = DiscountType.Absolute;
				var relativeDiscountAmount = decimal.Zero;
				// Any fraction between 0 and 1 is kept whatever the unit ratio; anything else
				// becomes 1.
				var amount = product.AmountForAddingToSale (product.AccountingUnit.BaseToUnitRatio, _currentSaleService.CurrentSale, components).Let(a => a > 0 && a < 1 ? a : 1);
				var unitTitle = product.AccountingUnit.Title;
				var baseToUnitRatio = product.AccountingUnit.BaseToUnitRatio;

				var saleItem = new SaleItem (saleItemId, productId, productTitle, unitPriceValue, overridenUnitPrice, discountType, relativeDiscountAmount,
					amount, unitTitle, baseToUnitRatio, components.ToArray (), product.Barcodes, product.Article,
					false, product.IsMarked, product.IsExcisable);

				if(product.IsMarked) {
					ScanMarkingCodeRequest.OnNext((saleItem.Title, JsonConvert.SerializeObject(saleItem)));
					return;
				}

				var addItemTask = _currentSaleService.AddItemToSale(_currentSaleService.CurrentSale, saleItem);
				ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.element_added_to_report));
				await addItemTask;
				return;
			}

			// Without fast adding the item dialog opens directly, not through OnShowItemRequested,
			// so Inactive is left unchanged.
			ShowItemRequested?.OnNext (new ShowItemRequestedArgs (
				product.Id,
				product.AccountingUnit.Title,
				unitPrice,
				product.AccountingUnit.BaseToUnitRatio,
				_accountContext,
				null,
				components));
		}

		public void ScreenOrientationChangedCommand ()
		{
			// Split-screen mode can change with orientation, which changes which saved layout
			// applies and the thumbnail count.
			ApplyPriceListView ();
		}

		public bool OnBackPressCommand ()
		{
			// Returns true only when it handled back by moving up one category level.
			if (!CategoryUpButtonVisible) {
				return false;
			}
			CategoryUpCommand ();
			return true;
		}

		private void ApplyProductsViewMode ()
		{
			// On Windows, with toggle text search on and a non-empty query, products are shown
			// without images.
			if (_appDeviceService.Platform == Platform.Windows && _userService.ApplicationSettings.ToggleTextSearchOn
			    && SearchQuery != null && SearchQuery.Any ()) {
				ProductsViewMode = ProductsViewMode.WithoutImages;
				return;
			}
			ProductsViewMode = _userService.ApplicationSettings.ProductsViewMode;
		}

		private void ApplyPriceListView ()
		{
			// Uses the tablet layout in split-screen mode and the phone layout otherwise.
			PriceListView = _appDeviceService.IsSplitScreenMode
				? _userService.ApplicationSettings.TabletModePriceListView
				: _userService.ApplicationSettings.PhoneModePriceListView;

			// The category list keeps the user's layout; only the product list switches to List
			// during a Windows text search.
			CategoryListView = PriceListView;

			if (_appDeviceService.Platform == Platform.Windows && _userService.ApplicationSettings.ToggleTextSearchOn
			    && SearchQuery != null && SearchQuery.Any ()) {
				PriceListView = PriceListView.List;
			}

			OnPropertyChanged (nameof (ThumbnailItemsCount));
		}

		private void ApplyCategory ()
		{
			var selectedCategoryId = Tab.ProductsGroupBy.CurrentCriterion;
			// All-categories, or root while the grouping has criteria, hides the title and the up
			// button. Any other criterion shows the up button, and shows the title when the
			// criterion is found.
			if (selectedCategoryId == Category.AllCategoriesId ||
			   (selectedCategoryId == Category.RootCategoryId && Tab.ProductsGroupBy.AllCriteria.Count != 0)) {
				CategoryTitleVisible = false;
				CategoryUpButtonVisible = false;
			} else {
				CategoryUpButtonVisible = true;
				var category = Tab.ProductsGroupBy.AllCriteria.FirstOrDefault (t => t.Id == selectedCategoryId);
				if (category == null) {
					CategoryTitleVisible = false;
				} else {
					CategoryName = category.Title;
					CategoryTitleVisible = true;
				}
			}
			ApplyExplanatory ();

		}

		private void ApplyCategoryTitle ()
		{
			// Runs on the thread pool, so CategoryTitle is set off the calling thread. If the
			// criterion isn't found, the previous title is kept.
			Task.Run (() => {
				var category = Tab.ProductsGroupBy.AllCriteria.FirstOrDefault (t => t.Id == Tab.ProductsGroupBy.CurrentCriterion);
				if (category == null) 
					return;

				var parentId = category?.ParentId;
				// A top-level category shows its own title; a nested one shows its full path from
				// GetAllParentCategories.
				var categoryTitle = parentId == Guid.Empty ? category.Title : GetAllParentCategories (category.Id);
				CategoryTitle = categoryTitle ?? "";
			});
		}

		/// <summary>
		/// Builds the path by recursing on parents in _priceList.Categories until it reaches one
		/// whose ParentId is Guid.Empty. For example Drinks, then Hot, then Tea gives "Drinks \ Hot
		/// \ Tea". An unknown id gives null.
		/// </summary>
		private string GetAllParentCategories (Guid categoryId)
		{

			var category = _priceList.Categories.FirstOrDefault (t => t.Id == categoryId);
			var parentId = category?.ParentId;
			if (category != null && parentId != Guid.Empty) {
				return GetAllParentCategories (
					_priceList.Categories.FirstOrDefault (t => t.Id == categoryId)?.ParentId ?? System.Guid.Empty) + " \\ "
					+ category?.Title;
			}

			return category?.Title;
		}

		protected virtual void ApplyExplanatory ()
		{
			// Updates only when the current folder has elements or the tab has no products;
			// otherwise the previous message stays.
			if (Tab.ProductsGroupBy.CurrentFolderElements.Any () || Tab.ProductsFilteredByTab.Count == 0) {
				// If the search finds nothing while the tab has products, it shows "search in
				// process" during a user sync and "nothing found" otherwise. In every other case
				// the message is cleared.
				Explanatory = Tab.ProductsFilteredBySearch.Count == 0 && Tab.ProductsFilteredByTab.Count != 0
					? FullSynchronizationByUserService.FullSynchronizationByUserInProgress
						? new ExplanatoryInfo (CommonResources.explanatory_search_in_process, "", "")
						: new ExplanatoryInfo (
							CommonResources.explanatory_nothing_found_title, "", "",
							explanatoryMessageType: ExplanatoryMessageType.NothingFound)
					: null;
			}
		}

		private void UpdateLastSyncTimeString ()
		{
			// Empty when no synchronization time has been stored; otherwise the subtitle, then the
			// local date, then the short time.
			var lastSyncTimeString = string.Empty;
			var lastSynchronizationTime = _synchronizationTimeRepository.GetLastSynchronizationTime ();
			if (lastSynchronizationTime.HasValue) {
				var newTime = _timeConverter.ToLocalTime ((DateTime)lastSynchronizationTime);
				lastSyncTimeString = CommonResources.common_price_list_subtitle + " " + ValuesConverter.ConvertDateToString (newTime) + ", " + newTime.ToShortTimeString ();
			}
			LastSyncTimeString = lastSyncTimeString;
		}

		private void PriceProductListFilteredBySearchOnFiltered (object sender, EventArgs eventArgs)
		{
			ApplyExplanatory ();
			// Applies the same Windows text-search override as ApplyProductsViewMode and
			// ApplyPriceListView, but doesn't touch CategoryListView or raise ThumbnailItemsCount.
			if (_appDeviceService.Platform == Platform.Windows && _userService.ApplicationSettings.ToggleTextSearchOn
			    && SearchQuery != null && SearchQuery.Any ()) {
				ProductsViewMode = ProductsViewMode.WithoutImages;
				PriceListView = PriceListView.List;
				return;
			}
			PriceListView = _appDeviceService.IsSplitScreenMode
				? _userService.ApplicationSettings.TabletModePriceListView
				: _userService.ApplicationSettings.PhoneModePriceListView;
			ProductsViewMode = _userService.ApplicationSettings.ProductsViewMode;
		}

		private void OnFullSyncByUserFinished (object sender, ResultEventArgs operationStatusArgs)
		{
			ApplyExplanatory ();
			OnPropertyChanged (nameof (Refreshing));
		}

		private void OnFullSyncByUserStarted (object sender, EventArgs eventArgs)
		{
			ApplyExplanatory ();
			OnPropertyChanged (nameof (Refreshing));
		}

		private void PriceListOnSynchronizeFinished (object sender, ResultEventArgs operationStatusArgs)
		{
			ApplyExplanatory ();
			// A finished synchronization changes both the stored sync time and possibly the list
			// contents.
			UpdateLastSyncTimeString ();
		}

		public bool SwipeToReshreshGestureEnabled => false;

		public int ThumbnailItemsCount {
			get {
				// An explicit setting is returned as its numeric value. Auto on Windows also
				// returns its own numeric value; on other platforms it is chosen from the device.
				if (_userService.ApplicationSettings.ThumbnailItemsCount == Database.ApplicationDatabase.Entities.ThumbnailItemsCount.Auto) {
					if (_appDeviceService.Platform is Platform.Windows) {
						return (int) _userService.ApplicationSettings.ThumbnailItemsCount;
					} else {
						// In split-screen landscape, a big tablet gets 7 and other devices 5,
						// except with Medium area width, where they get 5 and 4.
						if (_appDeviceService.IsSplitScreenMode && _appDeviceService.IsLandscapeOrientation) {
							if (_userService.ApplicationSettings.PriceListAreaWidth !=
							    PriceListAreaWidth.Medium) {
								return _appDeviceService.DeviceSize == DeviceSize.BigTablet ? 7 : 5;
							} else {
								return _appDeviceService.DeviceSize == DeviceSize.BigTablet ? 5 : 4;
							}
						} else {
							// Otherwise portrait big tablets get 3, portrait small tablets get 4,
							// and everything else gets 3.
							if (_appDeviceService.DeviceSize == DeviceSize.BigTablet && !_appDeviceService.IsLandscapeOrientation) {
								return 3;
							} else if ((_appDeviceService.DeviceSize == DeviceSize.SmallTablet || _appDeviceService.DeviceSize == DeviceSize.PhoneSmallTablet) && !_appDeviceService.IsLandscapeOrientation) {
								return 4;
							} else {
								return 3;
							}
						}
					}
				} else {
					return (int)_userService.ApplicationSettings.ThumbnailItemsCount;
				}
			}
		}
		public bool Inactive {
			get => _inactive;
			private set => Set(ref _inactive, value);
		}

		public PriceListView PriceListView {
			get => _priceListView;
			private set => Set(ref _priceListView, value);
		}

		public PriceListView CategoryListView {
			get => _categoryListView;
			private set => Set (ref _categoryListView, value);
		}

		public ProductsViewMode ProductsViewMode {
			get => _productsViewMode;
			private set => Set(ref _productsViewMode, value);
		}

		public string CategoryTitle {
			get => _categoryTitle;
			private set => Set(ref _categoryTitle, value);
		}

		public bool SelectionModeEnabled {
			// Stored in the hidden-element service, so every holder of that service instance sees
			// the same flag. A notification is raised only on a real change.
			get => _priceElementHiddenService.SelectionModeEnabled;
			private set {
				if (_priceElementHiddenService.SelectionModeEnabled == value) {
					return;
				}
				_priceElementHiddenService.SelectionModeEnabled = value;
				OnPropertyChanged (nameof (SelectionModeEnabled));
			}
		}

		public bool CategoriesOrderModeEnabled {
			get => _categoriesOrderModeEnabled;
			private set => Set (ref _categoriesOrderModeEnabled, value);
		}

		public string CategoryName {
			get => _categoryName;
			private set => Set (ref _categoryName, value);
		}

		public bool CategoryTitleVisible {
			get => _categoryTitleVisible;
			private set => Set (ref _categoryTitleVisible, value);
		}

		public List<Guid> SelectedPriceElements {
			get => _selectedPriceElements;
			set => Set (ref _selectedPriceElements, value);
		}

		public string PrimaryColor {
			get => _themeService.SelectedTheme.PrimaryColor;
		}

		public IListData<IFolderElement> PriceListElements {
			get => _listDataWrapper;
		}
		public IListData<IFolder> Categories => Tab.ProductsGroupBy.Folders;

		public bool CategoryUpButtonVisible {
			get => _categoryUpButtonVisible;
			set => Set(ref _categoryUpButtonVisible, value);
		}

		/// <summary>
		/// Reads and writes the tab's query. An equal value per SmartEquals is ignored; any other
		/// value reapplies the category state.
		/// </summary>
		public string SearchQuery {
			get => Tab.SearchQuery;
			set {
				if (Tab.SearchQuery.SmartEquals (value)) {
					return;
				}
				Tab.SearchQuery = value;
				ApplyCategory ();
			}
		}

		/// <summary>
		/// Mirrors the sync service, refreshed by the started and finished handlers.
		/// </summary>
		public bool Refreshing => FullSynchronizationByUserService.FullSynchronizationByUserInProgress;

		public Maybe<ExplanatoryInfo> Explanatory {
			get => _explanatory;
			protected set => Set(ref _explanatory, value);
		}

		public string LastSyncTimeString {
			get => _lastSyncTimeString;
			private set => Set (ref _lastSyncTimeString, value);
		}

		public Maybe<string> HelpText {
			get => _helpText;
			protected set => Set(ref _helpText, value);
		}

		public void ItemWindowClosedCommand ()
		{
			Inactive = false;
		}

		private void OnShowItemRequested(ShowItemRequestedArgs e)
		{
			// Only one item dialog is requested at a time; further requests are dropped until
			// ItemWindowClosedCommand clears Inactive.
			if (Inactive) {
				return;
			}
			Inactive = true;
			ShowItemRequested.OnNext(e);
		}
	}
}
