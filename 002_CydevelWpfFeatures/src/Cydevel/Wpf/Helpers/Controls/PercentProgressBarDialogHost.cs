using System.ComponentModel;
using System.Windows.Controls;

namespace Cydevel.Wpf.Helpers.Controls
{
    /// <summary>
    /// The progress dialog for a download: callers write the percentage done as the text
    /// ("42 %"), and the bar fills to it.
    /// </summary>
    public class PercentProgressBarDialogHost : ProgressBarDialogHost
    {
        public PercentProgressBarDialogHost()
        {
            Bar.IsIndeterminate = false;
            Bar.Maximum = 100;

            DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(Label))
                .AddValueChanged(Label, (sender, args) =>
                {
                    var text = (Label.Content as string ?? string.Empty).TrimEnd('%', ' ');
                    if (int.TryParse(text, out var percent))
                    {
                        Bar.Value = percent;
                    }
                });
        }
    }
}
