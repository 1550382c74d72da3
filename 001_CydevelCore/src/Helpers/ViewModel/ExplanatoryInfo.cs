using System;

namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// Explanation shown in place of empty or failed content, with an optional button. The view
    /// runs ButtonAction, or reports Tag back, when the button is pressed.
    /// </summary>
    public sealed class ExplanatoryInfo
    {
        public ExplanatoryInfo(string title = null,
                               string description = null,
                               string buttonText = null,
                               Action buttonAction = null,
                               string tag = null,
                               ExplanatoryMessageType explanatoryMessageType = ExplanatoryMessageType.None)
        {
            Title = title;
            Description = description;
            ButtonText = buttonText;
            ButtonAction = buttonAction;
            Tag = tag;
            MessageType = explanatoryMessageType;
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
