namespace Cydevel.Core.Helpers.ViewModel
{
    /// <summary>
    /// What a busy indicator shows: its text, whether it covers the screen or sits in a dialog,
    /// and the label of its action button, if it has one.
    /// </summary>
    public sealed class ProgressBarInfo
    {
        public enum ProgressBarType
        {
            Dialog,
            FullScreen
        }

        public ProgressBarInfo(string text, ProgressBarType type = ProgressBarType.Dialog, string actionButtonText = null)
        {
            Text = text;
            Type = type;
            ActionButtonText = actionButtonText;
        }

        public string Text { get; }
        public ProgressBarType Type { get; }
        public string ActionButtonText { get; }
    }
}
