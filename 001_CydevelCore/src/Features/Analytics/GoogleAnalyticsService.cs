/*
 * Turns application events such as sales, refunds, stocktakes, settings changes, sign-in and guide
 * display into calls on an injected analytics implementation service. Each report except the
 * demo-mode one carries a login label: most events resolve it from the current tenant and account
 * at the moment of the call, while the guide timing uses the label captured when timing began.
 * Simple events go through SendReportToAnalytics with only a category and an event name; sale,
 * item and stocktake events also pass a dictionary of custom dimensions. BeginTimedGuideShowed and
 * EndTimedGuideShowed share a stopwatch and a stored login, so they must be called in that order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Helpers;
using Newtonsoft.Json;

namespace Cydevel.Core.Features.Analytics
{
    public sealed class GoogleAnalyticsService : IAnalyticsService
    {
        private readonly ITenantService _tenantService;
        private readonly IGoogleAnalyticsImplService _googleAnalyticsImplService;
        /// <summary>
        /// Login captured by BeginTimedGuideShowed, so the timing is reported under the user signed
        /// in when the guide appeared, even if that changes before it closes.
        /// </summary>
        private string _timedGuideShowedLogin;
        /// <summary>
        /// One stopwatch per service instance, shared by the Begin and End guide calls, so
        /// overlapping guides would share the same measurement.
        /// </summary>
        private readonly Stopwatch _timedGuideShowedWatch = new Stopwatch();

        public GoogleAnalyticsService(ITenantService tenantService,
                                      IGoogleAnalyticsImplService googleAnalyticsImplService)
        {
            _tenantService = tenantService ?? throw new ArgumentNullException(nameof(tenantService));
            _googleAnalyticsImplService = googleAnalyticsImplService ?? throw new ArgumentNullException(nameof(googleAnalyticsImplService));
        }

        /// <summary>
        /// Builds the label tenant-login from the signed-in account; for example, tenant "t1" and
        /// login "u7" give "t1-u7". With no tenant context, or a tenant with no account context, it
        /// returns the fixed placeholder, so events before sign-in are grouped together.
        /// </summary>
        private string GetCurrentLogin()
        {
            Maybe<TenantContext> tenantContext = _tenantService.GetCurrentTenantContext();
            if (tenantContext.HasNoValue)
            {
                return "Event_Before_Login";
            }

            // The account service comes from the current tenant's resolver, so the account is
            // looked up within that tenant.
            Maybe<AccountContext> accountContext = tenantContext.Value.Resolver.Resolve<IAccountService>().GetCurrentAccountContext();
            return accountContext.HasNoValue ? "Event_Before_Login" : accountContext.Value.Account.AccountId.Tenant + "-" + accountContext.Value.Account.AccountId.Login;
        }

        public void Error(Exception exception, bool fatal)
        {
            var login = GetCurrentLogin();

            // The exception's ToString, with its type, message and stack trace, follows the login,
            // giving descriptions like "t1-u7-System.InvalidOperationException: ...".
            _googleAnalyticsImplService.LogException($"{login}-{exception}", fatal);
        }

        public void BaseCleared()
        {
            SendReportToAnalytics("Settings", "Base Cleared");
        }

        public void IncorrectSale(string sale)
        {
            SendReportToAnalytics("Sale", "Incorrect Sale Registered: " + sale);
        }

        public void ScanningPriceListItemBarcode(bool foundedInPriceList)
        {
            string eventName = foundedInPriceList ? "Item found in Price List" : "Item not Found in Price List";

            SendReportToAnalytics("Barcode Scanner", eventName);
        }

        public void SynchronizationCompleted()
        {
            SendReportToAnalytics("Synchronization", "Completed");
        }

        public void RefundCompleted(Guid saleId, StatisticItem saleItem)
        {
            var login = GetCurrentLogin();

            // ItemId here is the statistic item's ProductId, whereas ItemAdded and
            // RegisterItemEdited send the sale item's own Id.
            _googleAnalyticsImplService.LogEvent("Refund", "Completed", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.SaleId] = saleId.ToString(),
                                            [GoogleAnalyticsDimension.ItemId] = saleItem.ProductId.ToString()
                                        });
        }

        public void SalesReportShowed(bool mySales, string salesParam)
        {
            // With mySales true, the name becomes "My Sales Report Showed: " followed by
            // salesParam.
            string eventName = "Sales Report Showed: ";
            if (mySales)
            {
                eventName = "My " + eventName;
            }

            SendReportToAnalytics("Sales Report", eventName + salesParam);
        }

        public void Gift()
        {
            SendReportToAnalytics("Gift", "Registered");
        }

        public void ItemAdded(Guid saleId, SaleItem saleItem)
        {
            // The discount type stays empty unless the discount's magnitude exceeds 0.00001, so
            // zero or rounding-size discounts report no type. For example, Discount -5 with
            // Percent gives "Percentage", and 2.5 with any other type gives "Absolute Value".
            string discountType = "";
            if (Math.Abs(saleItem.Discount) > 0.00001M)
            {
                discountType = saleItem.DiscountType == DiscountType.Percent ? "Percentage" : "Absolute Value";
            }

            var login = GetCurrentLogin();

            _googleAnalyticsImplService.LogEvent("Sale", "Item Added", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.SaleId] = saleId.ToString(),
                                            [GoogleAnalyticsDimension.ItemDiscountType] = discountType,
                                            [GoogleAnalyticsDimension.ItemId] = saleItem.Id.ToString()
                                        });
        }

        public void RegisterItemEdited(Guid saleId, SaleItem saleItem)
        {
            // Uses the same discount classification as ItemAdded; keep the two in step so the
            // ItemDiscountType dimension means the same for both events.
            string discountType = "";
            if (Math.Abs(saleItem.Discount) > 0.00001M)
            {
                discountType = saleItem.DiscountType == DiscountType.Percent ? "Percentage" : "Absolute Value";
            }

            var login = GetCurrentLogin();

            _googleAnalyticsImplService.LogEvent("Sale", "Item Edited", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.SaleId] = saleId.ToString(),
                                            [GoogleAnalyticsDimension.ItemDiscountType] = discountType,
                                            [GoogleAnalyticsDimension.ItemId] = saleItem.Id.ToString()
                                        });
        }

        public void RegisterItemRemovedFromReport(Guid saleId, Guid saleItemId)
        {
            var login = GetCurrentLogin();

            // Removal sends only the sale and item ids, with no discount dimension.
            _googleAnalyticsImplService.LogEvent("Sale", "Item Removed", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.SaleId] = saleId.ToString(),
                                            [GoogleAnalyticsDimension.ItemId] = saleItemId.ToString()
                                        });
        }

        public void BeginTimedGuideShowed()
        {
            _timedGuideShowedLogin = GetCurrentLogin();
            // Restart zeroes and starts the stopwatch in one step, so time from an earlier guide
            // is not carried over.
            _timedGuideShowedWatch.Restart();
        }

        public void EndTimedGuideShowed()
        {
            // Without a prior Begin, the stopwatch reads 0 ms and the stored login is still null.
            _timedGuideShowedWatch.Stop();
            _googleAnalyticsImplService.LogTiming("Guide Showed", _timedGuideShowedWatch.ElapsedMilliseconds, _timedGuideShowedLogin);
        }

        public void StocktakeStarted(Guid stocktakeServerId)
        {
            var login = GetCurrentLogin();

            // Stocktake events carry only the server-side stocktake id; the started, canceled and
            // finished events differ only in the event name.
            _googleAnalyticsImplService.LogEvent("Stocktake", "Started", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.StocktakeId] = stocktakeServerId.ToString()
                                        });
        }

        public void StocktakeCanceled(Guid stocktakeServerId)
        {
            var login = GetCurrentLogin();

            _googleAnalyticsImplService.LogEvent("Stocktake", "Canceled", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.StocktakeId] = stocktakeServerId.ToString()
                                        });
        }

        public void StocktakeFinished(Guid stocktakeServerId)
        {
            var login = GetCurrentLogin();

            _googleAnalyticsImplService.LogEvent("Stocktake", "Finished", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.StocktakeId] = stocktakeServerId.ToString()
                                        });
        }

        /// <summary>
        /// Shared path for events with no dimensions: it resolves the login at call time and leaves
        /// the parameters argument at its null default.
        /// </summary>
        private void SendReportToAnalytics(string categoryName, string eventName)
        {
            var login = GetCurrentLogin();

            _googleAnalyticsImplService.LogEvent(categoryName, eventName, login);
        }

        public void SaleRegistered(bool withBonusCard, IReadOnlySale sale)
        {
            var login = GetCurrentLogin();

            // The sale is converted to an entity and serialized to JSON as SaleBody. The sell time
            // uses the sortable "s" format, yyyy-MM-ddTHH:mm:ss, and becomes a null value when the
            // sale has no sell time.
            _googleAnalyticsImplService.LogEvent("Sale", "Sale Registered", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.SaleId] = sale.Id.ToString(),
                                            [GoogleAnalyticsDimension.SaleBody] =
                                                JsonConvert.SerializeObject(EntityConverter.ToEntity(sale, true)),
                                            [GoogleAnalyticsDimension.SaleSellTime] = sale.SellTimeUTC?.ToString("s"),
                                            [GoogleAnalyticsDimension.WithBonusCard] = withBonusCard ? "Yes" : "No"
                                        });
        }

        public void DemoModeEntered()
        {
            // Demo mode skips login resolution and always reports under the fixed user label
            // DemoUser.
            _googleAnalyticsImplService.LogEvent("DemoMode", "Entered", "DemoUser");
        }

        public void SaleRemoved(bool withBonusCard, IReadOnlySale sale)
        {
            var login = GetCurrentLogin();

            // Builds the same dimensions as SaleRegistered, so a removed sale can be matched to
            // its registration by SaleId.
            _googleAnalyticsImplService.LogEvent("Sale", "Sale Removed", login,
                                        new Dictionary<GoogleAnalyticsDimension, string>
                                        {
                                            [GoogleAnalyticsDimension.SaleId] = sale.Id.ToString(),
                                            [GoogleAnalyticsDimension.SaleBody] =
                                                JsonConvert.SerializeObject(EntityConverter.ToEntity(sale, true)),
                                            [GoogleAnalyticsDimension.SaleSellTime] = sale.SellTimeUTC?.ToString("s"),
                                            [GoogleAnalyticsDimension.WithBonusCard] = withBonusCard ? "Yes" : "No"
                                        });
        }

        public void Login()
        {
            // Login and logout both use the event name Window Closed and differ only by category.
            SendReportToAnalytics("Login", "Window Closed");
        }

        public void Logout()
        {
            SendReportToAnalytics("Logout", "Window Closed");
        }

        public void ScannerAlertSettingChanged(bool newValue)
        {
            // Reported as "Scanner Alert Changed: on" or "Scanner Alert Changed: off".
            string newValueString = newValue ? "on" : "off";
            SendReportToAnalytics("Settings", "Scanner Alert Changed: " + newValueString);
        }
    }
}
