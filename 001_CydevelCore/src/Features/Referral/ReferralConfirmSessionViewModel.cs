/*
 * Drives a dialog that confirms a non-active referral session with a code the user types. Init
 * must run first to store the session. ConfirmCommand then sends the session id, the Active status
 * and the code, showing a progress bar meanwhile; on success it updates the stored session object
 * and closes with it. Cancelling, or an exception that reaches OnSafeInvokeException, closes with
 * a cancelled flag and no session. A server rejection only shows its message and leaves the dialog
 * open for another try.
 */
using Cydevel.Core.Api;
using Cydevel.Core.Api.Cydevel.Data;
using Cydevel.Core.Features.Analytics;
using Cydevel.Core.Features.Infrastructure;
using Cydevel.Core.Features.User;
using Cydevel.Core.Helpers;
using Cydevel.Core.Helpers.Mvvm;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using System;
using System.Threading.Tasks;
using MethodBoundaryAspect.Fody.Attributes;

namespace Cydevel.Core.Features.Referral
{
    [SafeInvoke]
    public sealed class ReferralConfirmSessionViewModel : NotifyObject
    {
        #region Fields

        private readonly IReferralService _referralService;
        private readonly IUserService _userService;

        private ReferralSession _referralSession;
        private string _confirmationCode;
        private ReferralProgressBarArgs _progressBar;
        private readonly IGlobalAlertDialogService _globalAlertDialogService;
        private readonly IAnalyticsService _analyticsService;

        #endregion

        #region Attributes

        /// <summary>
        /// Tags go out with an alert dialog and come back in AlertDialogResultCommand; only
        /// _closeTag makes that result close the view.
        /// </summary>
        private const string _closeTag = "_closeTag";
        private const string _nothingTag = "_nothingTag";

        #endregion

        #region Requests

        public ViewRequest<ConfirmDialogRequestedArgs> AlertDialogRequest { get; } = new ViewRequest<ConfirmDialogRequestedArgs>();
        public ViewRequest<ReferralConfirmSessionArgs> CloseRequest { get; } = new ViewRequest<ReferralConfirmSessionArgs>();

        #endregion

        #region Constructor

        public ReferralConfirmSessionViewModel(IReferralService referralService,
            IUserService userService, IGlobalAlertDialogService globalAlertDialogService,
            IAnalyticsService analyticsService)
        {
            _globalAlertDialogService = globalAlertDialogService ?? throw new ArgumentNullException(nameof(globalAlertDialogService));
            _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));

            _referralService = referralService ?? throw new ArgumentNullException(nameof(referralService));
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        /// <summary>
        /// Reporting is best effort: logging and showing the error may both fail silently, but the
        /// finally block still sends a cancelled close, so the view is not left open after a
        /// failure.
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
                // ignored
            }
            finally
            {
                CloseRequest?.OnNext(new ReferralConfirmSessionArgs(true, null));
            }
        }

        #endregion

        #region Methods

        public void Init(ReferralSession referralSession)
        {
            if(referralSession == null) throw new ArgumentNullException(nameof(referralSession));
            // Confirmation only applies to a session that is not yet active; passing an active one
            // throws here rather than sending a redundant confirmation.
            if(referralSession.Status == ReferralSessionStatus.Active) throw new InvalidOperationException();
            _referralSession = referralSession;
        }

        #endregion

        #region Properties

        public string ConfirmationCode
        {
            get => _confirmationCode;
            set => Set(ref _confirmationCode, value);
        }
        
        public ReferralProgressBarArgs ProgressBar
        {
            get => _progressBar;
            set => Set(ref _progressBar, value);
        }

        /// <summary>
        /// Read from the user settings on every get; this class raises no change notification for
        /// it.
        /// </summary>
        public bool SoftKeyboardOn => _userService.ApplicationSettings.SoftKeyboardOn;

        #endregion

        #region Commands

        public void CancelCommand()
        {
            CloseRequest?.OnNext(new ReferralConfirmSessionArgs(true, null));
        }

        public async Task ConfirmCommand()
        {
            // The progress bar is shown before the request, and the finally block hides it on
            // every exit, including a thrown exception.
            ProgressBar = new ReferralProgressBarArgs(true, ReferralResources.OperationConfirmation);
            try
            {
                var response = await _referralService.ConfirmReferralSession(
                    new ReferralSessionPut
                    {
                        Id = _referralSession.Id,
                        Status = ReferralSessionStatus.Active,
                        ConfirmationCode = ConfirmationCode
                    });

                // On Ok the stored session object is brought in line with what the server
                // accepted, then returned uncancelled. Any other code shows the server message
                // with _nothingTag, so dismissing the alert keeps the dialog open.
                if (response.Code == ReferralCode.Ok)
                {
                    _referralSession.Status = ReferralSessionStatus.Active;
                    _referralSession.ConfirmationCode = ConfirmationCode;
                    CloseRequest?.OnNext(new ReferralConfirmSessionArgs(false, _referralSession));
                }
                else
                {
                    AlertDialogRequest?.OnNext(new ConfirmDialogRequestedArgs(_nothingTag, response.Message));
                }
            }
            finally
            {
                ProgressBar = new ReferralProgressBarArgs(false, null);
            }
        }

        public void AlertDialogResultCommand(string tag)
        {
            if (tag == _closeTag)
            {
                // Closing via the alert counts as a cancel, so no session is returned.
                CloseRequest?.OnNext(new ReferralConfirmSessionArgs(true, null));
            }
        }

        #endregion
    }
}
