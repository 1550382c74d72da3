/*
 * Exercises the fiscal flow end to end on a signed-in program whose receipt printing is switched
 * to the register from FiscalDevice, checking the printed lines, the money-box sum and the dialogs
 * the view models raise. Some tests call ICydevelFiscalService directly and await its results.
 * Others press commands on SaleViewModel, FiscalViewModel or the correction and registration
 * screens, which start work without returning a task, so those tests poll with Until before
 * asserting. Until stops silently after ten seconds, so a hang shows up as a failed assertion
 * rather than a timeout.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Sale;
using Cydevel.Core.Features.Sale.ViewModels.SaleView;
using Cydevel.Core.Features.Settings;
using Fiscal.Data;
using PilotNt;
using Ucs;
using Xunit;
using static Cydevel.Core.Tests.Fiscal.FiscalDevice;

namespace Cydevel.Core.Tests.Fiscal
{
    public class FiscalTests
    {
        [Fact]
        public async Task SaleAndRefundReceiptsCarryPositionsTaxAndPayment()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                // Selecting TaxNumber2 for items is what makes the receipt carry the "VAT
                // TaxNumber2" line checked below.
                program.AccountResolver.Resolve<SettingsViewModel>().SelectedTaxOnItemState = (int)TaxNumber.TaxNumber2;
                var fiscal = program.AccountResolver.Resolve<ICydevelFiscalService>();
                var sale = await RingUpTwoMilk(program);
                // 158 is the sale total, two bottles at 79.00; the 200 tendered when printing
                // gives the 42.00 change line, 200 − 158.
                await program.AccountResolver.Resolve<ICurrentSaleService>().SetCashPaymentForSale(sale, 158M);

                var sold = await fiscal.PrintSaleCheck(sale, 200M, true);

                Assert.True(sold.Success, sold.Error);
                Assert.Equal(new[] { "SALE", "Receipt No 1", "Milk 3.2% 1 l, pcs", "2 x 79.00 = 158.00", "VAT TaxNumber2", "TOTAL 158.00", "Cash 200.00, change 42.00" },
                    printer.PrintedLines.Take(7));
                // The money box holds only the sale total, not the tendered 200, so the change
                // counts as handed back.
                Assert.Equal(158M, (await fiscal.GetMoneyBoxSumm()).Value);

                var refunded = await fiscal.PrintRefundCheck(sale, "1", true);

                Assert.True(refunded.Success, refunded.Error);
                Assert.Contains("REFUND", printer.PrintedLines);
                // The refund takes the 158 out again, leaving the money box at zero.
                Assert.Equal(0M, (await fiscal.GetMoneyBoxSumm()).Value);
            }
        }

        /// <summary>
        /// Runs once per card-payment preference: the true case checks the first checkbox and the
        /// false case the second.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CardPaymentPrintsThePinpadSlipAndThenTheReceipt(bool sberbank)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                var settings = program.AccountResolver.Resolve<SettingsViewModel>();
                if (sberbank) settings.SberbankPaymentPreferenceChecked = true;
                else settings.UcsPaymentPreferenceChecked = true;
                var sale = await RingUpTwoMilk(program);
                var sales = program.AccountResolver.Resolve<ICurrentSaleService>();
                var screen = program.AccountResolver.Resolve<SaleViewModel>();

                screen.ToCashlessOnlyPaymentCommand();
                screen.SendSaleCommand();
                // Sending a paid sale replaces the current sale with a new one, so a changed id
                // marks the end of the flow.
                await Until(() => sales.CurrentSale.Id != sale.Id);

                var lines = printer.PrintedLines.ToList();
                Assert.NotEqual(sale.Id, sales.CurrentSale.Id);
                // The pinpad's APPROVED slip must be present and must come before the SALE receipt
                // header; the joined lines serve as the failure message.
                Assert.True(lines.IndexOf("APPROVED") >= 0 && lines.IndexOf("APPROVED") < lines.IndexOf("SALE"), string.Join("|", lines));
                Assert.Contains("Cashless 158.00", lines);
                // Cashless money does not enter the cash drawer, so the sum stays zero.
                Assert.Equal(0M, (await program.AccountResolver.Resolve<ICydevelFiscalService>().GetMoneyBoxSumm()).Value);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task DeclinedCardLeavesTheSaleOpenWithoutAReceipt(bool sberbank)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                var settings = program.AccountResolver.Resolve<SettingsViewModel>();
                if (sberbank)
                {
                    // The decline is armed on the payment service the application holds, so the
                    // next card request fails with that text.
                    settings.SberbankPaymentPreferenceChecked = true;
                    ((SberbankPaymentService)program.Application.Resolve<ISberbankPaymentService>()).DeclineNext = "Insufficient funds";
                }
                else
                {
                    settings.UcsPaymentPreferenceChecked = true;
                    ((UcsService)program.Application.Resolve<IUcsService>()).DeclineNext = "Insufficient funds";
                }
                var sale = await RingUpTwoMilk(program);
                var screen = program.AccountResolver.Resolve<SaleViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequested);

                screen.ToCashlessOnlyPaymentCommand();
                screen.SendSaleCommand();
                await Until(() => dialogs.Count > 0);

                // A decline must raise exactly one dialog carrying the service's text, make the
                // screen active again, keep the same sale current and print no receipt.
                Assert.Equal("Insufficient funds", Assert.Single(dialogs).Message);
                Assert.False(screen.Inactive);
                Assert.Equal(sale.Id, program.AccountResolver.Resolve<ICurrentSaleService>().CurrentSale.Id);
                Assert.DoesNotContain("SALE", printer.PrintedLines);
            }
        }

        [Fact]
        public async Task ShiftOpensWithXReportAndZReportClosesItAfterThePinpadDay()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                // With a card-payment preference on, closing the shift also prints the pinpad's
                // DAY CLOSED line, which is checked below.
                program.AccountResolver.Resolve<SettingsViewModel>().SberbankPaymentPreferenceChecked = true;
                var screen = program.AccountResolver.Resolve<FiscalViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequested);
                screen.InitCommand();
                // InitCommand loads the register status in the background; the progress bar clears
                // when it is done, and only then is the open-shift button state meaningful.
                await Until(() => screen.ProgressBar.HasNoValue);
                Assert.True(screen.OpenSessionButtonEnabled);

                screen.OpenSessionClickedCommand();
                await Until(() => !screen.Inactive);
                Assert.False(screen.OpenSessionButtonEnabled);
                screen.ReportXClickedCommand();
                await Until(() => !screen.Inactive);
                screen.ReportZClickedCommand();
                await Until(() => !screen.Inactive);

                var lines = printer.PrintedLines.ToList();
                Assert.Empty(dialogs);
                // Filtering on SHIFT, REPORT and DAY keeps just the milestone lines. DAY CLOSED
                // must come before Z REPORT, so the pinpad day is closed before the shift.
                Assert.Equal(new[] { "SHIFT OPENED", "X REPORT", "DAY CLOSED", "Z REPORT" },
                    lines.Where(t => t.Contains("SHIFT") || t.Contains("REPORT") || t.Contains("DAY")));
                Assert.True(screen.OpenSessionButtonEnabled);
                // After the Z report the register itself reports no open session, not just the
                // button.
                Assert.False((await program.AccountResolver.Resolve<ICydevelFiscalService>().GetStatus()).Value.SessionOpened);
            }
        }

        [Fact]
        public async Task ZReportOfAClosedShiftShowsTheErrorAndLeavesThePinpadDayOpen()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                program.AccountResolver.Resolve<SettingsViewModel>().SberbankPaymentPreferenceChecked = true;
                var screen = program.AccountResolver.Resolve<FiscalViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequested);

                screen.ReportZClickedCommand();
                await Until(() => dialogs.Count > 0);

                Assert.Equal("The shift is closed", Assert.Single(dialogs).Message);
                // The failed Z report must not have closed the pinpad day first.
                Assert.DoesNotContain("DAY CLOSED", printer.PrintedLines);
            }
        }

        [Fact]
        public async Task WithoutAPrinterSetUpTheFiscalScreenOffersToReconnect()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // No register is chosen here, so receipt printing stays as the signed-in program
                // has it.
                var screen = program.AccountResolver.Resolve<FiscalViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequested);

                screen.InitCommand();
                await Until(() => screen.ProgressBar.HasNoValue);
                screen.OpenSessionClickedCommand();
                await Until(() => dialogs.Count > 0);

                // With no supported register, the screen shows its explanation, hides refresh and
                // reports a money-box sum of -1, and it answers the open-shift attempt with one
                // dialog.
                Assert.True(screen.Explanatory.HasValue);
                Assert.False(screen.RefreshButtonVisibility);
                Assert.Equal(-1M, screen.MoneyBoxSumm);
                Assert.Contains("not supported", Assert.Single(dialogs).Message);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CorrectionReceiptNeedsAnOpenShift(bool shiftOpen)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                var fiscal = program.AccountResolver.Resolve<ICydevelFiscalService>();
                // OpenSession is awaited directly on the service, so the shift is already open
                // before the correction screen is resolved.
                if (shiftOpen)
                    await fiscal.OpenSession(false);
                var screen = program.AccountResolver.Resolve<FiscalCorrectionViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequest);
                var closed = false;
                screen.CloseRequest.Subscribe(_ => closed = true);
                screen.CorrectionSum = "100";
                screen.CorrectionReason = "Sale without receipt";
                screen.CorrectionReasonDocumentNumber = "12";

                await screen.ApplyCommand();

                // With an open shift the screen closes and the 100 enters the money box. With a
                // closed shift it stays open, the sum stays zero and one dialog is raised, which
                // is checked by Title rather than Message.
                Assert.Equal(shiftOpen, closed);
                Assert.Equal(shiftOpen ? 100M : 0M, (await fiscal.GetMoneyBoxSumm()).Value);
                if (shiftOpen)
                    Assert.Equal(new[] { "CORRECTION SELL_CORRECTION", "Sale without receipt", "Sum: 100.00" }, printer.PrintedLines.Take(3));
                else
                    Assert.Equal("The shift is closed", Assert.Single(dialogs).Title);
            }
        }

        [Fact]
        public async Task RegistrationSendsTheCheckedTaxSystemsAndCanBeCorrected()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var printer = UseAtol10(program);
                var screen = program.AccountResolver.Resolve<FiscalRegistrationViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequest);
                screen.Inn = "7707083893";
                screen.RegistrationNumber = "0000000001012345";
                // TaxSystem is replaced as a whole array, with the USN_In entry swapped for a
                // checked copy. The printed line shows that OSN was already checked, so both are
                // sent.
                screen.TaxSystem = screen.TaxSystem.Select(t => t.Item == TaxCode.USN_In ? t.SetChecked(true) : t).ToArray();

                await screen.RegistrationCommand();
                screen.SelectedCorrectionReason = (int)CorrectionReason.ChangeOfUserDetails;
                // The correction follows the registration just sent and prints REGISTRATION CHANGE
                // as the seventh line.
                await screen.CorrectionCommand();

                Assert.Empty(dialogs);
                Assert.Equal(new[] { "REGISTRATION", "INN 7707083893", "RN 0000000001012345", "Tax systems: OSN, USN_In", "Modes: None", "Agent: None", "REGISTRATION CHANGE" },
                    printer.PrintedLines.Take(7));
            }
        }

        /// <summary>
        /// The first two rows are expected to pass. The third differs from the first only in its
        /// last digit, and the fourth registration number is one digit shorter; both must be
        /// rejected.
        /// </summary>
        [Theory]
        [InlineData("7707083893", "0000000001012345", false)]
        [InlineData("500100732259", "0000000001012345", false)]
        [InlineData("7707083894", "0000000001012345", true)]
        [InlineData("7707083893", "000000000101234", true)]
        public async Task InnAndRegistrationNumberAreChecked(string inn, string registrationNumber, bool wrong)
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var screen = program.AccountResolver.Resolve<FiscalRegistrationViewModel>();
                var dialogs = Dialogs(screen.ConfirmDialogRequest);
                screen.Inn = inn;
                screen.RegistrationNumber = registrationNumber;

                // CheckNumberCommand is synchronous: a wrong pair raises exactly one dialog and a
                // good pair raises none.
                screen.CheckNumberCommand();

                Assert.Equal(wrong, dialogs.Count == 1);
            }
        }
    }
}
