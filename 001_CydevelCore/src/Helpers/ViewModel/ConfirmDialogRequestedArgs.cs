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
        /// isOnlyOneConfirmButtonAvailable drops the cancelling button.
        /// </remarks>
        public ConfirmDialogRequestedArgs(string tag = null,
                                          string message = null,
                                          string title = null,
                                          string confirmText = null,
                                          string cancelText = null,
                                          bool cancelable = true,
                                          string okButtonLabel = null,
                                          bool isPositiveButtonDangerous = false,
                                          bool showIsErrorCheckbox = false,
                                          bool isOnlyOneConfirmButtonAvailable = false)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag));
            }

            Tag = tag;
            Message = message;
            Title = title;
            PositiveButtonLabel = confirmText;
            NegativeButtonLabel = isOnlyOneConfirmButtonAvailable
                ? null
                : cancelText;
            Cancelable = cancelable;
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
