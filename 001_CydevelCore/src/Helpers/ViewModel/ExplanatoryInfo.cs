using System;

namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Explanation shown in place of empty or failed content, with an optional button. The view
    /// runs ButtonAction, or reports Tag back, when the button is pressed.
    /// </summary>
    public sealed class ExplanatoryInfo
    {
        /// <remarks>
        /// Callers name the same values in other words: message for the description,
        /// actionButtonTitle or buttonMessage for the button text, match or actionButtonTag for the
        /// tag, and messageType or type for the message type.
        /// </remarks>
        public ExplanatoryInfo(string title = null,
                               string description = null,
                               string buttonText = null,
                               Action buttonAction = null,
                               string tag = null,
                               ExplanatoryMessageType explanatoryMessageType = ExplanatoryMessageType.None,
                               string message = null,
                               string actionButtonTitle = null,
                               string buttonMessage = null,
                               string match = null,
                               string actionButtonTag = null,
                               ExplanatoryMessageType? messageType = null,
                               ExplanatoryMessageType? type = null)
        {
            Title = title;
            Description = description ?? message;
            ButtonText = buttonText ?? actionButtonTitle ?? buttonMessage;
            ButtonAction = buttonAction;
            Tag = tag ?? match ?? actionButtonTag;
            MessageType = messageType ?? type ?? explanatoryMessageType;
        }

        public ExplanatoryInfo(string title, ExplanatoryMessageType explanatoryMessageType)
            : this(title, null, explanatoryMessageType: explanatoryMessageType)
        {
        }

        public string Title { get; }
        public string Description { get; }
        public string ButtonText { get; }
        public Action ButtonAction { get; }
        public string Tag { get; }
        public ExplanatoryMessageType MessageType { get; }
    }
}
