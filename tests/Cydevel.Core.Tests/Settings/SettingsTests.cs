/*
 * Checks that settings changed through the account's view models are stored: each test signs in
 * its own program, sets values, resolves the view model again and reads them back. Most view
 * models keep values on property set; some need CloseCommand, ApplyCommand or ApplySettings first,
 * and these are called before the read-back. The feedback tests check what leaves the program
 * instead: a mail file opened through the test platform with the message, a normalized phone
 * number and the log attached. The class runs in a collection with parallelization off, for the
 * log reason given above.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cydevel.Core.Database.ApplicationDatabase.Entities;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Fiscal;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.Scanner;
using Cydevel.Core.Features.Settings;
using Cydevel.Core.Helpers.ViewModel;
using MimeKit;
using Xunit;
using static Cydevel.Core.Tests.Fiscal.FiscalDevice;

namespace Cydevel.Core.Tests.Settings
{
    /// <summary>
    /// The log goes to the folder of the program whose logger was made last, process-wide, so the
    /// feedback test that reads the log runs with no other program starting beside it.
    /// </summary>
    [CollectionDefinition(nameof(SettingsTests), DisableParallelization = true)]
    public class SettingsTestsRunAlone
    {
    }

    /// <summary>
    /// Puts the class in the collection defined above, so its tests do not run alongside other
    /// tests in that collection.
    /// </summary>
    [Collection(nameof(SettingsTests))]
    public class SettingsTests
    {
        [Fact]
        public async Task RegisterConnectionsAndClicheAreSavedAndReadBack()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                UseAtol10(program);
                var resolver = program.AccountResolver;

                var atol = resolver.Resolve<Atol10SettingsViewModel>();
                atol.CreateCommand();
                // Waits until the progress bar has no value before fields are set; the same wait
                // comes before they are read back.
                await Until(() => atol.ProgressBar.HasNoValue);
                atol.SelectedAtolModel = 3;
                atol.SelectedAtolPort = 2;
                atol.IpAddress = "10.0.0.5";
                atol.CloseCommand();

                var shtrih = resolver.Resolve<ShtrihSettingsViewModel>();
                // The selected serial port is COM1 before any change is made.
                Assert.Equal("COM1", shtrih.SerialPortNames[shtrih.SelectedSerialPortName]);
                shtrih.SelectedPortType = 2;
                shtrih.SocketPortName = "10.0.0.6:7778";
                shtrih.SelectedProtocolType = 1;
                shtrih.CloseCommand();

                var viki = resolver.Resolve<VikiPrintSettingsViewModel>();
                viki.CreateCommand();
                // The port is typed as the text "7" and comes back as the number 7 at the selected
                // index of ComPorts.
                viki.EnteredComPort = "7";
                viki.CloseCommand();

                var cliche = resolver.Resolve<FiscalCheckClicheViewModel>();
                cliche.Header = "Shop on Main street";
                cliche.Footer = "Thank you";
                // Register settings are kept by CloseCommand, the cliche by ApplyCommand; the
                // cliche is read back only after StartCommand.
                cliche.ApplyCommand();

                atol = resolver.Resolve<Atol10SettingsViewModel>();
                atol.CreateCommand();
                await Until(() => atol.ProgressBar.HasNoValue);
                Assert.Equal((3, 2, "10.0.0.5"), (atol.SelectedAtolModel, atol.SelectedAtolPort, atol.IpAddress));
                shtrih = resolver.Resolve<ShtrihSettingsViewModel>();
                Assert.Equal((2, "10.0.0.6:7778", 1), (shtrih.SelectedPortType, shtrih.SocketPortName, shtrih.SelectedProtocolType));
                viki = resolver.Resolve<VikiPrintSettingsViewModel>();
                viki.CreateCommand();
                Assert.Equal(7, viki.ComPorts[viki.SelectedComPort]);
                cliche = resolver.Resolve<FiscalCheckClicheViewModel>();
                cliche.StartCommand();
                Assert.Equal(("Shop on Main street", "Thank you"), (cliche.Header, cliche.Footer));
            }
        }

        [Fact]
        public async Task PinpadScannerAndScaleSettingsAreSavedAndReadBack()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                UseAtol10(program);
                var resolver = program.AccountResolver;

                var sberbank = resolver.Resolve<SberbankSettingsViewModel>();
                sberbank.CreateCommand();
                sberbank.SelectedBaudRate = 1;
                // The enum value is cast to int because the view model holds the checks count as
                // an index.
                sberbank.SelectedPinpadChecksCount = (int)SberbankPinpadChecksCount.Two;
                sberbank.PrintBankCheckCopy = true;
                sberbank.ApplySettings();
                var settings = resolver.Resolve<SettingsViewModel>();
                // Index 1 for connection type and terminal model; afterwards the settings service
                // reports both as 1 and the UCS payment preference is on.
                settings.UcsConnectionTypeSelectedCommand(1);
                settings.UcsTerminalModelSelectedCommand(1);
                // The scale preference and scanner options are kept on property set, as nothing
                // further is called for them.
                settings.ScaleEnabledPreferenceChecked = true;
                var scanner = resolver.Resolve<SymbolScannerViewModel>();
                scanner.AlertOn = false;
                scanner.IsTorchOn = true;

                sberbank = resolver.Resolve<SberbankSettingsViewModel>();
                sberbank.CreateCommand();
                Assert.Equal((1, (int)SberbankPinpadChecksCount.Two, true), (sberbank.SelectedBaudRate, sberbank.SelectedPinpadChecksCount, sberbank.PrintBankCheckCopy));
                settings = resolver.Resolve<SettingsViewModel>();
                Assert.True(settings.UcsPaymentPreferenceChecked);
                Assert.True(settings.ScaleEnabledPreferenceChecked);
                var ucs = resolver.Resolve<IApplicationSettingsService>().UcsSettings;
                Assert.Equal((1, 1), ((int)ucs.ConnectionType, (int)ucs.TerminalModel));
                scanner = resolver.Resolve<SymbolScannerViewModel>();
                Assert.Equal((false, true), (scanner.AlertOn, scanner.IsTorchOn));
            }
        }

        [Fact]
        public async Task PreferencesAreSavedAndReadBack()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var settings = program.AccountResolver.Resolve<SettingsViewModel>();
                // Themes[1] reads back as Blue, both on the view model and in the application
                // settings.
                settings.SelectedTheme = settings.Themes[1];
                settings.SelectedPriceListAreaPosition = 1;
                settings.SelectedThumbnailItemsCount = 2;
                settings.SelectedAdditionalPaymentTypes = new[] { settings.AdditionalPaymentTypesWithTitles[1] };
                settings.SelectedReceiptPrintingState = 2;

                settings = program.AccountResolver.Resolve<SettingsViewModel>();
                Assert.Equal(AppThemeEnum.Blue, settings.SelectedTheme.AppThemeValue);
                Assert.Equal(AppThemeEnum.Blue, program.AccountResolver.Resolve<IApplicationSettingsService>().ApplicationSettings.CurrentTheme);
                Assert.Equal((1, 2), (settings.SelectedPriceListAreaPosition, settings.SelectedThumbnailItemsCount));
                Assert.Equal(new[] { settings.AdditionalPaymentTypesWithTitles[1] }, settings.SelectedAdditionalPaymentTypes);
                Assert.Equal(2, settings.SelectedReceiptPrintingState);
                Assert.True(settings.ShtrihFiscalPreferenceVisible);
            }
        }

        [Fact]
        public async Task InstallingTheMissingUcsDriverDownloadsThisMachinesPackage()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var settings = program.AccountResolver.Resolve<SettingsViewModel>();
                ConfirmDialogRequestedArgs asked = null;
                object download = null;
                settings.ConfirmDialogRequested.Subscribe(a => asked = a);
                settings.DownloadUcsDriversRequested.Subscribe(u => download = u);

                // Checking UCS asks to confirm the driver install; answering Positive with the
                // request's Tag raises the download with a URL.
                settings.UcsCheckedCommand();
                settings.ConfirmDialogResultedCommand(asked.Tag, ConfirmDialogButton.Positive);

                // The URL's target query value must be one of the driver variant keys.
                Assert.Contains(new Uri((string)download).Query.Replace("?target=", ""), settings.UcsDriverVariantStringDictionary.Keys);
            }
        }

        [Fact]
        public async Task CardPaymentsStayOffWithoutAReceiptPrinter()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var settings = program.AccountResolver.Resolve<SettingsViewModel>();

                // Unlike the pinpad test, no UseAtol10 is called here, and both card preferences
                // read back as off after being set.
                settings.SberbankPaymentPreferenceChecked = true;
                settings.UcsPaymentPreferenceChecked = true;

                Assert.False(settings.SberbankPaymentPreferenceChecked);
                Assert.False(settings.UcsPaymentPreferenceChecked);
            }
        }

        [Fact]
        public async Task FeedbackGoesToTheMailProgramWithTheLogs()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                // A line is logged first so that a log file exists to attach.
                program.Application.Resolve<ILogger>().Log("feedback-test");
                var logs = program.Application.Resolve<IAppFileSystemService>().CommonFilesFolder;
                var settings = program.AccountResolver.Resolve<SettingsViewModel>();
                SendLogsArgs sendLogs = null;
                settings.SendLogsRequested.Subscribe(args => sendLogs = args);
                settings.SendLogsCommand();
                var feedback = program.Application.Resolve<FeedbackViewModel>();
                var closed = false;
                feedback.CloseRequest.Subscribe(_ => closed = true);
                feedback.Message = "The printer jams";
                // Written with spaces, brackets and a leading 8, the phone reaches the mail as
                // +79000000001.
                feedback.PhoneNumber = "8 (900) 000-00-01";

                await feedback.SendCommand();

                Assert.Equal(logs.FullName, sendLogs.LogsFolder.FullName);
                Assert.True(closed);
                // The platform records the files it was asked to open; exactly one is expected,
                // and it is parsed as a MIME message.
                var mail = MimeMessage.Load(Assert.Single(program.Root.Platform.OpenedFiles));
                Assert.Contains("The printer jams", mail.TextBody);
                Assert.Contains("+79000000001", mail.TextBody);
                Assert.Contains(Logger.LogFileName, mail.Attachments.Select(t => t.ContentDisposition.FileName));
            }
        }

        [Fact]
        public async Task FeedbackWithAWrongPhoneIsNotSent()
        {
            using (var program = await SignedInProgram.SignIn())
            {
                var feedback = program.Application.Resolve<FeedbackViewModel>();
                feedback.Message = "The printer jams";
                // The phone 12345 is refused: PhoneError is set and no mail file is opened.
                feedback.PhoneNumber = "12345";

                await feedback.SendCommand();

                Assert.NotNull(feedback.PhoneError);
                Assert.Empty(program.Root.Platform.OpenedFiles);
            }
        }
    }
}
