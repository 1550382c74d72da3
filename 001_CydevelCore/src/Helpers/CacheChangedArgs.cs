using System;
using System.Collections.Generic;

namespace Cydevel.Core.Helpers
{
    /// <summary>
    /// Carries the whole cached list as it stands after the change.
    /// </summary>
    public sealed class CacheChangedArgs<T> : EventArgs
    {
        public CacheChangedArgs(IReadOnlyList<T> newList)
        {
            NewList = newList ?? throw new ArgumentNullException(nameof(newList));
        }

        public IReadOnlyList<T> NewList { get; }
    }
}
