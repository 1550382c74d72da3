// Stand-in for MaterialDesignThemes.Wpf.DialogClosingEventArgs: what a closing DialogHost reports.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Arguments of <see cref="DialogHost.DialogClosingEvent"/>; <see cref="Parameter"/> is the
    /// parameter given to <see cref="DialogHost.CloseDialogCommand"/>, if any.
    /// </summary>
    public class DialogClosingEventArgs : RoutedEventArgs
    {
        public DialogClosingEventArgs(RoutedEvent routedEvent, object source, object parameter)
            : base(routedEvent, source)
        {
            Parameter = parameter;
        }

        public object Parameter { get; }
    }
}
