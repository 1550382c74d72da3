/*
 * Runs the action at once when called on the dispatcher's thread; otherwise it queues the action
 * and returns without waiting for it.
 */
using System;
using System.Windows.Threading;

namespace Cydevel.Wpf.Features.Helpers
{
    public static class DispatcherExtensions
    {
        public static void RunOnUiThread(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.Thread == System.Threading.Thread.CurrentThread)
            {
                action();
            }
            else
            {
                dispatcher.InvokeAsync(action);
            }
        }
    }
}
