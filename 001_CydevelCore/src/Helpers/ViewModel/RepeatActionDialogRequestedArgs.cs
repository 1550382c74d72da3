/*
 * Event arguments describing a dialog that offers to repeat an action. The tag is required, the
 * message is not checked and cancelable defaults to true. Both button captions start from
 * CommonResources strings but can still be set after construction.
 */
using System;
using Cydevel.Core.Resources.Strings;

namespace Cydevel.Core.Helpers.ViewModel
{
    public sealed class RepeatActionDialogRequestedArgs : EventArgs
    {
        public string Tag { get; }
        public string Message { get; set; }
        public string PositiveButton { get; set; }
        public string NegativeButton { get; set; }
        public bool Cancelable { get; set; }

        public RepeatActionDialogRequestedArgs(string tag, string message,
                                               bool cancelable = true) {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new ArgumentNullException(nameof(tag));
            }

            Tag = tag;
            Message = message;
            Cancelable = cancelable;
            PositiveButton = CommonResources.common_repeat;
            NegativeButton = CommonResources.common_cancel;
        }
    }
}
