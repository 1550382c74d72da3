/*
 * A binding that can be released either through Unbind or through Dispose.
 */
using System;

namespace Cydevel.Core.Helpers.Mvvm
{
    public interface IBind : IDisposable
    {
        void Unbind();
    }
}
