/*
 * Declares the view model for a single price-list tab. It exposes a search query and a category
 * tree, navigated by id and by the up and root commands. It also exposes the product elements, all
 * as IListData for the view to render. Item clicks are reported by Guid. Unit choice, composite
 * creation and marking-code scans go out as ViewRequests and come back through their matching
 * commands. Selection mode and category-order mode are switched by bool commands and read back
 * through SelectionModeEnabled and CategoriesOrderModeEnabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cydevel.Core.Api.Cydevel.Data;
using Component = Cydevel.Core.Api.Cydevel.Data.Component;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.DataList;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
    public interface IPriceListTabViewModel : IViewModel, INotifyPropertyChanged
    {
        Maybe<ExplanatoryInfo> Explanatory { get; }
        string PrimaryColor { get; }

        Maybe<string> HelpText { get; }

        string LastSyncTimeString { get; }
        bool Refreshing { get; }

        string SearchQuery { get; set; }

        // Title для обозначения текущей отображаемой категории
        string CategoryTitle { get; }

        bool CategoryTitleVisible { get; }

        IListData<IFolder> Categories { get; }

        IListData<IFolderElement> PriceListElements { get; }

        // Кнопка для перехода в родительскую категорию
        bool CategoryUpButtonVisible { get; set; }
        
        PriceListView PriceListView { get; }
        PriceListView CategoryListView { get; }

        bool SwipeToReshreshGestureEnabled { get; }
        void SwipeToRefresh();
        void ProductItemClickCommand(Guid id);
        void ProductItemLongClickCommand(Guid id);
        ViewRequest<ShowItemRequestedArgs> ShowItemRequested { get; }
        ViewRequest<ToastRequestedArgs> ToastRequested { get; }
        /// <summary>
        /// The tuple holds unit titles, a bool and a Product. SelectUnitRequestResult takes an
        /// index into those titles and returns the bool and Product in the same order.
        /// </summary>
        ViewRequest<Tuple<string[], bool, Product>> SelectUnitRequest { get; }
        ViewRequest<(Component[] components, Guid serverProductId)> ShowCompositeCreationRequested { get; }
        ViewRequest ScrollToTopRequest { get; }
        void CategorySelectedCommand(Guid id);
        void CategoryUpCommand();
        void CategoryRootCommand(bool needReload);
        void GcReferencesCountCommand();
        void ScreenOrientationChangedCommand();
        /// <summary>
        /// selectedUnitIndex refers to a position in the string array sent by SelectUnitRequest.
        /// </summary>
        void SelectUnitRequestResult(int selectedUnitIndex, bool forceShowItemDialog, Product priceListItem);
        void CompositeCreationClosedCommand(List<SaleItemComponent> components, Product product);
        bool OnBackPressCommand();
        int ThumbnailItemsCount { get; }
        bool SelectionModeEnabled { get; }
        ViewRequest<int> UpdateItemInPositionRequested { get; }
        /// <summary>
        /// Settable list of element ids. SetSelectedItemsHiddenCommand takes a single bool rather
        /// than ids.
        /// </summary>
        List<Guid> SelectedPriceElements { get; set; }
        bool CategoriesOrderModeEnabled { get; }
        ProductsViewMode ProductsViewMode { get; }
        bool Inactive { get; }
        /// <summary>
        /// The serialized sale item sent here is the first argument of MarkingCodeScannedCommand,
        /// passed together with the scanned code.
        /// </summary>
        ViewRequest<(string title, string serializedSaleItem)> ScanMarkingCodeRequest { get; }
        ViewRequest ReloadRecyclerViewRequest { get; }
        void SelectionModeEnabledCommand(bool enabled);
        void SetSelectedItemsHiddenCommand(bool hidden);
        string SaveData();
        void RestoreData(string data);
        void CategoriesOrderModeEnabledCommand(bool enabled);
        void UpCategoryCommand(Guid id);
        void DownCategoryCommand(Guid id);
        void ItemWindowClosedCommand();
        void MarkingCodeScannedCommand(string saleItemSerialized, string markingCode);
    }
}
