using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.Domain;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Tests.Roots;
using Fiscal;

namespace Cydevel.Core.Tests.Fiscal
{
    /// <summary>
    /// What the tests of the fiscal jobs do as a cashier would: pick the register in the
    /// preferences, ring up milk, read what the printer stand-in printed and the dialogs asked for.
    /// </summary>
    internal static class FiscalDevice
    {
        /// <summary>
        /// Chooses "printing by Atol 10" on the preferences screen; returns the register the
        /// program then talks to.
        /// </summary>
        public static TestAtol10FiscalService UseAtol10(SignedInProgram program)
        {
            program.AccountResolver.Resolve<SettingsViewModel>().SelectedReceiptPrintingState = 1;
            return (TestAtol10FiscalService)program.Application.Resolve<IFiscalService>();
        }

        /// <summary>
        /// Synchronises the catalogue and puts two bottles of milk (79.00 each) into the current sale.
        /// </summary>
        public static async Task<global::Cydevel.Core.Features.Sale.Domain.Sale> RingUpTwoMilk(SignedInProgram program)
        {
            var priceList = program.AccountResolver.Resolve<IPriceList>();
            await priceList.SynchronizeAsync();
            var milk = (await priceList.GetReadyList()).First(p => p.Title.StartsWith("Milk"));
            var unit = milk.DefaultUnitForSale;
            var price = milk.TryGetPriceForUnit(unit).Value;
            var sales = program.AccountResolver.Resolve<ICurrentSaleService>();
            await sales.AddItemToSale(sales.CurrentSale, new SaleItem(Guid.NewGuid(), milk.Id, milk.Title, price, price, DiscountType.Absolute, 0M, 2M,
                unit.Title, unit.BaseToUnitRatio, new global::Cydevel.Core.Api.Cydevel.Data.SaleItemComponent[0], milk.Barcodes, milk.Article, false));
            return sales.CurrentSale;
        }

        public static List<ConfirmDialogRequestedArgs> Dialogs(IObservable<ConfirmDialogRequestedArgs> request)
        {
            var dialogs = new List<ConfirmDialogRequestedArgs>();
            request.Subscribe(args => { lock (dialogs) dialogs.Add(args); });
            return dialogs;
        }

        /// <summary>
        /// Waits, at most ten seconds, for work the view models start without handing out a task.
        /// </summary>
        public static async Task Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < TimeSpan.FromSeconds(10))
                await Task.Delay(20);
        }
    }
}
