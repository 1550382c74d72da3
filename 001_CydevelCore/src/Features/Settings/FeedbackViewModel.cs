/*
 * Drives the support feedback dialog, where the user fills in a message and a phone. The phone is
 * checked and rewritten in its formatted form when the field is left and again on send.
 * SendCommand hands both to the feedback service while a progress bar is shown. Results reach the
 * view as toast requests, and a successful send also raises the close request. Any edit of the
 * phone clears a shown phone error, and the progress bar doubles as the guard against a second
 * send while one is running.
 */
using System;
using System.Threading.Tasks;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Features.Settings
{
    /// <summary>
    /// Feedback dialog: a message and a contact phone sent to support. The phone is checked and
    /// formatted when its field loses focus and again before sending.
    /// </summary>
    public class FeedbackViewModel : NotifyObject
    {
        private readonly IFeedbackService _feedbackService;
        private readonly IPhoneNumberService _phoneNumberService;

        private string _message;
        private string _phoneNumber;
        private string _phoneError;
        private Maybe<ProgressBarInfo> _progressBar;

        public FeedbackViewModel(IFeedbackService feedbackService, IPhoneNumberService phoneNumberService)
        {
            _feedbackService = feedbackService ?? throw new ArgumentNullException(nameof(feedbackService));
            _phoneNumberService = phoneNumberService ?? throw new ArgumentNullException(nameof(phoneNumberService));
        }

        public ViewRequest CloseRequest { get; } = new ViewRequest();
        public ViewRequest<ToastRequestedArgs> ToastRequested { get; } = new ViewRequest<ToastRequestedArgs>();

        public string Title => CommonResources.message_to_support;
        public string MessageHint => CommonResources.message_text_hint;
        public string PhoneHint => CommonResources.enter_phone_number;
        public string SendButtonTitle => CommonResources.send;
        public string CancelButtonTitle => CommonResources.common_cancel;

        public string Message
        {
            get => _message;
            set => Set(ref _message, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                Set(ref _phoneNumber, value);
                // The error is cleared on every assignment, including the formatted value written
                // by ValidatePhone, so a stale error never outlives a change of the field.
                PhoneError = null;
            }
        }

        /// <summary>
        /// Null while the phone is not known to be wrong.
        /// </summary>
        public string PhoneError
        {
            get => _phoneError;
            private set => Set(ref _phoneError, value);
        }

        public Maybe<ProgressBarInfo> ProgressBar
        {
            get => _progressBar;
            private set => Set(ref _progressBar, value);
        }

        /// <summary>
        /// Leaving a filled phone field checks it and writes it in the formatted form.
        /// </summary>
        public void FeedbackPhoneFocusChangedCommand(bool isFocused)
        {
            // Gaining focus or leaving an empty field checks nothing, so an empty phone shows no
            // error until send reports the missing field.
            if (isFocused || string.IsNullOrWhiteSpace(PhoneNumber))
            {
                return;
            }

            ValidatePhone();
        }

        public async Task SendCommand()
        {
            // A send in progress keeps the progress bar set, so taps during it are ignored.
            if (ProgressBar.HasValue)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(Message) || string.IsNullOrWhiteSpace(PhoneNumber))
            {
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.common_fill_all_fields));
                return;
            }

            if (!ValidatePhone())
            {
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.phone_number_error));
                return;
            }

            ProgressBar = new ProgressBarInfo(CommonResources.message_sending);
            Result result;
            try
            {
                // The message is trimmed; the phone is already in the formatted form written by
                // ValidatePhone above.
                result = await _feedbackService.Send(Message.Trim(), PhoneNumber);
            }
            finally
            {
                // Reset in finally so that an exception from Send does not leave the bar set and
                // block every later send.
                ProgressBar = null;
            }

            // On failure the dialog stays open with its text kept, so the user can try again.
            if (result.Failure)
            {
                ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.feedback_error_sending));
                return;
            }

            ToastRequested.OnNext(new ToastRequestedArgs(CommonResources.message_sent_success));
            CloseRequest.OnNext();
        }

        public void CancelCommand()
        {
            CloseRequest.OnNext();
        }

        private bool ValidatePhone()
        {
            var formatted = _phoneNumberService.FormatPhoneNumber(PhoneNumber);
            // A null from FormatPhoneNumber marks the number as invalid; the typed text is kept so
            // the user can correct it.
            if (formatted == null)
            {
                PhoneError = CommonResources.phone_number_error;
                return false;
            }

            PhoneNumber = formatted;
            return true;
        }
    }
}
