/*
 * Event arguments carrying a toast message, which is stored as given without validation.
 */
using System;

namespace Cydevel.Core.Helpers.ViewModel
{
    public sealed class ToastRequestedArgs : EventArgs
    {
        public string Message { get; }

        public ToastRequestedArgs(string message)
        {
            Message = message;
        }
    }
}
