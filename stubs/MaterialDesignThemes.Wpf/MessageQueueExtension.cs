// Stand-in for MaterialDesignThemes.Wpf.MessageQueueExtension: {materialDesign:MessageQueue} gives a new SnackbarMessageQueue.
using System;
using System.Windows.Markup;

namespace MaterialDesignThemes.Wpf
{
    [MarkupExtensionReturnType(typeof(SnackbarMessageQueue))]
    public class MessageQueueExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SnackbarMessageQueue();
        }
    }
}
