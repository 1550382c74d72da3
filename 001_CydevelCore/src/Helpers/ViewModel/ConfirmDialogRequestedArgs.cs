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
        public ConfirmDialogRequestedArgs(string tag,
                                          string message,
                                          string title = null,
                                          string confirmText = null,
                                          string cancelText = null,
                                          bool cancelable = true,
                                          string okButtonLabel = null)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag));
            }

            Tag = tag;
            Message = message;
            Title = title;
            PositiveButtonLabel = confirmText;
            NegativeButtonLabel = cancelText;
            Cancelable = cancelable;
            OKButtonLabel = okButtonLabel;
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
    }
}
