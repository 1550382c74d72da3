/*
 * Declares the view model for the hub that hosts the price-list tabs. The view reads its state
 * properties and listens through INotifyPropertyChanged. It watches the ViewRequest members for
 * dialogs, toasts, scanners and selection screens. It sends the user's answers back through the
 * matching Click, Command and Result methods, whose parameter types mirror what each request
 * carried. SaveData and RestoreData pass the view model's state as a string.
 */
using Cydevel.Core.Features.Login;
using System;
using System.ComponentModel;
using Cydevel.Core.Api.Cydevel.Data;
using Component = Cydevel.Core.Api.Cydevel.Data.Component;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.PriceList.ViewModels.Common;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;

namespace Cydevel.Core.Features.PriceList.ViewModels
{
    public interface IPriceListTabHubViewModel : INotifyPropertyChanged, IViewModel
    {
        bool ActionBarMenuVisible { get; }
        bool BarcodeScannerEnabled { get; set; }
        bool BarcodeScannerToggleVisible { get; }
        bool Inactive { get; set; }
        int LastPriceWindowTabNumber { get; set; }
        Maybe<ExplanatoryInfo> Explanatory { get; }
        Maybe<InfoViewData> InfoView { get; }
        Maybe<ProgressBarInfo> ProgressBar { get; }
        string PrimaryColor { get; }
        string PrimaryColorDark { get; }
        (bool inProgress, int progress, int total, string percentageString) SyncProgress { get; }
        bool ScannerButtonVisible { get; }
        string WindowSubTitle { get; }
        string WindowTitle { get; }
        ViewRequest ClearSearchRequest { get; }
        ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequested { get; }
        ViewRequest<SaleOpenningRequestedArgs> SaleOpeningRequested { get; }
        ViewRequest<AccountContext> ScannerRequested { get; }
        ViewRequest<RepeatActionDialogRequestedArgs> RepeatActionDialogRequested { get; }
        ViewRequest<ToastRequestedArgs> ToastRequested { get; }
        ViewRequest<SingleChoiseRequestedArgs> SingleChoiseRequested { get; }
        ViewRequest<ShowItemRequestedArgs> ShowItemRequested { get; }
        /// <summary>
        /// Carries unit titles, a Product and BarcodeArgs. SelectUnitRequestResult and
        /// UnitIndexSelectedCommand take that Product and BarcodeArgs back, together with a chosen
        /// ProductUnit or an index.
        /// </summary>
        ViewRequest<Tuple<string[], Product, BarcodeArgs>> SelectUnitRequest { get; }
        /// <summary>
        /// Sends Components and a Guid out. CompositeCreationClosedCommand receives a List of
        /// SaleItemComponent and the Product back.
        /// </summary>
        ViewRequest<Tuple<Component[], Guid>> ShowCompositeCreationRequested { get; }
        /// <summary>
        /// The bool reaches the view. OnSelectionModeClick, CancelSelectionCommand and the hide and
        /// unhide commands are the inbound calls for this mode.
        /// </summary>
        ViewRequest<bool> SelectionModeEnabledRequest { get; }
        ViewRequest HideSelectedElementsRequest { get; }
        ViewRequest ShowSelectedElementsRequest { get; }
        ViewRequest<bool> CategoriesOrderModeEnabledRequest { get; }
        /// <summary>
        /// Pairs a Product array with BarcodeArgs. ProductByBarcodeSelectedCommand takes one
        /// Product back with BarcodeArgs.
        /// </summary>
        ViewRequest<(Product[] priceListItems, BarcodeArgs barcodeArgs)> ProductsByBarcodeSelectionRequest { get; }
        /// <summary>
        /// The serialized sale item sent with the title is what MarkingCodeScannedCommand takes as
        /// its first argument, next to the scanned code.
        /// </summary>
        ViewRequest<(string title, string serializedSaleItem)> ScanMarkingCodeRequest { get; }
        string[] TabNames { get; }
        void OnSaleBarClick();
        void OnScannerClick();
        void OnConfirmDialogResult(string tag, ConfirmDialogButton confirmDialogButton);
        void OnSortClick();
        void OnPrintClick();
        void SaleDialogClose();
        void OnSingleChoiseResult(string tag, int which);
        void ScreenOrientationChangedCommand();
        void RefreshCommand();
        /// <summary>
        /// BarcodeArgs defaults to null, so a caller without barcode context can omit it.
        /// UnitIndexSelectedCommand has the same default.
        /// </summary>
        void SelectUnitRequestResult(ProductUnit selectedUnit, Product priceListItem, BarcodeArgs barcodeArgs = null);
        void CompositeCreationClosedCommand(System.Collections.Generic.List<SaleItemComponent> components, Product product);
        void HideSelectedElementsCommand();
        void UnHideSelectedElementsCommand();
        void CancelSelectionCommand();
        void OnSelectionModeClick();
        void OnCategoriesOrderModeClick();
        void CancelCategoriesOrderModeCommand();
        string SaveData();
        void RestoreData(string data);
        void UnitIndexSelectedCommand(int index, Product priceListItem, BarcodeArgs barcodeArgs = null);
        void ProductByBarcodeSelectedCommand(Product priceListItem, BarcodeArgs barcodeScannedArgs);
        void MarkingCodeScannedCommand(string serializedSaleItem, string markingCode);
    }
}
