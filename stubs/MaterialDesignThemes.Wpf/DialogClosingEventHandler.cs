// Stand-in for MaterialDesignThemes.Wpf.DialogClosingEventHandler: the handler type of DialogHost.DialogClosing.
namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);
}
