/*
 * Drives the statistics, receipts, product, chart and refund screens of a signed-in program after
 * ringing up real sales against its server. Each test makes its sales through SaleRingUp and sets
 * the date range on StatisticsViewModel. It then resolves each screen from the same account and
 * polls that screen's properties with RefundTests.Until, because they fill in asynchronously.
 * Expected money is compared as formatted strings built with the tenant's currency symbol, so the
 * checks follow the screens' own formatting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Features.Refund;
using Cydevel.Core.Features.Statistics;
using Cydevel.Core.Features.Tenant;
using Cydevel.Core.Resources.Strings;
using Cydevel.Core.Tests.Refund;
using OxyPlot;
using OxyPlot.Series;
using Xunit;

namespace Cydevel.Core.Tests.Statistics
{
    public class StatisticsTests
    {
        /// <summary>
        /// Today's statistics of the outlet after a sale of 245 (50 by card), a refund of one
        /// yogurt (45) and a sale of two fruit baskets (298): the receipts with their totals, a
        /// receipt's details, the product and component ratings and the charts built from the
        /// server's time series.
        /// </summary>
        [Fact]
        public async Task TodaysSalesProductsReceiptAndCharts()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                // The first sale is 2 rye bread and 3 yogurt, 245 in all, 50 of it by card. The
                // second sale, 2 fruit baskets for 298, has no card part.
                var sold = await SaleRingUp.Sell(account, 50m, ("Rye bread", 2m, null), ("Yogurt strawberry", 3m, null));
                await SaleRingUp.Sell(account, 0m, ("Fruit basket", 2m, null));
                var refunds = account.Resolve<IRefundService>();
                var yogurt = sold.Items.Single(i => i.Title == "Yogurt strawberry");
                // GetRefund prices one yogurt at 45. SendRefund must succeed here, before any
                // statistics screen loads, so that every total below includes the refund.
                var refund = (await refunds.GetRefund(sold, yogurt, 1m)).Value;
                Assert.True((await refunds.SendRefund(sold, yogurt, refund)).Success);
                var currency = account.Resolve<TenantContext>().Tenant.GetCurrencySymbol();
                // Builds the expected text the way the screens format money, so Money(543m) is the
                // exact string a total shows.
                string Money(decimal value) => ValuesConverter.GetFormatPriceWithCurrency(value, currency);

                var screen = account.Resolve<StatisticsViewModel>();
                screen.InitCommand(SalesType.SalesByTradePoint);
                screen.CreateCommand(false);
                // Today's range is picked before the sales, product and chart screens below are
                // created and load their data.
                screen.RangeTypeSelectedCommand(SalesRangeType.Today);

                // The receipts screen picks its range the same way before its sales list loads.
                var checks = account.Resolve<ChecksViewModel>();
                checks.InitCommand();
                checks.CreateCommand(false);
                checks.RangeTypeSelectedCommand(SalesRangeType.Today);

                var sales = account.Resolve<SalesViewModel>();
                StatisticSale shown = null;
                sales.ShowSaleRequested.Subscribe(s => shown = s);
                sales.InitCommand(SalesType.SalesByTradePoint);
                sales.CreateCommand();
                // Waits for both receipts and the refund total. The figures then trace as sold 245
                // + 298 = 543, refunded 45, and result 543 − 45 = 498.
                await RefundTests.Until(() => sales.SalesListData.Count == 2 && sales.SalesRefundPrice != null);
                Assert.Equal(Money(543m), sales.SalesSoldPrice);
                Assert.Equal(Money(45m), sales.SalesRefundPrice);
                Assert.Equal(Money(498m), sales.SalesResultPrice);

                // This call takes local day bounds, while the time series below takes the same day
                // converted with ToUtc.
                var mine = await account.Resolve<ISalesStatisticsService>().GetMySalesByDateRange(DateTime.Now.Date, DateTime.Now.Date.AddDays(1));
                Assert.Equal(2, mine.Value.Count);
                var user = account.Resolve<Cydevel.Core.Features.User.IUserService>();
                var time = account.Resolve<ITimeConverter>();
                var mySeries = await account.Resolve<ISalesStatisticsService>().GetMyTimeSeries(time.ToUtc(DateTime.Now.Date),
                    time.ToUtc(DateTime.Now.Date.AddDays(1)), user.User.Id, user.CurrentDepartment.Id, user.User.PartnerId);
                // The buckets' sales add up to the gross 543; the 45 refund is not taken off.
                Assert.Equal(543m, mySeries.Value.Sum(b => b.Sales.Price));

                // ShowSaleCommand raises ShowSaleRequested, which fills shown, and that is the
                // sale the receipt screen is initialised with.
                sales.ShowSaleCommand(sales.SalesListData.Single(s => s.Id == sold.Id), true);
                var receipt = account.Resolve<StatisticCompletedSaleViewModel>();
                receipt.InitCommand(sales.CydevelView, shown, true);
                receipt.StartCommand();
                // The receipt covers the first sale alone: its 245 total, with the 45 yogurt
                // refund shown apart.
                Assert.Equal(Money(245m), receipt.Total);
                Assert.Equal(Money(45m), receipt.TotalRefund);
                Assert.Equal(3, receipt.Items.Count);

                var products = account.Resolve<ProductsStatisticsViewModel>();
                products.InitCommand(SalesType.SalesByTradePoint);
                products.CreateCommand(ProductRatingMode.RegularAndComponent);
                // With components included the list has four entries and totals 498, the figure
                // after the refund. Yogurt counts 3 sold − 1 refunded = 2.
                await RefundTests.Until(() => products.ProductsListData.Count == 4 && products.SalesPrice == Money(498m));
                Assert.Equal(2m, products.ProductsListData.Single(p => p.Data.Title == "Yogurt strawberry").Amount.Total);

                var components = account.Resolve<ProductsStatisticsViewModel>();
                components.InitCommand(SalesType.SalesByTradePoint);
                components.CreateCommand(ProductRatingMode.ComponentOnly);
                // Component-only mode covers just the fruit baskets' components, so it has two
                // entries and totals the basket sale, 298.
                await RefundTests.Until(() => components.ProductsListData.Count == 2 && components.SalesPrice == Money(298m));
                Assert.Equal(4m, components.ProductsListData.Single(p => p.Data.Title == "Apple Golden").Amount.Total);
                // Both sides go through Money, so the bananas' amount is compared at display
                // precision rather than as an exact decimal.
                Assert.Equal(Money(59.6m), Money(components.ProductsListData.Single(p => p.Data.Title == "Bananas").Money.Total));

                var charts = account.Resolve<CommonStatisticsViewModel>();
                charts.InitCommand(SalesType.SalesByTradePoint);
                charts.CreateCommand();
                // A set TotalPlotModel is taken as the sign that the charts have been built.
                await RefundTests.Until(() => charts.TotalPlotModel != null);
                Assert.Equal(Money(543m), charts.SalesTotal);
                Assert.Equal(Money(45m), charts.RefundsTotal);
                // The series passes through each hour's takings.
                var points = ((AreaSeries)charts.SalesPlotModel.Series.Single()).Points;
                // Only points at whole X values are summed, so any points between hours are left
                // out. The hourly takings must add up to 543 to six decimal places.
                Assert.Equal(543d, points.Where(p => p.X == Math.Floor(p.X)).Sum(p => p.Y), 6);
                // Exporting to SVG renders the model, and the test fails if it cannot be drawn.
                SvgExporter.ExportToString(charts.SalesPlotModel, 300, 100, false);
            }
        }

        /// <summary>
        /// The month chart has a slot for each day of the month: a sale on its last day is plotted there.
        /// </summary>
        [Fact]
        public async Task TheMonthChartPlotsTheMonthsLastDay()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                var sold = await SaleRingUp.Sell(account, 0m, ("Rye bread", 1m, null));
                var now = DateTime.Now;
                // Noon on the month's last day, for example the 31st in a 31-day month; noon keeps
                // the instant well inside that local day.
                var lastDay = new DateTime(now.Year, now.Month, DateTime.DaysInMonth(now.Year, now.Month), 12, 0, 0);
                // Moves the sale stored on the server to that time, converted to UTC like the
                // SoldOnUtc field it replaces.
                CydevelServer.CydevelServerHost.Store(program.Server).Sales[sold.Id].SoldOnUtc = account.Resolve<ITimeConverter>().ToUtc(lastDay);

                var screen = account.Resolve<StatisticsViewModel>();
                screen.InitCommand(SalesType.SalesByTradePoint);
                screen.CreateCommand(false);
                // A month range gives the chart one slot for each day of the current month.
                screen.RangeTypeSelectedCommand(SalesRangeType.Month);
                var charts = account.Resolve<CommonStatisticsViewModel>();
                charts.InitCommand(SalesType.SalesByTradePoint);
                charts.CreateCommand();
                await RefundTests.Until(() => charts.TotalPlotModel != null);

                var last = ((AreaSeries)charts.SalesPlotModel.Series.Single()).Points.Last();
                // The last point sits at X equal to the last day's number. Its Y is the whole
                // sale, paid in cash because no card part was given.
                Assert.Equal(((double)lastDay.Day, (double)sold.PaymentCash), (last.X, Math.Round(last.Y, 6)));
            }
        }
    
        /// <summary>
        /// A range with no sales (there is one today): the list says nothing was found and every
        /// chart still renders (a flat series, a zero pie); the refunds screen says it has no sales,
        /// and a search there finds nothing.
        /// </summary>
        [Fact]
        public async Task RangeWithNoSales()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var account = program.AccountResolver;
                // Today's sale means the account does have data, so the empty results below come
                // from the range alone.
                await SaleRingUp.Sell(account, 0m, ("Rye bread", 1m, null));
                var screen = account.Resolve<StatisticsViewModel>();
                screen.InitCommand(SalesType.SalesByMe);
                screen.CreateCommand(false);
                // The range runs from ten to three days ago and ends before today's sale.
                screen.DateRangeSelected(DateTime.Now.Date.AddDays(-10), DateTime.Now.Date.AddDays(-3), true);

                var sales = account.Resolve<SalesViewModel>();
                sales.InitCommand(SalesType.SalesByMe);
                sales.CreateCommand();
                // The list reports an empty range through Info, not only through an empty list.
                await RefundTests.Until(() => sales.Info?.MessageType == ExplanatoryMessageType.NothingFound);
                Assert.Equal(0, sales.SalesListData.Count);

                var charts = account.Resolve<CommonStatisticsViewModel>();
                charts.InitCommand(SalesType.SalesByMe);
                charts.CreateCommand();
                // All five charts must render with no data, and the sales series must stay flat at
                // zero.
                await RefundTests.Until(() => charts.AverageReceiptPlotModel != null && charts.PieSlicesPlotModel != null);
                foreach (var model in new[] { charts.SalesPlotModel, charts.RefundsPlotModel, charts.TotalPlotModel, charts.AverageReceiptPlotModel, charts.PieSlicesPlotModel })
                    SvgExporter.ExportToString(model, 300, 100, false);
                Assert.All(((AreaSeries)charts.SalesPlotModel.Series.Single()).Points, p => Assert.Equal(0d, p.Y));

                var refunds = account.Resolve<RefundViewModel>();
                refunds.StartCommand();
                // The refund screen starts on its own range, which holds today's single sale,
                // before the past range is chosen.
                await RefundTests.Until(() => refunds.Sales.Count == 1);
                refunds.DateRangeSelectedCommand(SalesRangeType.ByDateRange, DateTime.Now.Date.AddDays(-10), DateTime.Now.Date.AddDays(-3));
                await RefundTests.Until(() => refunds.ExplanatoryInfo?.Title == CommonResources.explanatory_no_sales_title);
                Assert.Equal((0, CommonResources.explanatory_no_sales_description), (refunds.Sales.Count, refunds.ExplanatoryInfo.Description));
                refunds.SearchQuery = "zzz";
                // Setting SearchQuery changes the message at once, with no wait, from "no sales"
                // to "nothing found".
                Assert.Equal(CommonResources.explanatory_nothing_found_title, refunds.ExplanatoryInfo.Title);
            }
        }
    }
}
