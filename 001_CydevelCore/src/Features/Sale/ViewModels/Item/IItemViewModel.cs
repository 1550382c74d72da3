/*
 * Declares what a view binds to for one sale item: an editable amount and discount with their
 * validators, read-only display and visibility flags, ViewRequest members the view subscribes to
 * for dialogs, toasts, focus and closing, and command methods the view calls back. Extending
 * INotifyPropertyChanged lets an implementation tell bound views when flags such as the Blocked
 * and Visible properties change. Dialog outcomes return through result methods such as
 * CustomPriceDialogResulted and ConfirmDialogResult. Scanned marking codes return through
 * MarkingCodeScannedCommand and ComponentMarkingCodeScannedCommand.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Item.ViewModels.Sale.Features;
using System.ComponentModel;
using Cydevel.Core.Api.Cydevel.Data;

namespace Cydevel.Core.Features.Sale.ViewModels.Item
{
    public interface IItemViewModel : INotifyPropertyChanged
    {
        //Properties

        bool IsFavoriteProduct { get; set; }

        // Amount
        bool AmountValidate(decimal amount);

        // Commands

        void CompositeButtonClickedCommand();

        /// <summary>
        /// Amount is settable and is paired with AmountValidate above. AmountValidate takes a
        /// candidate decimal and returns a bool, so a value can be checked before it is assigned.
        /// </summary>
        decimal Amount { get; set; }

        /// <summary>
        /// Discount follows the same pattern as Amount: DiscountValidate takes a candidate decimal
        /// and returns a bool.
        /// </summary>
        bool DiscountValidate(decimal discount);
        decimal Discount { get; set; }
        ViewRequest ScannerRequested { get; }
        decimal? UnitPrice { get; }
        decimal? InitialUnitPrice { get; }
        bool InitialUnitPriceVisible { get; }
        bool CompositeMarkerVisible { get; }
        bool InfoButtonVisible { get; }
        bool ScaleIconVisible { get; }
        DiscountType DiscountType { get; set; }
        string ProductTitle { get; }
        string ProductPictureUrl { get; }
        decimal TotalPrice { get; }
        string PriceDetail { get; }
        string LeftButtonTitle { get; }
        string RightButtonTitle { get; }
        string ProductArticle { get; }
        string NoInStoreMessage { get; }
        bool Inactive { get; }
        bool CustomPriceButtonVisible { get; }
        bool NoProductMessageVisible { get; }
        bool NoPriceMessageVisible { get; }
        bool WarningLayoutVisible { get; }
        bool SoftKeyboardOn { get; }
        bool NoProductAmountVisible { get; }
        bool MinusButtonBlocked { get; }
        bool AmountBlocked { get; }
        bool PlusButtonBlocked { get; }
        bool RightButtonBlocked { get; }
        bool DiscountBlocked { get; }
        string AmountTabTitle { get; }
        string DiscountTabTitle { get; }
        /// <summary>
        /// Generic ViewRequest members carry a payload of their type argument to the view.
        /// Non-generic ones, such as WindowCloseRequested, carry none.
        /// </summary>
        ViewRequest<OpenItemAmountOnTradePointRequestedArgs> OpenItemAmountOnTradePointRequested { get; }
        ViewRequest<CustomPriceDialogRequestedArgs> CustomPriceDialogRequested { get; }
        ViewRequest WindowCloseRequested { get; }
        ViewRequest<ToastRequestedArgs> ToastRequested { get; }
        ViewRequest<List<SaleItemComponent>> CompositeItemsScreenRequest { get; }
        ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; }
        string ProductBarcode { get; }
        ViewRequest AmountFocusRequested { get; }

        //Methods
        void CreateCommand(decimal? amount = default);
        /// <summary>
        /// StartCommand and StopCommand are declared side by side. CreateCommand above takes an
        /// optional amount that defaults to null.
        /// </summary>
        void StartCommand();
        void StopCommand();
        void DecrementAmountCommand();
        void IncrementAmountCommand();
        /// <summary>
        /// LeftButtonClickedCommand and RightButtonClickedCommand return Task and should be
        /// awaited. The other commands here are synchronous void methods.
        /// </summary>
        Task LeftButtonClickedCommand();
        void CloseCommand();
        Task RightButtonClickedCommand();
        void ItemsAmountButtonClickedCommand();
        void CustomPriceButtonClickedCommand();
        /// <summary>
        /// Receives the price entered in the dialog raised through CustomPriceDialogRequested as a
        /// string, not yet a decimal.
        /// </summary>
        void CustomPriceDialogResulted(string newPrice);
        void AmountChangedByUserCommand();
        /// <summary>
        /// Receives the tag and the chosen button from a dialog raised through
        /// ConfirmDialogRequest. The tag lets one handler tell several confirm dialogs apart.
        /// </summary>
        void ConfirmDialogResult(string tag, ConfirmDialogButton button);
        void SetCompositeComponents(List<SaleItemComponent> components);
        string NoProductAmountText { get; }
        /// <summary>
        /// Returns a plain decimal rather than a nullable one, so an empty amount field still maps
        /// to a concrete number.
        /// </summary>
        decimal GetValueForEmptyAmountField();
        bool ProductBarcodeVisible { get; }
        ViewRequest<string> ShowMarkedCodeScanningDialogRequest { get; }
        ViewRequest<ComponentMarkingCodesRequest> ShowComponentMarkedCodeScanningDialogRequest { get; }
        /// <summary>
        /// Takes one code for the item itself. ComponentMarkingCodeScannedCommand instead takes a
        /// list of codes plus a product title, matching
        /// ShowComponentMarkedCodeScanningDialogRequest.
        /// </summary>
        void MarkingCodeScannedCommand(string code);
        void ComponentMarkingCodeScannedCommand(List<string> codes, string productTitle);
        string CurrencySymbol { get; }

        /// <summary>
        /// Фильтр для поля ввода количества товаров.
        /// </summary>
        /// <returns>Отфильтрованное содержимое.</returns>
        FilterFieldData AmountFilter(FilterFieldData filterFieldData);
    }
}
