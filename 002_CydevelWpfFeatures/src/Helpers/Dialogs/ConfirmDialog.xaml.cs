/*
 * Shows a confirmation with a title, a message and up to three buttons taken from a
 * ConfirmDialogRequestedArgs. It reports the choice twice: first to an optional listener, then
 * through the ConfirmDialogResulted event. Each click clears the cancel flag before reporting, so
 * a later close through DialogCollapsed stays silent. A close without any click raises only the
 * event, with a Neutral button and Canceled set. The repeat-action constructor maps its request
 * onto the same path, with no title.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;

// ReSharper disable once CheckNamespace
namespace Cydevel.Wpf.Features.Helpers.Dialogs
{
    /// <summary>
    /// Dialog has positive and negative buttons, or a single ok button
    /// </summary>
    public partial class ConfirmDialog
    {
        /// <summary>
        /// Receives the same dialog, tag and button as the event, but is never told about a cancel.
        /// </summary>
        public interface IOnConfirmDialogResultListener
        {
            void OnDialogResult(ConfirmDialog dialog, string tag, DialogButton button);
        }

        public event Action<ConfirmDialogResultedArgs> ConfirmDialogResulted;

        private readonly IOnConfirmDialogResultListener _confirmDialogListener;

        public string DialogTag => Arguments.Tag;

        private ConfirmDialogRequestedArgs Arguments { get;}
        /// <summary>
        /// DataContext is set before InitializeComponent so bindings resolve against the request
        /// from the start. InitializeComponent must run before the two setup calls, which touch its
        /// named elements.
        /// </summary>
        public ConfirmDialog(ConfirmDialogRequestedArgs args, IOnConfirmDialogResultListener listener = null)
        {
            Arguments = args;
            _confirmDialogListener = listener;

            DataContext = Arguments;

            InitializeComponent();

            ApplyLoacalization();
            SetupViews();

            // Only a cancelable request closes on a click away and routes the closing to
            // DialogCollapsed; otherwise nothing here calls it.
            if (args.Cancelable)
            {
                Dialog.CloseOnClickAway = true;
                Dialog.DialogClosing += (sender, eventArgs) => DialogCollapsed();
            }
        }

        /// <summary>
        /// Shows the request's tag and message with its repeat and cancel buttons; a cancelable
        /// request closes on a click away, as above.
        /// </summary>
        public ConfirmDialog(RepeatActionDialogRequestedArgs args, IOnConfirmDialogResultListener listener = null)
            : this(new ConfirmDialogRequestedArgs(args.Tag, args.Message, null, args.PositiveButton, args.NegativeButton, args.Cancelable), listener)
        {
        }

        /// <summary>
        /// Starts true and is cleared by any button click, so DialogCollapsed can tell a close
        /// without a choice.
        /// </summary>
        private bool _dialogIsCanceled = true;

        public void DialogCollapsed()
        {
            if (_dialogIsCanceled)
                ConfirmDialogResulted?.Invoke(new ConfirmDialogResultedArgs(this, DialogTag, DialogButton.Neutral, true));
        }

        private void SetupViews()
        {
            Title.Visibility = string.IsNullOrEmpty(Arguments.Title) ? Visibility.Collapsed : Visibility.Visible;
            Message.Visibility = string.IsNullOrEmpty(Arguments.Message) ? Visibility.Collapsed : Visibility.Visible;
            YesButton.Visibility = string.IsNullOrEmpty(Arguments.PositiveButtonLabel) ? Visibility.Collapsed : Visibility.Visible;
            NoButton.Visibility = string.IsNullOrEmpty(Arguments.NegativeButtonLabel) ? Visibility.Collapsed : Visibility.Visible;
            // The Ok button is hidden only when both labels are non-empty; with just a positive
            // label, Yes and Ok both show.
            OkButton.Visibility = YesButton.Visibility == Visibility.Visible & NoButton.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }


        private void ApplyLoacalization()
        {
            // A null or whitespace-only label falls back to the shared localized Ok text.
            OkButton.Content = !string.IsNullOrWhiteSpace(Arguments.OKButtonLabel) ? Arguments.OKButtonLabel : CommonResources.common_ok;
        }

        private void PositiveButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Cleared before reporting so a later collapse does not also report a cancel; the
            // listener hears first, then the event.
            _dialogIsCanceled = false;
            _confirmDialogListener?.OnDialogResult(this, DialogTag, DialogButton.Positive);
            ConfirmDialogResulted?.Invoke(new ConfirmDialogResultedArgs(this, DialogTag, DialogButton.Positive));
        }

        private void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            _dialogIsCanceled = false;
            _confirmDialogListener?.OnDialogResult(this, DialogTag, DialogButton.Neutral);
            ConfirmDialogResulted?.Invoke(new ConfirmDialogResultedArgs(this, DialogTag, DialogButton.Neutral));
        }

        private void NegativeButtonOnClick(object sender, RoutedEventArgs e)
        {
            _dialogIsCanceled = false;
            _confirmDialogListener?.OnDialogResult(this, DialogTag, DialogButton.Negative);
            ConfirmDialogResulted?.Invoke(new ConfirmDialogResultedArgs(this, DialogTag, DialogButton.Negative));
        }
    }
}
