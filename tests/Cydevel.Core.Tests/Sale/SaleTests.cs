using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api;
using Cydevel.Core.Features.PriceList;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.ViewModels.Item;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Xunit;

namespace Cydevel.Core.Tests.Sale
{
    public class SaleTests
    {
        internal static readonly Guid Apple = Guid.Parse("d73b0bb7-6021-5fbb-99cd-2cd3d2f310d1");
        internal static readonly Guid Milk = Guid.Parse("751b5f59-b019-5d7e-b2c4-cb73d88294c1");
        internal static readonly Guid Bananas = Guid.Parse("2a71793c-9c31-533e-a209-e6b105fadf71");
        internal static readonly Guid Basket = Guid.Parse("c4cbf7c0-778e-54c5-982e-adac9931fd53");

        [Fact]
        public async Task CashSaleRungUpByTapIsClosedStoredAndSentToTheServer()
        {
            using (var program = await SaleProgram.Start())
            {
                await program.AddByTap(Apple, 3);
                var sale = program.Sales.CurrentSale;
                Assert.Equal(58.5m, sale.Payment.Total);

                var vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                vm.CashOnlyCash = "100";
                Assert.Contains("41.5", vm.Odd.Replace(',', '.'));
                vm.SendSaleCommand();

                var sent = await program.WaitForServerSale(sale.Id);
                Assert.Equal(58.5m, sent.PaymentCash);
                Assert.NotEqual(sale.Id, program.Sales.CurrentSale.Id);
            }
        }
    }
}
