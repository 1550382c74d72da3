/*
 * Exposes localized API response texts as static string properties, each of which looks up a fixed
 * key through one shared ResourceManager. The manager is created on the first read of the
 * ResourceManager property and reused after that, so every string property goes through that
 * getter. The Culture value is passed to every lookup. While Culture is null, each lookup follows
 * the calling thread's UI culture. The only state kept is the cached manager and that culture.
 */
namespace Cydevel.Core.Resources.Strings {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // посредством такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class ApiResponseResources {
        
        /// <summary>
        /// Cached manager shared by all string getters. It stays null until the ResourceManager
        /// getter first runs, and the getters reach it only through that property, never through
        /// this field directly.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Culture handed to every GetString call. It is null by default, and then ResourceManager
        /// resolves each string against the CurrentUICulture of the calling thread at the moment of
        /// the read.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Everything is reached through static members, so no instance state exists, and code
        /// outside the assembly cannot create instances because the constructor is internal.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification="Свойство, возвращающее кэшированный экземпляр, используется рефлексией.")]
        internal ApiResponseResources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The first read builds the manager and stores it. Every later read returns that
                // same object instead of constructing a new one.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must equal the full name of the embedded resource in the
                    // assembly that defines this class. If the namespace or .resx name changes
                    // without this string, the neutral resources cannot be found and GetString
                    // throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Cydevel.Core.Resources.Strings.ApiResponseResources", typeof(ApiResponseResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                // The field is static, so a value set here applies to later reads on every thread.
                // Setting it back to null restores the per-thread UI culture.
                resourceCulture = value;
            }
        }

        public static string department_unavailable_or_blocked {
            get {
                // The key string, not the property name, ties this property to the .resx entry, so
                // renaming the property alone is harmless. Nothing is stored by this getter, so
                // changing Culture between two reads can return different texts.
                return ResourceManager.GetString("department_unavailable_or_blocked", resourceCulture);
            }
        }
    
        /// <summary>
        /// With Culture set to, for example, ru-RU, GetString looks first in the ru-RU satellite
        /// resources, then in those for ru, then in the neutral resources of this assembly, and
        /// returns the first match.
        /// </summary>
        public static string internal_server_error {
            get {
                return ResourceManager.GetString("internal_server_error", resourceCulture);
            }
        }
    
        public static string invalid_api_key_description {
            get {
                return ResourceManager.GetString("invalid_api_key_description", resourceCulture);
            }
        }
    
        public static string login_admin_error {
            get {
                return ResourceManager.GetString("login_admin_error", resourceCulture);
            }
        }
    
        public static string moldy_api {
            get {
                return ResourceManager.GetString("moldy_api", resourceCulture);
            }
        }
    
        public static string networkerror_forbidden {
            get {
                return ResourceManager.GetString("networkerror_forbidden", resourceCulture);
            }
        }
    
        public static string no_available_departments {
            get {
                return ResourceManager.GetString("no_available_departments", resourceCulture);
            }
        }
    
        public static string no_departments_login {
            get {
                return ResourceManager.GetString("no_departments_login", resourceCulture);
            }
        }
    
        public static string referral_card_already_in_use {
            get {
                // When the resources load but hold no entry under this key, GetString returns null
                // rather than throwing. Callers that format or concatenate the result should
                // expect null if the entry is removed from the .resx.
                return ResourceManager.GetString("referral_card_already_in_use", resourceCulture);
            }
        }
    
        public static string referral_card_not_found {
            get {
                return ResourceManager.GetString("referral_card_not_found", resourceCulture);
            }
        }
    
        public static string referral_card_strategy_not_found {
            get {
                return ResourceManager.GetString("referral_card_strategy_not_found", resourceCulture);
            }
        }
    
        public static string referral_card_type_is_blocked {
            get {
                return ResourceManager.GetString("referral_card_type_is_blocked", resourceCulture);
            }
        }
    
        public static string referral_client_not_found {
            get {
                return ResourceManager.GetString("referral_client_not_found", resourceCulture);
            }
        }
    
        public static string referral_client_with_id_not_found {
            get {
                return ResourceManager.GetString("referral_client_with_id_not_found", resourceCulture);
            }
        }
    
        public static string referral_credit_account_error {
            get {
                return ResourceManager.GetString("referral_credit_account_error", resourceCulture);
            }
        }
    
        public static string referral_discount_negative {
            get {
                return ResourceManager.GetString("referral_discount_negative", resourceCulture);
            }
        }
    
        public static string referral_invalid_confirmation_code {
            get {
                return ResourceManager.GetString("referral_invalid_confirmation_code", resourceCulture);
            }
        }
    
        public static string referral_invalid_phone {
            get {
                return ResourceManager.GetString("referral_invalid_phone", resourceCulture);
            }
        }
    
        public static string referral_invalid_request {
            get {
                return ResourceManager.GetString("referral_invalid_request", resourceCulture);
            }
        }
    
        public static string referral_invalid_session {
            get {
                return ResourceManager.GetString("referral_invalid_session", resourceCulture);
            }
        }
    
        public static string referral_not_enough_bonuses {
            get {
                return ResourceManager.GetString("referral_not_enough_bonuses", resourceCulture);
            }
        }
    
        public static string referral_phone_already_in_use {
            get {
                return ResourceManager.GetString("referral_phone_already_in_use", resourceCulture);
            }
        }
    
        public static string referral_referrer_cant_be_changed {
            get {
                return ResourceManager.GetString("referral_referrer_cant_be_changed", resourceCulture);
            }
        }
    
        public static string referral_referrer_card_is_blocked {
            get {
                return ResourceManager.GetString("referral_referrer_card_is_blocked", resourceCulture);
            }
        }
    
        public static string referral_referrer_card_not_found {
            get {
                return ResourceManager.GetString("referral_referrer_card_not_found", resourceCulture);
            }
        }
    
        public static string referral_sale_error {
            get {
                return ResourceManager.GetString("referral_sale_error", resourceCulture);
            }
        }
    
        public static string referral_unexpected_error {
            get {
                return ResourceManager.GetString("referral_unexpected_error", resourceCulture);
            }
        }
    
        public static string tenant_not_found {
            get {
                return ResourceManager.GetString("tenant_not_found", resourceCulture);
            }
        }
    
        public static string unauthorized {
            get {
                return ResourceManager.GetString("unauthorized", resourceCulture);
            }
        }
    
        public static string user_blocked {
            get {
                return ResourceManager.GetString("user_blocked", resourceCulture);
            }
        }
    
        /// <summary>
        /// IgnoreCase is left at its default of false, so the key must match the .resx entry name
        /// exactly, including case and this spelling.
        /// </summary>
        public static string user_does_not_exists {
            get {
                return ResourceManager.GetString("user_does_not_exists", resourceCulture);
            }
        }
    }
}
