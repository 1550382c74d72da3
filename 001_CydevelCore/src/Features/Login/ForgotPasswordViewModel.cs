/*
 * Backs the forgot-password screen: it holds the tenant and email the user types, validates them
 * and sends the reset request through the forgot-password service. Each outcome is reported by
 * raising ConfirmDialogRequest with a tag. The view answers through ConfirmDialogRequestResult,
 * and only the success tag closes the screen through CloseRequest. Exceptions reaching
 * OnSafeInvokeException are reported and also close the screen.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Cydevel.Core.Api.Cydevel.Rest;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Login
{
    [SafeInvoke]
    public class ForgotPasswordViewModel : NotifyObject
    {
        private readonly IForgotPasswordService _forgotPasswordService;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;

        private Maybe<ProgressBarInfo> _progressBar;

        /// <summary>
        /// Tags let the dialog result tell the dialogs apart; nameof makes each value equal its own
        /// name.
        /// </summary>
        private const string _fillFieldsConfirmDialogTag = nameof(_fillFieldsConfirmDialogTag);
        private const string _requestSendMessageSuccessDialogTag = nameof(_requestSendMessageSuccessDialogTag);
        private string _email;
        private string _tenant;

        public string Email
        {
            get => _email;
            set => Set(ref _email, value);
        }

        public string Tenant
        {
            get => _tenant;
            set => Set(ref _tenant, value);
        }


        public string TenantHint => CommonResources.login_account;
        public string Title => CommonResources.forgot_password_title;
        public string CancelButtonTitle => CommonResources.common_cancel;
        public string SendButtonTitle => CommonResources.send;
        public string EmailHint => CommonResources.email_hint;

        public ViewRequest<ConfirmDialogRequestedArgs> ConfirmDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest CloseRequest { get; } = new ViewRequest();


        public ForgotPasswordViewModel(
            IForgotPasswordService forgotPasswordService,
            IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));

            _forgotPasswordService = forgotPasswordService;
        }

        /// <summary>
        /// Reports the exception to analytics and an alert dialog. Any error while reporting is
        /// swallowed, so the finally block always closes the screen.
        /// </summary>
        public void OnSafeInvokeException(MethodBoundaryAspect.Fody.Attributes.MethodExecutionArgs args)
        {
            try
            {
                _analyticsService.Error(args.Exception);
                _globalAlertDialogService.ShowDialog(args.Exception?.ToString());
            }
            catch { }
            finally
            {
                CloseRequest.OnNext();
            }
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        private void OnConfirmDialogRequested(ConfirmDialogRequestedArgs e)
        {
            ConfirmDialogRequest?.OnNext(e);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: blank fields, then a malformed email,
        /// then a tenant that does not give a well-formed service URL. Each failure shows a dialog
        /// and nothing is sent.
        /// </summary>
        public async Task SendCommand()
        {
            if (!CheckFillFields())
            {
                OnConfirmDialogRequested(new ConfirmDialogRequestedArgs(_fillFieldsConfirmDialogTag, CommonResources.common_fill_all_fields, null));
                return;
            }

            if (!EmailValidator.IsValidEMail(Email))
            {
                OnConfirmDialogRequested(new ConfirmDialogRequestedArgs(_fillFieldsConfirmDialogTag, CommonResources.wrong_email_format, null, null, null, true));
                return;
            }

            // After CheckFillFields the trimmed tenant is never empty, so the URL check always
            // runs here.
            if (!string.IsNullOrEmpty(Tenant.Trim()) && !Uri.IsWellFormedUriString(ApplicationRestApi.GetUrl(Tenant.Trim()), UriKind.RelativeOrAbsolute))
            {
                OnConfirmDialogRequested(new ConfirmDialogRequestedArgs(_fillFieldsConfirmDialogTag, CommonResources.wrong_tenant, null));
                return;
            }


            // Shows a modal progress dialog while the request runs and clears it once the result
            // arrives.
            ProgressBar = new ProgressBarInfo(CommonResources.message_sending, ProgressBarInfo.ProgressBarType.Dialog);
            // Sends the untrimmed Email and the trimmed tenant that validation used.
            var result = await _forgotPasswordService.Send(Email, Tenant.Trim());
            ProgressBar = null;

            if (result.Success)
            {
                OnConfirmDialogRequested(new ConfirmDialogRequestedArgs(_requestSendMessageSuccessDialogTag, CommonResources.recovery_message_sent, null));
            }
            else
            {
                // This dialog is tagged with the request_error text, which matches neither tag
                // constant, so dismissing it leaves the form open for another try.
                OnConfirmDialogRequested(new ConfirmDialogRequestedArgs(CommonResources.request_error, result.Error, null));
            }

        }


        private bool CheckFillFields()
        {
            return !string.IsNullOrWhiteSpace(Email) && !string.IsNullOrWhiteSpace(Tenant);
        }

        public FilterFieldData FilterEmailField(FilterFieldData filterFieldData)
        {
            return FilterField(filterFieldData);
        }

        static FilterFieldData FilterField(FilterFieldData filterFieldData)
        {
            return filterFieldData.WithOtherInsert(Regex.Replace(filterFieldData.ForInsert, @"\s+", string.Empty));
        }


        public void CancelCommand()
        {
            CloseRequest.OnNext();
        }

        /// <summary>
        /// Only the success dialog closes the screen; fill-field and validation dialogs return to
        /// the form.
        /// </summary>
        public void ConfirmDialogRequestResult(string tag, ConfirmDialogButton button)
        {
            if (tag == _requestSendMessageSuccessDialogTag)
            {
                CancelCommand();
            }
        }

        /// <summary>
        /// Prefills both fields; the values are not checked until SendCommand.
        /// </summary>
        public void CreateCommant(string tenant, string email)
        {
            Tenant = tenant;
            Email = email;
        }
    }

}
