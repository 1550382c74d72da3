/*
 * Backs a screen that registers a fiscal mode, corrects a registration or closes the fiscal
 * archive through ICydevelFiscalService. The view binds to the text, switch and flag properties.
 * Each command OR-combines the checked switches into flag values, packs them with the entered
 * numbers into FiscalRegistrationData, and shows a progress bar while it awaits the service. A
 * failed Result or a failed number check raises ConfirmDialogRequest tagged with the command's
 * name, and OnConfirmDialogResult uses that tag to run the command again when the positive button
 * is chosen. Exceptions handed to OnSafeInvokeException are reported and then end with
 * CloseRequest.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Fiscal.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using JetBrains.Annotations;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Fiscal
    {
    [SafeInvoke]
    public sealed partial class FiscalRegistrationViewModel : NotifyObject
        {
        /// <summary>
        /// The four services are required; the constructor throws ArgumentNullException for any
        /// null one, so the methods use them without null checks.
        /// </summary>
        private readonly IUserService _userService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;
        private readonly ICydevelFiscalService _cydevelFiscalService;
        /// <summary>
        /// Bound through Cashier, but the commands fill FiscalRegistrationData.Cashier from the
        /// current user's fiscal name instead.
        /// </summary>
        [ItemCanBeNull] private string _cashier;
        [ItemCanBeNull] private string _inn;
        [ItemCanBeNull] private string _registrationNumber;
        /// <summary>
        /// Tax systems offered as switches. Only the OSN item starts checked. The TaxCode values of the
        /// checked items are combined with OR in the commands, so they act as flags.
        /// </summary>
        private SwitchItem<TaxCode>[] _taxSystem =
          {
            SwitchItem.Create(TaxCode.OSN, "ОСН", true),
            SwitchItem.Create(TaxCode.USN_In, "УСН доход"),
            SwitchItem.Create(TaxCode.USN_InOut, "УСН доход - расход"),
            SwitchItem.Create(TaxCode.ENVD, "ЕНВД"),
            SwitchItem.Create(TaxCode.ESN, "ЕСН"),
            SwitchItem.Create(TaxCode.Patent, "Патент")
          };

        /// <summary>
        /// Operating-mode switches. The OperatingMode values of the checked ones are OR-combined into
        /// one flags value.
        /// </summary>
        private SwitchItem<OperatingMode>[] _operatingMode =
          {
            SwitchItem.Create(global::Fiscal.Data.OperatingMode.Cryptography, "Шифрование"),
            SwitchItem.Create(global::Fiscal.Data.OperatingMode.Autonomous, "Автономный режим"),
            SwitchItem.Create(global::Fiscal.Data.OperatingMode.Auto, "Автоматический режим"),
            SwitchItem.Create(global::Fiscal.Data.OperatingMode.Services, "Применение в сфере услуг"),
            SwitchItem.Create(global::Fiscal.Data.OperatingMode.GamblingBSO, "Режим БСО (иначе – режим чеков)"),
            SwitchItem.Create(global::Fiscal.Data.OperatingMode.Internet, "Применение в Интернет")
          };

        /// <summary>
        /// Non-null while a command awaits the service. Each command sets it before its try block
        /// and clears it in finally, so it is cleared even when the service call throws.
        /// </summary>
        [ItemCanBeNull] private Maybe<ProgressBarInfo> _progressBar;

        /// <summary>
        /// Agent-role switches. The AgentTag values of the checked ones are OR-combined into one flags
        /// value.
        /// </summary>
        private SwitchItem<AgentTag>[] _agent =
          {
            SwitchItem.Create(AgentTag.BankAgent, "Банковский платёжный агент"),
            SwitchItem.Create(AgentTag.BankSubagent, "Банковский платёжный субагент"),
            SwitchItem.Create(AgentTag.PayingAgent, "Платёжный агент"),
            SwitchItem.Create(AgentTag.PayingSubagent, "Платёжный субагент"),
            SwitchItem.Create(AgentTag.Attorney, "Поверенный"),
            SwitchItem.Create(AgentTag.Commissioner, "Комиссионер"),
            SwitchItem.Create(AgentTag.Another, "Иной агент")
          };

        private bool _gambling;
        private bool _lottery;
        /// <summary>
        /// Index into the CorrectionReason values in the order Enum.GetValues returns them;
        /// CorrectionCommand converts it there.
        /// </summary>
        private int _selectedCorrectionReason;
        private bool _inactive;

        /// <summary>
        /// Each request carries the name of the method that raised it as its tag, and
        /// OnConfirmDialogResult switches on that tag.
        /// </summary>
        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } =
          new ViewRequest<ConfirmDialogRequestedArgs>();

        /// <summary>
        /// Raised by CloseCommand and, after any exception reported by OnSafeInvokeException, from
        /// its finally block.
        /// </summary>
        public ViewRequest CloseRequest { get; } = new ViewRequest();

        public string[] CorrectionReasons { get; } =
          {
            FiscalResources.Registration,
            FiscalResources.ReplacementOfFiscalStorage,
            FiscalResources.ChangeOfFiscalDataOperator,
            FiscalResources.ChangeOfUserDetails,
            FiscalResources.ChangeOfSettingsOfCashRegister
          };

        public FiscalRegistrationViewModel(
          ICydevelFiscalService cydevelFiscalService,
          IUserService userService,
          IGlobalAlertDialogService globalAlertDialogService,
          IAnalyticsService analyticsService)
            {
            _cydevelFiscalService = cydevelFiscalService
                                    ?? throw new ArgumentNullException(nameof(cydevelFiscalService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
            _globalAlertDialogService = globalAlertDialogService
                                        ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
            }

        /// <summary>
        /// Sends the exception in args to analytics, then shows its full text in a global alert.
        /// The empty catch swallows any failure of this reporting, so CloseRequest in finally is
        /// raised in every case and the screen closes after any error that reaches this handler.
        /// </summary>
        public void OnSafeInvokeException(MethodExecutionArgs args)
            {
            try
                {
                _analyticsService.Error(args.Exception, false);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
                }
            catch
                {
                }
            finally
                {
                CloseRequest.OnNext();
                }
            }

        public async Task RegistrationCommand()
            {
            // Set before the try so that the finally below clears it whatever the outcome.
            ProgressBar = new ProgressBarInfo("ПЕРЕВЕДИ!!!");
            try
                {
                // Unchecked switches are dropped and the rest are OR-ed onto None. For example,
                // OSN and Patent checked gives TaxCode.OSN | TaxCode.Patent, and no tax switch
                // checked gives TaxCode.None.
                var fiscalData = new FiscalRegistrationData
                                     {
                                     Cashier = _userService.User.GetFiscalName(),
                                     Inn = Inn,
                                     RegistrationNumber = RegistrationNumber,
                                     TaxSystem = TaxSystem.Where(t => t.Checked).Aggregate(TaxCode.None, (code, item) => code | item.Item),
                                     OperatingMode = OperatingMode.Where(t => t.Checked).Aggregate(global::Fiscal.Data.OperatingMode.None, (code, item) => code | item.Item),
                                     Gambling = Gambling,
                                     Lottery = Lottery,
                                     Agent = Agent.Where(t => t.Checked).Aggregate(AgentTag.None, (code, item) => code | item.Item)
                                     };

                Result result = await _cydevelFiscalService.FiscalModeRegister(fiscalData);
                // On success nothing further happens here and the screen stays open. On failure
                // the service's error text is shown with the repeat and cancel labels.
                if (result.Failure)
                    ConfirmDialogRequest
                      .OnNext(new ConfirmDialogRequestedArgs(nameof(RegistrationCommand),
                         result.Error, null, CommonResources.common_repeat, CommonResources.common_cancel));
                }
            finally
                {
                ProgressBar = null;
                }
            }

        public async Task CorrectionCommand()
            {
            ProgressBar = new ProgressBarInfo("ПЕРЕВЕДИ!!!");
            try
                {
                // Same data as in RegistrationCommand, plus the correction reason chosen by index.
                var fiscalData = new FiscalRegistrationData
                                     {
                                     Cashier = _userService.User.GetFiscalName(),
                                     Inn = Inn,
                                     RegistrationNumber = RegistrationNumber,
                                     TaxSystem = TaxSystem.Where(t => t.Checked).Aggregate(TaxCode.None, (code, item) => code | item.Item),
                                     OperatingMode = OperatingMode.Where(t => t.Checked).Aggregate(global::Fiscal.Data.OperatingMode.None, (code, item) => code | item.Item),
                                     Gambling = Gambling,
                                     Lottery = Lottery,
                                     Agent = Agent.Where(t => t.Checked).Aggregate(AgentTag.None, (code, item) => code | item.Item),
                                     CorrectionReason = (CorrectionReason) Enum
                                       .GetValues(typeof(CorrectionReason))
                                       .GetValue(SelectedCorrectionReason)
                                     };

                // A failure reuses the retry dialog pattern, tagged so that a positive answer
                // calls CorrectionCommand again.
                Result result = await _cydevelFiscalService.FiscalModeCorrectRegistration(fiscalData);
                if (result.Failure)
                    ConfirmDialogRequest
                      .OnNext(new ConfirmDialogRequestedArgs(nameof(CorrectionCommand), result.Error,
                         null, CommonResources.common_repeat, CommonResources.common_cancel));
                }
            finally
                {
                ProgressBar = null;
                }
            }

        public async Task CloseArchiveCommand()
            {
            ProgressBar = new ProgressBarInfo("ПЕРЕВЕДИ!!!");
            try
                {
                // Needs no form data. Only the service result decides whether the retry dialog
                // appears.
                Result result = await _cydevelFiscalService.FiscalModeCloseArchive();
                if (result.Failure)
                    ConfirmDialogRequest
                      .OnNext(new ConfirmDialogRequestedArgs(nameof(CloseArchiveCommand), result.Error,
                         null, CommonResources.common_repeat, CommonResources.common_cancel));
                }
            finally
                {
                ProgressBar = null;
                }
            }

        /// <summary>
        /// Only requests the close; the view decides how to act on it.
        /// </summary>
        public void CloseCommand() => CloseRequest.OnNext();

        /// <summary>
        /// Checks the entered INN (10 or 12 digits with its control digits) and registration
        /// number (16 digits). A wrong value raises the same retry dialog as the commands, so the
        /// user can correct it and check again.
        /// </summary>
        public void CheckNumberCommand()
            {
            // The INN is checked first, so at most one message is shown, and a bad INN hides any
            // registration-number error.
            string error = null;
            if (!IsValidInn(Inn))
                error = "Неверный ИНН";
            else if (string.IsNullOrEmpty(RegistrationNumber) || RegistrationNumber.Length != 16 || !RegistrationNumber.All(char.IsDigit))
                error = "Регистрационный номер должен состоять из 16 цифр";

            if (error != null)
                ConfirmDialogRequest
                  .OnNext(new ConfirmDialogRequestedArgs(nameof(CheckNumberCommand), error,
                     null, CommonResources.common_repeat, CommonResources.common_cancel));
            }

        /// <summary>
        /// A 10-digit INN has one control digit, a 12-digit INN two; each is the weighted digit
        /// sum modulo 11, then modulo 10.
        /// </summary>
        private static bool IsValidInn(string inn)
            {
            // Empty strings, any non-digit, and lengths other than 10 or 12 are rejected before
            // any arithmetic, so the weighted sums below index only existing digits.
            if (string.IsNullOrEmpty(inn) || !inn.All(char.IsDigit) || (inn.Length != 10 && inn.Length != 12))
                return false;

            // Weights the first weights.Length digits, then takes the sum modulo 11 and then
            // modulo 10, so a remainder of 10 becomes 0. For digits 1 to 9 with the 10-digit
            // weights: 2+8+30+12+25+54+28+48+72 = 279, 279 % 11 = 4, and 4 % 10 = 4, so
            // "1234567894" passes.
            int ControlDigit(int[] weights) =>
                weights.Select((weight, index) => weight * (inn[index] - '0')).Sum() % 11 % 10;

            if (inn.Length == 10)
                return ControlDigit(new[] { 2, 4, 10, 3, 5, 9, 4, 6, 8 }) == inn[9] - '0';

            // For 12 digits, the first control digit covers digits 0 to 9 and must equal digit 10.
            // The second covers digits 0 to 10, including that first control digit, and must equal
            // digit 11.
            return ControlDigit(new[] { 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 }) == inn[10] - '0'
                   && ControlDigit(new[] { 3, 7, 2, 4, 10, 3, 5, 9, 4, 6, 8 }) == inn[11] - '0';
            }

        /// <summary>
        /// Any button other than Positive, or an unknown tag, does nothing. A rerun reads the
        /// current property values, so edits made before confirming are used. The method is async
        /// void, so its callers cannot await the rerun.
        /// </summary>
        public async void OnConfirmDialogResult(string tag, ConfirmDialogButton confirmDialogButton)
            {
            switch (tag)
                {
                case nameof(RegistrationCommand) when confirmDialogButton == ConfirmDialogButton.Positive:
                    await RegistrationCommand();
                    break;
                case nameof(CorrectionCommand) when confirmDialogButton == ConfirmDialogButton.Positive:
                    await CorrectionCommand();
                    break;
                case nameof(CloseArchiveCommand) when confirmDialogButton == ConfirmDialogButton.Positive:
                    await CloseArchiveCommand();
                    break;
                case nameof(CheckNumberCommand) when confirmDialogButton == ConfirmDialogButton.Positive:
                    CheckNumberCommand();
                    break;
                }
            }


        /// <summary>
        /// Null when no operation is running.
        /// </summary>
        [ItemCanBeNull]
        public Maybe<ProgressBarInfo> ProgressBar
            {
            get => _progressBar;
            set => Set(ref _progressBar, value);
            }

        public bool Inactive
            {
            get => _inactive;
            set => Set(ref _inactive, value);
            }

        public int SelectedCorrectionReason
            {
            get => _selectedCorrectionReason;
            set => Set(ref _selectedCorrectionReason, value);
            }

        [ItemCanBeNull]
        public string Cashier
            {
            get => _cashier;
            set => Set(ref _cashier, value);
            }

        [ItemCanBeNull]
        public string Inn
            {
            get => _inn;
            set => Set(ref _inn, value);
            }

        [ItemCanBeNull]
        public string RegistrationNumber
            {
            get => _registrationNumber;
            set => Set(ref _registrationNumber, value);
            }

        /// <summary>
        /// Commands read whatever array is current, so replacing it changes which switches are
        /// combined into TaxSystem.
        /// </summary>
        public SwitchItem<TaxCode>[] TaxSystem
            {
            get => _taxSystem;
            set => Set(ref _taxSystem, value);
            }

        /// <summary>
        /// This property shares its name with the enum type, which is why the field initializer and
        /// the commands qualify the enum as global::Fiscal.Data.OperatingMode.
        /// </summary>
        public SwitchItem<OperatingMode>[] OperatingMode
            {
            get => _operatingMode;
            set => Set(ref _operatingMode, value);
            }

        public bool Gambling
            {
            get => _gambling;
            set => Set(ref _gambling, value);
            }

        public bool Lottery
            {
            get => _lottery;
            set => Set(ref _lottery, value);
            }

        /// <summary>
        /// Combined into FiscalRegistrationData.Agent the same way, starting from AgentTag.None.
        /// </summary>
        public SwitchItem<AgentTag>[] Agent
            {
            get => _agent;
            set => Set(ref _agent, value);
            }
        }
    }
