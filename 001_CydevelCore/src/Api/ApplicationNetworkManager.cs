/*
 * Turns the answers of the application REST calls into Results, statuses and user messages, and
 * relays changes in network availability as an event. Each call method first asks the REST client,
 * checks the NotFound case for its own text, and passes everything else to DataPackageToResult.
 * The static helpers share one rule: a code from 200 to 299 is success. On failure the supplied
 * handler runs first, its answer is stored in ErrorHandled on the package, and the user message
 * comes from GetErrorMessage.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Features.DemoMode;
using Cydevel.Core.Helpers;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Api
{
    /// <summary>
    /// Wraps the application-level REST calls into Results, and holds the helpers that turn any
    /// server answer (a DataPackage) into a Result, a status or a message for the user.
    /// </summary>
    internal sealed class ApplicationNetworkManager : IApplicationNetworkManager
    {
        private readonly IApplicationRestApi _applicationRestApi;

        /// <summary>
        /// Raised from OnNetworkAvailabilityChanged with the new availability flag.
        /// </summary>
        public event EventHandler<NetworkConnectionStatusChangedArgs> NetworkConnectionStatusChanged;

        public ApplicationNetworkManager(IApplicationRestApi applicationRestApi)
        {
            // Checked once here, so the call methods can use the client without a null check.
            _applicationRestApi = applicationRestApi ?? throw new ArgumentNullException(nameof(applicationRestApi));
            // NetworkChange is a process-wide static event, so each instance relays every
            // availability change for as long as it exists.
            NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
        }

        public Task<bool> IsConnected()
        {
            // GetIsNetworkAvailable only tells whether any network connection is up, not whether
            // the server answers. The synchronous value is wrapped in a completed task.
            return Task.FromResult(NetworkInterface.GetIsNetworkAvailable());
        }

        public async Task<Result<TenantModel>> GetTenantModel(string tenant)
        {
            if (tenant == null)
                throw new ArgumentNullException(nameof(tenant));

            var dataPackage = await _applicationRestApi.GetTenantModel(tenant).ConfigureAwait(false);
            // Checked before the generic path so that a missing tenant gets its own text rather
            // than the code's generic text or the server's message.
            if (dataPackage.Code == DataPackageCode.NotFound)
                return Result.Fail<TenantModel>(ApiResponseResources.tenant_not_found);

            // The response is passed through unchanged. With NoGlobalErrors every failure carries
            // a message.
            return DataPackageToResult(dataPackage, t => t, NoGlobalErrors);
        }

        public async Task<Result<Token>> Login(string tenant, string login, string password)
        {
            if (tenant == null)
                throw new ArgumentNullException(nameof(tenant));

            // The demo account signs in here with its fixed token, so demo mode runs without a server.
            if (tenant == DemoData.Account.Tenant && login == DemoData.Account.Login && password == DemoData.Account.Password)
                return Result.Ok(new Token { AccessToken = DemoData.Account.AccessToken, RefreshToken = DemoData.Account.RefreshToken, UserId = DemoData.Account.UserId, ExpirationDate = DateTime.MaxValue });

            var dataPackage = await _applicationRestApi.Login(tenant, login, password).ConfigureAwait(false);
            // A response that carries an authorization error is returned as a success whatever the
            // code, so the caller reads ErrorDescription from the token. Because this runs before
            // the NotFound check, a 404 with such a response also comes back as Ok.
            if (dataPackage.Response != null && dataPackage.Response.ErrorDescription != AuthorizationError.None)
                return Result.Ok(dataPackage.Response);
            if (dataPackage.Code == DataPackageCode.NotFound)
                return Result.Fail<Token>(ApiResponseResources.tenant_not_found);

            return DataPackageToResult(dataPackage, t => t, NoGlobalErrors);
        }

        public async Task<Result> ResetPassword(string email, string tenant)
        {
            if (tenant == null)
                throw new ArgumentNullException(nameof(tenant));

            var dataPackage = await _applicationRestApi.ResetPassword(tenant, email).ConfigureAwait(false);
            // For a password reset, NotFound means the user is unknown, not the tenant.
            if (dataPackage.Code == DataPackageCode.NotFound)
                return Result.Fail(ApiResponseResources.user_does_not_exists);

            return DataPackageToResult(dataPackage, NoGlobalErrors);
        }

        #region Answer helpers

        /// <summary>
        /// A 2xx answer becomes a success with the converted response; any other a failure with
        /// the message for the user, or with none when the global handler has already reacted.
        /// </summary>
        public static Result<TResult> DataPackageToResult<T, TResult>(
            DataPackage<DataPackageCode, T> dataPackage,
            Func<T, TResult> convert,
            Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
        {
            // handleGlobalErrors is only checked in GetFailureMessage, so a null handler passes
            // when the answer is a success.
            if (dataPackage == null)
                throw new ArgumentNullException(nameof(dataPackage));
            if (convert == null)
                throw new ArgumentNullException(nameof(convert));

            // Response is handed to convert as it is, so convert must cope with a null body on a
            // 2xx answer.
            if (IsSuccess(dataPackage.Code))
                return Result.Ok(convert(dataPackage.Response));

            // The message is null when the handler reports that it has already dealt with the
            // error.
            return Result.Fail<TResult>(GetFailureMessage(dataPackage, handleGlobalErrors));
        }

        public static Result DataPackageToResult(
            DataPackage<DataPackageCode> dataPackage,
            Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
        {
            if (dataPackage == null)
                throw new ArgumentNullException(nameof(dataPackage));

            if (IsSuccess(dataPackage.Code))
                return Result.Ok();

            return Result.Fail(GetFailureMessage(dataPackage, handleGlobalErrors));
        }

        /// <summary>
        /// Runs the global handler on the answer and gives it the message for the user; the code
        /// stays as the server sent it.
        /// </summary>
        public static DataPackage<TCode, T> ProcessDataPackageToResult<TCode, T>(
            DataPackage<TCode, T> dataPackage,
            Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
            where TCode : struct, Enum
        {
            // Delegates to the overload below and returns the package it was given.
            ProcessDataPackageToResult((DataPackage<TCode>)dataPackage, handleGlobalErrors);
            return dataPackage;
        }

        public static DataPackage<TCode> ProcessDataPackageToResult<TCode>(
            DataPackage<TCode> dataPackage,
            Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
            where TCode : struct, Enum
        {
            if (dataPackage == null)
                throw new ArgumentNullException(nameof(dataPackage));
            if (handleGlobalErrors == null)
                throw new ArgumentNullException(nameof(handleGlobalErrors));

            // Going through int lets a package with any code enum use the shared success range and
            // handler. For example, a code whose value is 200 becomes DataPackageCode 200 and
            // counts as success.
            var code = Convert.ToInt32(dataPackage.Code);
            // The lambda ignores its argument and always uses the number read above.
            var commonPackage = dataPackage.Convert(c => (DataPackageCode)code);
            if (IsSuccess(commonPackage.Code))
                return dataPackage;

            // The handler sees the common-code copy, and its answer is stored on the original
            // package.
            dataPackage.ErrorHandled = handleGlobalErrors(commonPackage);
            // Referral text is used only when TCode is ReferralCode and the number is a defined
            // ReferralCode. When that code has no text of its own, the generic message is used.
            // Unlike GetFailureMessage, the message is set even when the handler has reacted.
            dataPackage.Message = Enum.IsDefined(typeof(ReferralCode), code) && typeof(TCode) == typeof(ReferralCode)
                ? GetReferralErrorMessage((ReferralCode)code) ?? GetErrorMessage(commonPackage)
                : GetErrorMessage(commonPackage);
            return dataPackage;
        }

        public static CydevelStatus DataPackageToCydevelStatus(
            DataPackage<DataPackageCode> dataPackage,
            Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
        {
            if (dataPackage == null)
                throw new ArgumentNullException(nameof(dataPackage));
            if (handleGlobalErrors == null)
                throw new ArgumentNullException(nameof(handleGlobalErrors));

            if (IsSuccess(dataPackage.Code))
                return CydevelStatus.Ok;

            // The handler runs before the mapping, and the status returned does not depend on its
            // answer.
            dataPackage.ErrorHandled = handleGlobalErrors(dataPackage);
            switch (dataPackage.Code)
            {
                case DataPackageCode.NotFound:
                    return CydevelStatus.NotFound;
                // Both transport failures count as a network problem, so the caller can tell them
                // apart from server errors.
                case DataPackageCode.RequestedHostUnavailable:
                case DataPackageCode.RequestTimeout:
                    return CydevelStatus.NetworkError;
                default:
                    return CydevelStatus.Error;
            }
        }

        /// <summary>
        /// The text to show for a failed answer: the known codes have their own text, any other
        /// shows what the server or the transport said.
        /// </summary>
        public static string GetErrorMessage(DataPackage<DataPackageCode> dataPackage)
        {
            if (dataPackage == null)
                throw new ArgumentNullException(nameof(dataPackage));

            switch (dataPackage.Code)
            {
                case DataPackageCode.Unauthorized:
                    return ApiResponseResources.unauthorized;
                case DataPackageCode.Forbidden:
                    return ApiResponseResources.networkerror_forbidden;
                case DataPackageCode.UpgradeRequired:
                    return ApiResponseResources.moldy_api;
                case DataPackageCode.UserBlocked:
                    return ApiResponseResources.user_blocked;
                case DataPackageCode.DepartmentBlocked:
                case DataPackageCode.DepartmentNotLinkedToUser:
                    return ApiResponseResources.department_unavailable_or_blocked;
                case DataPackageCode.InternalServerError:
                    return ApiResponseResources.internal_server_error;
                default:
                    // For any other code, the server's or the transport's text is shown, or the
                    // internal-server-error text when that is empty or whitespace.
                    return string.IsNullOrWhiteSpace(dataPackage.Message)
                        ? ApiResponseResources.internal_server_error
                        : dataPackage.Message;
            }
        }

        /// <summary>
        /// Returns null for codes without their own text, so the caller can fall back to the
        /// generic message.
        /// </summary>
        private static string GetReferralErrorMessage(ReferralCode code)
        {
            switch (code)
            {
                case ReferralCode.ReferralInvalidSession:
                    return ApiResponseResources.referral_invalid_session;
                case ReferralCode.ReferralCardNotFound:
                    return ApiResponseResources.referral_card_not_found;
                case ReferralCode.ReferralCardTypeIsBlocked:
                    return ApiResponseResources.referral_card_type_is_blocked;
                case ReferralCode.ReferralReferrerCardTypeIsBlocked:
                    return ApiResponseResources.referral_referrer_card_is_blocked;
                case ReferralCode.ReferralCardNumberAlreadyInUse:
                    return ApiResponseResources.referral_card_already_in_use;
                case ReferralCode.ReferralPhoneAlreadyInUse:
                    return ApiResponseResources.referral_phone_already_in_use;
                case ReferralCode.ReferralNotEnoughBonuses:
                    return ApiResponseResources.referral_not_enough_bonuses;
                case ReferralCode.ReferralInvalidPhoneNumber:
                    return ApiResponseResources.referral_invalid_phone;
                case ReferralCode.ReferralInvalidConfirmationCode:
                    return ApiResponseResources.referral_invalid_confirmation_code;
                case ReferralCode.ReferralReferrerCantBeChanged:
                    return ApiResponseResources.referral_referrer_cant_be_changed;
                case ReferralCode.ReferralDiscountCantBeNegative:
                    return ApiResponseResources.referral_discount_negative;
                case ReferralCode.ReferralCreditAccountError:
                    return ApiResponseResources.referral_credit_account_error;
                case ReferralCode.ReferralSaleError:
                    return ApiResponseResources.referral_sale_error;
                case ReferralCode.ReferralInvalidRequest:
                    return ApiResponseResources.referral_invalid_request;
                case ReferralCode.ReferralUnexpectedError:
                    return ApiResponseResources.referral_unexpected_error;
                case ReferralCode.ReferralCardStrategyNotFound:
                    return ApiResponseResources.referral_card_strategy_not_found;
                case ReferralCode.ReferralClientNotFound:
                    return ApiResponseResources.referral_client_not_found;
                case ReferralCode.ReferralReferrerCardNotFound:
                    return ApiResponseResources.referral_referrer_card_not_found;
                case ReferralCode.ReferralClientWithSpecifiedIdentificatorNotFound:
                    return ApiResponseResources.referral_client_with_id_not_found;
                default:
                    return null;
            }
        }

        private static string GetFailureMessage(
            DataPackage<DataPackageCode> dataPackage,
            Func<DataPackage<DataPackageCode>, bool> handleGlobalErrors)
        {
            if (handleGlobalErrors == null)
                throw new ArgumentNullException(nameof(handleGlobalErrors));

            // When the handler reacts itself, the message is null so the caller shows nothing
            // more. Otherwise the user gets the text from GetErrorMessage.
            dataPackage.ErrorHandled = handleGlobalErrors(dataPackage);
            return dataPackage.ErrorHandled ? null : GetErrorMessage(dataPackage);
        }

        private static bool IsSuccess(DataPackageCode code)
        {
            // The range is half-open: 200 and 299 are success, and 300 is not. For example, 204
            // succeeds and 304 fails.
            return (int)code >= 200 && (int)code < 300;
        }

        /// <summary>
        /// Before sign-in there is no session to end or department to switch.
        /// </summary>
        private static bool NoGlobalErrors(DataPackage<DataPackageCode> dataPackage)
        {
            // Always false, so no failure is treated as handled and every failure gets a message.
            return false;
        }

        #endregion

        private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            // The null-conditional call does nothing when no one has subscribed.
            NetworkConnectionStatusChanged?.Invoke(this, new NetworkConnectionStatusChangedArgs(e.IsAvailable));
        }
    }
}
