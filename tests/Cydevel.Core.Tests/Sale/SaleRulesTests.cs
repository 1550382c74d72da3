using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Sale.Domain;
using Xunit;

namespace Cydevel.Core.Tests.Sale
{
    public class SaleRulesTests
    {
        /// <summary>
        /// A receipt discount is taken line by line, each rounded to kopecks (a percent of 15 on
        /// 30.00 and 0.05 takes 4.50 and 0.01), and the lines sent to the server carry it so that
        /// they add up to what is paid.
        /// </summary>
        [Theory]
        [InlineData(DiscountType.Percent, 0.15, 25.54, 4.51)]
        [InlineData(DiscountType.Absolute, 1.00, 29.05, 1.00)]
        [InlineData(DiscountType.Percent, 1, 0, 30.05)]
        public void ReceiptDiscountIsRoundedPerLineAndSpreadOverTheSentLines(DiscountType type, decimal discount, decimal total, decimal absolute)
        {
            var sale = new Features.Sale.Domain.Sale(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            sale.AddItem(Line(3, 10m));
            sale.AddItem(Line(1, 0.05m));
            sale.SetDiscount(discount, type);

            Assert.Equal(total, sale.Payment.Total);
            Assert.Equal(absolute, sale.AbsoluteDiscount);
            var sent = sale.GetMergedDiscountItems(false);
            Assert.Equal(total, sent.Sum(i => i.NetPrice));
            Assert.Equal(absolute, sent.Sum(i => i.Discount));
        }

        /// <summary>
        /// An absolute receipt discount is one sum whatever the lines: 5 off 30.00 leaves 35.00 due
        /// once a 10.00 line is added, and 25.00 again once it is removed.
        /// </summary>
        [Fact]
        public void AnAbsoluteReceiptDiscountStaysOneSumWhenLinesAreAddedAndRemoved()
        {
            var sale = new Features.Sale.Domain.Sale(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            sale.AddItem(Line(3, 10m));
            sale.SetDiscount(5m, DiscountType.Absolute);
            var line = Line(1, 10m);
            sale.AddItem(line);
            Assert.Equal(35m, sale.Payment.Total);
            sale.RemoveItem(line.Id);
            Assert.Equal(25m, sale.Payment.Total);
        }

        /// <summary>
        /// A refused discount of the other type leaves the receipt as it was: 5 off 30.00 stays 5
        /// off, 25.00 due, after a percent of 200 is refused.
        /// </summary>
        [Fact]
        public void ARefusedDiscountOfTheOtherTypeLeavesTheDiscountAsItWas()
        {
            var sale = new Features.Sale.Domain.Sale(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            sale.AddItem(Line(3, 10m));
            sale.SetDiscount(5m, DiscountType.Absolute);
            Assert.Throws<ArgumentOutOfRangeException>(() => sale.SetDiscount(2m, DiscountType.Percent));
            Assert.Equal((DiscountType.Absolute, 5m, 25m), (sale.DiscountType, sale.Discount, sale.Payment.Total));
        }

        /// <summary>
        /// Switching a percent to money caps it at the total even when the number stays the same:
        /// 50 % off a 0.50 receipt becomes 0.50 off, with nothing due.
        /// </summary>
        [Fact]
        public void APercentSwitchedToTheSameNumberInMoneyIsTakenInMoney()
        {
            var sale = new Features.Sale.Domain.Sale(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
            sale.AddItem(Line(1, 0.5m));
            sale.SetDiscount(0.5m, DiscountType.Percent);
            sale.DiscountType = DiscountType.Absolute;
            Assert.Equal((0.5m, 0m), (sale.Discount, sale.Payment.Total));
        }

        [Fact]
        public void LineGrossIsRoundedOnceAndAPercentLineDiscountToKopecks()
        {
            var line = Line(3, 0.335m);
            Assert.Equal(1.01m, line.GrossPrice);
            line.SetDiscount(DiscountType.Percent, 0.333m);
            Assert.Equal(0.34m, line.AbsoluteDiscount);
            Assert.Equal(0.67m, line.NetPrice);
            Assert.Throws<ArgumentOutOfRangeException>(() => line.SetDiscount(DiscountType.Absolute, 1.02m));
        }

        /// <summary>
        /// Setting one part of a payment of 10 cash, 30 card, 40 bonus and 20 other takes the
        /// difference from the next two parts in turn, then from the last, and keeps the total.
        /// </summary>
        [Theory]
        [InlineData("Cash", 80, 80, 0, 20, 0)]
        [InlineData("Cash", 50, 50, 0, 40, 10)]
        [InlineData("Bonus", 75, 0, 25, 75, 0)]
        [InlineData("Other", 60, 0, 0, 40, 60)]
        public void SettingOnePartTakesTheDifferenceFromTheOthersInTurnAndKeepsTheTotal(string part, decimal amount, decimal cash, decimal cashless, decimal bonus, decimal other)
        {
            var payment = new Payment(10, 30, 40, 20, OtherPaymentType.Regular, default);
            if (part == "Cash")
                payment.DistributeByCash(amount);
            else if (part == "Bonus")
                payment.DistributeByBonus(amount);
            else
                payment.DistributeByOther(amount, OtherPaymentType.Regular);

            Assert.Equal((cash, cashless, bonus, other), (payment.Cash, payment.Cashless, payment.Bonus, payment.Other));
            Assert.Equal(100m, payment.Total);
        }

        /// <summary>
        /// Change is the cash given less the amount due and never negative; the sale can be closed
        /// only when the cash covers the amount due.
        /// </summary>
        [Theory]
        [InlineData("50", false, 0)]
        [InlineData("58.50", true, 0)]
        [InlineData("100", true, 41.5)]
        public async Task CashBelowTheAmountDueCannotCloseTheSaleAndChangeIsWhatIsOver(string cash, bool canClose, decimal change)
        {
            using (var program = await SaleProgram.Start())
            {
                await program.AddByTap(SaleTests.Apple, 3);
                var vm = program.OpenSale();
                vm.ToFullSalePageCommand();
                vm.ToCashOnlyPaymentCommand();
                vm.CashOnlyCash = cash;

                Assert.Equal(canClose, vm.CompleteSaleButtonEnabled);
                Assert.Equal(change, SaleProgram.Money(vm.Odd));
            }
        }

        /// <summary>
        /// With Russian number settings, cash is entered as the sale window does: the filter
        /// refuses '.', which decimal.Parse cannot read there, and a comma gives the change.
        /// </summary>
        [Fact]
        public async Task TypedCashIsReadInTheCulturesOwnNotation()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                using (var program = await SaleProgram.Start())
                {
                    await program.AddByTap(SaleTests.Apple, 3);
                    var vm = program.OpenSale();
                    vm.ToFullSalePageCommand();
                    vm.ToCashOnlyPaymentCommand();

                    Assert.False(vm.IsValidCashOnlyCash("300.5"));
                    Assert.True(vm.IsValidCashOnlyCash("300,5"));
                    vm.CashOnlyCash = "300,5";
                    Assert.Equal(242m, SaleProgram.Money(vm.Odd));
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        private static Features.Sale.Domain.SaleItem Line(decimal amount, decimal price) =>
            new Features.Sale.Domain.SaleItem(Guid.NewGuid(), Guid.NewGuid(), "line", price, price, DiscountType.Absolute, 0, amount, "pcs", 1,
                new SaleItemComponent[0], null, null, false);
    }
}
