using System;

namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Asks the view for a dialog with a message and up to two buttons. With no button label the
    /// view shows a single OK button, labelled OKButtonLabel or the common OK text. The answer comes
    /// back with the tag.
    /// </summary>
    public class ConfirmDialogRequestedArgs : EventArgs
    {
        /// <remarks>
        /// Callers name the same values in other words: ConfirmDialogTag for the tag; text or
        /// Message for the message; confirmButtonText, yesButtonText, AcceptButtonText,
        /// RepeatButtonText, buttonConfirmTitle or positiveButtonText for the confirming button;
        /// cancelButtonText, CancelButtonText, noButtonText, buttonCancelTitle or
        /// negativeButtonText for the cancelling one; isCancelable or CanCancel for cancelable.
        /// isOnlyOneConfirmButtonAvailable drops the cancelling button.
        /// </remarks>
        public ConfirmDialogRequestedArgs(string tag = null,
                                          string message = null,
                                          string title = null,
                                          string confirmText = null,
                                          string cancelText = null,
                                          bool cancelable = true,
                                          string okButtonLabel = null,
                                          string ConfirmDialogTag = null,
                                          string text = null,
                                          string Message = null,
                                          string confirmButtonText = null,
                                          string yesButtonText = null,
                                          string AcceptButtonText = null,
                                          string RepeatButtonText = null,
                                          string buttonConfirmTitle = null,
                                          string positiveButtonText = null,
                                          string cancelButtonText = null,
                                          string CancelButtonText = null,
                                          string noButtonText = null,
                                          string buttonCancelTitle = null,
                                          string negativeButtonText = null,
                                          bool? isCancelable = null,
                                          bool? CanCancel = null,
                                          bool isPositiveButtonDangerous = false,
                                          bool showIsErrorCheckbox = false,
                                          bool isOnlyOneConfirmButtonAvailable = false)
        {
            tag ??= ConfirmDialogTag;
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag));
            }

            Tag = tag;
            this.Message = message ?? text ?? Message;
            Title = title;
            PositiveButtonLabel = confirmText ?? confirmButtonText ?? yesButtonText ?? AcceptButtonText ?? RepeatButtonText
                                  ?? buttonConfirmTitle ?? positiveButtonText;
            NegativeButtonLabel = isOnlyOneConfirmButtonAvailable
                ? null
                : cancelText ?? cancelButtonText ?? CancelButtonText ?? noButtonText ?? buttonCancelTitle ?? negativeButtonText;
            Cancelable = isCancelable ?? CanCancel ?? cancelable;
            OKButtonLabel = okButtonLabel;
            IsPositiveButtonDangerous = isPositiveButtonDangerous;
            ShowIsErrorCheckbox = showIsErrorCheckbox;
        }

        public string Tag { get; }
        public string Message { get; }
        public string Title { get; }
        public string PositiveButtonLabel { get; }
        public string NegativeButtonLabel { get; }
        public string OKButtonLabel { get; }

        /// <summary>
        /// Whether the dialog may be dismissed without pressing a button.
        /// </summary>
        public bool Cancelable { get; }

        /// <summary>
        /// Whether the confirming button starts something that can't be undone, so the view may
        /// mark it.
        /// </summary>
        public bool IsPositiveButtonDangerous { get; }

        /// <summary>
        /// Whether the view offers a box to report the message as an error.
        /// </summary>
        public bool ShowIsErrorCheckbox { get; }
    }
}
