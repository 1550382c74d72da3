/*
 * Event data carrying a Result; the constructor rejects null with ArgumentNullException, so Result
 * is set whenever an instance exists.
 */
using System;

namespace Cydevel.Core.Helpers
{
    public class ResultEventArgs : EventArgs
    {
        public ResultEventArgs(Result result)
        {
            if (result == null)
            {
                throw new ArgumentNullException(nameof(result));
            }
            Result = result;
        }

        public Result Result { get; }
    }
}
