/*
 * Declares the contract for the service that holds the current user and that user's working
 * context. Callers read the user, the outlets exposed as departments, the current department and
 * its price lists, and three settings objects (application, partner and user). Dozens of setter
 * methods change single preferences, each through its own method rather than by writing the
 * settings objects. Change notifications come in two forms: standard C# events carrying an
 * AccountContext or UserChangedArgs, and Event-typed properties from the Mvvm helpers for
 * view-related preferences. Loading is asynchronous and reports its outcome through a Result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fiscal;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase.Entities;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Database.TenantDatabase.Entities;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;

namespace Cydevel.Core.Features.User
{
    public interface IUserService
    {
        Api.Cydevel.Data.User User { get; }
        IReadOnlyList<Outlet> Departments { get; }
        /// <summary>
        /// The current department is exposed as an Outlet, but it is selected with
        /// SetCurrentDepartment, which takes a server Guid.
        /// </summary>
        Outlet CurrentDepartment { get; }
        ApplicationSettings ApplicationSettings { get; }
        PartnerSettings PartnerSettings { get; }
        UserSettings UserSettings { get; }

        /// <summary>
        /// Returns a Result rather than throwing, so callers check it for failure; the flag tells
        /// the implementation whether the call comes from the login flow.
        /// </summary>
        Task<Result> LoadUser(Guid userServerId, bool calledFromLogin);

        Task SetWhatsNew(bool whatsNewFlag);

        void SetCheckViewType(CheckViewType type);

        void SetShowSellerInfoOn(bool on);

        void SetPhoneTabletModeOn(bool on);

        void SetScannerAlertOn(bool scannerAlertOn);

        void SetLastPriceWindowTabNumber(int lastPriceWindowTabNumber);

        /// <summary>
        /// Takes the department's server id, not an Outlet instance; subscribers learn of the
        /// switch through CurrentDepartmentChanged.
        /// </summary>
        void SetCurrentDepartment(Guid departmentServerId);

        void SetSigmaWasChecked(bool wasChecked);

        void SetPriceListAreaWidth(PriceListAreaWidth priceListAreaWidth);

        event EventHandler<UserChangedArgs> UserChanged;

        event EventHandler<AccountContext> DepartmentsChanged;

        event EventHandler<AccountContext> CurrentDepartmentChanged;
        /// <summary>
        /// Nullable, so callers must handle the case where no price list Guid is set for the
        /// current department.
        /// </summary>
        Guid? CurrentDepartmentPriceList { get; }
        /// <summary>
        /// These notifications are Event-typed properties rather than C# events, so subscribers
        /// attach through that helper type's API, not with +=.
        /// </summary>
        Event PhoneModePriceListViewChanged { get; }
        Event TabletModePriceListViewChanged { get; }
        Event KeepScreenOnChanged { get; }
        Event ThumbnailItemsCountChanged { get; }
        /// <summary>
        /// Display names only; AllAdditionalPaymentTypes below pairs each AdditionalPaymentType
        /// with its display string.
        /// </summary>
        string[] AdditionalPaymentTypesNames { get; }
        Dictionary<AdditionalPaymentType, string> AllAdditionalPaymentTypes { get; }
        IReadOnlyList<OutletPricesList> PricesLists { get; }
        Event ProductsViewModeChanged { get; }
        void SetTabletMode(TabletMode tabletMode);
        void SetPhoneModePriceListView(PriceListView phoneModePriceListView);
        void SetTabletModePriceListView(PriceListView tabletModePriceListView);
        /// <summary>
        /// The category-id setters for price list tabs and stocktake return Task, unlike most
        /// setters here, so callers should await them before relying on the new value.
        /// </summary>
        Task SetPriceListAllTabCategoryId(Guid categoryId);
        Task SetPriceListFavoritesTabCategoryId(Guid categoryId);
        Task SetPriceListStoreTabCategoryId(Guid categoryId);
        void SetItemAddedAlertOn(bool on);
        void SetFastPhoneItemAddingOn(bool on);
        void SetIsFirstStartOn(bool on);
        void SetStartOnStartupOn(bool on);
        void SetOfferReferalOn(bool offerReferalEnabled);
        void SetSberbankPaymentOn(bool sberbankPaymentOn);
        void SetUcsPaymentOn(bool ucsPaymentOn);
        Task SetStocktakeCategoryId(Guid categoryId);
        void SetKeepScreenOn(bool keepScreenOn);
        void SetFfdVersion(global::Fiscal.FfdVersion ffdVersion);
        void SetCurrentTheme(AppThemeEnum appTheme);
        /// <summary>
        /// Takes the application-database Account entity, not the API User type of the User
        /// property, and is asynchronous.
        /// </summary>
        Task SetUser(Database.ApplicationDatabase.Entities.Account account);
        void SetScaleOn(bool scaleEnabled);
        void SetSoftKeyboardOn(bool on);
        void SetLeftHandedMode(bool on);
        void SetShowHiddenPriceElementsOn(bool on);
        void SetToggleTextSearchOn(bool on);
        void SetProductsViewMode(ProductsViewMode productsViewMode);
        void SetAdditionalPaymentTypes(AdditionalPaymentType[] types);
        void SetStartWithFullscreenOn(bool value);
        void SetExternalPaymentNoticeOn(bool value);
        void SetPrintBarcodesOnCheck(bool on);
        void SetDiscountInsideProductPrice(bool on);
        void SetCheckCommentEnabled(bool on);
        void SetCurrentDepartmentPriceList(Guid selectedPriceListId);
        /// <summary>
        /// Raised with an AccountContext, like the department events above; it is paired with
        /// SetCurrentDepartmentPriceList.
        /// </summary>
        event EventHandler<AccountContext> CurrentDepartmentPricesListChanged;
        event EventHandler<AccountContext> PartnerDepartmentsChanged;
        void SetPriceListSortMode(PriceListSortMode mode);
        /// <summary>
        /// The only boolean query in the contract; it reports a printing mode rather than setting
        /// one.
        /// </summary>
        bool IsPrintingByRequest();
    }
}
