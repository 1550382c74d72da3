namespace Cydevel.Core.Resources.Strings {
    /// <summary>
    ///   Класс ресурса со строгой типизацией; предназначен для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class FiscalResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FiscalResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cydevel.Core.Resources.Strings.FiscalResources", typeof(FiscalResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсам с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Админ. пароль.
        /// </summary>
        public static string AccessPassword {
            get {
                return ResourceManager.GetString("AccessPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Это фискальный регистратор с ФН (ОФД)?.
        /// </summary>
        public static string AskIsOfdPrinter {
            get {
                return ResourceManager.GetString("AskIsOfdPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Atol 2.0.
        /// </summary>
        public static string AtolProtocolAtol2 {
            get {
                return ResourceManager.GetString("AtolProtocolAtol2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Atol 3.0.
        /// </summary>
        public static string AtolProtocolAtol3 {
            get {
                return ResourceManager.GetString("AtolProtocolAtol3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По-умолчанию.
        /// </summary>
        public static string AtolProtocolDefault {
            get {
                return ResourceManager.GetString("AtolProtocolDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выключить сканер штрихкодов.
        /// </summary>
        public static string BarcodeScannerDisabled {
            get {
                return ResourceManager.GetString("BarcodeScannerDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить сканер штрихкодов.
        /// </summary>
        public static string BarcodeScannerEnabled {
            get {
                return ResourceManager.GetString("BarcodeScannerEnabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бит.
        /// </summary>
        public static string Bit {
            get {
                return ResourceManager.GetString("Bit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Битов в байте.
        /// </summary>
        public static string BitsInByte {
            get {
                return ResourceManager.GetString("BitsInByte", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коррекция расхода.
        /// </summary>
        public static string BuyCorrection {
            get {
                return ResourceManager.GetString("BuyCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коррекция возврата расхода.
        /// </summary>
        public static string BuyRefundCorrection {
            get {
                return ResourceManager.GetString("BuyRefundCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Я сам(а).
        /// </summary>
        public static string ByMyself {
            get {
                return ResourceManager.GetString("ByMyself", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По предписанию налогового органа.
        /// </summary>
        public static string ByTaxServiceOrder {
            get {
                return ResourceManager.GetString("ByTaxServiceOrder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внесение.
        /// </summary>
        public static string CashIncomeButton {
            get {
                return ResourceManager.GetString("CashIncomeButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внести.
        /// </summary>
        public static string CashIncomeDialogConfirmButton {
            get {
                return ResourceManager.GetString("CashIncomeDialogConfirmButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внесение денег в кассу.
        /// </summary>
        public static string CashIncomeDialogTitle {
            get {
                return ResourceManager.GetString("CashIncomeDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется внесение денег в кассовое устройство....
        /// </summary>
        public static string CashIncomming {
            get {
                return ResourceManager.GetString("CashIncomming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Инкассация.
        /// </summary>
        public static string CashOutcomeButton {
            get {
                return ResourceManager.GetString("CashOutcomeButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить.
        /// </summary>
        public static string CashOutcomeDialogConfirmButton {
            get {
                return ResourceManager.GetString("CashOutcomeDialogConfirmButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить сумму наличности в кассе.
        /// </summary>
        public static string CashOutcomeDialogTitle {
            get {
                return ResourceManager.GetString("CashOutcomeDialogTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется установка суммы наличности в кассе....
        /// </summary>
        public static string CashOutcomming {
            get {
                return ResourceManager.GetString("CashOutcomming", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Замена ответственного лица при расчетах.
        /// </summary>
        public static string ChangeOfFiscalDataOperator {
            get {
                return ResourceManager.GetString("ChangeOfFiscalDataOperator", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменение параметров регистрации в связи с заменой фискального накопителя.
        /// </summary>
        public static string ChangeOfSettingsOfCashRegister {
            get {
                return ResourceManager.GetString("ChangeOfSettingsOfCashRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменение реквизитов пользователя.
        /// </summary>
        public static string ChangeOfUserDetails {
            get {
                return ResourceManager.GetString("ChangeOfUserDetails", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать чека....
        /// </summary>
        public static string CheckPrinting {
            get {
                return ResourceManager.GetString("CheckPrinting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка печати чека.
        /// </summary>
        public static string CheckPrintingError {
            get {
                return ResourceManager.GetString("CheckPrintingError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скорость com-порта.
        /// </summary>
        public static string ComPortSpeed {
            get {
                return ResourceManager.GetString("ComPortSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключение к принтеру.
        /// </summary>
        public static string ConnectionToAtolPrinter {
            get {
                return ResourceManager.GetString("ConnectionToAtolPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключение к принтеру  ШТРИХ-М.
        /// </summary>
        public static string ConnectionToShtrihPrinter {
            get {
                return ResourceManager.GetString("ConnectionToShtrihPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключение к принтеру VikiPrint.
        /// </summary>
        public static string ConnectionToVikiPrintPrinter {
            get {
                return ResourceManager.GetString("ConnectionToVikiPrintPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Чек коррекции.
        /// </summary>
        public static string CorrectionCheck {
            get {
                return ResourceManager.GetString("CorrectionCheck", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Основание коррекции.
        /// </summary>
        public static string CorrectionReason {
            get {
                return ResourceManager.GetString("CorrectionReason", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата документа коррекции.
        /// </summary>
        public static string CorrectionReasonDocumentDate {
            get {
                return ResourceManager.GetString("CorrectionReasonDocumentDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер документа коррекции.
        /// </summary>
        public static string CorrectionReasonDocumentNumber {
            get {
                return ResourceManager.GetString("CorrectionReasonDocumentNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип основания коррекции.
        /// </summary>
        public static string CorrectionReasonType {
            get {
                return ResourceManager.GetString("CorrectionReasonType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать чека коррекции....
        /// </summary>
        public static string CorrectionReceiptPrinting {
            get {
                return ResourceManager.GetString("CorrectionReceiptPrinting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип чека.
        /// </summary>
        public static string CorrectionType {
            get {
                return ResourceManager.GetString("CorrectionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройство.
        /// </summary>
        public static string Device {
            get {
                return ResourceManager.GetString("Device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выключить сканер штрихкодов.
        /// </summary>
        public static string DisableBarcodeScanner {
            get {
                return ResourceManager.GetString("DisableBarcodeScanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Утилизация.
        /// </summary>
        public static string Discarded {
            get {
                return ResourceManager.GetString("Discarded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить сканер штрихкодов.
        /// </summary>
        public static string EnableBarcodeScanner {
            get {
                return ResourceManager.GetString("EnableBarcodeScanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите com-порт.
        /// </summary>
        public static string EnterComPort {
            get {
                return ResourceManager.GetString("EnterComPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФФД 1.0.
        /// </summary>
        public static string FfdVersion100 {
            get {
                return ResourceManager.GetString("FfdVersion100", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФФД 1.05.
        /// </summary>
        public static string FfdVersion105 {
            get {
                return ResourceManager.GetString("FfdVersion105", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Автоматически определять версию ФФД.
        /// </summary>
        public static string FfdVersionAuto {
            get {
                return ResourceManager.GetString("FfdVersionAuto", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Версия ФФД.
        /// </summary>
        public static string FfdVersionTitle {
            get {
                return ResourceManager.GetString("FfdVersionTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление информации... Это может занять некоторое время....
        /// </summary>
        public static string InformationUpdating {
            get {
                return ResourceManager.GetString("InformationUpdating", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установлен.
        /// </summary>
        public static string Installed {
            get {
                return ResourceManager.GetString("Installed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установить драйвер USB.
        /// </summary>
        public static string InstallUsbDriver {
            get {
                return ResourceManager.GetString("InstallUsbDriver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IP-адрес.
        /// </summary>
        public static string IpAddress {
            get {
                return ResourceManager.GetString("IpAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IP-порт.
        /// </summary>
        public static string IpPort {
            get {
                return ResourceManager.GetString("IpPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Модель ККМ.
        /// </summary>
        public static string KktModel {
            get {
                return ResourceManager.GetString("KktModel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Mac-адрес.
        /// </summary>
        public static string MacAddress {
            get {
                return ResourceManager.GetString("MacAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть денежный ящик....
        /// </summary>
        public static string MoneyBoxDrawerOpenButton {
            get {
                return ResourceManager.GetString("MoneyBoxDrawerOpenButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется открытие ящика....
        /// </summary>
        public static string MoneyBoxDrawerOpenning {
            get {
                return ResourceManager.GetString("MoneyBoxDrawerOpenning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма наличности в кассе.
        /// </summary>
        public static string MoneyBoxSummLabel {
            get {
                return ResourceManager.GetString("MoneyBoxSummLabel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На текущей платформе принтер Штрих-М не доступен.
        /// </summary>
        public static string NotAvailableOnEvotor {
            get {
                return ResourceManager.GetString("NotAvailableOnEvotor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Аномалия счетчика.
        /// </summary>
        public static string Oddity {
            get {
                return ResourceManager.GetString("Oddity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Связь с ОФД.
        /// </summary>
        public static string OfdConnection {
            get {
                return ResourceManager.GetString("OfdConnection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Передача данных в ОФД....
        /// </summary>
        public static string OfdSendingText {
            get {
                return ResourceManager.GetString("OfdSendingText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Открыть смену.
        /// </summary>
        public static string OpenSessionButton {
            get {
                return ResourceManager.GetString("OpenSessionButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Срок эксплуатации кассы закончился. Свяжитесь с сервисным центром..
        /// </summary>
        public static string OverSessionDialogText {
            get {
                return ResourceManager.GetString("OverSessionDialogText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Четность.
        /// </summary>
        public static string Parity {
            get {
                return ResourceManager.GetString("Parity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип оплаты.
        /// </summary>
        public static string PaymentType {
            get {
                return ResourceManager.GetString("PaymentType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Порт.
        /// </summary>
        public static string Port {
            get {
                return ResourceManager.GetString("Port", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не печатать чек чеки по операциям безнала.
        /// </summary>
        public static string PrintBankReceiptModeNotPrint {
            get {
                return ResourceManager.GetString("PrintBankReceiptModeNotPrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать чейчки по операциям безнала.
        /// </summary>
        public static string PrintBankReceiptModePrint {
            get {
                return ResourceManager.GetString("PrintBankReceiptModePrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать чеки по операциям безнала.
        /// </summary>
        public static string PrintBankReceiptModeTitle {
            get {
                return ResourceManager.GetString("PrintBankReceiptModeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка соединения с печатающим устройством..
        /// </summary>
        public static string PrinterConnectionError {
            get {
                return ResourceManager.GetString("PrinterConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать невозможна. Не подключен принтер, превышен срок эксплуатации ККМ или не фискализирована.
        /// </summary>
        public static string printing_disabled_error {
            get {
                return ResourceManager.GetString("printing_disabled_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать на кассовом аппарате через Атол.
        /// </summary>
        public static string PrintingByAtol {
            get {
                return ResourceManager.GetString("PrintingByAtol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать на ККМ АТОЛ 10-Ф.
        /// </summary>
        public static string PrintingByAtol10 {
            get {
                return ResourceManager.GetString("PrintingByAtol10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать на кассовом аппарате через АТОЛ.
        /// </summary>
        public static string PrintingByShtrih {
            get {
                return ResourceManager.GetString("PrintingByShtrih", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать на кассовом аппарате через VikiPrint.
        /// </summary>
        public static string PrintingByVikiPrint {
            get {
                return ResourceManager.GetString("PrintingByVikiPrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не печатать при оплате из магазина (только электронный).
        /// </summary>
        public static string PrintReceiptModeByRequest {
            get {
                return ResourceManager.GetString("PrintReceiptModeByRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не печатать кассовый/товарный чек при оплате из магазина.
        /// </summary>
        public static string PrintReceiptModeOnlyElectron {
            get {
                return ResourceManager.GetString("PrintReceiptModeOnlyElectron", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать кассовый/товарный чек при оплате всегда.
        /// </summary>
        public static string PrintReceiptModePrint {
            get {
                return ResourceManager.GetString("PrintReceiptModePrint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать чеки при оплате из точки.
        /// </summary>
        public static string PrintReceiptModeTitle {
            get {
                return ResourceManager.GetString("PrintReceiptModeTitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Протокол.
        /// </summary>
        public static string Protocol {
            get {
                return ResourceManager.GetString("Protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печать чеков по платежам отключена.
        /// </summary>
        public static string ReceiptPrintingDisabled {
            get {
                return ResourceManager.GetString("ReceiptPrintingDisabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройка чеков.
        /// </summary>
        public static string ReceiptSettings {
            get {
                return ResourceManager.GetString("ReceiptSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация.
        /// </summary>
        public static string Registration {
            get {
                return ResourceManager.GetString("Registration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Замена фискального накопителя.
        /// </summary>
        public static string ReplacementOfFiscalStorage {
            get {
                return ResourceManager.GetString("ReplacementOfFiscalStorage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет X.
        /// </summary>
        public static string ReportXButton {
            get {
                return ResourceManager.GetString("ReportXButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется печать отчета....
        /// </summary>
        public static string ReportXPrinting {
            get {
                return ResourceManager.GetString("ReportXPrinting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет Z.
        /// </summary>
        public static string ReportZButton {
            get {
                return ResourceManager.GetString("ReportZButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется завершение смены....
        /// </summary>
        public static string ReportZPrinting {
            get {
                return ResourceManager.GetString("ReportZPrinting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановление.
        /// </summary>
        public static string Restore {
            get {
                return ResourceManager.GetString("Restore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановить настройки через телефон?.
        /// </summary>
        public static string RestoreAtolSettingsRequest {
            get {
                return ResourceManager.GetString("RestoreAtolSettingsRequest", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отложенная с отчетом.
        /// </summary>
        public static string sberbank_delay_cut {
            get {
                return ResourceManager.GetString("sberbank_delay_cut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ножом.
        /// </summary>
        public static string sberbank_knife_cut {
            get {
                return ResourceManager.GetString("sberbank_knife_cut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без отрезания.
        /// </summary>
        public static string sberbank_none_cut {
            get {
                return ResourceManager.GetString("sberbank_none_cut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Только один чек.
        /// </summary>
        public static string sberbank_one_check {
            get {
                return ResourceManager.GetString("sberbank_one_check", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Два и более чека.
        /// </summary>
        public static string sberbank_two_checks {
            get {
                return ResourceManager.GetString("sberbank_two_checks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключение сканера штрихкодов.
        /// </summary>
        public static string ScannerConnectionError {
            get {
                return ResourceManager.GetString("ScannerConnectionError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Товар с таким штрих-кодом не найден..
        /// </summary>
        public static string ScannerProductNotFount {
            get {
                return ResourceManager.GetString("ScannerProductNotFount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск по com-портам....
        /// </summary>
        public static string SearchByComPort {
            get {
                return ResourceManager.GetString("SearchByComPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поиск по com-портам и скоростям...
        /// </summary>
        public static string SearchByComPortSpeed {
            get {
                return ResourceManager.GetString("SearchByComPortSpeed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите com-порт с устройством..
        /// </summary>
        public static string SelectComPort {
            get {
                return ResourceManager.GetString("SelectComPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите com-порт с ОФД.
        /// </summary>
        public static string SelectOfdComPort {
            get {
                return ResourceManager.GetString("SelectOfdComPort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коррекция прихода.
        /// </summary>
        public static string SellCorrection {
            get {
                return ResourceManager.GetString("SellCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Коррекция возврата прихода.
        /// </summary>
        public static string SellRefundCorrection {
            get {
                return ResourceManager.GetString("SellRefundCorrection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена открыта.
        /// </summary>
        public static string SessionOpened {
            get {
                return ResourceManager.GetString("SessionOpened", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполняется открытие смены....
        /// </summary>
        public static string SessionOpenning {
            get {
                return ResourceManager.GetString("SessionOpenning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Bluetooth.
        /// </summary>
        public static string ShtrihPortBluetooth {
            get {
                return ResourceManager.GetString("ShtrihPortBluetooth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Serial.
        /// </summary>
        public static string ShtrihPortSerial {
            get {
                return ResourceManager.GetString("ShtrihPortSerial", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Socket.
        /// </summary>
        public static string ShtrihPortSocket {
            get {
                return ResourceManager.GetString("ShtrihPortSocket", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скорость.
        /// </summary>
        public static string Speed {
            get {
                return ResourceManager.GetString("Speed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стоповые биты.
        /// </summary>
        public static string StopBits {
            get {
                return ResourceManager.GetString("StopBits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без НДС.
        /// </summary>
        public static string TaxVat0 {
            get {
                return ResourceManager.GetString("TaxVat0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 10%.
        /// </summary>
        public static string TaxVat10 {
            get {
                return ResourceManager.GetString("TaxVat10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 10/110%.
        /// </summary>
        public static string TaxVat105 {
            get {
                return ResourceManager.GetString("TaxVat105", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 7% (на часть суммы).
        /// </summary>
        public static string TaxVat107 {
            get {
                return ResourceManager.GetString("TaxVat107", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 10% (на часть суммы).
        /// </summary>
        public static string TaxVat110 {
            get {
                return ResourceManager.GetString("TaxVat110", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 18% (на часть суммы).
        /// </summary>
        public static string TaxVat118 {
            get {
                return ResourceManager.GetString("TaxVat118", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 18% (на всю сумму).
        /// </summary>
        public static string TaxVat18 {
            get {
                return ResourceManager.GetString("TaxVat18", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 5% (на всю сумму).
        /// </summary>
        public static string TaxVat5 {
            get {
                return ResourceManager.GetString("TaxVat5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС 7%.
        /// </summary>
        public static string TaxVat7 {
            get {
                return ResourceManager.GetString("TaxVat7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС по секциям.
        /// </summary>
        public static string TaxVatByDepartment {
            get {
                return ResourceManager.GetString("TaxVatByDepartment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не изменять ставку НДС.
        /// </summary>
        public static string TaxVatNo {
            get {
                return ResourceManager.GetString("TaxVatNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС на каждую позицию.
        /// </summary>
        public static string TaxVatOnItem {
            get {
                return ResourceManager.GetString("TaxVatOnItem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Попробовать заново подключиться к ККТ!.
        /// </summary>
        public static string TryConnectToPrinterAgainButton {
            get {
                return ResourceManager.GetString("TryConnectToPrinterAgainButton", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль.
        /// </summary>
        public static string UserPassword {
            get {
                return ResourceManager.GetString("UserPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка работоспособности устройства.
        /// </summary>
        public static string VikiComProxyButtonTitle {
            get {
                return ResourceManager.GetString("VikiComProxyButtonTitle", resourceCulture);
            }
        }
    }
}
