/*
 * Tests catalogue synchronization of a signed-in program against the test server. A first full run
 * fills the tenant's price list, and a second run keeps a local stock change when nothing changed
 * on the server. A product flagged as deleted in the seed is left out. The timer service starts a
 * run once the stored synchronization times are older than the configured period. The Guid fields
 * are fixed server ids for seeded products, an outlet and a supplier.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.User;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Cydevel.Core.Tests.PriceList
{
    public class CatalogueSynchronizationTests
    {
        private static readonly Guid Bananas = new Guid("2a71793c-9c31-533e-a209-e6b105fadf71");
        private static readonly Guid Milk = new Guid("751b5f59-b019-5d7e-b2c4-cb73d88294c1");
        private static readonly Guid StationKiosk = new Guid("b2653ff1-cb9a-5db7-a3f3-b3a64e7c0af6");
        private static readonly Guid MainStreetSupplier = new Guid("bfa214ba-da38-5d7a-ba30-252bd22c1704");

        [Fact]
        public async Task FullSynchronizationFillsTheTenantDatabaseAndTheNextTakesOnlyChanges()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var sync = program.TenantResolver.Resolve<IFullSynchronizationService>();
                var priceList = program.TenantResolver.Resolve<IPriceList>();
                var times = program.TenantResolver.Resolve<ISynchronizationTimeRepository>();

                var result = await sync.FullSynchronization();

                Assert.True(result.Success, result.Error);
                // Categories are counted straight after the run, while the product count is taken
                // only after a reload from the database, so both the in-memory list and the stored
                // file are covered.
                Assert.Equal(3, priceList.Categories.Count);
                await priceList.ReloadDataAsync(); // from the database file alone
                Assert.Equal(8, priceList.Count);
                var bananas = priceList.GetPriceListItemByServerId(Bananas);
                Assert.Equal(89.9m, bananas.TryGetPriceForUnit(bananas.AccountingUnit));
                Assert.Equal(25.5m, bananas.Amount(1));
                var milk = Assert.Single(priceList.GetPriceListItemsByBarcode(Barcode.Parse("4600000000031", null)));
                Assert.Equal(Milk, milk.Id);
                Assert.Equal(2, milk.SaleUnits.Length);
                // The supplier's last synchronization time is kept so the second run can be
                // checked against it.
                var first = times.GetSupplierLastSynchronizationTime(MainStreetSupplier);
                Assert.NotNull(first);

                // Sold locally; nothing changed on the server since, so the next run leaves it be.
                milk.IncreaseAmount(-5m, null);
                result = await sync.FullSynchronization();

                Assert.True(result.Success, result.Error);
                Assert.Equal(8, priceList.Count);
                // 43 is the stock after the local -5 adjustment, so the second run must not
                // overwrite it.
                Assert.Equal(43m, priceList.GetPriceListItemByServerId(Milk).Amount(1));
                // >= accepts the same time as well as a later one.
                Assert.True(times.GetSupplierLastSynchronizationTime(MainStreetSupplier) >= first);

                // The other outlet's prices and stock came with it.
                program.AccountResolver.Resolve<IUserService>().SetCurrentDepartment(StationKiosk);
                // Changing the current department updates the stock in the background, so the test
                // polls until the kiosk's figure of 18 appears before checking the kiosk's price.
                await PriceListBrowsingTests.Until(() => bananas.Amount(1) == 18m);
                Assert.Equal(98.89m, bananas.TryGetPriceForUnit(bananas.AccountingUnit));
            }
        }

        [Fact]
        public async Task AProductDeletedOnTheServerIsNotListed()
        {
            // The seed is copied to a temp file with the Croissant product marked IsDeleted and
            // passed to SignIn. The file is deleted in finally whether or not the test passes.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
            seed["Products"].First(p => (string)p["Title"] == "Croissant")["IsDeleted"] = true;
            var seedPath = Path.GetTempFileName();
            File.WriteAllText(seedPath, seed.ToString());
            try
            {
                using (var program = await SignedInProgram.SignIn(seedPath))
                {
                    var priceList = program.TenantResolver.Resolve<IPriceList>();

                    Assert.True((await program.TenantResolver.Resolve<IFullSynchronizationService>().FullSynchronization()).Success);

                    // Seven instead of the eight seen with the unchanged seed, since only
                    // Croissant is dropped.
                    Assert.Equal(7, priceList.Count);
                    Assert.DoesNotContain(priceList, p => p.Title == "Croissant");
                }
            }
            finally
            {
                File.Delete(seedPath);
            }
        }

        [Fact]
        public async Task TheTimerSynchronisesOnceThePeriodHasPassed()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var sync = program.TenantResolver.Resolve<IFullSynchronizationService>();
                Assert.True((await sync.FullSynchronization()).Success);
                var finished = new TaskCompletionSource<bool>();
                // The handler is attached after the first manual run, so only a run started by the
                // timer completes the source.
                sync.FullSyncFinished += (s, e) => finished.TrySetResult(e.Result.Success);

                var times = program.TenantResolver.Resolve<ISynchronizationTimeRepository>();
                foreach (var supplier in program.TenantResolver.Resolve<IPriceList>().PartnerService.Suppliers)
                    times.SaveLastSynchronizationTime(supplier.Id, DateTime.UtcNow - Config.AutoSynchronizationPeriod - TimeSpan.FromMinutes(1));
                program.TenantResolver.Resolve<ISynchroniazationTimerService>().Restart();

                // WhenAny returns the finished task only if the timer's run completes within 20
                // seconds. Otherwise the delay wins and Assert.Same fails; the result then must
                // report success.
                Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(TimeSpan.FromSeconds(20))));
                Assert.True(finished.Task.Result);
            }
        }
    }
}
