using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Database.AccountDatabase;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers.ViewModel;
using Database.Mobile.Sqlite;

namespace Cydevel.Core.Tests.Sale
{
    /// <summary>
    /// A signed-in program with the catalogue synchronised, and the steps a cashier takes on the
    /// sale screens, done through the view models the account container builds; the sale screen
    /// confirms its dialogs as the cashier would.
    /// </summary>
    internal sealed class SaleProgram : IDisposable
    {
        private SaleProgram(SignedInProgram program)
        {
            Program = program;
        }

        public SignedInProgram Program { get; }

        public ICurrentSaleService Sales => Program.AccountResolver.Resolve<ICurrentSaleService>();

        public IPriceList PriceList => Program.AccountResolver.Resolve<IPriceList>();

        public Tuple<decimal?, decimal?, decimal?> Suggestions => Resolve<ICashAmountSuggestionsService>().CurrentSuggestions;

        public T Resolve<T>() where T : class => Program.AccountResolver.Resolve<T>();

        /// <summary>The number in a money text as the screens show it ("41.50 ₽").</summary>
        public static decimal Money(string text) =>
            decimal.Parse(new string(text.Where(c => char.IsDigit(c) || c == '.' || c == ',').ToArray()).Replace(',', '.'), CultureInfo.InvariantCulture);

        /// <summary>Waits (at most 10 s) for what the Core does in the background.</summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            if (!condition())
                throw new TimeoutException("The condition was not met in time");
        }

        public static async Task<SaleProgram> Start()
        {
            var program = await SignedInProgram.SignIn();
            var sync = await program.AccountResolver.Resolve<IFullSynchronizationService>().FullSynchronization();
            if (sync.Failure)
            {
                program.Dispose();
                throw new InvalidOperationException("Synchronisation failed: " + sync.Error);
            }

            var saleProgram = new SaleProgram(program);
            await saleProgram.PriceList.ReloadDataAsync();
            return saleProgram;
        }

        /// <summary>The item dialog a tap on a price-list tile opens, for the product's first sale unit.</summary>
        public IAddItemViewModel OpenItem(Guid productId, decimal? amount = null)
        {
            var product = PriceList.GetPriceListItemByServerId(productId);
            var unit = product.DefaultUnitForSale;
            var item = Program.AccountResolver.Resolve<AddItemByProductIdViewModelFactory>()
                .Invoke(unit.Title, product.TryGetPriceForUnit(unit), unit.BaseToUnitRatio, productId, null);
            item.CreateCommand(amount);
            item.StartCommand();
            return item;
        }

        public async Task AddByTap(Guid productId, decimal amount)
        {
            var item = OpenItem(productId);
            item.Amount = amount;
            await item.RightButtonClickedCommand();
            item.StopCommand();
        }

        /// <summary>The sale window on the current sale, started as the WPF page starts it.</summary>
        public SaleViewModel OpenSale(Guid deferredSaleId = default)
        {
            var vm = Program.AccountResolver.Resolve<SaleViewModel>();
            if (deferredSaleId == Guid.Empty)
                vm.Init(false);
            else
                vm.Init(deferredSaleId, false);
            vm.OnCreate();
            vm.StartCommand();
            // The cashier confirms what the screen asks (a card payment taken on a separate terminal).
            vm.ConfirmDialogRequested.Subscribe(a =>
            {
                if (a.Tag.StartsWith("Cashless"))
                    vm.OnConfirmDialogResult(a.Tag, ConfirmDialogButton.Confirm);
            });
            return vm;
        }

        /// <summary>
        /// Waits until the account database holds the current sale as it is on screen (the sale
        /// screen saves it without waiting when the payment page opens).
        /// </summary>
        public Task CurrentSaleStored()
        {
            var user = Resolve<IUserService>();
            return Until(() =>
            {
                var stored = Resolve<ISaleRepository>().GetOrCreateCurrentSale(user.CurrentDepartment.Id, user.User.Id);
                return stored.Id == Sales.CurrentSale.Id && stored.Payment.Equals(Sales.CurrentSale.Payment);
            });
        }

        /// <summary>Closes the current sale on the payment page and reads it back from the server.</summary>
        public Task<StatisticSale> Close(SaleViewModel vm)
        {
            var saleId = Sales.CurrentSale.Id;
            Settle();
            vm.SendSaleCommand();
            return WaitForServerSale(saleId);
        }

        public async Task<StatisticSale> WaitForServerSale(Guid saleId)
        {
            var network = Program.AccountResolver.Resolve<INetworkManager>();
            for (var i = 0; i < 100; i++)
            {
                var sales = await network.GetSales(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1));
                var sale = sales.Success ? sales.Value.FirstOrDefault(s => s.Id == saleId) : null;
                if (sale != null)
                    return sale;
                await Task.Delay(100);
            }

            throw new TimeoutException("The sale did not reach the server");
        }

        public void Dispose()
        {
            Settle();
            Program.Dispose();
        }

        /// <summary>
        /// Lets the saves the screens started without waiting reach the account database, as
        /// they do while a cashier moves from one button to the next.
        /// </summary>
        public void Settle()
        {
            for (var i = 0; i < 100 && ThreadPool.PendingWorkItemCount > 0; i++)
                Thread.Sleep(20);
            // A no-op queued behind the saves already asked for ends only after they have.
            new SQLiteDatabaseAsyncDecorator(Resolve<IAccountDatabase>()).DatabaseConnection.RunInTransactionAsync(_ => { }).Wait();
        }
    }
}
