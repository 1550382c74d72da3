using System;

namespace Cydevel.Core.Api
{
    /// <summary>
    /// The server refused the current department; Message says why, for the user.
    /// </summary>
    public sealed class CurrentDepartmentSwitchRequestedArgs : EventArgs
    {
        public string Message { get; }

        public CurrentDepartmentSwitchRequestedArgs(string message)
        {
            Message = message;
        }
    }
}
