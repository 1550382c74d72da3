namespace Cydevel.Core.Resources.Strings {
    /// <summary>
    ///   Класс ресурса со строгой типизацией; предназначен для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class FromAndroidResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FromAndroidResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cydevel.Core.Resources.Strings.FromAndroidResources", typeof(FromAndroidResources).Assembly);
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
        ///   Ищет локализованную строку, похожую на За кассиром.
        /// </summary>
        public static string amount_caps {
            get {
                return ResourceManager.GetString("amount_caps", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Назад.
        /// </summary>
        public static string back {
            get {
                return ResourceManager.GetString("back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проблема со связью..
        /// </summary>
        public static string bad_connection {
            get {
                return ResourceManager.GetString("bad_connection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Очистить локальную базу.
        /// </summary>
        public static string clean_base {
            get {
                return ResourceManager.GetString("clean_base", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полученная информация будет удалена из данного устройства..
        /// </summary>
        public static string clean_base_question {
            get {
                return ResourceManager.GetString("clean_base_question", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Одноименные категории.
        /// </summary>
        public static string common_checks {
            get {
                return ResourceManager.GetString("common_checks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка соединения с сервером. Проверьте соединение с интернетом или обратитесь в поддержку..
        /// </summary>
        public static string connection_error {
            get {
                return ResourceManager.GetString("connection_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на По.
        /// </summary>
        public static string date_end_range_text {
            get {
                return ResourceManager.GetString("date_end_range_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на С.
        /// </summary>
        public static string date_range_text {
            get {
                return ResourceManager.GetString("date_range_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата: .
        /// </summary>
        public static string date_text {
            get {
                return ResourceManager.GetString("date_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справочник.
        /// </summary>
        public static string guide_title {
            get {
                return ResourceManager.GetString("guide_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Данные успешно удалены..
        /// </summary>
        public static string item_deleted {
            get {
                return ResourceManager.GetString("item_deleted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Товар по штрих-коду %s не найден в справочнике. Обновите этот справочник, нажав кнопку обновить..
        /// </summary>
        public static string item_not_found {
            get {
                return ResourceManager.GetString("item_not_found", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подождите, данные загружаются..
        /// </summary>
        public static string loading_sales_to_return {
            get {
                return ResourceManager.GetString("loading_sales_to_return", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мои продажи.
        /// </summary>
        public static string my_sales_title {
            get {
                return ResourceManager.GetString("my_sales_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Точек продажи не найдено..
        /// </summary>
        public static string no_trade_point {
            get {
                return ResourceManager.GetString("no_trade_point", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки.
        /// </summary>
        public static string options_title {
            get {
                return ResourceManager.GetString("options_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить заказ?.
        /// </summary>
        public static string order_cancel_button {
            get {
                return ResourceManager.GetString("order_cancel_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменен.
        /// </summary>
        public static string order_canceled {
            get {
                return ResourceManager.GetString("order_canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменить состояние.
        /// </summary>
        public static string order_change_status {
            get {
                return ResourceManager.GetString("order_change_status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить.
        /// </summary>
        public static string order_change_status_to_canceled {
            get {
                return ResourceManager.GetString("order_change_status_to_canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнен.
        /// </summary>
        public static string order_change_status_to_finish {
            get {
                return ResourceManager.GetString("order_change_status_to_finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Готов.
        /// </summary>
        public static string order_change_status_to_ready {
            get {
                return ResourceManager.GetString("order_change_status_to_ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнен.
        /// </summary>
        public static string order_finish {
            get {
                return ResourceManager.GetString("order_finish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выполнить?.
        /// </summary>
        public static string order_finish_button {
            get {
                return ResourceManager.GetString("order_finish_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Загрузка....
        /// </summary>
        public static string order_loading {
            get {
                return ResourceManager.GetString("order_loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нужна оплата по карте.
        /// </summary>
        public static string order_need_online_payment {
            get {
                return ResourceManager.GetString("order_need_online_payment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить?.
        /// </summary>
        public static string order_need_refresh {
            get {
                return ResourceManager.GetString("order_need_refresh", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Примечание.
        /// </summary>
        public static string order_note {
            get {
                return ResourceManager.GetString("order_note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Просрочен.
        /// </summary>
        public static string order_online_payment_false {
            get {
                return ResourceManager.GetString("order_online_payment_false", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплачено.
        /// </summary>
        public static string order_online_payment_true {
            get {
                return ResourceManager.GetString("order_online_payment_true", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Готово.
        /// </summary>
        public static string order_ready {
            get {
                return ResourceManager.GetString("order_ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщить.
        /// </summary>
        public static string order_ready_button {
            get {
                return ResourceManager.GetString("order_ready_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновление....
        /// </summary>
        public static string order_refreshing {
            get {
                return ResourceManager.GetString("order_refreshing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В работе.
        /// </summary>
        public static string order_status_in_work {
            get {
                return ResourceManager.GetString("order_status_in_work", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сделан.
        /// </summary>
        public static string order_status_ready {
            get {
                return ResourceManager.GetString("order_status_ready", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заказы.
        /// </summary>
        public static string orders_title {
            get {
                return ResourceManager.GetString("orders_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нажмите назад еще раз для выхода из программы.
        /// </summary>
        public static string press_back {
            get {
                return ResourceManager.GetString("press_back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возврат.
        /// </summary>
        public static string refund_title {
            get {
                return ResourceManager.GetString("refund_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Возвращено .
        /// </summary>
        public static string refunded_text {
            get {
                return ResourceManager.GetString("refunded_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчет.
        /// </summary>
        public static string report_title {
            get {
                return ResourceManager.GetString("report_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменить.
        /// </summary>
        public static string sale_back_button {
            get {
                return ResourceManager.GetString("sale_back_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Назад.
        /// </summary>
        public static string sale_back_to_items_button {
            get {
                return ResourceManager.GetString("sale_back_to_items_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на За бонусную карту.
        /// </summary>
        public static string sale_bonus {
            get {
                return ResourceManager.GetString("sale_bonus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Списать с бонусного счета :.
        /// </summary>
        public static string sale_bonus_card {
            get {
                return ResourceManager.GetString("sale_bonus_card", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сканировать бонусную карту.
        /// </summary>
        public static string sale_bonus_scan_button {
            get {
                return ResourceManager.GetString("sale_bonus_scan_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Размер скидки %s бонусов.
        /// </summary>
        public static string sale_bonuses {
            get {
                return ResourceManager.GetString("sale_bonuses", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма наличными :.
        /// </summary>
        public static string sale_cash {
            get {
                return ResourceManager.GetString("sale_cash", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма безналом :.
        /// </summary>
        public static string sale_cashless {
            get {
                return ResourceManager.GetString("sale_cashless", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string sale_close_button {
            get {
                return ResourceManager.GetString("sale_close_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отмена операции. Вы уверены?.
        /// </summary>
        public static string sale_delete_sale_question {
            get {
                return ResourceManager.GetString("sale_delete_sale_question", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на К оплате.
        /// </summary>
        public static string sale_for_payment {
            get {
                return ResourceManager.GetString("sale_for_payment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплачено по чеку.
        /// </summary>
        public static string sale_paid_by_check {
            get {
                return ResourceManager.GetString("sale_paid_by_check", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплата.
        /// </summary>
        public static string sale_payment_title {
            get {
                return ResourceManager.GetString("sale_payment_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продажа выполнена успешно.
        /// </summary>
        public static string sale_sended_title {
            get {
                return ResourceManager.GetString("sale_sended_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продажи.
        /// </summary>
        public static string sale_title {
            get {
                return ResourceManager.GetString("sale_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подождите, данные загружаются.
        /// </summary>
        public static string sales_loading {
            get {
                return ResourceManager.GetString("sales_loading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на История.
        /// </summary>
        public static string sales_title {
            get {
                return ResourceManager.GetString("sales_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выключить сканер штрихкодов.
        /// </summary>
        public static string scaner_off {
            get {
                return ResourceManager.GetString("scaner_off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить сканер штрихкодов.
        /// </summary>
        public static string scaner_on {
            get {
                return ResourceManager.GetString("scaner_on", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип возврата :.
        /// </summary>
        public static string show_refund_item_refund_type_title {
            get {
                return ResourceManager.GetString("show_refund_item_refund_type_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма возврата :.
        /// </summary>
        public static string show_refund_item_summ_for_refund {
            get {
                return ResourceManager.GetString("show_refund_item_summ_for_refund", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество продано.
        /// </summary>
        public static string soled_text {
            get {
                return ResourceManager.GetString("soled_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Назад.
        /// </summary>
        public static string startup_wizard_step_intro_go_back_text {
            get {
                return ResourceManager.GetString("startup_wizard_step_intro_go_back_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вперед.
        /// </summary>
        public static string startup_wizard_step_intro_go_forward_text {
            get {
                return ResourceManager.GetString("startup_wizard_step_intro_go_forward_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Включить поиск.
        /// </summary>
        public static string text_on {
            get {
                return ResourceManager.GetString("text_on", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на с.
        /// </summary>
        public static string time_begin_range_text {
            get {
                return ResourceManager.GetString("time_begin_range_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на по.
        /// </summary>
        public static string time_end_range_text {
            get {
                return ResourceManager.GetString("time_end_range_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Истекло время ожидания.
        /// </summary>
        public static string timeout {
            get {
                return ResourceManager.GetString("timeout", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Итог: .
        /// </summary>
        public static string total_text {
            get {
                return ResourceManager.GetString("total_text", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для данного пользователя торговых точек не найдено..
        /// </summary>
        public static string trade_point_unknown {
            get {
                return ResourceManager.GetString("trade_point_unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неопределенная ошибка сервера. Проверьте целостность базы данных или обратитесь в поддержку..
        /// </summary>
        public static string undefined_error {
            get {
                return ResourceManager.GetString("undefined_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователь заблокирован или не существует..
        /// </summary>
        public static string user_blocked_or_does_not_exists {
            get {
                return ResourceManager.GetString("user_blocked_or_does_not_exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string whats_new_close_button {
            get {
                return ResourceManager.GetString("whats_new_close_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Далее.
        /// </summary>
        public static string whats_new_next_button {
            get {
                return ResourceManager.GetString("whats_new_next_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пропустить.
        /// </summary>
        public static string whats_new_skip_button {
            get {
                return ResourceManager.GetString("whats_new_skip_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Временной диапазон неверен. Конец диапазона не может быть меньше начала..
        /// </summary>
        public static string wrong_date_range {
            get {
                return ResourceManager.GetString("wrong_date_range", resourceCulture);
            }
        }
    }
}
